/*
 * Round-trips launcher settings, the remember and auto-login flags, the last account and the last
 * server through LoaderIni's file. Each test deletes the file first, so every test starts with no
 * file or with lines it writes itself.
 */
using XiaoYaoYouLauncher.Models;
using XiaoYaoYouLauncher.Services;

namespace XiaoYaoYouLauncher.Tests;

public class LoaderIniTests
{
    /// <summary>
    /// xUnit constructs the class anew for every test, so this deletion runs before each one.
    /// </summary>
    public LoaderIniTests()
    {
        File.Delete(LoaderIni.FilePath);
    }

    [Fact]
    public void SaveThenLoadGivesBackSettingsFlagsAccountAndServer()
    {
        var saved = new LauncherSettings
        {
            InstallPath = "D:/Games/XYY",
            WindowMode = "窗口化运行",
            Resolution = "2560 × 1440 (2K QHD)",
            LaunchArgs = "-dx11 -highpriority -lang=zh-TW",
            UiLanguage = "繁体中文（台湾 / 港澳）",
            MinimizeToTrayOnLaunch = true,
            MuteLauncherAudio = true
        };
        // Arguments follow Load's out order: remember false, auto-login true, then the account and
        // the server.
        LoaderIni.Save(saved, false, true, "hero", "蓬莱仙阁");

        // saved leaves both flags at their defaults, so the false asserts below show that Save
        // wrote them and Load replaced these true values.
        var loaded = new LauncherSettings { EnableDynamicBackdrop = true, AutoCheckLauncherUpdate = true };
        LoaderIni.Load(loaded, out var remember, out var autoLogin, out var account, out var server);

        Assert.Equal(
            (saved.InstallPath, saved.WindowMode, saved.Resolution, saved.LaunchArgs, saved.UiLanguage),
            (loaded.InstallPath, loaded.WindowMode, loaded.Resolution, loaded.LaunchArgs, loaded.UiLanguage));
        Assert.True(loaded.MinimizeToTrayOnLaunch);
        Assert.True(loaded.MuteLauncherAudio);
        Assert.False(loaded.EnableDynamicBackdrop);
        Assert.False(loaded.AutoCheckLauncherUpdate);
        Assert.False(remember);
        Assert.True(autoLogin);
        Assert.Equal("hero", account);
        Assert.Equal("蓬莱仙阁", server);
    }

    [Fact]
    public void SaveKeepsUnknownKeysAndSections()
    {
        // Holds a section and keys that LoaderIni does not manage; Save has to rewrite its own
        // keys without dropping these.
        File.WriteAllLines(LoaderIni.FilePath, ["[Window]", "Left=10", "", "[Config]", "Volume=70", "[Patch]", "Version=9.5"]);

        LoaderIni.Save(new LauncherSettings(), true, false, "hero", "蓬莱仙阁");

        var text = File.ReadAllText(LoaderIni.FilePath);
        Assert.Contains("[Window]", text);
        Assert.Contains("Left=10", text);
        Assert.Contains("Volume=70", text);
        Assert.Contains("[Patch]", text);
        Assert.Contains("Version=9.5", text);
        Assert.Contains("LastAccount=hero", text);
    }

    [Fact]
    public void BlankServerLeavesStoredServer()
    {
        LoaderIni.Save(new LauncherSettings(), true, false, "hero", "蓬莱仙阁");
        // A whitespace-only server name is not written over the stored one.
        LoaderIni.Save(new LauncherSettings(), true, false, "hero", " ");

        LoaderIni.Load(new LauncherSettings(), out _, out _, out _, out var server);

        Assert.Equal("蓬莱仙阁", server);
    }

    [Fact]
    public void MissingKeyKeepsCurrentValueAndOnlyPlainTrueReadsTrue()
    {
        // There is no InstallPath key, and an empty Resolution value is given; the boolean values
        // differ only in spelling.
        File.WriteAllLines(LoaderIni.FilePath, ["[Config]", "Resolution=", "MinimizeToTray=TRUE", "MuteAudio=yes", "DynamicBackdrop=True"]);
        var settings = new LauncherSettings { InstallPath = "C:/XYY", MinimizeToTrayOnLaunch = true, MuteLauncherAudio = true };

        LoaderIni.Load(settings, out var remember, out var autoLogin, out _, out _);

        Assert.Equal("C:/XYY", settings.InstallPath);
        Assert.Equal("1920 × 1080 (FHD)", settings.Resolution);
        // Only the exact spelling True reads as true; TRUE and yes both read as false.
        Assert.False(settings.MinimizeToTrayOnLaunch);
        Assert.False(settings.MuteLauncherAudio);
        Assert.True(settings.EnableDynamicBackdrop);
        // With no keys for them in the file, remember comes back true and auto-login false.
        Assert.True(remember);
        Assert.False(autoLogin);
    }
}
