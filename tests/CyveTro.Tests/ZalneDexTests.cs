using Xunit;
using ZalneDex;

namespace CyveTro.Tests
{
  public class ZalneDexTests
  {
    [Fact]
    public void SerialNumberSplitsIntoPonAndSequentialNumberAndWrongTextIsRefused()
    {
      Assert.Equal("150-2032-1", "150-2032-1-000042".toPon());
      Assert.Equal(42, "150-2032-1-000042".toSequentialNr());
      Assert.Equal("150-2032-1-000042", Extensions.toSerialNumber("150-2032-1", 42));
      Assert.True("00:1a:2B:3c:4d:5e".isMacAddr());
      Assert.True("v1.12.3".isVersion());

      Assert.Null("150-2032-000042".toPon());
      Assert.Equal(-1, "150-2032-1-42".toSequentialNr());
      Assert.Null(Extensions.toSerialNumber("150-2032-1", 1000000));
      Assert.False("00:1a:2B:3c:4d".isMacAddr());
      Assert.False("1.2".isVersion());
    }

    [Fact]
    public void ShortNumberTextKeepsTheMagnitude()
    {
      // The pixel difference in a view's hover text: five integer digits no longer fit the
      // width, so the exponent form is kept whole instead of being cut to "1.23".
      Assert.Equal(12350.0, double.Parse(12345.0.toStr()));
      Assert.Equal(3.14, double.Parse(3.14159.toStr()));
    }
  }
}
