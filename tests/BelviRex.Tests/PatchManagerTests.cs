/*
 * Runs PatchManager.UpdateAsync against StubServer, which serves patches.txt entries and files the
 * test writes, then checks the WoW folder, the saved versions and the progress messages. Run
 * collects every message, and the tests read the last one as the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace BelviRex.Tests
{
    public class PatchManagerTests
    {
        /// <summary>
        /// The percent passed to the callback is ignored; onMessage lets a test act in the middle
        /// of an update, as the hash test does.
        /// </summary>
        private static async Task<List<string>> Run(StubServer server, UpdateMode mode, Action<string> onMessage = null)
        {
            var messages = new List<string>();
            await new PatchManager(server.WowRoot).UpdateAsync((msg, pct) => { messages.Add(msg); onMessage?.Invoke(msg); }, mode);
            return messages;
        }

        [Fact]
        public async Task Update_installs_missing_files_skips_frFR_and_outside_then_is_up_to_date()
        {
            using (var server = new StubServer())
            {
                server.AddPatch("patch-4.mpq", 1, "Data", "four");
                // The frFR entry and the ".." entry are expected to be skipped, and the existing
                // patch-frFR-Z.mpq is expected to be deleted.
                server.AddPatch("patch-frFR-5.mpq", 1, "Data/frFR", "french");
                server.AddPatch("escape.mpq", 1, "..", "outside");
                Directory.CreateDirectory(server.InWow("Data/frFR"));
                File.WriteAllText(server.InWow("Data/frFR/patch-frFR-Z.mpq"), "old");

                await Run(server, UpdateMode.Normal);

                Assert.Equal("four", File.ReadAllText(server.InWow("Data/patch-4.mpq")));
                Assert.False(File.Exists(server.InWow("Data/frFR/patch-frFR-5.mpq")));
                // escape.mpq would land one folder above WowRoot; its absence shows that a
                // target_folder leading out of the WoW folder is refused.
                Assert.False(File.Exists(Path.Combine(server.WowRoot, "..", "escape.mpq")));
                Assert.False(File.Exists(server.InWow("Data/frFR/patch-frFR-Z.mpq")));
                // Installed versions are expected in ADHLauncher/patch_versions.json as
                // name=version, here patch-4.mpq=1.
                Assert.Contains("patch-4.mpq=1", File.ReadAllText(server.InWow("ADHLauncher/patch_versions.json")));

                // A second run with the same manifest must download nothing and end with the
                // "uptodate" message.
                var again = await Run(server, UpdateMode.Normal);
                Assert.DoesNotContain(again, m => m.StartsWith("Downloading"));
                Assert.Equal(Lang.T("uptodate"), again[again.Count - 1]);
            }
        }

        [Fact]
        public async Task Higher_version_is_installed_again_and_Wow_exe_keeps_its_original()
        {
            using (var server = new StubServer())
            {
                File.WriteAllText(server.InWow("Wow.exe"), "client");
                // An empty target folder puts Wow.exe at the WoW root; the local "client" is
                // expected to be kept as Wow.exe.original.
                server.AddPatch("Wow.exe", 1, "", "patched client");
                server.AddPatch("patch-4.mpq", 1, "Data", "four");
                await Run(server, UpdateMode.Normal);

                // Wow.exe stays at version 1 while patch-4.mpq goes to 2 with new bytes; the stub
                // computes sha256 anew on each manifest request, so the new hash matches "four
                // v2".
                File.WriteAllText(Path.Combine(server.Data, "patches.txt"), "Wow.exe|1|\npatch-4.mpq|2|Data\n");
                File.WriteAllText(Path.Combine(server.Data, "files", "patch-4.mpq"), "four v2");
                var messages = await Run(server, UpdateMode.Normal);

                Assert.Equal("patched client", File.ReadAllText(server.InWow("Wow.exe")));
                Assert.Equal("client", File.ReadAllText(server.InWow("Wow.exe.original")));
                Assert.Equal("four v2", File.ReadAllText(server.InWow("Data/patch-4.mpq")));
                Assert.Equal(Lang.T("done_update"), messages[messages.Count - 1]);
            }
        }

        [Fact]
        public async Task Download_with_wrong_sha256_throws_and_leaves_nothing()
        {
            using (var server = new StubServer())
            {
                server.AddPatch("patch-4.mpq", 1, "Data", "four");
                // the served bytes change after the manifest gave their sha256
                Action<string> corrupt = m => { if (m.StartsWith("Downloading")) File.WriteAllText(Path.Combine(server.Data, "files", "patch-4.mpq"), "tampered"); };

                // The callback swaps the served file after the manifest hashed "four", so the
                // downloaded "tampered" bytes fail the check; neither the target nor the .adhpart
                // temp file may remain.
                var ex = await Assert.ThrowsAnyAsync<Exception>(() => Run(server, UpdateMode.Normal, corrupt));
                Assert.Contains("hash", ex.Message);
                Assert.False(File.Exists(server.InWow("Data/patch-4.mpq")));
                Assert.False(File.Exists(server.InWow("Data/patch-4.mpq.adhpart")));
            }
        }

        [Fact]
        public async Task Repair_downloads_changed_files_and_leaves_entries_without_sha256()
        {
            using (var server = new StubServer())
            {
                server.AddPatch("patch-4.mpq", 1, "Data", "four");
                // With null content only the patches.txt line is written, so the manifest gives
                // this entry an empty sha256.
                server.AddPatch("patch-5.mpq", 1, "Data", null);
                Directory.CreateDirectory(server.InWow("Data"));
                File.WriteAllText(server.InWow("Data/patch-4.mpq"), "damaged");
                File.WriteAllText(server.InWow("Data/patch-5.mpq"), "local five");

                // Repair is expected to replace "damaged" because its hash differs from the
                // manifest, and to keep patch-5.mpq because its entry has no hash to compare
                // against.
                var messages = await Run(server, UpdateMode.Repair);

                Assert.Equal("four", File.ReadAllText(server.InWow("Data/patch-4.mpq")));
                Assert.Equal("local five", File.ReadAllText(server.InWow("Data/patch-5.mpq")));
                Assert.Equal(Lang.T("repair_done"), messages[messages.Count - 1]);
            }
        }

        [Fact]
        public async Task Empty_manifest_throws()
        {
            using (var server = new StubServer())
            {
                // StubServer starts with an empty patches.txt, so the manifest holds no patches;
                // an error whose message contains "vide" is expected.
                var ex = await Assert.ThrowsAnyAsync<Exception>(() => Run(server, UpdateMode.Normal));
                Assert.Contains("vide", ex.Message);
            }
        }
    }
}
