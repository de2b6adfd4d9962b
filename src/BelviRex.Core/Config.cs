using System;
using System.IO;

namespace BelviRex
{
    // Launcher server address and the launcher's own folder inside the WoW folder.
    public static class Config
    {
        public static string LauncherUrl
        {
            get
            {
                string url = Environment.GetEnvironmentVariable("ADH_LAUNCHER_URL");
                return string.IsNullOrEmpty(url) ? "https://launcher.example" : url.TrimEnd('/');
            }
        }

        // <wowRoot>/ADHLauncher, created when missing.
        public static string DataFolder(string wowRoot)
        {
            string folder = Path.Combine(wowRoot, "ADHLauncher");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string PathIn(string wowRoot, string name) { return Path.Combine(DataFolder(wowRoot), name); }
    }
}
