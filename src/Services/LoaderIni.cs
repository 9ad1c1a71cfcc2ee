/*
 * Reads and writes the launcher's settings in one section of an INI file next to the executable,
 * without disturbing other sections. Load and Save both go through ReadSection, which turns the
 * section into a case-insensitive key map. Save merges the new values into the existing map before
 * WriteSection replaces the section's lines. Keys already in the file that Save does not set are
 * therefore kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using XiaoYaoYouLauncher.Models;

namespace XiaoYaoYouLauncher.Services;

public static class LoaderIni
{
    public static string FilePath => Path.Combine(AppContext.BaseDirectory, "loader.ini");
    private const string Section = "Config";

    public static void Load(LauncherSettings settings, out bool remember, out bool autoLogin,
        out string lastAccount, out string server)
    {
        // The out values get defaults first, so a missing file or section leaves remember on,
        // auto-login off and both strings empty.
        remember = true;
        autoLogin = false;
        lastAccount = "";
        server = "";
        var map = ReadSection(Section);
        // Each setting keeps its current value when its key is missing or empty in the file, so
        // Load only overrides what the file actually states.
        settings.InstallPath = Get(map, "InstallPath", settings.InstallPath);
        settings.WindowMode = Get(map, "WindowMode", settings.WindowMode);
        settings.Resolution = Get(map, "Resolution", settings.Resolution);
        settings.LaunchArgs = Get(map, "LaunchArgs", settings.LaunchArgs);
        settings.UiLanguage = Get(map, "UiLanguage", settings.UiLanguage);
        settings.MinimizeToTrayOnLaunch = GetBool(map, "MinimizeToTray", settings.MinimizeToTrayOnLaunch);
        settings.EnableDynamicBackdrop = GetBool(map, "DynamicBackdrop", settings.EnableDynamicBackdrop);
        settings.MuteLauncherAudio = GetBool(map, "MuteAudio", settings.MuteLauncherAudio);
        settings.AutoCheckLauncherUpdate = GetBool(map, "AutoCheckUpdate", settings.AutoCheckLauncherUpdate);
        remember = GetBool(map, "RememberAccount", true);
        autoLogin = GetBool(map, "AutoLogin", false);
        lastAccount = Get(map, "LastAccount", "");
        server = Get(map, "Server", "");
    }

    public static void Save(LauncherSettings settings, bool remember, bool autoLogin, string lastAccount, string server)
    {
        var map = ReadSection(Section);
        Set(map, "InstallPath", settings.InstallPath);
        Set(map, "WindowMode", settings.WindowMode);
        Set(map, "Resolution", settings.Resolution);
        Set(map, "LaunchArgs", settings.LaunchArgs);
        Set(map, "UiLanguage", settings.UiLanguage);
        Set(map, "MinimizeToTray", settings.MinimizeToTrayOnLaunch ? "1" : "0");
        Set(map, "DynamicBackdrop", settings.EnableDynamicBackdrop ? "1" : "0");
        Set(map, "MuteAudio", settings.MuteLauncherAudio ? "1" : "0");
        Set(map, "AutoCheckUpdate", settings.AutoCheckLauncherUpdate ? "1" : "0");
        Set(map, "RememberAccount", remember ? "1" : "0");
        Set(map, "AutoLogin", autoLogin ? "1" : "0");
        Set(map, "LastAccount", lastAccount ?? "");
        // A blank server is not written, so the previously saved server survives a save made
        // before any server was chosen.
        if (!string.IsNullOrWhiteSpace(server))
            Set(map, "Server", server);
        WriteSection(Section, map);
    }

    private static Dictionary<string, string> ReadSection(string name)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(FilePath)) return map;
        bool inSection = false;
        foreach (var raw in File.ReadAllLines(FilePath))
        {
            var line = raw.Trim();
            // Lines starting with ';' or '#' are comments. Keys are matched case-insensitively, a
            // later duplicate key overwrites an earlier one, and lines whose '=' is first or
            // absent are skipped.
            if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                inSection = string.Equals(line[1..^1].Trim(), name, StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (!inSection) continue;
            var eq = line.IndexOf('=');
            if (eq <= 0) continue;
            map[line[..eq].Trim()] = line[(eq + 1)..].Trim();
        }
        return map;
    }

    private static void WriteSection(string name, Dictionary<string, string> values)
    {
        // The section runs from its header up to the next header with a different name, or to the
        // end of the file. For example, in "[A]", "x=1", "[Config]", "k=v", "[B]", start is 2 and
        // end is 4. Comments and blank lines inside the replaced range are not kept.
        var lines = File.Exists(FilePath) ? File.ReadAllLines(FilePath).ToList() : [];
        int start = -1;
        int end = lines.Count;
        for (int i = 0; i < lines.Count; i++)
        {
            var line = lines[i].Trim();
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                var section = line[1..^1].Trim();
                if (start >= 0 && !string.Equals(section, name, StringComparison.OrdinalIgnoreCase))
                {
                    end = i;
                    break;
                }
                if (string.Equals(section, name, StringComparison.OrdinalIgnoreCase))
                    start = i;
            }
        }
        var block = new List<string> { "[" + name + "]" };
        foreach (var kv in values)
            block.Add(kv.Key + "=" + kv.Value);

        if (start < 0)
        {
            // A new section is appended after one blank separator line when the file does not
            // already end with an empty line.
            if (lines.Count > 0 && lines[^1].Length > 0) lines.Add("");
            lines.AddRange(block);
        }
        else
        {
            lines.RemoveRange(start, end - start);
            lines.InsertRange(start, block);
        }
        // Written as UTF-8 with a byte-order mark.
        File.WriteAllLines(FilePath, lines, new System.Text.UTF8Encoding(true));
    }

    private static string Get(Dictionary<string, string> map, string key, string fallback)
        => map.TryGetValue(key, out var v) && v.Length > 0 ? v : fallback;

    private static bool GetBool(Dictionary<string, string> map, string key, bool fallback)
    {
        if (!map.TryGetValue(key, out var v) || v.Length == 0) return fallback;
        // Only "1", "true" and "True" read as true. Any other non-empty value, such as "TRUE" or
        // "yes", reads as false rather than falling back.
        return v == "1" || v == "true" || v == "True";
    }

    private static void Set(Dictionary<string, string> map, string key, string value)
        => map[key] = value ?? "";
}
