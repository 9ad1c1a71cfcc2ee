/*
 * Runs the login service end to end against files in the test output folder: each test first lays
 * out its own account, server, code and client-pack files with Files, then drives one
 * DelphiLauncherCoreService through login, register, password change, redeem, logout, file checks,
 * launch, saved accounts and the integrity scan. The asserts check both the result and the exact
 * message text the service returns, and several tests also read back files the service writes.
 */
using XiaoYaoYouLauncher.Models;
using XiaoYaoYouLauncher.Services;

namespace XiaoYaoYouLauncher.Tests;

/// <summary>
/// The service jobs through stubs/lgcore, which the test build compiles beside the tests as
/// lgcore.dll. One class, so that the tests use its folder one at a time.
/// </summary>
public class CoreServiceTests
{
    private static readonly string Base = AppContext.BaseDirectory;
    private static readonly string Game = Path.Combine(Base, "game");
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets fresh settings whose
    /// InstallPath is the game folder the service treats as the installed client.
    /// </summary>
    private readonly LauncherSettings _settings = new() { InstallPath = Game };

    /// <summary>
    /// Wipes everything an earlier test may have left, including files the service itself writes,
    /// then recreates an empty game folder. Each given path is relative to the base folder, and its
    /// parent folders are created first.
    /// </summary>
    private static void Files(params (string Path, string Text)[] files)
    {
        foreach (var dir in new[] { "server", "game" })
        {
            if (Directory.Exists(Path.Combine(Base, dir)))
            {
                Directory.Delete(Path.Combine(Base, dir), true);
            }
        }
        // File.Delete does not throw when the file is absent, so a first run needs no existence
        // check here.
        File.Delete(Path.Combine(Base, "saved.txt"));
        File.Delete(Path.Combine(Base, "launches.txt"));
        Directory.CreateDirectory(Game);
        foreach (var (path, text) in files)
        {
            var full = Path.Combine(Base, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full)!);
            File.WriteAllText(full, text);
        }
    }

    private static string Read(string path) => File.ReadAllText(Path.Combine(Base, path));

    [Fact]
    public void LoginChecksPasswordAndLoadsServers()
    {
        // The blank-named server line is skipped, so ids are numbered only over the kept lines:
        // the two real servers become srv1 and srv2.
        Files(("server/accounts.txt", "hero|pw|0\n"), ("server/servers.txt", "蓬莱仙阁|0\n |0\n昆仑玉虚|1\n"));
        using var core = new DelphiLauncherCoreService();

        Assert.False(core.Login("hero", "bad", _settings, out var message));
        Assert.Equal("账号或密码错误", message);
        // Launching is refused before any successful login, even just after a failed one.
        Assert.False(core.LaunchGame("srv1", "hero", _settings, out message));
        Assert.Equal("请先登录", message);

        Assert.True(core.Login("hero", "pw", _settings, out message));
        Assert.Equal("登录成功", message);
        var servers = core.GetServers();
        Assert.Equal(["srv1", "srv2"], servers.Select(s => s.Id));
        Assert.Equal(["蓬莱仙阁", "昆仑玉虚"], servers.Select(s => s.ServerName));
        // Status 0 and status 1 map to different tags, and only the first server comes back
        // selected.
        Assert.Equal(["流畅", "维护"], servers.Select(s => s.StatusTag));
        Assert.Equal([true, false], servers.Select(s => s.IsSelected));
    }

    [Fact]
    public void RegisterUsesCodeOnceAndRefusesTakenAccount()
    {
        Files(("server/accounts.txt", "hero|pw|0\n"), ("server/codes.txt", "CODE1\nCODE2\n"));
        using var core = new DelphiLauncherCoreService();

        Assert.True(core.Register("newbie", "pw1", "CODE1", out var message));
        Assert.Equal("注册成功", message);
        // A registration code is spent on first use, so the same code fails for a second account.
        Assert.False(core.Register("other", "pw2", "CODE1", out message));
        Assert.Equal("注册 CDKey 无效", message);
        // A taken account name is refused even with an unused code.
        Assert.False(core.Register("hero", "pw3", "CODE2", out message));
        Assert.Equal("账号已存在", message);
        Assert.True(core.Login("newbie", "pw1", _settings, out _));
    }

    [Fact]
    public void ChangePasswordEndsSessionAndNewPasswordLogsIn()
    {
        Files(("server/accounts.txt", "hero|pw|5\n"), ("server/servers.txt", "蓬莱仙阁|0\n"));
        using var core = new DelphiLauncherCoreService();
        core.Login("hero", "pw", _settings, out _);

        Assert.False(core.ChangePassword("wrong", "pw2", out var message));
        Assert.Equal("原密码错误", message);
        Assert.True(core.ChangePassword("pw", "pw2", out message));
        Assert.Equal("密码已修改，请重新登录", message);

        Assert.False(core.LaunchGame("srv1", "hero", _settings, out message));
        Assert.Equal("请先登录", message);
        // After the change only the new password logs in, and the points stored with the account,
        // 5 here, are kept.
        Assert.False(core.Login("hero", "pw", _settings, out _));
        Assert.True(core.Login("hero", "pw2", _settings, out _));
        Assert.True(core.QueryPoints("hero", out var points, out _));
        Assert.Equal(5, points);
    }

    [Fact]
    public void RedeemAddsKeyPointsOnce()
    {
        Files(("server/accounts.txt", "hero|pw|10\n"), ("server/cdkeys.txt", "K100|100\n"));
        using var core = new DelphiLauncherCoreService();
        core.Login("hero", "pw", _settings, out _);

        Assert.True(core.Redeem("hero", "K100", out var balance, out var message));
        // Redeeming adds the key's value to the balance: 10 + 100 = 110.
        Assert.Equal(110, balance);
        Assert.Equal("充值成功，余额 110", message);
        Assert.False(core.Redeem("hero", "K100", out _, out message));
        Assert.Equal("充值 CDKey 无效", message);

        Assert.True(core.QueryPoints("hero", out var points, out _));
        Assert.Equal(110, points);
    }

    [Fact]
    public void LogoutEndsSession()
    {
        Files(("server/accounts.txt", "hero|pw|10\n"), ("server/servers.txt", "蓬莱仙阁|0\n"));
        using var core = new DelphiLauncherCoreService();
        core.Login("hero", "pw", _settings, out _);

        Assert.True(core.Logout());

        // After logout, queries report an expired session rather than a wrong account.
        Assert.False(core.QueryPoints("hero", out _, out var message));
        Assert.Equal("登录已失效，请重新登录", message);
        Assert.False(core.LaunchGame("srv1", "hero", _settings, out message));
        Assert.Equal("请先登录", message);
    }

    [Fact]
    public void FilesGoFromGameToUpdateToReady()
    {
        Files(("server/pack/xyy.exe", "v2"), ("server/pack/data/map.pak", "map"));
        using var core = new DelphiLauncherCoreService();

        // With an empty game folder the pack state is "game", meaning the whole client is needed.
        Assert.Equal("game", core.QueryPack(_settings, out _));

        File.WriteAllText(Path.Combine(Game, "xyy.exe"), "v1");
        Directory.CreateDirectory(Path.Combine(Game, "data"));
        File.WriteAllText(Path.Combine(Game, "data", "map.pak"), "map");
        // The local xyy.exe differs from the pack while map.pak matches, so exactly one file is
        // counted as needing an update.
        Assert.Equal("update", core.QueryPack(_settings, out var message));
        Assert.Equal("1 个文件需要更新", message);
        Assert.False(core.CheckFiles(_settings, out message));
        Assert.Equal("1 个文件需要更新", message);

        Assert.True(core.DownloadFiles(_settings, out _));
        Assert.Equal("v2", File.ReadAllText(Path.Combine(Game, "xyy.exe")));
        // After the download the contents match the pack, and both QueryPack and CheckFiles report
        // the client as current.
        Assert.Equal("ready", core.QueryPack(_settings, out _));
        Assert.True(core.CheckFiles(_settings, out message));
        Assert.Equal("客户端已是最新版本", message);
    }

    [Fact]
    public void LaunchStartsOnceOnChosenServer()
    {
        Files(("server/accounts.txt", "hero|pw|0\n"), ("server/servers.txt", "蓬莱仙阁|0\n昆仑玉虚|1\n"), ("server/pack/xyy.exe", "v2"), ("game/xyy.exe", "v2"));
        using var core = new DelphiLauncherCoreService();
        // Without a login the launch fails before the server list is consulted.
        Assert.False(core.LaunchGame("srv1", "hero", _settings, out _));
        core.Login("hero", "pw", _settings, out _);

        Assert.False(core.LaunchGame("srv2", "hero", _settings, out var message));
        Assert.Equal("该区服维护中", message);
        // A refused launch on a server under maintenance leaves no launch record behind.
        Assert.False(File.Exists(Path.Combine(Base, "launches.txt")));

        Assert.True(core.LaunchGame("srv1", "hero", _settings, out message));
        Assert.Equal("游戏已启动", message);
        // An unknown id still launches, and the record shows it used the first server, so both
        // lines are identical.
        Assert.True(core.LaunchGame("s9", "hero", _settings, out _));
        Assert.Equal($"hero|蓬莱仙阁|{Game}\nhero|蓬莱仙阁|{Game}\n", Read("launches.txt"));
    }

    [Fact]
    public void SavedAccountsKeepPasswordsOnlyWhenRemembered()
    {
        // Called with no files, this still clears any saved.txt left by earlier tests, so
        // LoadAccount starts with nothing.
        Files();
        using var core = new DelphiLauncherCoreService();

        Assert.False(core.LoadAccount(out _, out _));
        Assert.True(core.SaveAccount("alpha", "p1", remember: true));
        Assert.True(core.SaveAccount("beta", "p2", remember: false));
        // Accounts are listed most recently saved first.
        Assert.Equal(["beta", "alpha"], core.ListAccounts());
        Assert.Equal("p1", core.AccountPassword("alpha"));
        // An account saved without remember keeps its name but returns an empty password.
        Assert.Equal("", core.AccountPassword("beta"));

        core.DeleteAccount("beta");
        Assert.Equal(["alpha"], core.ListAccounts());
        // With beta deleted, LoadAccount returns the remaining account together with its
        // remembered password.
        Assert.True(core.LoadAccount(out var account, out var password));
        Assert.Equal(("alpha", "p1"), (account, password));
    }

    [Fact]
    public void IntegrityScanEmitsTextPartOnly()
    {
        Files(("server/accounts.txt", "hero|pw|0\n"), ("server/pack/xyy.exe", "v2"));
        using var core = new DelphiLauncherCoreService();
        core.Login("hero", "pw", _settings, out _);
        var shown = new List<string>();
        // Every message the scan emits is collected in order, so the assert also shows that
        // exactly one was emitted.
        core.StatusMessageEmitted += shown.Add;

        core.TriggerIntegrityScan();

        Assert.Equal(["本机还没有客户端，需要下载 1 个文件"], shown);
    }
}
