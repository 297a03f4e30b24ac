using System;
using System.Collections.Generic;
using System.IO;
using IosSoftwareManager.model;
using Xunit;

public class IniFileTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public IniFileTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    [Fact]
    public void WritingCreatesTheFileAndValuesReadBack()
    {
        string path = Path.Combine(dir, "ios_order.ini");
        IniFile ini = new IniFile(path);

        ini.WriteValue("downloadorder", "1", "iPhone10,1");
        ini.WriteValue("iPhone10,1", "status", 30);
        ini.WriteValue("iPhone10,1", "size", 6000000000L);

        Assert.True(File.Exists(path));
        Assert.Equal("iPhone10,1", ini.GetString("downloadorder", "1", ""));
        Assert.Equal("No", ini.GetString("checkbox", "iPhone10,1", "No"));
        Assert.Equal(30, ini.GetInt64("iPhone10,1", "status", 0));
        Assert.Equal(6000000000L, ini.GetInt64("iPhone10,1", "size", 0));
        Assert.Equal(7, ini.GetInt64("iPhone10,1", "md5", 7));
    }

    [Fact]
    public void ReadsKeysAndSectionsOfAnExistingFileAndDeletesKeys()
    {
        string path = Path.Combine(dir, "ipsw.ini");
        File.WriteAllText(path, "[ipsw]\r\niPhone10,1=a.ipsw\r\niPad7,5=b.ipsw\r\n[checkbox]\r\niPhone10,1=Yes\r\n");
        IniFile ini = new IniFile(path);

        Assert.Equal(new[] { "iPhone10,1", "iPad7,5" }, ini.GetKeyNames("ipsw"));
        Assert.Empty(ini.GetKeyNames("dmg"));
        Assert.Equal(new[] { new KeyValuePair<string, string>("iPhone10,1", "a.ipsw"), new KeyValuePair<string, string>("iPad7,5", "b.ipsw") },
            ini.GetSectionValuesAsList("ipsw"));
        Assert.Equal("Yes", ini.GetSectionValues("checkbox")["iPhone10,1"]);

        ini.DeleteKey("ipsw", "iPhone10,1");
        Assert.Equal(new[] { "iPad7,5" }, ini.GetKeyNames("ipsw"));
        Assert.Equal("", ini.GetString("ipsw", "iPhone10,1", ""));
    }
}
