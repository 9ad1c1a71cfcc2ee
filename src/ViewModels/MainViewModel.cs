/*
 * Main view model for the launcher window, binding login, server choice, pack status, download
 * progress, settings and toasts to the view. Nearly every action goes to the injected
 * ILauncherCoreService, and the results are copied into bindable properties. The service pushes
 * progress and status text back through two events, which update the speed wave and the toast.
 * Settings travel through an ini file: LoadIni reads them at construction and PersistIni writes
 * them back. The _loadingIni flag keeps the UiLanguage setter from saving or refreshing the pack
 * while a load is under way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using XiaoYaoYouLauncher.Models;
using XiaoYaoYouLauncher.Services;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;

namespace XiaoYaoYouLauncher.ViewModels;

public sealed class MainViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// Backend for accounts, servers, pack state, downloads and launching. Disposed together with
    /// this view model.
    /// </summary>
    private readonly ILauncherCoreService _core;
    /// <summary>
    /// One-shot timer that hides the toast; ShowToast restarts it and its Tick stops it.
    /// </summary>
    private readonly DispatcherTimer _toastTimer;
    /// <summary>
    /// Sliding window of the last ten speed readings that feeds the wave chart. OnProgressChanged
    /// removes one and adds one, so the count stays at ten.
    /// </summary>
    private readonly List<double> _speedSamples = new()
    {
        58, 66, 61, 74, 83, 79, 86, 84, 89, 86.4
    };

    public ObservableCollection<ServerNode> Servers { get; }
    public ObservableCollection<DownloadTaskItem> DownloadTasks { get; }
    public ObservableCollection<VerifyFileItem> VerifyFiles { get; }
    public ObservableCollection<CdnNodeItem> CdnNodes { get; }

    // Settings and Options
    public LauncherSettings Settings { get; } = new();
    /// <summary>
    /// Display captions for the settings combo boxes; any choice is stored by its text in Settings.
    /// </summary>
    public IReadOnlyList<string> ThreadOptions { get; } = new[] { "4 線程", "8 線程", "12 線程 (推薦)", "16 線程" };
    public IReadOnlyList<string> LimitOptions { get; } = new[] { "不限速（跑滿頻寬）", "限制 20 MB/s", "限制 10 MB/s", "限制 5 MB/s" };
    /// <summary>
    /// Follows the current language, so the list swaps when Text changes and the selected
    /// WindowMode is remapped by position.
    /// </summary>
    public IReadOnlyList<string> WindowModeOptions => Text.WindowModes;
    public IReadOnlyList<string> ResolutionOptions { get; } = new[] { "1920 × 1080 (FHD)", "2560 × 1440 (2K QHD)", "3840 × 2160 (4K UHD)" };
    public IReadOnlyList<string> LanguageOptions { get; } = new[] { "简体中文", "繁体中文（台湾 / 港澳）" };

    // Localized captions — recomputed whenever UiLanguage changes.
    private UiStrings _text = UiStrings.Simplified;
    /// <summary>
    /// Private setter: only a language switch replaces the caption set.
    /// </summary>
    public UiStrings Text
    {
        get => _text;
        private set => SetProperty(ref _text, value);
    }

    // UI language; switching it swaps captions, launch arguments and server names.
    public string UiLanguage
    {
        get => Settings.UiLanguage;
        // The window mode is carried over by its index in the old caption list. For example, index
        // 2 in Simplified becomes index 2 in Traditional; the index falls back to 0 when it is not
        // found, and Math.Min clamps it when the new list is shorter.
        set
        {
            if (Settings.UiLanguage == value)
            {
                return;
            }
            var wasPosition = Array.IndexOf(Text.WindowModes, Settings.WindowMode);
            if (wasPosition < 0)
            {
                wasPosition = 0;
            }
            Settings.UiLanguage = value;
            // Any language name containing '繁' selects the Traditional captions and the zh-TW
            // launch arguments; everything else falls back to Simplified and zh-CN.
            Settings.LaunchArgs = value.Contains('繁')
                ? "-dx11 -highpriority -lang=zh-TW"
                : "-dx11 -highpriority -lang=zh-CN";
            Text = value.Contains('繁') ? UiStrings.Traditional : UiStrings.Simplified;
            Settings.WindowMode = Text.WindowModes[Math.Min(wasPosition, Text.WindowModes.Length - 1)];
            ApplyServerLanguage();
            // An empty property name tells WPF that every property changed, so all captions bound
            // through Text are read again.
            OnPropertyChanged(string.Empty); // refresh everything bound to Text
            // While downloading, the progress handler owns the status line, so the pack texts are
            // left alone. During LoadIni the constructor calls RefreshPack afterwards.
            if (!IsDownloading && !_loadingIni)
            {
                RefreshPack();
            }
            // Rebuilds the open dialog so its title comes from the new caption set.
            if (IsModalOpen)
            {
                OpenModal(ModalKind);
            }
            // Writing the ini during LoadIni would save values that are only half restored.
            if (!_loadingIni)
            {
                PersistIni();
            }
        }
    }

    // ini round trip: loads at startup, every saved choice writes back.
    private bool _loadingIni;

    /// <summary>
    /// Restores saved settings and login choices. The try/finally clears _loadingIni even if
    /// LoaderIni.Load throws, and the saved-account list and password are restored in either case.
    /// </summary>
    private void LoadIni()
    {
        _loadingIni = true;
        try
        {
            // Load writes straight into Settings and returns the remaining values through out
            // parameters.
            LoaderIni.Load(Settings, out var remember, out var auto, out var account, out var server);

            // Capture before the setters below change them.
            var savedLang = Settings.UiLanguage;
            var savedMode = Settings.WindowMode;
            var savedArgs = Settings.LaunchArgs;

            RememberPassword = remember;
            AutoLogin = auto;
            if (!string.IsNullOrWhiteSpace(account))
            {
                AccountName = account;
            }
            // The language setter overwrites LaunchArgs with its defaults, so the saved arguments
            // are put back afterwards.
            if (savedLang.Contains('繁'))
            {
                // Load already stored the saved language, so the setter would return at its first
                // check; start from Simplified so that its switch runs.
                Settings.UiLanguage = LanguageOptions[0];
                UiLanguage = savedLang;
                Settings.LaunchArgs = savedArgs;
            }
            // The setter above remaps the mode by position, so the saved value is applied again
            // when it exists in the current list.
            if (Text.WindowModes.Contains(savedMode))
            {
                WindowMode = savedMode;
            }

            // The saved name is matched against both ServerName and DisplayName. With no match,
            // the constructor's default first server stays selected.
            var node = Servers.FirstOrDefault(s => s.ServerName == server || s.DisplayName == server);
            if (node is not null)
            {
                SelectedServer = node;
            }
        }
        finally
        {
            _loadingIni = false;
            // Refill the saved-accounts list, then restore the remembered password
            // into the view's password box.
            ReloadSavedAccounts();
            // A password is restored only when remembering is on, an account name was loaded, and
            // the service has a non-empty password stored for it.
            if (RememberPassword && !string.IsNullOrWhiteSpace(AccountName))
            {
                var saved = _core.AccountPassword(AccountName);
                if (saved.Length > 0)
                {
                    Password = saved;
                    // The password box is not data-bound, so the view fills it through this event.
                    PasswordFilled?.Invoke(saved);
                }
            }
        }
    }

    public ObservableCollection<string> SavedAccounts { get; } = new();

    /// <summary>Raised so the view can fill its password box when a saved
    /// password is restored.</summary>
    public event Action<string>? PasswordFilled;

    /// <summary>Refresh the SavedAccounts collection from disk. Skips the
    /// Clear/Add cycle when the set is unchanged so the ComboBox dropdown
    /// doesn't flicker after Save/Delete operations.</summary>
    public void ReloadSavedAccounts()
    {
        // The comparison is order-sensitive, so the same names in a new order still rebuild the
        // list.
        var existing = SavedAccounts.ToList();
        var current = _core.ListAccounts();
        if (existing.SequenceEqual(current))
        {
            return;
        }
        SavedAccounts.Clear();
        foreach (var name in current)
        {
            SavedAccounts.Add(name);
        }
    }

    /// <summary>
    /// Fills in the account name and its stored password, which may be empty, and pushes the
    /// password to the view's box.
    /// </summary>
    public void PickSavedAccount(string account)
    {
        if (string.IsNullOrWhiteSpace(account))
        {
            return;
        }
        AccountName = account;
        var pwd = _core.AccountPassword(account);
        Password = pwd;
        PasswordFilled?.Invoke(pwd);
    }

    /// <summary>
    /// Deletes the account from storage and from the list. The collection removes by exact string,
    /// while the current login fields are cleared on a case-insensitive match.
    /// </summary>
    public void DeleteSavedAccount(string account)
    {
        if (string.IsNullOrWhiteSpace(account))
        {
            return;
        }
        _core.DeleteAccount(account);
        SavedAccounts.Remove(account);
        if (string.Equals(AccountName, account, StringComparison.OrdinalIgnoreCase))
        {
            AccountName = "";
            Password = "";
            PasswordFilled?.Invoke("");
        }
    }

    /// <summary>
    /// Saves the current ServerName, which is in the current language; LoadIni matches it by
    /// ServerName or DisplayName.
    /// </summary>
    private void PersistIni()
        => LoaderIni.Save(Settings, RememberPassword, AutoLogin, AccountName, SelectedServer?.ServerName);

    // Account service: login / register / change password / redeem / points

    private void DoLogin()
    {
        // On failure the service's message is shown and the login state stays unchanged.
        if (!_core.Login(AccountName, Password, Settings, out var message))
        {
            ShowToast(message);
            return;
        }
        // Login state is set and announced before the follow-up calls, so that later bindings and
        // commands see the session.
        _loggedIn = true;
        OnPropertyChanged(nameof(IsLoggedIn));
        // Saves the credentials only when remembering is on. With it off, an earlier saved entry
        // is left in place.
        if (RememberPassword)
        {
            _core.SaveAccount(AccountName, Password, remember: true);
        }
        ReloadSavedAccounts();
        PersistIni();
        // Replaces the startup server list with the live one after login, then loads the balance
        // and moves the panel to the lobby.
        ReloadServers();
        RefreshPoints();
        LoginPanel = "lobby";
        ShowToast(message);
    }

    private void DoRegister()
    {
        // A mismatch is caught locally, without calling the service.
        if (NewPassword != ConfirmPassword)
        {
            ShowToast("两次密码不一致");
            return;
        }
        if (!_core.Register(AccountName, NewPassword, RegCode, out var message))
        {
            ShowToast(message);
            return;
        }
        // Clears the login password and returns to the login panel; NewPassword and
        // ConfirmPassword keep their text.
        Password = "";
        LoginPanel = "login";
        ShowToast(message);
    }

    private void DoChangePassword()
    {
        // Order of checks: session first, then matching confirmation, then the service call.
        if (!_loggedIn)
        {
            ShowToast(Text.PleaseLogin);
            return;
        }
        if (NewPassword != ConfirmPassword)
        {
            ShowToast("两次密码不一致");
            return;
        }
        if (!_core.ChangePassword(OldPassword, NewPassword, out var message))
        {
            ShowToast(message);
            return;
        }
        // A changed password ends the session.
        DoLogout();
        ShowToast(message);
    }

    /// <summary>
    /// The balance shown afterwards is the one the service returns after redemption, not the old
    /// value plus the card's value.
    /// </summary>
    private void DoRedeem()
    {
        if (!_core.Redeem(AccountName, Cdkey, out var points, out var message))
        {
            ShowToast(message);
            return;
        }
        _pointsText = points.ToString();
        OnPropertyChanged(nameof(PointsText));
        ShowToast(message);
    }

    /// <summary>
    /// Resets local session state and the shown balance to "0", then returns to the login panel.
    /// </summary>
    private void DoLogout()
    {
        _core.Logout();
        _loggedIn = false;
        OnPropertyChanged(nameof(IsLoggedIn));
        _pointsText = "0";
        OnPropertyChanged(nameof(PointsText));
        LoginPanel = "login";
    }

    /// <summary>
    /// On a failed query the old balance stays on screen and the service message is discarded.
    /// </summary>
    private void RefreshPoints()
    {
        if (_core.QueryPoints(AccountName, out var points, out _))
        {
            _pointsText = points.ToString();
            OnPropertyChanged(nameof(PointsText));
        }
    }

    private void ReloadServers()
    {
        // An empty result keeps the current rows rather than leaving the list blank.
        var live = _core.GetServers();
        if (live.Count == 0)
        {
            return;
        }
        var keep = SelectedServer?.ServerName;
        Servers.Clear();
        foreach (var server in live)
        {
            Servers.Add(server);
        }
        // The new rows take the current UI language first, so the previous choice is kept by
        // ServerName; if it is no longer listed, the first server is picked.
        ApplyServerLanguage();
        // The new objects are different instances, so SelectedServer raises its change and resets
        // IsSelected across the new rows. Servers[0] is safe because live has at least one row.
        SelectedServer = Servers.FirstOrDefault(s => s.ServerName == keep) ?? Servers[0];
    }

    // Repaint the server rows in the current UI language.
    private void ApplyServerLanguage()
    {
        // Only the ids s1 to s4 are renamed; rows with other ids keep the names the service gave
        // them. s2 has no PillName override and uses the same StatusTag in both languages.
        var tw = Text.IsTraditional;
        foreach (var s in Servers)
        {
            switch (s.Id)
            {
                case "s1":
                    s.RegionName = tw ? "電信一區" : "电信一区";
                    s.ServerName = tw ? "蓬萊仙閣" : "蓬莱仙阁";
                    s.PillName = tw ? "蓬萊仙境" : "蓬莱仙境";
                    s.StatusTag = tw ? "流暢" : "流畅";
                    s.LoadText = tw ? "在線負載：62%" : "在线负载：62%";
                    break;
                case "s2":
                    s.RegionName = tw ? "雙線二區" : "双线二区";
                    s.ServerName = tw ? "崑崙玉虛" : "昆仑玉虚";
                    s.StatusTag = "良好";
                    s.LoadText = tw ? "在線負載：74%" : "在线负载：74%";
                    break;
                case "s3":
                    s.RegionName = tw ? "港澳台專線" : "港澳台专线";
                    s.ServerName = tw ? "瀛洲仙島" : "瀛洲仙岛";
                    s.StatusTag = tw ? "繁體專服" : "繁体专服";
                    s.LoadText = tw ? "在線負載：55%" : "在线负载：55%";
                    break;
                case "s4":
                    s.RegionName = tw ? "經典新服" : "经典新服";
                    s.ServerName = tw ? "逍遙仙境" : "逍遥仙境";
                    s.StatusTag = tw ? "爆滿推薦" : "爆满推荐";
                    s.LoadText = tw ? "開服活動：雙倍修為開啟中 · 負載 89%" : "开服活动：双倍修为开启中 · 负载 89%";
                    break;
            }
        }
    }

    /// <summary>
    /// Changes only Settings; the ini is written when the settings are saved or when another
    /// persisting action runs.
    /// </summary>
    public string WindowMode
    {
        get => Settings.WindowMode;
        set
        {
            if (Settings.WindowMode == value)
            {
                return;
            }
            Settings.WindowMode = value;
            OnPropertyChanged(nameof(WindowMode));
        }
    }

    private LauncherPage _currentPage;
    public LauncherPage CurrentPage
    {
        get => _currentPage;
        set
        {
            // Notifies the backdrop flag; returning to Home refreshes every binding.
            if (SetProperty(ref _currentPage, value))
            {
                OnPropertyChanged(nameof(IsDimmedBackdrop));
                if (value == LauncherPage.Home)
                {
                    OnPropertyChanged(string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Every page other than Home dims the background.
    /// </summary>
    public bool IsDimmedBackdrop => CurrentPage != LauncherPage.Home;

    private DownloadSubTab _currentDownloadTab;
    public DownloadSubTab CurrentDownloadTab
    {
        get => _currentDownloadTab;
        set => SetProperty(ref _currentDownloadTab, value);
    }

    private bool _isQrLoginMode;
    public bool IsQrLoginMode
    {
        get => _isQrLoginMode;
        set => SetProperty(ref _isQrLoginMode, value);
    }

    private bool _isPaused;
    public bool IsPaused
    {
        get => _isPaused;
        set
        {
            // Notifies the glyph only when the value actually changed.
            if (SetProperty(ref _isPaused, value))
            {
                OnPropertyChanged(nameof(PauseGlyph));
            }
        }
    }

    public string PauseGlyph => IsPaused ? "▶" : "⏸";

    private bool _isDownloading;
    public bool IsDownloading
    {
        get => _isDownloading;
        // Set only by OnProgressChanged, from percent < 100.
        private set => SetProperty(ref _isDownloading, value);
    }

    /// <summary>
    /// Starts at 100 with a full size text, so the idle screen shows a completed client until
    /// progress events arrive.
    /// </summary>
    private double _downloadPercent = 100;
    public double DownloadPercent
    {
        get => _downloadPercent;
        set => SetProperty(ref _downloadPercent, value);
    }

    private string _speedText = "";
    public string SpeedText
    {
        get => _speedText;
        set => SetProperty(ref _speedText, value);
    }

    private string _downloadedSizeText = "18.1 / 18.1 GB";
    public string DownloadedSizeText
    {
        get => _downloadedSizeText;
        set => SetProperty(ref _downloadedSizeText, value);
    }

    private string _etaText = "";
    public string EtaText
    {
        get => _etaText;
        set => SetProperty(ref _etaText, value);
    }

    private string _telemetryLineText = "客户端已是最新版本";
    public string TelemetryLineText
    {
        get => _telemetryLineText;
        set => SetProperty(ref _telemetryLineText, value);
    }

    private string _ctaButtonText = "进入游戏";
    public string CtaButtonText
    {
        get => _ctaButtonText;
        set => SetProperty(ref _ctaButtonText, value);
    }

    private ServerNode? _selectedServer;
    public ServerNode? SelectedServer
    {
        get => _selectedServer;
        set
        {
            // Keeps the per-row IsSelected flags in step with the selection by comparing Id.
            // Setting null leaves the old flags as they are.
            if (SetProperty(ref _selectedServer, value) && value is not null)
            {
                foreach (var server in Servers)
                {
                    server.IsSelected = server.Id == value.Id;
                }
            }
        }
    }

    private string _accountName = "";
    public string AccountName
    {
        get => _accountName;
        set => SetProperty(ref _accountName, value);
    }

    private string _password = "";
    public string Password
    {
        get => _password;
        set => SetProperty(ref _password, value);
    }

    private string _loginPanel = "login";
    /// <summary>
    /// Holds the key of the visible account panel: login, register, password, recharge or lobby.
    /// Any other string shows none of them.
    /// </summary>
    public string LoginPanel
    {
        get => _loginPanel;
        set
        {
            // The five derived flags are notified only on a real change.
            if (!SetProperty(ref _loginPanel, value))
            {
                return;
            }
            OnPropertyChanged(nameof(IsLoginPanel));
            OnPropertyChanged(nameof(IsRegisterPanel));
            OnPropertyChanged(nameof(IsPasswordPanel));
            OnPropertyChanged(nameof(IsRechargePanel));
            OnPropertyChanged(nameof(IsLobbyPanel));
        }
    }

    public bool IsLoginPanel => LoginPanel == "login";
    public bool IsRegisterPanel => LoginPanel == "register";
    public bool IsPasswordPanel => LoginPanel == "password";
    public bool IsRechargePanel => LoginPanel == "recharge";
    public bool IsLobbyPanel => LoginPanel == "lobby";

    // --- Account service: login / register / password / recharge ---
    private bool _loggedIn;
    /// <summary>
    /// Read-only for the view; only DoLogin and DoLogout change the session flag and raise its
    /// notification.
    /// </summary>
    public bool IsLoggedIn => _loggedIn;

    private string _pointsText = "0";
    /// <summary>
    /// Changed only through the backing field plus a manual notification, after login, redeem,
    /// points refresh or logout.
    /// </summary>
    public string PointsText => _pointsText;

    private string _regCode = "";
    public string RegCode { get => _regCode; set => SetProperty(ref _regCode, value); }

    private string _oldPassword = "";
    public string OldPassword { get => _oldPassword; set => SetProperty(ref _oldPassword, value); }

    private string _newPassword = "";
    public string NewPassword { get => _newPassword; set => SetProperty(ref _newPassword, value); }

    private string _confirmPassword = "";
    public string ConfirmPassword { get => _confirmPassword; set => SetProperty(ref _confirmPassword, value); }

    private string _cdkey = "";
    public string Cdkey { get => _cdkey; set => SetProperty(ref _cdkey, value); }

    private bool _rememberPassword = true;
    public bool RememberPassword
    {
        get => _rememberPassword;
        set => SetProperty(ref _rememberPassword, value);
    }

    private bool _autoLogin;
    public bool AutoLogin
    {
        get => _autoLogin;
        set => SetProperty(ref _autoLogin, value);
    }

    private bool _isModalOpen;
    public bool IsModalOpen
    {
        get => _isModalOpen;
        set => SetProperty(ref _isModalOpen, value);
    }

    private string _modalTitle = "";
    public string ModalTitle
    {
        get => _modalTitle;
        set => SetProperty(ref _modalTitle, value);
    }

    private string _modalKind = "notice";
    /// <summary>
    /// Selects both the dialog content and, in OpenModal, its title; unknown keys get the notice
    /// title.
    /// </summary>
    public string ModalKind
    {
        get => _modalKind;
        set => SetProperty(ref _modalKind, value);
    }

    private bool _isToastVisible;
    public bool IsToastVisible
    {
        get => _isToastVisible;
        set => SetProperty(ref _isToastVisible, value);
    }

    private string _toastMessage = "";
    public string ToastMessage
    {
        get => _toastMessage;
        set => SetProperty(ref _toastMessage, value);
    }

    /// <summary>
    /// Points of the speed line in a 340 × 112 chart space; rebuilt as new collections, never
    /// edited in place.
    /// </summary>
    private PointCollection _wavePoints = new();
    public PointCollection WavePoints
    {
        get => _wavePoints;
        set => SetProperty(ref _wavePoints, value);
    }

    private PointCollection _waveFillPoints = new();
    public PointCollection WaveFillPoints
    {
        get => _waveFillPoints;
        set => SetProperty(ref _waveFillPoints, value);
    }

    public ICommand NavigateCommand { get; }
    public ICommand SwitchDownloadTabCommand { get; }
    public ICommand SwitchAuthModeCommand { get; }
    public ICommand TogglePauseCommand { get; }
    public ICommand LaunchGameCommand { get; }
    public ICommand ShowPanelCommand { get; }
    public ICommand LoginCommand { get; }
    public ICommand RegisterCommand { get; }
    public ICommand ChangePasswordCommand { get; }
    public ICommand RedeemCommand { get; }
    public ICommand LogoutCommand { get; }
    public ICommand CheckFilesCommand { get; }
    public ICommand DownloadFilesCommand { get; }
    public ICommand SelectServerCommand { get; }
    public ICommand RefreshServersCommand { get; }
    public ICommand ScanIntegrityCommand { get; }
    public ICommand RepairClientCommand { get; }
    public ICommand CleanCacheCommand { get; }
    public ICommand PingCdnCommand { get; }
    public ICommand SelectCdnCommand { get; }
    public ICommand BrowseInstallPathCommand { get; }
    public ICommand SaveSettingsCommand { get; }
    public ICommand OpenModalCommand { get; }
    public ICommand CloseModalCommand { get; }
    public ICommand ToastActionCommand { get; }

    /// <summary>
    /// Last pack state from QueryPack. "game" and "update" turn the main button into a download
    /// action; any other value means the game can be launched.
    /// </summary>
    private string _packState = "ready";

    /// <summary>
    /// The parameterless constructor wires in the default backend, so the view can create the view
    /// model directly.
    /// </summary>
    public MainViewModel()
        : this(new DelphiLauncherCoreService())
    {
    }

    /// <summary>
    /// The first GetServers call must return at least one node, because Servers[0] is read as the
    /// default selection.
    /// </summary>
    public MainViewModel(ILauncherCoreService core)
    {
        _core = core;
        Servers = new ObservableCollection<ServerNode>(_core.GetServers());
        DownloadTasks = new ObservableCollection<DownloadTaskItem>(_core.GetDownloadTasks());
        VerifyFiles = new ObservableCollection<VerifyFileItem>(_core.GetVerifyFiles());
        CdnNodes = new ObservableCollection<CdnNodeItem>(_core.GetCdnNodes());
        _selectedServer = Servers[0];
        // Each toast stays 2.6 seconds unless a newer one restarts the count.
        _toastTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2.6) };
        _toastTimer.Tick += (_, _) =>
        {
            _toastTimer.Stop();
            IsToastVisible = false;
        };
        // Both service events call into this view model, which updates bound properties from the
        // handlers.
        _core.DownloadProgressChanged += OnProgressChanged;
        _core.StatusMessageEmitted += ShowToast;

        // Accepts either the enum value or its name as a string, such as a XAML CommandParameter.
        // Strings that do not parse are ignored.
        NavigateCommand = new RelayCommand(page =>
        {
            if (page is LauncherPage launcherPage)
            {
                CurrentPage = launcherPage;
            }
            else if (page is string text && Enum.TryParse<LauncherPage>(text, out var parsed))
            {
                CurrentPage = parsed;
            }
        });

        SwitchDownloadTabCommand = new RelayCommand(tab =>
        {
            if (tab is DownloadSubTab subTab)
            {
                CurrentDownloadTab = subTab;
            }
            else if (tab is string text && Enum.TryParse<DownloadSubTab>(text, out var parsed))
            {
                CurrentDownloadTab = parsed;
            }
        });

        // Any parameter other than "qr", null included, switches to password login.
        SwitchAuthModeCommand = new RelayCommand(p => IsQrLoginMode = p?.ToString() == "qr");

        // Flips the local flag first, then tells the service to pause or resume to match it.
        TogglePauseCommand = new RelayCommand(() =>
        {
            IsPaused = !IsPaused;
            if (IsPaused) _core.PauseDownload(); else _core.StartOrResumeDownload();
        });

        LaunchGameCommand = new RelayCommand(() =>
        {
            // When the client is missing or outdated the button downloads instead. This also needs
            // a session, and the pack state is checked again afterwards to relabel the button.
            if (_packState is "game" or "update")
            {
                if (!_loggedIn)
                {
                    LoginPanel = "login";
                    ShowToast(Text.PleaseLogin);
                    return;
                }
                // The success flag is discarded; only the service message is shown.
                _ = _core.DownloadFiles(Settings, out var dlMessage);
                ShowToast(dlMessage);
                RefreshPack();
                return;
            }
            if (!_loggedIn)
            {
                LoginPanel = "login";
                ShowToast(Text.PleaseLogin);
                return;
            }
            // With no selected server an empty id is passed, and the service decides what that
            // means.
            var launched = _core.LaunchGame(SelectedServer?.Id ?? "", AccountName, Settings, out var message);
            ShowToast(message);
            if (launched)
            {
                CtaButtonText = Text.EnterGame;
            }
        });

        // A null parameter returns to the login panel.
        ShowPanelCommand = new RelayCommand(p => LoginPanel = p?.ToString() ?? "login");

        LoginCommand = new RelayCommand(DoLogin);
        RegisterCommand = new RelayCommand(DoRegister);
        ChangePasswordCommand = new RelayCommand(DoChangePassword);
        RedeemCommand = new RelayCommand(DoRedeem);
        LogoutCommand = new RelayCommand(DoLogout);

        CheckFilesCommand = new RelayCommand(() =>
        {
            var ok = _core.CheckFiles(Settings, out var msg);
            // Falls back to a generic success or failure text only when the service returns a
            // blank message.
            ShowToast(string.IsNullOrWhiteSpace(msg) ? (ok ? "校验完成" : "校验失败") : msg);
        });

        DownloadFilesCommand = new RelayCommand(() =>
        {
            var ok = _core.DownloadFiles(Settings, out var msg);
            ShowToast(string.IsNullOrWhiteSpace(msg) ? (ok ? "下载完成" : "下载失败") : msg);
        });

        SelectServerCommand = new RelayCommand(p =>
        {
            if (p is ServerNode server)
            {
                SelectedServer = server;
                ShowToast($"已切换默认区服：{server.PillSummary}");
            }
        });

        // Only starts the pings; results arrive through the service's objects and events.
        RefreshServersCommand = new RelayCommand(() => _core.PingAllServers());

        ScanIntegrityCommand = new RelayCommand(() => _core.TriggerIntegrityScan());
        RepairClientCommand = new RelayCommand(() => _core.TriggerRepairMismatchFiles());
        // Only shows a message; no service call is made.
        CleanCacheCommand = new RelayCommand(() => ShowToast("已清理着色器缓存与临时更新目录"));
        PingCdnCommand = new RelayCommand(() => _core.PingAllCdnNodes());
        SelectCdnCommand = new RelayCommand(p =>
        {
            if (p is string key)
            {
                _core.SelectCdnNode(key);
            }
        });

        BrowseInstallPathCommand = new RelayCommand(() =>
        {
            var dialog = new Microsoft.Win32.OpenFolderDialog
            {
                Title = "选择《逍遥游》客户端安装文件夹"
            };
            if (dialog.ShowDialog() == true)
            {
                Settings.InstallPath = dialog.FolderName;
                // InstallPath is changed inside Settings, so the whole Settings property is
                // announced for bindings to read it again. It is not written to the ini until a
                // save.
                OnPropertyChanged(nameof(Settings));
                ShowToast($"已设置安装目录：{dialog.FolderName}");
            }
        });

        SaveSettingsCommand = new RelayCommand(() => { PersistIni(); ShowToast(Text.SavedToast); });

        // A null parameter opens the notice dialog.
        OpenModalCommand = new RelayCommand(p => OpenModal(p?.ToString() ?? "notice"));
        CloseModalCommand = new RelayCommand(() => IsModalOpen = false);
        ToastActionCommand = new RelayCommand(p => ShowToast(p?.ToString() ?? "操作已執行"));

        // Order matters: the rows are named in the default language before LoadIni matches the
        // saved server name. RefreshPack runs after loading because the language setter skipped it
        // during the load, and the wave is drawn once from the seed samples.
        ApplyServerLanguage();
        LoadIni();
        RefreshPack();
        RebuildWaveGeometry();
    }

    /// <summary>
    /// Maps the pack state to the status line and button caption. A blank service message falls
    /// back to the localized default for that state.
    /// </summary>
    private void RefreshPack()
    {
        var state = _core.QueryPack(Settings, out var message);
        _packState = state;
        if (state == "game")
        {
            TelemetryLineText = string.IsNullOrWhiteSpace(message) ? Text.NeedGame : message;
            CtaButtonText = Text.DownloadGame;
        }
        else if (state == "update")
        {
            TelemetryLineText = string.IsNullOrWhiteSpace(message) ? Text.NeedUpdate : message;
            CtaButtonText = Text.DownloadUpdate;
        }
        else if (!IsDownloading)
        {
            TelemetryLineText = string.IsNullOrWhiteSpace(message) ? Text.ReadyStatus : message;
            CtaButtonText = Text.EnterGame;
        }
    }

    /// <summary>
    /// Receives service progress. Any percent below 100 counts as downloading, so exactly 100
    /// returns the view to idle.
    /// </summary>
    private void OnProgressChanged(double percent, double speed, string telemetry, string eta)
    {
        IsDownloading = percent < 100;
        DownloadPercent = percent;
        SpeedText = $"{speed:F1} MB/s";
        // The size is scaled against a fixed 18.1 GB total. For example, 40 percent gives 18.1 ×
        // 0.4 = 7.24, shown as "7.2 / 18.1 GB".
        DownloadedSizeText = $"{Math.Round(18.1 * (percent / 100.0), 1):F1} / 18.1 GB";
        EtaText = eta;
        TelemetryLineText = telemetry;

        // Drops the oldest sample and adds the newest, so the window keeps ten points and the
        // chart scrolls left.
        _speedSamples.RemoveAt(0);
        _speedSamples.Add(speed);
        RebuildWaveGeometry();
    }

    /// <summary>
    /// Builds a polyline and a closed fill polygon across a chart 340 wide with its baseline at y =
    /// 112. With ten samples the points are 340 / 9 ≈ 37.8 apart, ending at x = 340.
    /// </summary>
    private void RebuildWaveGeometry()
    {
        var points = new PointCollection();
        var fill = new PointCollection { new(0, 112) };

        for (var i = 0; i < _speedSamples.Count; i++)
        {
            var x = i * (340.0 / (_speedSamples.Count - 1));
            // Speed is scaled against 110 MB/s and clamped to the range 0.08 to 0.95 of a 98-unit
            // height. For example, 55 gives 0.5 × 98 = 49, so y = 63; 0 is clamped to y ≈ 104.2
            // and 200 to y = 18.9.
            var y = 112 - (Math.Clamp(_speedSamples[i] / 110.0, 0.08, 0.95) * 98);
            var point = new Point(x, y);
            points.Add(point);
            fill.Add(point);
        }

        // The fill starts at (0, 112) and closes at (340, 112), so the area under the line is
        // shaded down to the baseline.
        fill.Add(new Point(340, 112));
        WavePoints = points;
        WaveFillPoints = fill;
    }

    /// <summary>
    /// Titles come from the current caption set, which is why the language setter calls this again
    /// for an open dialog.
    /// </summary>
    private void OpenModal(string kind)
    {
        ModalKind = kind;
        ModalTitle = kind switch
        {
            "event" => Text.EventDialogTitle,
            "register" => Text.RegisterDialogTitle,
            "forgot" => Text.ForgotDialogTitle,
            _ => Text.NoticeDialogTitle
        };
        IsModalOpen = true;
    }

    public void ShowToast(string message)
    {
        ToastMessage = message;
        IsToastVisible = true;
        // Stopping before starting resets the interval, so a new message gets the full display
        // time.
        _toastTimer.Stop();
        _toastTimer.Start();
    }

    /// <summary>
    /// Stops the toast timer and disposes the backend service.
    /// </summary>
    public void Dispose()
    {
        _toastTimer.Stop();
        _core.Dispose();
    }
}
