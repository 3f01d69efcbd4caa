using System.Collections.Generic;
using System.IO;
using Lorvedor.Settings;
using Xunit;

namespace CyveTro.Tests
{
  public class SettingsFileTests
  {
    [Fact]
    public void SavedDictionaryLoadsBackAndMissingFileGivesEmpty()
    {
      var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".bltset");
      var dic = new Dictionary<string, object> { { "typeName", "CyveTro" }, { "connectAtStartup", true }, { "port", 10001 } };
      try
      {
        Settings.save(dic, path);
        var loaded = Settings.load(path);
        Assert.Equal(dic.Count, loaded.Count);
        foreach (var kv in dic)
          Assert.Equal(kv.Value, loaded[kv.Key]);
      }
      finally
      {
        File.Delete(path);
      }
      Assert.Empty(Settings.load(path));
    }
  }
}
