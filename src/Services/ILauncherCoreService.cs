/*
 * Defines what the view layer needs from the launcher core: two events push progress and status
 * text, getters return the rows the pages list, and void commands start work. Login, account and
 * file calls return a bool for success and a text through an out message; Dispose is required
 * because the interface extends IDisposable.
 */
using XiaoYaoYouLauncher.Models;

namespace XiaoYaoYouLauncher.Services;

public interface ILauncherCoreService : IDisposable
{
    event Action<double, double, string, string>? DownloadProgressChanged;
    event Action<string>? StatusMessageEmitted;

    IReadOnlyList<ServerNode> GetServers();
    IReadOnlyList<DownloadTaskItem> GetDownloadTasks();
    IReadOnlyList<VerifyFileItem> GetVerifyFiles();
    IReadOnlyList<CdnNodeItem> GetCdnNodes();
    void StartOrResumeDownload();
    void PauseDownload();
    void TriggerIntegrityScan();
    void TriggerRepairMismatchFiles();
    void PingAllServers();
    void PingAllCdnNodes();
    void SelectCdnNode(string nodeId);

    /// <summary>
    /// Takes the parameters of Login and LaunchGame below together in one call.
    /// </summary>
    bool LoginAndLaunchGame(
        string serverId,
        string account,
        string password,
        LauncherSettings settings,
        out string message);

    bool Login(string account, string password, LauncherSettings settings, out string message);
    bool LaunchGame(string serverId, string account, LauncherSettings settings, out string message);

    bool Register(string account, string password, string code, out string message);
    bool ChangePassword(string oldPassword, string newPassword, out string message);
    /// <summary>
    /// Redeem and QueryPoints also hand back a number through an out int.
    /// </summary>
    bool Redeem(string account, string cdkey, out int balance, out string message);
    bool QueryPoints(string account, out int points, out string message);
    bool Logout();

    bool CheckFiles(LauncherSettings settings, out string message);
    bool DownloadFiles(LauncherSettings settings, out string message);
    string QueryPack(LauncherSettings settings, out string message);

    bool LoadAccount(out string account, out string password);
    bool SaveAccount(string account, string password, bool remember);
    IReadOnlyList<string> ListAccounts();
    void DeleteAccount(string account);
    /// <summary>
    /// The return type allows null.
    /// </summary>
    string? AccountPassword(string account);
}
