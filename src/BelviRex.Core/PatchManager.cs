/*
 * Brings a game folder up to date from a remote patch manifest. UpdateAsync fetches the manifest
 * and ParseManifest splits it into PatchInfo entries. For each entry, NeedsUpdate checks the file
 * on disk and a local name=version cache, then InstallFileAsync downloads it to a temporary file,
 * checks its SHA-256 and moves it into place. The cache is loaded once per run and rewritten after
 * every successful install, so an interrupted run keeps the versions it already installed.
 * Progress goes to the caller's callback as (message, percent), where -1 means indeterminate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace BelviRex
{
    /// <summary>
    /// One manifest entry; the fields start as empty strings and ExtractString returns "" for
    /// absent keys, so later string checks never see null from parsing.
    /// </summary>
    public class PatchInfo
    {
        public string Name = "";
        public int Version;
        public string TargetFolder = "";
        public string Sha256 = "";
        public string Url = "";

        /// <summary>
        /// Matches on the bare name only, case-insensitively, so an entry with that name is treated
        /// as the client executable whatever its TargetFolder.
        /// </summary>
        public bool IsClientExe
        {
            get { return string.Equals(Name, "Wow.exe", StringComparison.OrdinalIgnoreCase); }
        }
    }

    public class PatchManager
    {
        /// <summary>
        /// Root folder that every target path is built from and confined to by IsInsideRoot.
        /// </summary>
        private readonly string _wowRoot;
        /// <summary>
        /// A single client is reused for all downloads made by this manager.
        /// </summary>
        private readonly HttpClient _http;

        public PatchManager(string wowRoot)
        {
            _wowRoot = wowRoot;
            _http = new HttpClient();
            _http.Timeout = TimeSpan.FromMinutes(30);
        }

        // AUTO-DELETE: Data\frFR\patch-frFR-Z.mpq (jamais telecharge, jamais recree)
        public void DeleteFrFrPatch(Action<string, int> progress)
        {
            try
            {
                // Fixed path, removed on every UpdateAsync call before the manifest is even
                // fetched.
                string target = Path.Combine(_wowRoot, "Data", "frFR", "patch-frFR-Z.mpq");
                if (File.Exists(target))
                {
                    progress("frFR patch...", -1);
                    File.Delete(target);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a locked file, becomes one user-facing message with the
                // original text appended, and it aborts UpdateAsync before any download.
                throw new Exception("Impossible de supprimer patch-frFR-Z.mpq. Fermez WoW et reessayez. " + ex.Message);
            }
        }

        /// <summary>
        /// Exceptions from the fetch, an empty list or any install reach the caller and stop the
        /// remaining entries, but versions already installed stay recorded in the cache.
        /// </summary>
        public async Task UpdateAsync(Action<string, int> progress, UpdateMode mode = UpdateMode.Normal)
        {
            DeleteFrFrPatch(progress);
            progress(mode == UpdateMode.Repair ? Lang.T("verify_all") : Lang.T("checking"), -1);

            string manifest;
            try { manifest = await ApiClient.GetVersionManifestAsync(); }
            catch (Exception ex) { throw new Exception("Impossible de recuperer la liste des patchs: " + ex.Message); }

            var patches = ParseManifest(manifest);
            // Also reached when the text has no "patches" key or no entry with both a name and a
            // url, so nothing is touched.
            if (patches.Count == 0) throw new Exception("La liste des patchs est vide ou illisible.");

            var local = LoadLocalVersions();
            // done counts every entry, skipped ones included, so the last percent is 100;
            // installed counts only real replacements and picks the final message.
            int done = 0;
            int installed = 0;

            foreach (PatchInfo p in patches)
            {
                // les patchs frFR ne sont jamais telecharges
                if (p.Name.IndexOf("frFR", StringComparison.OrdinalIgnoreCase) >= 0) { done++; continue; }

                // An empty TargetFolder installs directly into the root.
                string folder = string.IsNullOrEmpty(p.TargetFolder) ? _wowRoot : Path.Combine(_wowRoot, p.TargetFolder);
                string targetPath = Path.Combine(folder, p.Name);

                // chemins hors du dossier WoW ignores
                if (!IsInsideRoot(folder, true) || !IsInsideRoot(targetPath, false)) { done++; continue; }

                if (NeedsUpdate(p, targetPath, local, mode, progress))
                {
                    // A new TargetFolder may not exist yet.
                    Directory.CreateDirectory(folder);
                    await InstallFileAsync(p, targetPath, progress);
                    // Saving after each install means a failure on a later entry does not lose the
                    // versions recorded so far.
                    local[p.Name] = p.Version;
                    SaveLocalVersions(local);
                    installed++;
                }
                done++;
                // Example: done=3 with 12 entries gives 3/12*100 = 25.
                progress(done + "/" + patches.Count, (int)((double)done / Math.Max(1, patches.Count) * 100.0));
            }

            // Repair mode always ends with its own message, whether or not anything was
            // reinstalled.
            if (mode == UpdateMode.Repair) progress(Lang.T("repair_done"), 100);
            else if (installed > 0) progress(Lang.T("done_update"), 100);
            else progress(Lang.T("uptodate"), 100);
        }

        /// <summary>
        /// Checks in order: a missing file always installs; Repair mode compares hashes and ignores
        /// the cache; Normal mode compares only the cached version.
        /// </summary>
        private bool NeedsUpdate(PatchInfo p, string targetPath, Dictionary<string, int> local, UpdateMode mode, Action<string, int> progress)
        {
            if (!File.Exists(targetPath)) return true;                 // file missing -> (re)install
            // In Repair mode a file whose entry has no hash is kept, even if the manifest version
            // is newer.
            if (mode == UpdateMode.Repair)
            {
                if (string.IsNullOrEmpty(p.Sha256)) return false;      // sans hash : on ne reinstalle pas a l'aveugle
                progress(Lang.T("verifying") + " " + p.Name + "...", -1);
                // Case-insensitive because Sha256File returns lowercase hex, while the manifest
                // may use uppercase.
                return !string.Equals(Sha256File(targetPath), p.Sha256, StringComparison.OrdinalIgnoreCase);
            }
            // cle absente traitee comme version 0 => reinstalle Wow.exe, remplit le cache au passage
            int ver = local.ContainsKey(p.Name) ? local[p.Name] : 0;
            // A non-client file on disk with no cache entry installs only if the manifest version
            // is above 0; e.g. version 3 gives 0 < 3 and installs, version 0 is skipped.
            if (p.IsClientExe && ver == 0) return true;
            return ver < p.Version;                                    // normal: same version + present -> skip, no hash
        }

        /// <summary>
        /// The target is touched only after the download and hash check succeed, so a failed
        /// download leaves the existing file as it was.
        /// </summary>
        private async Task InstallFileAsync(PatchInfo p, string targetPath, Action<string, int> progress)
        {
            string tmp = targetPath + ".adhpart";
            // Clears a leftover part file from an earlier interrupted run; errors are ignored
            // because the download opens it with FileMode.Create anyway.
            try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }

            progress(Lang.T("downloading") + " " + p.Name + "...", -1);
            // HTTP or network errors propagate from here; a partial part file left behind is
            // removed at the start of the next install of this entry.
            await DownloadFileAsync(p.Url, tmp, p.Name, progress);

            // When the manifest gives no hash, the download is installed as is.
            if (!string.IsNullOrEmpty(p.Sha256))
            {
                progress(Lang.T("verifying") + " " + p.Name + "...", -1);
                if (!string.Equals(Sha256File(tmp), p.Sha256, StringComparison.OrdinalIgnoreCase))
                {
                    try { File.Delete(tmp); } catch { }
                    throw new Exception("Le fichier " + p.Name + " est corrompu (hash invalide). Reessayez.");
                }
            }

            progress(Lang.T("installing") + " " + p.Name + "...", -1);
            try
            {
                if (File.Exists(targetPath))
                {
                    // sauvegarde .original au premier remplacement de Wow.exe (no-op si deja la)
                    if (p.IsClientExe)
                    {
                        // Made only once, so the backup keeps the first executable that was
                        // replaced; a failed copy is ignored and the replacement still goes ahead.
                        string backup = targetPath + ".original";
                        if (!File.Exists(backup)) { try { File.Copy(targetPath, backup); } catch { } }
                    }
                    // Delete comes first because this File.Move overload throws when the
                    // destination exists.
                    File.Delete(targetPath);
                }
                File.Move(tmp, targetPath);
            }
            catch (Exception ex)
            {
                // The part file is removed before rethrowing; the message differs for the client
                // executable.
                try { if (File.Exists(tmp)) File.Delete(tmp); } catch { }
                if (p.IsClientExe) throw new Exception("Impossible de remplacer Wow.exe. Fermez completement WoW et relancez le launcher. " + ex.Message);
                throw new Exception("Impossible d'installer " + p.Name + ". Fermez WoW et reessayez. " + ex.Message);
            }
        }

        /// <summary>
        /// Streams the body in 80 KB chunks straight to destPath, so the file never sits whole in
        /// memory; ResponseHeadersRead lets reading start once the headers arrive.
        /// </summary>
        private async Task DownloadFileAsync(string url, string destPath, string name, Action<string, int> progress)
        {
            using (HttpResponseMessage resp = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                // A non-success status throws here, before destPath is created.
                resp.EnsureSuccessStatusCode();
                long? total = resp.Content.Headers.ContentLength;
                using (Stream input = await resp.Content.ReadAsStreamAsync())
                using (FileStream output = new FileStream(destPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    byte[] buffer = new byte[81920];
                    long readTotal = 0;
                    int lastPct = -1;
                    int read;
                    while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await output.WriteAsync(buffer, 0, read);
                        readTotal += read;
                        // With a known length, progress fires only when the whole percent changes;
                        // e.g. 5,242,880 of 10,485,760 bytes gives 50. Without a length it fires
                        // every chunk, in whole megabytes with -1.
                        if (total.HasValue && total.Value > 0)
                        {
                            int pct = (int)((double)readTotal / total.Value * 100.0);
                            if (pct != lastPct) { lastPct = pct; progress(Lang.T("downloading") + " " + name + " (" + pct + "%)", pct); }
                        }
                        else progress(Lang.T("downloading") + " " + name + " (" + (readTotal / 1024 / 1024) + " MB)", -1);
                    }
                }
            }
        }

        /// <summary>
        /// Both paths are made absolute, stripped of a trailing separator and compared
        /// case-insensitively; an empty value stands for the current directory.
        /// </summary>
        private bool IsInsideRoot(string path, bool allowRoot)
        {
            string root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(_wowRoot) ? "." : _wowRoot));
            string full = Path.TrimEndingDirectorySeparator(Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path));
            if (string.Equals(full, root, StringComparison.OrdinalIgnoreCase)) return allowRoot;
            // The appended separator stops sibling prefixes from matching: root C:\Game accepts
            // C:\Game\Data\a.mpq but rejects C:\GameOld\a.mpq.
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        private string LocalVersionPath()
        {
            return Config.PathIn(_wowRoot, "patch_versions.json");
        }

        /// <summary>
        /// One name=version pair per line; lines without exactly one '=' or with a non-integer
        /// value are skipped, and later lines override earlier ones. A read error returns whatever
        /// was parsed so far, and NeedsUpdate treats missing names as version 0.
        /// </summary>
        private Dictionary<string, int> LoadLocalVersions()
        {
            var dict = new Dictionary<string, int>();
            try
            {
                string path = LocalVersionPath();
                if (!File.Exists(path)) return dict;
                foreach (string line in File.ReadAllText(path).Split('\n'))
                {
                    string[] parts = line.Split('=');
                    int v;
                    if (parts.Length == 2 && int.TryParse(parts[1].Trim(), out v)) dict[parts[0].Trim()] = v;
                }
            }
            catch { }
            return dict;
        }

        /// <summary>
        /// The whole dictionary is rewritten each time; a failed write is ignored, so the only
        /// effect is an outdated cache on the next run.
        /// </summary>
        private void SaveLocalVersions(Dictionary<string, int> dict)
        {
            try
            {
                var sb = new StringBuilder();
                foreach (KeyValuePair<string, int> kv in dict) sb.Append(kv.Key).Append("=").Append(kv.Value).Append("\n");
                File.WriteAllText(LocalVersionPath(), sb.ToString());
            }
            catch { }
        }

        // Lecture tolerante du manifeste : chaque objet {...} de premier niveau apres "patches" devient un PatchInfo.
        private List<PatchInfo> ParseManifest(string json)
        {
            var result = new List<PatchInfo>();
            if (string.IsNullOrEmpty(json)) return result;
            int start = json.IndexOf("\"patches\"", StringComparison.OrdinalIgnoreCase);
            if (start < 0) return result;
            string body = json.Substring(start);
            // Braces are counted from the "patches" key on; each balanced object at depth 0 goes
            // to ParsePatchObject, nested objects stay inside their parent, and rejected objects
            // are dropped. Example: "patches":[{...},{...}] gives two substrings.
            int depth = 0;
            int objStart = -1;
            for (int i = 0; i < body.Length; i++)
            {
                char c = body[i];
                if (c == '{')
                {
                    if (depth == 0) objStart = i;
                    depth++;
                }
                else if (c == '}')
                {
                    depth--;
                    if (depth == 0 && objStart >= 0)
                    {
                        PatchInfo info = ParsePatchObject(body.Substring(objStart, i - objStart + 1));
                        if (info != null) result.Add(info);
                        objStart = -1;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Name and Url are required; other missing keys become "" or 0, and any exception rejects
        /// the object.
        /// </summary>
        private PatchInfo ParsePatchObject(string obj)
        {
            try
            {
                var info = new PatchInfo();
                info.Name = ExtractString(obj, "name");
                info.TargetFolder = ExtractString(obj, "target_folder");
                info.Sha256 = ExtractString(obj, "sha256");
                info.Url = ExtractString(obj, "url");
                info.Version = ExtractInt(obj, "version");
                if (string.IsNullOrEmpty(info.Name) || string.IsNullOrEmpty(info.Url)) return null;
                return info;
            }
            catch { return null; }
        }

        /// <summary>
        /// Takes the first case-insensitive match of the quoted key, then returns the text between
        /// the next two double quotes after its colon; e.g. "name": "patch-4.mpq" gives
        /// patch-4.mpq.
        /// </summary>
        private string ExtractString(string obj, string key)
        {
            int keyPos = obj.IndexOf("\"" + key + "\"", StringComparison.OrdinalIgnoreCase);
            if (keyPos < 0) return "";
            int colon = obj.IndexOf(':', keyPos);
            if (colon < 0) return "";
            int open = obj.IndexOf('"', colon + 1);
            if (open < 0) return "";
            int close = obj.IndexOf('"', open + 1);
            if (close < 0) return "";
            return obj.Substring(open + 1, close - open - 1);
        }

        /// <summary>
        /// Collects the first run of digits after the colon; e.g. "version": 12, gives 12. No
        /// digits, or a number too large for int, gives 0.
        /// </summary>
        private int ExtractInt(string obj, string key)
        {
            int keyPos = obj.IndexOf("\"" + key + "\"", StringComparison.OrdinalIgnoreCase);
            if (keyPos < 0) return 0;
            int colon = obj.IndexOf(':', keyPos);
            if (colon < 0) return 0;
            var digits = new StringBuilder();
            for (int i = colon + 1; i < obj.Length; i++)
            {
                char c = obj[i];
                if (char.IsDigit(c)) digits.Append(c);
                else if (digits.Length > 0) break;
            }
            int value;
            return int.TryParse(digits.ToString(), out value) ? value : 0;
        }

        /// <summary>
        /// Hashes the whole file and returns 64 lowercase hex characters.
        /// </summary>
        private string Sha256File(string path)
        {
            using (SHA256 sha = SHA256.Create())
            using (FileStream fs = File.OpenRead(path))
            {
                byte[] hash = sha.ComputeHash(fs);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
