/*
 * Holds the launcher's display text as init-only properties and exposes two ready-made instances,
 * one in Simplified and one in Traditional Chinese characters. Each instance is built once by an
 * object initializer when the type is first used, and every read returns that same object. Because
 * the properties are init-only, switching language means swapping the whole instance rather than
 * editing properties. Any property that an initializer leaves out keeps its empty default instead
 * of becoming null.
 */
using System;

namespace XiaoYaoYouLauncher.ViewModels;

/// <summary>
/// The class is sealed and has only init setters, so its string properties cannot be reassigned
/// after construction. A new language needs a new instance with its own initializer.
/// </summary>
public sealed class UiStrings
{
    /// <summary>
    /// IsTraditional is false here, which lets code that receives an instance tell the two sets
    /// apart without comparing text.
    /// </summary>
    public static UiStrings Simplified { get; } = new()
    {
        IsTraditional = false,
        GameTitle = "逍遥游",
        Subtitle = "XIAOYAOYOU CLASSIC    ·    仙途再启",
        NoticeTitle = "最新公告 · 九五版本更新说明",
        NoticeBody = "蓬莱秘境开启，引擎画质全面升级",
        NoticeMore = "查看详情 →",
        EventTitle = "仙缘盛典",
        AutoLoginLabel = "自动登录",
        LoginButton = "登录",
        RegTitle = "注册新账号",
        RegSub = "注册需推广 CDKey，请向管理员索取",
        RegPwd2 = "确认密码",
        RegCode = "注册 CDKey",
        RegSubmit = "注册",
        RegBack = "已有账号？返回登录",
        PwdTitle = "修改密码",
        PwdSub = "为保障安全请勿与其他平台使用相同密码",
        OldPwd = "原密码",
        NewPwd = "新密码",
        ConfirmPwd = "确认新密码",
        PwdSubmit = "确认修改",
        PwdBack = "返回登录",
        RcTitle = "充值",
        RcSub = "凭官方充值 CDKey 即时到账",
        RcKey = "充值 CDKey",
        RcSubmit = "立即充值",
        RcBack = "返回玩家中心",
        LobbyTitle = "玩家中心",
        LobbySub = "请保管好账号资产与安全",
        Welcome = "欢迎回来",
        BalanceLabel = "账号余额",
        RechargeBtn = "充值",
        ChangePwdBtn = "修改密码",
        LogoutBtn = "注销账号",
        CheckFiles = "校验资源",
        DownloadFiles = "下载资源",
        PleaseLogin = "请先登录",
        LoginTitle = "账号登录",
        LoginSub = "登录后可充值、修改密码并进入游戏",
        AccountLabel = "账号",
        AccountHint = "请输入账号",
        PasswordLabel = "密码",
        PasswordHint = "请输入密码",
        RememberPassword = "记住密码",
        Register = "注册账号",
        Forgot = "找回密码",
        BackToPassword = "返回账号密码登录",
        EnterGame = "进入游戏",
        DownloadGame = "下载游戏",
        DownloadUpdate = "下载更新",
        NeedGame = "本机还没有客户端，需要下载游戏包",
        NeedUpdate = "有新的更新包",
        ReadyStatus = "客户端已是最新版本",
        VersionPill = "v9.5 经典版",
        NavHome = "主页",
        NavSettings = "设置",
        Minimize = "最小化",
        Close = "关闭",
        SettingsTitle = "系统与启动设置",
        SaveSettings = "保存设置",
        DisplaySection = "游戏画面与启动参数",
        WindowModeLabel = "窗口模式",
        ResolutionLabel = "启动分辨率",
        LaunchArgsLabel = "自定义启动命令行参数",
        PrefSection = "启动器偏好与语言",
        LanguageLabel = "界面显示语言",
        Tray = "进入游戏后自动最小化到托盘",
        Backdrop = "启用动态背景与粒子特效",
        Mute = "静音启动器背景音效",
        AutoUpdate = "自动检查启动器本身更新",
        SavedToast = "设置已保存",
        WindowModes = new[] { "无边框全屏（推荐）", "独占全屏", "窗口化运行" },
        NoticeBody1 = "亲爱的仙友，欢迎来到《逍遥游》九五经典版。本次更新内容如下：",
        NoticeBody2 = "• 下载引擎支持多线程断点续传，并做分片校验。",
        NoticeBody3 = "• 新副本「蓬莱秘境」：85 级团队秘境与专属套装掉落。",
        NoticeBody4 = "• 画质与帧率优化：支持高分辨率无边框。",
        GotIt = "我知道了",
        EventBody = "活动期间登录并累计签到满 3 天，即可在邮箱领取限定外观「青冥流光」和灵石礼盒。",
        Join = "立即前往参与",
        RegName = "设置账号名称",
        RegNameHint = "6-18 位英文字母或数字",
        RegMail = "电子邮箱（用于安全绑定）",
        RegPassword = "设置登录密码",
        Cancel = "取消",
        ConfirmReg = "确认注册",
        ForgotHint = "请输入绑定账号或电子邮箱",
        CodeHint = "输入 6 位验证码",
        SendCode = "发送验证码",
        CodeSent = "验证码已发送到您的邮箱",
        Next = "下一步",
        NoticeDialogTitle = "《逍遥游 v9.5》九五版本更新公告",
        EventDialogTitle = "限时活动 · 仙缘盛典开启",
        RegisterDialogTitle = "注册《逍遥游》账号",
        ForgotDialogTitle = "找回登录密码",
        UpToDateToast = "客户端已是最新版本",
    };

