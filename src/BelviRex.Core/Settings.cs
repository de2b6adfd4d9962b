/*
 * Holds launcher settings as static fields with defaults, stored in a key=value settings.ini. Init
 * must run first: it sets the root that SettingsPath uses, moves old-named files from the root
 * into the data folder, then calls Load. Load overwrites the defaults with any valid values it
 * finds, and Save writes all fields back. Both swallow errors, so an unreadable or unwritable file
 * leaves the current values in place.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace BelviRex
{
    // Persisted local settings (settings.ini)
    public static class Settings
    {
        public static bool RememberUser = false;
        public static string SavedUser = "";
        public static string Language = "en";
        public static double Volume = 0.5;
        public static bool MusicOn = true;
        private static string _wowRoot = "";

        // Dossier Data cible + migration des anciens fichiers, puis Load().
        public static void Init(string wowRoot)
        {
            _wowRoot = wowRoot;
            MigrateOldFiles(wowRoot);
            Load();
        }

        private static string SettingsPath() { return Config.PathIn(_wowRoot, "settings.ini"); }

        private static void MigrateOldFiles(string wowRoot)
        {
            try
            {
                // For each (old, new) pair, the old file in the root is moved if the new one is
                // absent, otherwise deleted so the new copy wins; an exception silently stops the
                // remaining pairs.
                string folder = Config.DataFolder(wowRoot);
                foreach (var m in new[] { new[] { "adh_settings.ini", "settings.ini" }, new[] { "adh_patch_versions.json", "patch_versions.json" } })
                {
                    string oldPath = Path.Combine(wowRoot, m[0]);
                    string newPath = Path.Combine(folder, m[1]);
                    if (File.Exists(oldPath) && !File.Exists(newPath)) File.Move(oldPath, newPath);
                    else if (File.Exists(oldPath) && File.Exists(newPath)) File.Delete(oldPath);
                }
            }
            catch { }
        }

        public static void Load()
        {
            try
            {
                string p = SettingsPath();
                if (!File.Exists(p)) return;
                foreach (string raw in File.ReadAllLines(p))
                {
                    string line = raw.Trim();
                    // Blank and # lines are skipped, as are lines with no '=' or a leading '=';
                    // keys are case-insensitive, unknown keys are ignored and later lines override
                    // earlier ones.
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    int eq = line.IndexOf('=');
                    if (eq <= 0) continue;
                    string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                    string val = line.Substring(eq + 1).Trim();
                    switch (key)
                    {
                        // Only exactly "1" means true; any other value means false.
                        case "remember_user": RememberUser = val == "1"; break;
                        case "saved_user": SavedUser = val; break;
                        // A language not listed in Lang.Codes is ignored, keeping the previous
                        // value.
                        case "language": if (Array.IndexOf(Lang.Codes, val) >= 0) Language = val; break;
                        case "volume":
                            double v;
                            // Invariant culture makes "0.75" parse whatever the system locale; the
                            // result is clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0.
                            if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) Volume = Math.Max(0, Math.Min(1, v));
                            break;
                        case "music_on": MusicOn = val == "1"; break;
                    }
                }
                if (!RememberUser) SavedUser = ""; // never keep a stale username around
                // Reached only when the file exists and was read without error; otherwise
                // Lang.Current is left unchanged.
                Lang.Current = Language;
            }
            catch { }
        }

        public static void Save()
        {
            try
            {
                var sb = new StringBuilder();
                sb.AppendLine("# AD Honores Launcher settings");
                sb.AppendLine("# The password is never stored here.");
                sb.AppendLine("remember_user=" + (RememberUser ? "1" : "0"));
                // The username is written only when RememberUser is set, matching the clearing
                // done in Load.
                sb.AppendLine("saved_user=" + (RememberUser ? (SavedUser ?? "") : ""));
                sb.AppendLine("language=" + Language);
                // Two decimals in invariant culture, e.g. 0.5 becomes "0.50", which Load parses
                // back the same way.
                sb.AppendLine("volume=" + Volume.ToString("0.00", CultureInfo.InvariantCulture));
                sb.AppendLine("music_on=" + (MusicOn ? "1" : "0"));
                File.WriteAllText(SettingsPath(), sb.ToString(), new UTF8Encoding(false)); // BOM-less
            }
            catch { }
        }
    }
}
