using System;
using System.IO;
using IosSoftwareManager.model;
using Xunit;

public class PramTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public PramTests() { Directory.CreateDirectory(dir); }

    public void Dispose() { Directory.Delete(dir, true); }

    string Ini(string config)
    {
        string path = Path.Combine(dir, Path.GetRandomFileName() + ".ini");
        File.WriteAllText(path, "[config]\r\n" + config + "\r\n");
        return path;
    }

    [Theory]
    [InlineData("100000", "100")]
    [InlineData("-1", "100")]
    [InlineData("fast", "100")]
    [InlineData("99999", "99999")]
    public void MaxBandwidthOutside0To99999OrNotANumberIs100(string value, string expected)
    {
        Assert.Equal(expected, Pram.GetMaxBandwidth(Ini("MaxBandwidth=" + value)));
    }

    [Fact]
    public void UnparsableBooleanIsFalseAndMissingKeyGivesItsDefault()
    {
        string path = Ini("DownloadAnytime=yes");

        Assert.False(Pram.GetDownloadAnytime(path));
        Assert.True(Pram.GetAutoUpdate(path));
        Assert.Equal("100", Pram.GetMaxBandwidth(path));
        Assert.Equal("", Pram.GetStation(path));
    }

    // The DMG folder follows usedifferentpath/dmgfolder in %APSTHOME%\config.ini.
    [Fact]
    public void InitTakesTheDmgFolderFromConfigIniUnderApstHome()
    {
        string dmgFolder = Path.Combine(dir, "dmgs");
        File.WriteAllText(Path.Combine(dir, "config.ini"), "[dmg]\r\nusedifferentpath=True\r\ndmgfolder=" + dmgFolder + "\r\n");
        string apstHome = Environment.GetEnvironmentVariable("APSTHOME");
        Environment.SetEnvironmentVariable("APSTHOME", dir);
        try
        {
            Pram.Init();
        }
        finally
        {
            Environment.SetEnvironmentVariable("APSTHOME", apstHome);
        }

        Assert.Equal(dmgFolder, Pram.DmgPath);
        Assert.True(Directory.Exists(dmgFolder));
    }
}
