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

/// <summary>
/// The values that LoaderIni keeps where loader.ini has none; they match the first entries of the
/// view model's option lists and the launch arguments of Simplified Chinese.
/// </summary>
public sealed class LauncherSettings
{
    public string InstallPath { get; set; } = "";
    public string WindowMode { get; set; } = XiaoYaoYouLauncher.ViewModels.UiStrings.Simplified.WindowModes[0];
    public string Resolution { get; set; } = "1920 × 1080 (FHD)";
    public string LaunchArgs { get; set; } = "-dx11 -highpriority -lang=zh-CN";
    public string UiLanguage { get; set; } = "简体中文";
    public bool MinimizeToTrayOnLaunch { get; set; }
    public bool EnableDynamicBackdrop { get; set; }
    public bool MuteLauncherAudio { get; set; }
    public bool AutoCheckLauncherUpdate { get; set; }
}

/// <summary>
/// A server row. Rows already shown are changed in place (language switch, selection), so every
/// change is raised, with DisplayName and PillSummary when their parts change.
/// </summary>
public sealed class ServerNode : XiaoYaoYouLauncher.ViewModels.ViewModelBase
{
    public string Id { get; set; } = "";
    public int LatencyMs { get; set; }

    private string _regionName = "";
    public string RegionName
    {
        get => _regionName;
        set
        {
            if (SetProperty(ref _regionName, value))
            {
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }

    private string _serverName = "";
    public string ServerName
    {
        get => _serverName;
        set
        {
            if (SetProperty(ref _serverName, value))
            {
                OnPropertyChanged(nameof(DisplayName));
                OnPropertyChanged(nameof(PillSummary));
            }
        }
    }

    private string _pillName = "";
    public string PillName
    {
        get => _pillName;
        set
        {
            if (SetProperty(ref _pillName, value))
            {
                OnPropertyChanged(nameof(PillSummary));
            }
        }
    }

    private string _statusTag = "";
    public string StatusTag
    {
        get => _statusTag;
        set
        {
            if (SetProperty(ref _statusTag, value))
            {
                OnPropertyChanged(nameof(PillSummary));
            }
        }
    }

    private string _loadText = "";
    public string LoadText
    {
        get => _loadText;
        set => SetProperty(ref _loadText, value);
    }

    private bool _isSelected;
    public bool IsSelected
    {
        get => _isSelected;
        set => SetProperty(ref _isSelected, value);
    }

    public string DisplayName => $"{RegionName} · {ServerName}";

    public string PillSummary => $"{(string.IsNullOrEmpty(PillName) ? ServerName : PillName)} · {StatusTag}";
}

/// <summary>
/// One value for each list that the download page shows.
/// </summary>
public enum DownloadSubTab
{
    Tasks,
    Verify,
    Cdn
}

public sealed class DownloadTaskItem
{
}

public sealed class VerifyFileItem
{
}

public sealed class CdnNodeItem
{
}
