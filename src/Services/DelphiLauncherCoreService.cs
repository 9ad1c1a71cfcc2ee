/*
 * Wraps a native launcher library behind the launcher service interface, turning each call into a
 * bool or string result plus a user-facing message. Every native call gets caller-allocated text
 * buffers and their capacities, and 1 is the only return value treated as success. Login stores a
 * session token in `_token` and replaces the server list from the library. LaunchGame,
 * ChangePassword and QueryPoints then reuse that token. Password change and Logout clear it.
 * Download, CDN and ping members of the interface are stubs or status messages only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using XiaoYaoYouLauncher.Models;

namespace XiaoYaoYouLauncher.Services;

/// <summary>调用 Delphi lgcore.dll。</summary>
public sealed class DelphiLauncherCoreService : ILauncherCoreService, IDisposable
{
    /// <summary>
    /// Every import below resolves against this name, and DllPresent checks for the same file name
    /// in the application base directory.
    /// </summary>
    private const string Dll = "lgcore.dll";

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Init(string installDir);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall)]
    private static extern void XYY_Shutdown();

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Login(string acc, string pwd, System.Text.StringBuilder token, int tokenCap,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_ServerList(string token, System.Text.StringBuilder text, int textCap,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Register(string acc, string pwd, string code,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Launch(string token, string account, string server, string gameRoot,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_CheckFiles(string gameRoot, System.Text.StringBuilder msg, int msgCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Download(string gameRoot, System.Text.StringBuilder msg, int msgCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Logout(string token);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_ChangePwd(string token, string oldPwd, string newPwd,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_Redeem(string acc, string cdkey,
        System.Text.StringBuilder err, int errCap, out int balance);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_QueryPoints(string acc, string token, out int points,
        System.Text.StringBuilder err, int errCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_LoadAccount(System.Text.StringBuilder acc, int accCap,
        System.Text.StringBuilder pwd, int pwdCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_SaveAccount(string acc, string pwd, int remember);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_ListAccounts(System.Text.StringBuilder text, int textCap);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_DeleteAccount(string acc);

    [DllImport(Dll, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    private static extern int XYY_AccountPassword(string acc, System.Text.StringBuilder pwd, int pwdCap);

    public event Action<double, double, string, string>? DownloadProgressChanged;
    public event Action<string>? StatusMessageEmitted;

    /// <summary>
    /// Only the file's existence next to the executable is checked, so most public methods return a
    /// failure message early instead of letting an import throw when the file is absent.
    /// </summary>
    public static bool DllPresent =>
        File.Exists(Path.Combine(AppContext.BaseDirectory, Dll));

    /// <summary>
    /// Starts with one placeholder node so the UI has something to show before login. LoadServers
    /// replaces it only when the native server-list call succeeds.
    /// </summary>
    private readonly List<ServerNode> _servers = [];
    /// <summary>
    /// Empty means logged out. It is set only by a successful Login and cleared by a failed Login,
    /// a successful password change or Logout.
    /// </summary>
    private string _token = "";

    public DelphiLauncherCoreService()
    {
        _servers.Add(new ServerNode
        {
            Id = "s0",
            RegionName = "未登录",
            ServerName = "请先登录",
            PillName = "未连接",
            LatencyMs = 0,
            StatusTag = "待登录",
            IsSelected = true
        });
    }

    /// <summary>
    /// Returns the live list, so a caller holding it sees the server entries change after a
    /// successful login.
    /// </summary>
    public IReadOnlyList<ServerNode> GetServers() => _servers;
    public IReadOnlyList<DownloadTaskItem> GetDownloadTasks() => [];
    public IReadOnlyList<VerifyFileItem> GetVerifyFiles() => [];
    public IReadOnlyList<CdnNodeItem> GetCdnNodes() => [];
    public void StartOrResumeDownload() => StatusMessageEmitted?.Invoke("资源更新在进入游戏前由校验完成");
    public void PauseDownload() { }

    public void TriggerIntegrityScan()
    {
        if (!DllPresent) { StatusMessageEmitted?.Invoke("未找到 lgcore.dll"); return; }
        var msg = new System.Text.StringBuilder(512);
        // The game root is passed as empty here and the return code is ignored. Only the text
        // after the first '|' is emitted, via PackMessage.
        XYY_CheckFiles("", msg, msg.Capacity);
        StatusMessageEmitted?.Invoke(PackMessage(msg.ToString()));
    }

    public void TriggerRepairMismatchFiles() => TriggerIntegrityScan();

    public void PingAllServers() => StatusMessageEmitted?.Invoke("区服列表来自登录服务器");

    public void PingAllCdnNodes() { }

    public void SelectCdnNode(string nodeId) { }

    /// <summary>
    /// Launch is attempted only after a successful login, and message ends up holding whichever
    /// step's result came last.
    /// </summary>
    public bool LoginAndLaunchGame(string serverId, string account, string password, LauncherSettings settings, out string message)
    {
        if (!Login(account, password, settings, out message))
            return false;
        return LaunchGame(serverId, account, settings, out message);
    }

    public bool Login(string account, string password, LauncherSettings settings, out string message)
    {
        message = "";
        if (!DllPresent) { message = "未找到 lgcore.dll，请先运行 build.bat"; return false; }
        // The library is initialized with the current install path before each login attempt, and
        // its return value is not checked.
        XYY_Init(settings.InstallPath ?? "");
        var token = new System.Text.StringBuilder(512);
        var err = new System.Text.StringBuilder(512);
        // Null account or password is sent as an empty string. Each buffer's capacity is passed
        // alongside it as the size the native side is given to write into.
        int r = XYY_Login(account ?? "", password ?? "", token, token.Capacity, err, err.Capacity);
        if (r != 1)
        {
            // Native error text is preferred, and the generic failure text is used only when the
            // error buffer came back empty.
            message = err.Length > 0 ? err.ToString() : "登录失败";
            _token = "";
            return false;
        }
        _token = token.ToString();
        // Server-list failure does not fail the login. LoadServers only emits a status message and
        // leaves the previous list in place.
        LoadServers(_token);
        message = "登录成功";
        return true;
    }

    public bool LaunchGame(string serverId, string account, LauncherSettings settings, out string message)
    {
        message = "";
        if (string.IsNullOrEmpty(_token)) { message = "请先登录"; return false; }
        // An unknown server id falls back to the first entry. For example, "srv9" with three
        // loaded servers launches "srv1".
        var srv = _servers.FirstOrDefault(s => s.Id == serverId) ?? _servers.FirstOrDefault();
        var serverName = srv?.ServerName ?? "";
        // The placeholder name means no server list was ever loaded, so launching is refused even
        // though a token exists.
        if (string.IsNullOrWhiteSpace(serverName) || serverName == "请先登录")
        { message = "没有可用区服"; return false; }
        var err = new System.Text.StringBuilder(512);
        int r = XYY_Launch(_token, account ?? "", serverName, settings.InstallPath ?? "", err, err.Capacity);
        if (r != 1) { message = err.Length > 0 ? err.ToString() : "启动游戏失败"; return false; }
        message = "游戏已启动";
        return true;
    }

    public bool ChangePassword(string oldPassword, string newPassword, out string message)
    {
        message = "";
        var err = new System.Text.StringBuilder(512);
        int r = XYY_ChangePwd(_token, oldPassword ?? "", newPassword ?? "", err, err.Capacity);
        if (r != 1)
        { message = err.Length > 0 ? err.ToString() : "修改密码失败"; return false; }
        message = "密码已修改，请重新登录";
        // The token is dropped after a successful change, so LaunchGame refuses with a login
        // prompt until Login runs again.
        _token = "";
        return true;
    }

    public bool Redeem(string account, string cdkey, out int balance, out string message)
    {
        balance = 0;
        message = "";
        var err = new System.Text.StringBuilder(512);
        // balance is pre-set to 0, then filled by the native out parameter. The success message
        // shows that value, e.g. a returned 150 gives text ending in "150".
        int r = XYY_Redeem(account ?? "", cdkey ?? "", err, err.Capacity, out balance);
        if (r != 1)
        { message = err.Length > 0 ? err.ToString() : "充值失败"; return false; }
        message = "充值成功，余额 " + balance;
        return true;
    }

    public bool QueryPoints(string account, out int points, out string message)
    {
        points = 0;
        message = "";
        var err = new System.Text.StringBuilder(512);
        // Unlike Redeem, this call sends the current session token together with the account.
        int r = XYY_QueryPoints(account ?? "", _token, out points, err, err.Capacity);
        if (r != 1)
        { message = err.Length > 0 ? err.ToString() : "查询余额失败"; return false; }
        return true;
    }

    public bool Logout()
    {
        // The native logout runs only with a token and the library file present. The local token
        // is cleared and true is returned in every case.
        if (!string.IsNullOrEmpty(_token) && DllPresent)
            XYY_Logout(_token);
        _token = "";
        return true;
    }

    public bool CheckFiles(LauncherSettings settings, out string message)
    {
        message = "";
        if (!DllPresent) { message = "未找到 lgcore.dll"; return false; }
        var msg = new System.Text.StringBuilder(1024);
        int r = XYY_CheckFiles(settings.InstallPath ?? "", msg, msg.Capacity);
        message = PackMessage(msg.ToString());
        return r == 1;
    }

    /// <summary>返回：ready 无需更新 | game 需完整下载 | update 可增量更新</summary>
    public string QueryPack(LauncherSettings settings, out string message)
    {
        message = "";
        if (!DllPresent) { message = "未找到 lgcore.dll"; return "ready"; }
        var msg = new System.Text.StringBuilder(1024);
        XYY_CheckFiles(settings.InstallPath ?? "", msg, msg.Capacity);
        string raw = msg.ToString();
        int bar = raw.IndexOf('|');
        if (bar < 0) { message = raw; return "ready"; }
        var pack = raw[..bar];
        message = raw[(bar + 1)..];
        return pack is "game" or "update" ? pack : "ready";
    }

    private static string PackMessage(string raw)
    {
        int bar = raw.IndexOf('|');
        return bar >= 0 ? raw[(bar + 1)..] : raw;
    }

    public bool DownloadFiles(LauncherSettings settings, out string message)
    {
        message = "";
        if (!DllPresent) { message = "未找到 lgcore.dll"; return false; }
        var msg = new System.Text.StringBuilder(1024);
        bool ok = XYY_Download(settings.InstallPath ?? "", msg, msg.Capacity) == 1;
        message = msg.ToString();
        return ok;
    }

    public bool LoadAccount(out string account, out string password)
    {
        account = "";
        password = "";
        if (!DllPresent) return false;
        var acc = new System.Text.StringBuilder(128);
        var pwd = new System.Text.StringBuilder(128);
        if (XYY_LoadAccount(acc, acc.Capacity, pwd, pwd.Capacity) != 1) return false;
        account = acc.ToString();
        password = pwd.ToString();
        // Success also requires a non-empty account, so a native 1 with an empty account buffer
        // still reports false.
        return account.Length > 0;
    }

    public bool SaveAccount(string account, string password, bool remember) =>
        DllPresent && XYY_SaveAccount(account ?? "", remember ? (password ?? "") : "", remember ? 1 : 0) == 1;

    public IReadOnlyList<string> ListAccounts()
    {
        if (!DllPresent) return [];
        var buf = new System.Text.StringBuilder(4096);
        XYY_ListAccounts(buf, buf.Capacity);
        // The native reply is one account per line. Trimming also removes a trailing '\r', so
        // "a\r\n\nb" yields ["a", "b"].
        return buf.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    public void DeleteAccount(string account)
    {
        if (!DllPresent || string.IsNullOrWhiteSpace(account)) return;
        XYY_DeleteAccount(account);
    }

    public string AccountPassword(string account)
    {
        if (!DllPresent || string.IsNullOrWhiteSpace(account)) return "";
        var pwd = new System.Text.StringBuilder(256);
        // The return code is ignored, so an account with nothing stored yields whatever the buffer
        // holds, normally an empty string.
        XYY_AccountPassword(account, pwd, pwd.Capacity);
        return pwd.ToString();
    }

    public bool Register(string account, string password, string code, out string message)
    {
        message = "";
        if (!DllPresent) { message = "未找到 lgcore.dll"; return false; }
        var err = new System.Text.StringBuilder(512);
        int r = XYY_Register(account, password, code, err, err.Capacity);
        if (r != 1) { message = err.Length > 0 ? err.ToString() : "注册失败"; return false; }
        message = "注册成功";
        return true;
    }

    /// <summary>
    /// Expects one server per line as "name|status". Status 0, or a missing or unparsable status,
    /// marks it online. 1 marks it maintenance. Any other value gets the reserved region label with
    /// a maintenance tag.
    /// </summary>
    private void LoadServers(string token)
    {
        var buf = new System.Text.StringBuilder(8192);
        var err = new System.Text.StringBuilder(512);
        if (XYY_ServerList(token, buf, buf.Capacity, err, err.Capacity) != 1)
        {
            StatusMessageEmitted?.Invoke(err.Length > 0 ? err.ToString() : "读取区服失败");
            return;
        }
        // Cleared only after a successful fetch, so a failed refresh keeps the previous list.
        _servers.Clear();
        string[] lines = buf.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries);
        // Ids are numbered only over accepted lines, and the first one is selected. "A|0\n|1\nB|2"
        // gives srv1 A (online, selected) and srv2 B (reserved), with the blank-name line skipped.
        int i = 1;
        foreach (var line in lines)
        {
            var col = line.Split('|');
            if (col.Length == 0 || string.IsNullOrWhiteSpace(col[0])) continue;
            int st = col.Length > 1 && int.TryParse(col[1], out var v) ? v : 0;
            _servers.Add(new ServerNode
            {
                Id = "srv" + i,
                RegionName = st == 0 ? "在线" : (st == 1 ? "维护" : "预留"),
                ServerName = col[0].Trim(),
                PillName = col[0].Trim(),
                LatencyMs = 0,
                StatusTag = st == 0 ? "流畅" : "维护",
                IsSelected = i == 1
            });
            i++;
        }
    }

    public void Dispose()
    {
        if (DllPresent)
        {
            // Shutdown is skipped when the library file is absent, and any exception from it is
            // swallowed so disposal never throws.
            try { XYY_Shutdown(); }
            catch { /* ignore */ }
        }
    }
}
