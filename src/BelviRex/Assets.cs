/*
 * Copies each embedded resource whose name starts with "BelviRex.Assets." into an assets folder
 * under the launcher's data folder. It then records the video path and the sound folder.
 * AudioManager builds its paths from SfxDir, so Extract has to run first.
 */
using System.IO;
using System.Reflection;

namespace BelviRex
{
    // Embedded video, music and sounds, written out as files for the players.
    public static class Assets
    {
        /// <summary>
        /// Both are set only after the copy loop ends without an exception.
        /// </summary>
        public static string BgVideo = "";
        public static string SfxDir = "";

        public static void Extract(string wowRoot)
        {
            try
            {
                string dir = Path.Combine(Config.DataFolder(wowRoot), "assets");
                Directory.CreateDirectory(dir);
                Assembly asm = Assembly.GetExecutingAssembly();
                foreach (string res in asm.GetManifestResourceNames())
                {
                    if (!res.StartsWith("BelviRex.Assets.")) continue;
                    // The prefix is stripped, so "BelviRex.Assets.music.mp3" becomes
                    // assets/music.mp3.
                    string file = Path.Combine(dir, res.Substring("BelviRex.Assets.".Length));
                    using (Stream s = asm.GetManifestResourceStream(res))
                    {
                        // Only the length is compared, and an existing file of equal size is left
                        // as is, so a restart skips the copy.
                        if (File.Exists(file) && new FileInfo(file).Length == s.Length) continue;
                        using (FileStream fs = File.Create(file)) s.CopyTo(fs);
                    }
                }
                // The path is recorded whether or not a background.mp4 resource exists.
                BgVideo = Path.Combine(dir, "background.mp4");
                SfxDir = dir;
            }
            catch { /* launcher works without video and sounds */ }
        }
    }
}
