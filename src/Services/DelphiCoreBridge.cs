/*
 * Declares the native core library's entry points as stdcall imports that pass strings as UTF-16.
 * Callers can start and stop the engine, download or verify files with progress reported through
 * one callback type, and launch the game. A file check confirms the library is present before any
 * of these calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace XiaoYaoYouLauncher.Services;

public static class DelphiCoreBridge
{
    private const string CoreDllName = "lgcore.dll";

    /// <summary>
    /// The managed delegate handed to native code must stay referenced for as long as the library
    /// may call it, or the garbage collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void ProgressCallback(double percent, double speedMBps, long downloadedBytes, long totalBytes, int etaSeconds);

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int XYY_InitEngine(string installDir);

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall)]
    public static extern void XYY_ShutdownEngine();

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int XYY_StartDownload(string manifestUrl, int threadCount, ProgressCallback callback);

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall)]
    public static extern void XYY_PauseDownload();

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int XYY_VerifyClientFiles(string installDir, ProgressCallback callback);

    [DllImport(CoreDllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    public static extern int XYY_LaunchGame(string installDir, string serverHost, string authToken, string launchArgs);

    /// <summary>
    /// Looks only in the application's base directory for the library file.
    /// </summary>
    public static bool IsNativeCoreAvailable() => File.Exists(Path.Combine(AppContext.BaseDirectory, CoreDllName));
}