    /// <summary>
    /// Follows the Simplified initializer property for property, but uses Traditional characters
    /// and some regional wording. For example, the settings, window and resolution labels use
    /// different terms rather than a character-for-character conversion.
    /// </summary>
    public static UiStrings Traditional { get; } = new()
    {
        IsTraditional = true,
        GameTitle = "逍遙遊",
        Subtitle = "XIAOYAOYOU CLASSIC    ·    仙途再啟",
        NoticeTitle = "最新公告 · 九五版本更新說明",
        NoticeBody = "蓬萊秘境開啟，引擎畫質全面升級",
        NoticeMore = "查看詳情 →",
        EventTitle = "仙緣盛典",
        AutoLoginLabel = "自動登錄",
        LoginButton = "登錄",
        RegTitle = "註冊新帳號",
        RegSub = "註冊需推廣 CDKey，請向管理員索取",
        RegPwd2 = "確認密碼",
        RegCode = "註冊 CDKey",
        RegSubmit = "註冊",
        RegBack = "已有帳號？返回登錄",
        PwdTitle = "修改密碼",
        PwdSub = "為保障安全請勿與其他平台使用相同密碼",
        OldPwd = "原密碼",
        NewPwd = "新密碼",
        ConfirmPwd = "確認新密碼",
        PwdSubmit = "確認修改",
        PwdBack = "返回登錄",
        RcTitle = "充值",
        RcSub = "憑官方充值 CDKey 即時到賬",
        RcKey = "充值 CDKey",
        RcSubmit = "立即充值",
        RcBack = "返回玩家中心",
        LobbyTitle = "玩家中心",
        LobbySub = "請保管好帳號資產與安全",
        Welcome = "歡迎回來",
        BalanceLabel = "帳號餘額",
        RechargeBtn = "充值",
        ChangePwdBtn = "修改密碼",
        LogoutBtn = "註銷帳號",
        CheckFiles = "校驗資源",
        DownloadFiles = "下載資源",
        PleaseLogin = "請先登錄",
        LoginTitle = "帳號登錄",
        LoginSub = "登錄後可充值、修改密碼並進入遊戲",
        AccountLabel = "帳號",
        AccountHint = "請輸入帳號",
        PasswordLabel = "密碼",
        PasswordHint = "請輸入密碼",
        RememberPassword = "記住密碼",
        Register = "註冊帳號",
        Forgot = "找回密碼",
        BackToPassword = "返回帳號密碼登錄",
        EnterGame = "進入遊戲",
        DownloadGame = "下載遊戲",
        DownloadUpdate = "下載更新",
        NeedGame = "本機還沒有客戶端，需要下載遊戲包",
        NeedUpdate = "有新的更新包",
        ReadyStatus = "客戶端已是最新版本",
        VersionPill = "v9.5 經典版",
        NavHome = "主頁",
        NavSettings = "設定",
        Minimize = "最小化",
        Close = "關閉",
        SettingsTitle = "系統與啟動設定",
        SaveSettings = "儲存設定",
        DisplaySection = "遊戲畫面與啟動參數",
        WindowModeLabel = "視窗模式",
        ResolutionLabel = "啟動解析度",
        LaunchArgsLabel = "自訂啟動命令行參數",
        PrefSection = "啟動器偏好與語言",
        LanguageLabel = "介面顯示語言",
        Tray = "進入遊戲後自動最小化至托盤",
        Backdrop = "啟用動態背景與粒子特效",
        Mute = "靜音啟動器背景音效",
        AutoUpdate = "自動檢查啟動器本身更新",
        SavedToast = "設定已儲存",
        WindowModes = new[] { "無邊框全螢幕（推薦）", "獨佔全螢幕", "視窗化運行" },
        NoticeBody1 = "親愛的仙友，歡迎踏入《逍遙遊》全新九五經典版！本次更新內容如下：",
        NoticeBody2 = "• 下載引擎支援多線程斷點續傳，並做分片校驗。",
        NoticeBody3 = "• 新副本「蓬萊秘境」：85 級團隊秘境與專屬套裝掉落。",
        NoticeBody4 = "• 畫質與幀率優化：支援高解析度無邊框。",
        GotIt = "我知道了",
        EventBody = "活動期間登錄並累計簽到滿 3 日，即可於郵箱領取限定外觀「青冥流光」與靈石禮盒。",
        Join = "立即前往參與",
        RegName = "設定帳號名稱",
        RegNameHint = "6-18 位英數字組合",
        RegMail = "電子郵件（用於安全綁定）",
        RegPassword = "設定登錄密碼",
        Cancel = "取消",
        ConfirmReg = "確認註冊",
        ForgotHint = "請輸入綁定帳號或電子郵件",
        CodeHint = "輸入 6 位驗證碼",
        SendCode = "傳送驗證碼",
        CodeSent = "驗證碼已傳送至您的信箱",
        Next = "下一步",
        NoticeDialogTitle = "《逍遙遊 v9.5》九五版本更新公告",
        EventDialogTitle = "限時活動 · 仙緣盛典開啟",
        RegisterDialogTitle = "註冊《逍遙遊》帳號",
        ForgotDialogTitle = "找回登錄密碼",
        UpToDateToast = "客戶端已是最新版本",
    };

