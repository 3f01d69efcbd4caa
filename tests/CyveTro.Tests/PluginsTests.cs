/*
 * Checks that LfuControl hands its register configs to a holder, each at the list index equal to
 * its address and matching its denotation. It also checks that, with no serial port open, only the
 * port register can be read (as 0) while reading or writing any other register throws.
 */
using System;
using JalveTia.Classes;
using Lorvedor.Plugins;
using Xunit;

namespace CyveTro.Tests
{
  public class PluginsTests
  {
    [Fact]
    public void LfuControlHandsItsRegistersToTheHolderAndRefusesThemUntilAPortIsOpen()
    {
      var holder = new CoreTests.Holder();
      // Only the configs handed to the holder are used; the instance is not kept.
      new LfuControl(holder);

      // The register handlers switch on the *Addr constants, so each denotation must sit at its address.
      var denotations = new[] { LfuControl.ComPort, LfuControl.MaxVelocity, LfuControl.Position, LfuControl.Offset, LfuControl.MaxPosition,
                                LfuControl.MinPosition, LfuControl.RampAcceleration, LfuControl.RampDeceleration, LfuControl.LfuStatus };
      var addresses = new[] { LfuControl.ComPortAddr, LfuControl.MaxVelocityAddr, LfuControl.PositionAddr, LfuControl.OffsetAddr, LfuControl.MaxPositionAddr,
                              LfuControl.MinPositionAddr, LfuControl.RampAccelerationAddr, LfuControl.RampDecelerationAddr, LfuControl.LfuStatusAddr };
      Assert.Equal(denotations.Length, holder.configs.Count);
      for (int i = 0; i < denotations.Length; i++)
      {
        // Indexing the holder's list by address works only while configs arrive in address order
        // from zero, and this assertion checks exactly that.
        Assert.Equal(addresses[i], holder.configs[addresses[i]].address);
        Assert.True(holder.configs[addresses[i]].matches(denotations[i]), denotations[i]);
      }
      // The Offset register carries these fields, in this order, ending with the spare x.
      Assert.Equal(new[] { "Offset [mm]", "Initialized", "Invert", "Calibrate", "x" }, holder.configs[LfuControl.OffsetAddr].fieldnames);

      // Without a serial port the port number reads 0 and every other register is refused.
      Assert.Equal(0ul, new Register(holder.configs[LfuControl.ComPortAddr]).read().rawValue);
      // Reads and writes fail alike, with the same message.
      Assert.Equal("Not connected!", Assert.Throws<Exception>(() => new Register(holder.configs[LfuControl.PositionAddr]).read()).Message);
      Assert.Equal("Not connected!", Assert.Throws<Exception>(() => new Register(holder.configs[LfuControl.OffsetAddr]).write()).Message);
    }
  }
}
