/*
 * Checks GameLauncher's folder test, realmlist writing and client start against new empty temp
 * folders from TestFolder, so no real WoW install is needed.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace BelviRex.Tests
{
    public class GameLauncherTests
    {
        [Fact]
        public void Wow_folder_needs_Wow_exe_and_Data()
        {
            string root = TestFolder.Create();
            Assert.False(GameLauncher.WowExeExists(root));
            Assert.False(GameLauncher.IsValidWowFolder(root));

            // An empty file is enough because WowExeExists only tests that the file exists; the
            // folder stays invalid until Data is also created.
            File.WriteAllText(Path.Combine(root, "Wow.exe"), "");
            Assert.True(GameLauncher.WowExeExists(root));
            Assert.False(GameLauncher.IsValidWowFolder(root));

            Directory.CreateDirectory(Path.Combine(root, "Data"));
            Assert.True(GameLauncher.IsValidWowFolder(root));
        }

        [Fact]
        public void Realmlist_is_written_in_every_locale_folder()
        {
            string root = TestFolder.Create();
            Directory.CreateDirectory(Path.Combine(root, "Data", "enUS"));
            Directory.CreateDirectory(Path.Combine(root, "Data", "frFR"));

            // WriteRealmlist writes into every subfolder of Data, so both enUS and frFR get a
            // file; Trim removes the CRLF the method writes after the line.
            GameLauncher.WriteRealmlist(root);

            foreach (string locale in new[] { "enUS", "frFR" })
                Assert.Equal("set realmlist gameserver.example", File.ReadAllText(Path.Combine(root, "Data", locale, "realmlist.wtf")).Trim());
        }

        [Fact]
        public void LaunchWow_starts_the_client_in_the_wow_folder()
        {
            string root = TestFolder.Create();
            File.Copy(Path.Combine(RepoRoot(), "stubs", "Wow.exe"), Path.Combine(root, "Wow.exe"));
            string note = Path.Combine(root, "wow-started.txt");

            GameLauncher.LaunchWow(root);

            // LaunchWow returns without waiting for the client, so this polls up to 100 times at
            // 50 ms, about 5 seconds; if the note never appears, ReadAllText throws and the test
            // fails.
            for (int i = 0; i < 100 && !File.Exists(note); i++) Thread.Sleep(50);
            Assert.Equal("started in " + root, File.ReadAllText(note).Trim());
        }

        /// <summary>
        /// Walks up from the test output folder to the first parent holding BelviRex.slnx; if there
        /// is none, GetDirectoryName reaches null and Path.Combine throws.
        /// </summary>
        private static string RepoRoot()
        {
            string dir = System.AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "BelviRex.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
