/*
 * Tests the settings base class through a sample subclass. Each SampleSettings test calls init
 * with a dictionary of stored values, then drives either the text properties, which read
 * targetVal, or the setting objects, which hold the typed sourceVal. The tests check how values
 * pass between the two sides, which errors are reported, which PropertyChanged events are raised,
 * and the save and load round trip. The last test uses an enum setting on its own, without a
 * settings object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JalveTia.C;
using Lorvedor.Settings;
using ZalneDex;
using Xunit;

namespace CyveTro.Tests
{
  // Declared the way the program's settings classes declare theirs (001 LorvedorTofApiSettings,
  // 009 ModuleSettings subclasses); those can't be created under Mono (WPF-typed data).
  public class SampleSettings : Settings
  {
    /// <summary>
    /// The name passed here comes back as "typeName" in the saved dictionary, as the round-trip
    /// test checks for parent and child.
    /// </summary>
    public SampleSettings() : base("Sample")
    {
      // A validator returns null for a good value and error text otherwise, so "13" is refused
      // even though it parses as a ushort.
      port.setValidation(p => p == "13" ? "unlucky" : null);
      names.setValidation(n => n.StartsWith("r") ? null : "not a register");
    }

    [Persistent] public string Port { get => port.targetVal; set => port.setTarget(value); }
    /// <summary>
    /// The typed ushort source sits behind a string target, and the theory below shows that "70000"
    /// and "abc" are refused before reaching it.
    /// </summary>
    public readonly SettingNumberString<ushort> port = new SettingNumberString<ushort>(10002, 0, 1, ushort.MaxValue, name: nameof(port));

    [Persistent] public bool Enabled { get => enabled.targetVal; set => enabled.setTarget(value, false); }
    public readonly SettingPlain<bool> enabled = new SettingPlain<bool>(true);

    [Persistent] public string Names { get => names.targetVal; set => names.setTarget(value); }
    /// <summary>
    /// The target shows the list as one text with each entry on its own line, joined with
    /// Environment.NewLine.
    /// </summary>
    public readonly SettingListOfStringString names = new SettingListOfStringString(new List<string>());

    private string title_ = "";
    /// <summary>
    /// The revalidate test writes title_ by reflection, so renaming this field breaks that test.
    /// </summary>
    [NotPersistent] public string Title { get => title_; set => setNotPersistent(ref title_, value); }

    /// <summary>
    /// Children are saved under "Children" as a list of dictionaries, each with its own "typeName".
    /// </summary>
    [Nested] public List<SampleSettings> Children { get; } = new List<SampleSettings>();
  }

  public class SettingsTests
  {
    [Fact]
    public void ChangedSettingsSaveAndLoadIntoNewObject()
    {
      var settings = new SampleSettings();
      // Only "Port" is given, so 8080 comes from the dictionary and every other setting keeps its
      // default.
      settings.init(new Dictionary<string, object> { { "Port", "8080" } });
      var child = new SampleSettings();
      child.init(new Dictionary<string, object>());
      child.Port = "9000";
      settings.Children.Add(child);
      var changed = new List<string>();
      settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
      // Writing the source directly still raises PropertyChanged under the property name
      // "Enabled".
      settings.enabled.sourceVal = false;
      Assert.Contains("Enabled", changed);

      // A random temp name keeps runs apart, and the finally block removes the file even if an
      // assert fails.
      var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bltset");
      try
      {
        Settings.save(settings.getPersistentDic(), path);
        var dic = Settings.load(path);
        Assert.Equal("Sample", dic["typeName"]);
        var loaded = new SampleSettings();
        loaded.init(dic);
        Assert.Equal((ushort)8080, loaded.port.sourceVal);
        Assert.False(loaded.Enabled);
        var children = Settings.tryGetSetting("Children", dic, new List<Dictionary<string, object>>());
        Assert.Equal("9000", Assert.Single(children)["Port"]);
        Assert.Equal("Sample", children[0]["typeName"]);

        // a file holding a type that save never writes (not plain data) loads as no settings
        Settings.save(new Dictionary<string, object> { { "typeName", new Exception("Sample") } }, path);
        // A saved value that is not plain data makes load return an empty dictionary rather than
        // fail.
        Assert.Empty(Settings.load(path));
      }
      finally
      {
        File.Delete(path);
      }
      // With the file deleted, load also returns an empty dictionary.
      Assert.Empty(Settings.load(path));
    }

    [Theory]
    [InlineData("13")]     // the setting's validation
    [InlineData("70000")]  // out of range
    [InlineData("abc")]    // not a number
    public void InvalidValueIsReportedAndNotWrittenToSource(string value)
    {
      var settings = new SampleSettings();
      settings.init(new Dictionary<string, object> { { "Port", "8080" } });
      // The bad text stays in the target for display, while the source keeps 8080, and the valid
      // "8081" that follows clears every error.
      settings.Port = value;
      Assert.True(settings.hasError("Port"));
      Assert.NotEmpty(settings.GetErrors("Port"));
      Assert.Equal(value, settings.Port);
      Assert.NotEqual(value, settings.port.sourceVal.ToString());
      settings.Port = "8081";
      Assert.False(settings.HasErrors);
    }

    [Fact]
    public void ListAddsToSourceAndValidatesEachLine()
    {
      var settings = new SampleSettings();
      settings.init(new Dictionary<string, object>());
      settings.names.addToSource("r1");
      settings.names.addToSource("r2");
      Assert.Equal("r1" + Environment.NewLine + "r2", settings.Names);
      // Only the line "x" fails, so the source keeps the valid "r1" rather than rejecting the
      // whole list.
      settings.Names = "r1" + Environment.NewLine + "x";
      Assert.True(settings.hasError("Names"));
      Assert.Equal(new[] { "r1" }, settings.names.sourceVal);
    }

    [Fact]
    public void MissingKeyTakesItsDefault()
    {
      var settings = new SampleSettings();
      // The default is changed before init, so the empty dictionary leaves port at 440 instead of
      // 10002.
      settings.port.changeDefaultValue(440);
      settings.init(new Dictionary<string, object>());
      Assert.Equal((ushort)440, settings.port.sourceVal);
      Assert.Equal("440", settings.Port);
      Assert.True(settings.Enabled);
    }

    [Fact]
    public void RevalidatingANotPersistentValueAnnouncesItsChange()
    {
      // LorvedorTofApi revalidates "ConnectionState" and "RegisterConfigs" so that views and register rows follow
      var settings = new SampleSettings();
      settings.init(new Dictionary<string, object>());
      var changed = new List<string>();
      settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
      var hooked = new System.Threading.ManualResetEventSlim();
      // The hook is waited on with a 5000 ms timeout rather than checked right after revalidate.
      settings.hookSettingChanged((key, value) => { if (key == "Title" && value as string == "t") hooked.Set(); });
      // changed behind the property's back, as LorvedorTofApi changes its connection state
      typeof(SampleSettings).GetField("title_", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(settings, "t");
      // revalidate raises exactly one PropertyChanged, for "Title", even though the value changed
      // without the setter.
      settings.revalidate("Title");
      Assert.Equal(new[] { "Title" }, changed);
      Assert.True(hooked.Wait(5000));
    }

    [Fact]
    public void EnumSettingTakesAndGivesTheTextOfEnumToString()
    {
      // CyveTro writes the interface type as enumToString(); LorvedorTofApiSettings validates it against that text
      var setting = new SettingEnumString<InterfaceType>(InterfaceType.Ethernet, InterfaceType.None);
      // The target text must match enumToString, not the enum's plain name, for the source to take
      // the value.
      setting.setTarget(InterfaceType.Bltstream.enumToString());
      Assert.Equal(InterfaceType.Bltstream, setting.sourceVal);
      setting.sourceVal = InterfaceType.Usb;
      Assert.Equal(InterfaceType.Usb.enumToString(), setting.targetVal);
    }
  }
}
