using System;
using System.Diagnostics;
using System.IO;

namespace BelviRex
{
    // The WoW folder and the game client in it.
    public static class GameLauncher
    {
        // The launcher runs from the WoW folder.
        public static string FindWowRoot() { return Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory); }

        public static bool WowExeExists(string root) { return File.Exists(Path.Combine(root, "Wow.exe")); }

        public static bool IsValidWowFolder(string root) { return WowExeExists(root) && Directory.Exists(Path.Combine(root, "Data")); }

        // Ends running clients before their files are touched.
        public static void CloseRunningWow()
        {
            foreach (Process p in Process.GetProcessesByName("Wow"))
            {
                try { p.Kill(); p.WaitForExit(5000); } catch { }
                p.Dispose();
            }
        }

        // Data/<locale>/realmlist.wtf for every locale folder (enUS, frFR...).
        public static void WriteRealmlist(string root)
        {
            foreach (string locale in Directory.GetDirectories(Path.Combine(root, "Data")))
                File.WriteAllText(Path.Combine(locale, "realmlist.wtf"), "set realmlist gameserver.example\r\n");
        }

        public static void LaunchWow(string root)
        {
            Process.Start(new ProcessStartInfo(Path.Combine(root, "Wow.exe")) { WorkingDirectory = root })?.Dispose();
        }
    }
}
