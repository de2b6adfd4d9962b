/*
 * Tests loading, saving and checking of Settings in a WoW folder. xUnit builds a new instance per
 * test, so each test gets its own _root, and the constructor first resets the process-wide
 * Settings and Lang values.
 */
using System.IO;
using Xunit;

namespace BelviRex.Tests
{
    public class SettingsTests
    {
        private readonly string _root = TestFolder.Create();

        public SettingsTests()
        {
            Settings.RememberUser = false;
            Settings.SavedUser = "";
            Settings.Language = "en";
            Settings.Volume = 0.5;
            Settings.MusicOn = true;
            Lang.Current = "en";
        }

        [Fact]
        public void Save_then_load_keeps_account_language_volume_and_music()
        {
            // Init comes first so that Save writes into this root's ADHLauncher folder.
            Settings.Init(_root);
            Settings.RememberUser = true;
            Settings.SavedUser = "arthas";
            Settings.Language = "fr";
            Settings.Volume = 0.25;
            Settings.MusicOn = false;
            Settings.Save();

            // Values are reset in memory before reloading, so the checks below prove they came
            // from the file; Lang.Current is expected to follow the loaded language.
            Settings.SavedUser = "";
            Settings.Language = "en";
            Settings.Volume = 0.5;
            Settings.MusicOn = true;
            Settings.Init(_root);

            Assert.True(Settings.RememberUser);
            Assert.Equal("arthas", Settings.SavedUser);
            Assert.Equal("fr", Settings.Language);
            Assert.Equal("fr", Lang.Current);
            Assert.Equal(0.25, Settings.Volume);
            Assert.False(Settings.MusicOn);
        }

        [Fact]
        public void Old_settings_file_is_moved_into_the_data_folder()
        {
            File.WriteAllText(Path.Combine(_root, "adh_settings.ini"), "language=es\n");

            // Init is expected to move adh_settings.ini from the WoW root to
            // ADHLauncher/settings.ini and then read it.
            Settings.Init(_root);

            Assert.False(File.Exists(Path.Combine(_root, "adh_settings.ini")));
            Assert.True(File.Exists(Path.Combine(_root, "ADHLauncher", "settings.ini")));
            Assert.Equal("es", Settings.Language);
        }

        [Fact]
        public void Load_ignores_unknown_language_clamps_volume_and_drops_name_without_remember()
        {
            Directory.CreateDirectory(Path.Combine(_root, "ADHLauncher"));
            // remember_user=0 means saved_user is dropped, "de" is not accepted so "en" stays, and
            // volume 3 is expected to be clamped to 1.0.
            File.WriteAllText(Path.Combine(_root, "ADHLauncher", "settings.ini"),
                "remember_user=0\nsaved_user=bob\nlanguage=de\nvolume=3\n");

            Settings.Init(_root);

            Assert.Equal("en", Settings.Language);
            Assert.Equal(1.0, Settings.Volume);
            Assert.Equal("", Settings.SavedUser);
        }
    }
}
