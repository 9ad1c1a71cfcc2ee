namespace XiaoYaoYouLauncher.Models;

public enum LauncherPage
{
    Home,
    Download,
    Servers,
    Repair,
    Settings
}

/// <summary>
/// A plain enum rather than flags, so the client is in exactly one of these states.
/// </summary>
public enum LauncherClientState
{
    NotInstalled,
    Updating,
    Paused,
    Verifying,
    Ready
}
