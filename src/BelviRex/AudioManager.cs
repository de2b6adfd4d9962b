/*
 * Plays sounds through WPF MediaPlayer: one long-lived player for the music and a fresh player for
 * each sound effect. Files are read from Assets.SfxDir, and the volume and music switch come from
 * Settings. ToggleMusic and SetVolume save Settings at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace BelviRex
{
    // Looping music and interface sounds, at Settings.Volume.
    public static class AudioManager
    {
        private static readonly MediaPlayer _music = new MediaPlayer();
        private static readonly List<MediaPlayer> _sounds = new List<MediaPlayer>(); // held until they end

        public static void Init()
        {
            try
            {
                // Rewinding and replaying on MediaEnded is what makes the music loop.
                _music.MediaEnded += (s, e) => { _music.Position = TimeSpan.Zero; _music.Play(); };
                _music.Open(new Uri(Path.Combine(Assets.SfxDir, "music.mp3")));
                _music.Volume = Settings.Volume;
                // With music off, the track is opened but stays silent until ToggleMusic.
                if (Settings.MusicOn) _music.Play();
            }
            catch { }
        }

        public static void ToggleMusic()
        {
            Settings.MusicOn = !Settings.MusicOn;
            Settings.Save();
            if (Settings.MusicOn) _music.Play(); else _music.Pause();
        }

        public static void SetVolume(double v)
        {
            // Clamps to 0..1, so 1.4 becomes 1 and -0.2 becomes 0. Only the music player changes
            // now; sounds already playing keep their volume, and new ones pick up the new value.
            Settings.Volume = Math.Max(0, Math.Min(1, v));
            Settings.Save();
            _music.Volume = Settings.Volume;
        }

        public static void Play(string name)
        {
            try
            {
                string file = Path.Combine(Assets.SfxDir, name + ".wav");
                // A missing .wav plays nothing and raises nothing.
                if (!File.Exists(file)) return;
                var p = new MediaPlayer { Volume = Settings.Volume };
                // The list holds the player until its sound ends; the player then closes and
                // removes itself.
                p.MediaEnded += (s, e) => { p.Close(); _sounds.Remove(p); };
                _sounds.Add(p);
                p.Open(new Uri(file));
                p.Play();
            }
            catch { }
        }

        public static void Stop() { try { _music.Stop(); } catch { } }
    }
}
