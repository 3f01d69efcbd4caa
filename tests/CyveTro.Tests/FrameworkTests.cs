using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using JalveTia.C;
using JalveTia.Classes;
using Lorvedor.PluginFramework;
using Lorvedor.PluginFramework.Enums;
using Lorvedor.PluginFramework.Modules;
using Xunit;

namespace CyveTro.Tests
{
  // No IModuleHost can be had under Mono (its closeModule names Module, a UserControl), so module
  // settings are made with no host, which HistogramViewSettings only keeps.
  // RegisterAccessSettings and RegisterControlVariableSettings read the host's camera API in their
  // constructors, and DeviceEthConfigSettings is nested in a UserControl: none of them loads here.
  public class FrameworkTests
  {
    // A plugin saves each module's getPersistentDic() and hands it back to the module it opens
    // again, which passes it to its settings' init; the typeName tells which module it was.
    [Fact]
    public void ModuleSettingsReopenFromTheirSavedDictionary()
    {
      var saved = new HistogramViewSettings(null, "HistogramView").getPersistentDic();
      var reopened = new HistogramViewSettings(null, "HistogramView");
      reopened.init(saved);
      Assert.Equal(saved, reopened.getPersistentDic());
      Assert.Equal("HistogramView", Assert.Single(saved).Value);
    }

    // Menu.xaml's handlers parse each item's Tag as the name of a member (Enum.Parse on the UI
    // thread throws for any other text).
    [Fact]
    public void MenuItemTagsNameMembersOfTheEnumTheirHandlerParses()
    {
      var enumOfHandler = new Dictionary<string, Type> {
        { "itemSetFrameMode_Click", typeof(FrameMode) },
        { "itemToggleChannel_Click", typeof(ChannelSelection) },
        { "itemProgramMode_Click", typeof(ProgramMode) },
      };
      var menuXaml = Path.Combine(Path.GetDirectoryName(sourceFile()), "..", "..",
                                  "009_LorvedorPluginFramework", "src", "Modules", "Menu.xaml");
      var items = XDocument.Load(menuXaml).Descendants().Where(e => e.Name.LocalName == "MenuItem").ToList();
      foreach (var handler in enumOfHandler)
      {
        var tags = items.Where(e => (string)e.Attribute("Click") == handler.Key).Select(e => (string)e.Attribute("Tag")).ToList();
        Assert.NotEmpty(tags);
        foreach (var tag in tags)
          Assert.True(Enum.IsDefined(handler.Value, tag ?? ""), handler.Key + ": " + tag);
      }
    }

    static string sourceFile([CallerFilePath] string path = null) => path;
  }
}