    /// <summary>
    /// True only for the Traditional instance; besides WindowModes, it is the one property that is
    /// not a string.
    /// </summary>
    public bool IsTraditional { get; init; }
    /// <summary>
    /// Every string defaults to empty rather than null, so a property missing from an initializer
    /// reads as blank text instead of null.
    /// </summary>
    public string GameTitle { get; init; } = "";
    public string Subtitle { get; init; } = "";
    public string NoticeTitle { get; init; } = "";
    /// <summary>
    /// A one-line teaser, distinct from NoticeBody1 to NoticeBody4, which hold the longer notice as
    /// an opening line followed by three lines that already begin with a bullet character.
    /// </summary>
    public string NoticeBody { get; init; } = "";
    public string NoticeMore { get; init; } = "";
    public string EventTitle { get; init; } = "";
    public string AutoLoginLabel { get; init; } = "";
    public string LoginButton { get; init; } = "";
    /// <summary>
    /// RegTitle through RegBack and RegName through ConfirmReg are separate groups of registration
    /// text. The first group's subtitle asks for a promotion CDKey, while the second group labels
    /// name, mail and password fields.
    /// </summary>
    public string RegTitle { get; init; } = "";
    public string RegSub { get; init; } = "";
    public string RegPwd2 { get; init; } = "";
    /// <summary>
    /// RegCode and RcKey both label a CDKey field, but one belongs to registration and the other to
    /// recharge. They are kept apart even though their endings match.
    /// </summary>
    public string RegCode { get; init; } = "";
    public string RegSubmit { get; init; } = "";
    public string RegBack { get; init; } = "";
    public string PwdTitle { get; init; } = "";
    public string PwdSub { get; init; } = "";
    public string OldPwd { get; init; } = "";
    public string NewPwd { get; init; } = "";
    public string ConfirmPwd { get; init; } = "";
    public string PwdSubmit { get; init; } = "";
    public string PwdBack { get; init; } = "";
    /// <summary>
    /// The Rc prefix groups the recharge texts; RcBack's text returns to the player centre, the
    /// same heading that LobbyTitle holds.
    /// </summary>
    public string RcTitle { get; init; } = "";
    public string RcSub { get; init; } = "";
    public string RcKey { get; init; } = "";
    public string RcSubmit { get; init; } = "";
    public string RcBack { get; init; } = "";
    public string LobbyTitle { get; init; } = "";
    public string LobbySub { get; init; } = "";
    public string Welcome { get; init; } = "";
    public string BalanceLabel { get; init; } = "";
    /// <summary>
    /// RechargeBtn and RcTitle carry the same text in both instances, yet they stay separate so
    /// that the button and the heading can diverge.
    /// </summary>
    public string RechargeBtn { get; init; } = "";
    public string ChangePwdBtn { get; init; } = "";
    public string LogoutBtn { get; init; } = "";
    public string CheckFiles { get; init; } = "";
    public string DownloadFiles { get; init; } = "";
    public string PleaseLogin { get; init; } = "";
    public string LoginTitle { get; init; } = "";
    public string LoginSub { get; init; } = "";
    public string AccountLabel { get; init; } = "";
    public string AccountHint { get; init; } = "";
    public string PasswordLabel { get; init; } = "";
    public string PasswordHint { get; init; } = "";
    public string RememberPassword { get; init; } = "";
    public string Register { get; init; } = "";
    public string Forgot { get; init; } = "";
    public string BackToPassword { get; init; } = "";
    public string EnterGame { get; init; } = "";
    /// <summary>
    /// DownloadGame and DownloadUpdate match the situations that NeedGame and NeedUpdate describe,
    /// while ReadyStatus covers the up-to-date case. These properties only hold text; whoever reads
    /// them chooses which one to show.
    /// </summary>
    public string DownloadGame { get; init; } = "";
    public string DownloadUpdate { get; init; } = "";
    public string NeedGame { get; init; } = "";
    public string NeedUpdate { get; init; } = "";
    /// <summary>
    /// ReadyStatus and UpToDateToast hold identical text in both instances, and changing one does
    /// not change the other.
    /// </summary>
    public string ReadyStatus { get; init; } = "";
    /// <summary>
    /// The version label is written straight into this text, so a version change means editing it
    /// in both instances, together with NoticeTitle and NoticeDialogTitle, which name the same
    /// release.
    /// </summary>
    public string VersionPill { get; init; } = "";
    public string NavHome { get; init; } = "";
    public string NavSettings { get; init; } = "";
    public string Minimize { get; init; } = "";
    public string Close { get; init; } = "";
    public string SettingsTitle { get; init; } = "";
    public string SaveSettings { get; init; } = "";
    public string DisplaySection { get; init; } = "";
    public string WindowModeLabel { get; init; } = "";
    public string ResolutionLabel { get; init; } = "";
    public string LaunchArgsLabel { get; init; } = "";
    public string PrefSection { get; init; } = "";
    public string LanguageLabel { get; init; } = "";
    /// <summary>
    /// Tray, Backdrop, Mute and AutoUpdate only label preferences; the values they describe are not
    /// stored in this class.
    /// </summary>
    public string Tray { get; init; } = "";
    public string Backdrop { get; init; } = "";
    public string Mute { get; init; } = "";
    public string AutoUpdate { get; init; } = "";
    public string SavedToast { get; init; } = "";
    /// <summary>
    /// Both instances list the same three modes in the same order, so an index into this array
    /// picks the matching mode in either language. The empty default has length zero, so indexing
    /// an instance that omits this property fails.
    /// </summary>
    public string[] WindowModes { get; init; } = Array.Empty<string>();
    public string NoticeBody1 { get; init; } = "";
    public string NoticeBody2 { get; init; } = "";
    public string NoticeBody3 { get; init; } = "";
    public string NoticeBody4 { get; init; } = "";
    public string GotIt { get; init; } = "";
    public string EventBody { get; init; } = "";
    public string Join { get; init; } = "";
    /// <summary>
    /// The 6 to 18 character rule appears here only as text; nothing in this class enforces it.
    /// </summary>
    public string RegName { get; init; } = "";
    public string RegNameHint { get; init; } = "";
    public string RegMail { get; init; } = "";
    public string RegPassword { get; init; } = "";
    public string Cancel { get; init; } = "";
    public string ConfirmReg { get; init; } = "";
    public string ForgotHint { get; init; } = "";
    /// <summary>
    /// CodeHint describes a six-digit code and CodeSent confirms delivery by mail; both are display
    /// text only.
    /// </summary>
    public string CodeHint { get; init; } = "";
    public string SendCode { get; init; } = "";
    public string CodeSent { get; init; } = "";
    public string Next { get; init; } = "";
    /// <summary>
    /// The four DialogTitle properties are longer headings for the same topics that NoticeTitle,
    /// EventTitle, Register and Forgot name in shorter form.
    /// </summary>
    public string NoticeDialogTitle { get; init; } = "";
    public string EventDialogTitle { get; init; } = "";
    public string RegisterDialogTitle { get; init; } = "";
    public string ForgotDialogTitle { get; init; } = "";
    public string UpToDateToast { get; init; } = "";
}
