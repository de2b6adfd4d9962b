/*
 * Runs the launcher's main window: a looping background video, a sprite that runs along with
 * update progress, a music toggle with a sliding volume box, a news overlay built from fetched
 * items, the window chrome, and the Play and Repair flows. Play and Repair follow the same steps:
 * check _busy, save the remembered user, lock the inputs through SetBusy, check the game folder,
 * close any running game, then run PatchManager with a progress callback sent back to the UI
 * thread. SetProgress stores the percentage in _targetPct, and Mascot_Tick reads it on each tick
 * to place the sprite, so the bar and the runner move together. LoadMascotFrames must fill
 * _mascotFrames before StartMascot has any effect.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BelviRex
{
    public partial class MainWindow : Window
    {
        // Background video via MediaElement.
        void StartVideo()
        {
            // Any failure here is swallowed, so the window still opens with its static background.
            try
            {
                // Both checks matter: an empty path would make the Uri constructor throw, and a
                // missing file would leave the element blank.
                if (!string.IsNullOrEmpty(Assets.BgVideo) && File.Exists(Assets.BgVideo))
                {
                    BgVideo.Source = new Uri(Assets.BgVideo);
                    BgVideo.Play();
                }
            }
            catch { /* keep the static background if the video can't play */ }
        }
        /// <summary>
        /// Runs when the clip ends; rewinding to zero and playing again makes the single clip loop.
        /// </summary>
        void BgVideo_MediaEnded(object sender, RoutedEventArgs e)
        {
            try { BgVideo.Position = TimeSpan.Zero; BgVideo.Play(); } catch { }
        }

        // ── Progress mascot: sprite sheet → 10 frames, runs toward the door ──
        void LoadMascotFrames()
        {
            try
            {
                // Without this asset setting the mascot is skipped, _mascotFrames stays null, and
                // StartMascot and Mascot_Tick do nothing.
                if (string.IsNullOrEmpty(Assets.SfxDir)) return;
                // looked up inside the game folder
                string src = Config.PathIn(_wowRoot, "mascot_run.png");
                // If the sheet is not in the game folder, the embedded copy is written there, so
                // later runs find it on disk.
                if (!File.Exists(src))
                {
                    // fallback: pull it from our own embedded resources
                    using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("BelviRex.Assets.mascot_run.png"))
                    {
                        // A null stream means nothing is written, and the existence check below
                        // then returns early.
                        if (s != null) using (var fs = File.Create(src)) s.CopyTo(fs);
                    }
                }
                if (!File.Exists(src)) return;
                var full = new BitmapImage();
                full.BeginInit();
                // OnLoad reads the whole file at EndInit, so the file is not held open afterwards.
                full.CacheOption = BitmapCacheOption.OnLoad;
                full.UriSource = new Uri(src);
                full.EndInit();
                // The sheet is treated as one row of ten equal frames, and width uses integer
                // division: a 540-pixel sheet gives 54-pixel frames, and any leftover pixels on
                // the right are ignored.
                int n = 10, w = full.PixelWidth / n, h = full.PixelHeight;
                var list = new List<BitmapSource>();
                for (int i = 0; i < n; i++) list.Add(new CroppedBitmap(full, new Int32Rect(i * w, 0, w, h)));
                _mascotFrames = list.ToArray();
                Mascot.Visibility = Visibility.Visible;
            }
            catch { /* mascot not required — progress still works with the bar */ }
        }
        void StartMascot()
        {
            if (_mascotFrames == null) return;
            Door.Visibility = Visibility.Visible;
            Mascot.Visibility = Visibility.Visible;
            // The timer is created once and reused across runs; 60 ms gives about 16 frames per
            // second.
            if (_mascotTimer == null) _mascotTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(60) };
            // Removing the handler before adding it keeps a single Tick subscription when
            // StartMascot runs for a second update pass.
            _mascotTimer.Tick -= Mascot_Tick;
            _mascotTimer.Tick += Mascot_Tick;
            _mascotTimer.Start();
        }
        /// <summary>
        /// Only the timer stops; the sprite and door stay visible at their last position.
        /// </summary>
        void StopMascot() { try { _mascotTimer?.Stop(); } catch { } }
        void Mascot_Tick(object s, EventArgs e)
        {
            if (_mascotFrames == null) return;
            // The frame index wraps modulo the frame count, cycling 0 through 9.
            _mascotFrame = (_mascotFrame + 1) % _mascotFrames.Length;
            Mascot.Source = _mascotFrames[_mascotFrame];
            // Before layout ActualWidth is 0, so 460 is used as a fallback track width.
            double trackW = MascotCanvas.ActualWidth > 0 ? MascotCanvas.ActualWidth : 460;
            // The percentage is clamped to 0..1 and scaled to the track minus 54 pixels, so the
            // sprite stops short of the door. For example, 50% on a 460 track gives x = 0.5 * 406
            // = 203.
            double x = Math.Max(0, Math.Min(1, _targetPct / 100.0)) * (trackW - 54);  // door area width = max left
            Canvas.SetLeft(Mascot, x);
            // The door sits 30 pixels from the right edge and is re-placed on each tick, so it
            // follows any change in canvas width.
            Canvas.SetLeft(Door, trackW - 30);   // door pinned at the end
        }

        // ── Audio toggle (first click opens the volume slider, then music on/off) ──
        void Audio_Click(object sender, RoutedEventArgs e)
        {
            // The first click only slides the volume box open; while the box is open, each click
            // toggles the music.
            if (!_volOpen) { OpenVol(true); return; }
            AudioManager.ToggleMusic();
            UpdateAudioIcon();
        }
        void OpenVol(bool open)
        {
            _volOpen = open;
            // Width animates to 108 when opening or 0 when closing, over 200 ms, and eases out so
            // it slows at the end.
            var anim = new DoubleAnimation(open ? 108 : 0, TimeSpan.FromMilliseconds(200))
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            // After the animation completes it holds its final value, which overrides any local
            // Width set on the box.
            VolSliderBox.BeginAnimation(Border.WidthProperty, anim);
        }
        void Vol_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            AudioManager.SetVolume(e.NewValue);
            UpdateAudioIcon();
        }
        void UpdateAudioIcon()
        {
            // Music counts as on only when it is enabled and the volume is above 0.001, so a
            // slider dragged almost to zero shows the off icon.
            bool on = Settings.MusicOn && Settings.Volume > 0.001;
            AudioIcon.Text = on ? "♪" : "×";
            AudioIcon.Foreground = new SolidColorBrush(on ? Color.FromRgb(154, 218, 144) : Color.FromRgb(136, 107, 107));
        }

        // ── News overlay ──
        async void News_Click(object sender, RoutedEventArgs e)
        {
            // The overlay is shown before the load, so the pop-in animation plays while the items
            // are fetched.
            AudioManager.Play("ui_news_open");
            NewsOverlay.Visibility = Visibility.Visible;
            var sx = new DoubleAnimationUsingKeyFrames();
            var sy = new DoubleAnimationUsingKeyFrames();
            // X and Y get the same keyframes, so the panel scales evenly: it grows from 0 to a
            // 1.10 overshoot at 300 ms, dips to 0.97, rises to 1.02, and settles at 1.00 at 560
            // ms.
            foreach (var a in new[] { sx, sy })
            {
                a.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(1.10, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300))));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(0.97, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(420))));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(1.02, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500))));
                a.KeyFrames.Add(new LinearDoubleKeyFrame(1.00, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(560))));
            }
            NewsScale.BeginAnimation(ScaleTransform.ScaleXProperty, sx);
            NewsScale.BeginAnimation(ScaleTransform.ScaleYProperty, sy);
            await LoadNews();
        }

        async Task LoadNews()
        {
            // Old cards are cleared first, so reopening the overlay never duplicates them; a
            // placeholder shows during the fetch.
            NewsList.Children.Clear();
            var loading = new TextBlock
            {
                Text = "...",
                Foreground = Brushes.Gray,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 20)
            };
            NewsList.Children.Add(loading);
            List<NewsItem> items;
            // Any exception from the fetch becomes an empty list, so the overlay shows the no-news
            // message instead of failing.
            try
            {
                items = await NewsManager.GetAsync(false);
            }
            catch
            {
                items = new List<NewsItem>();
            }
            // The placeholder is removed in both cases, before either the cards or the empty
            // message are added.
            NewsList.Children.Clear();

            if (items.Count == 0)
            {
                NewsList.Children.Add(new TextBlock
                {
                    Text = Lang.T("no_news"),
                    Foreground = new SolidColorBrush(Color.FromRgb(111, 145, 105)),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(0, 20, 0, 20)
                });
                return;
            }

            foreach (var n in items)
                NewsList.Children.Add(BuildNewsCard(n));
        }

        Border BuildNewsCard(NewsItem n)
        {
            // Only the left border is 3 pixels wide, forming an accent stripe; ApplyNewsEffect may
            // recolor it later.
            var card = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(153, 22, 46, 24)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(141, 255, 106)),
                BorderThickness = new Thickness(3, 0, 0, 0),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(15, 13, 15, 13),
                Margin = new Thickness(0, 0, 0, 10)
            };

            var stack = new StackPanel();
            var meta = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };
            // The date is shown exactly as the item holds it; a tag, if present, follows on the
            // same line after two spaces.
            meta.Inlines.Add(new Run(n.Date)
            {
                Foreground = new SolidColorBrush(Color.FromRgb(141, 255, 106)),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold
            });
            if (!string.IsNullOrEmpty(n.Tag))
            {
                meta.Inlines.Add(new Run("  " + n.Tag)
                {
                    Foreground = new SolidColorBrush(Color.FromRgb(199, 247, 181)),
                    FontSize = 10
                });
            }
            stack.Children.Add(meta);

            // TitleFor and TextFor on the item choose the title and body text for the current
            // language.
            stack.Children.Add(new TextBlock
            {
                Text = n.TitleFor(Lang.Current),
                Foreground = new SolidColorBrush(Color.FromRgb(234, 255, 224)),
                FontSize = 15,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, 4)
            });

            // A malformed image URI throws in the Uri constructor; the catch skips only the
            // picture and leaves the rest of the card.
            if (!string.IsNullOrEmpty(n.Image))
            {
                try
                {
                    var img = new Image
                    {
                        Stretch = Stretch.UniformToFill,
                        MaxHeight = 150,
                        Margin = new Thickness(0, 4, 0, 6)
                    };
                    var bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.UriSource = new Uri(n.Image);
                    bi.EndInit();
                    img.Source = bi;
                    // The clip is fixed at 560 by 150 with 6-pixel rounded corners, matching
                    // MaxHeight; anything wider than 560 is cut off.
                    img.Clip = new RectangleGeometry(new Rect(0, 0, 560, 150), 6, 6);
                    stack.Children.Add(img);
                }
                catch { /* image optional */ }
            }

            stack.Children.Add(new TextBlock
            {
                Text = n.TextFor(Lang.Current),
                Foreground = new SolidColorBrush(Color.FromRgb(163, 199, 159)),
                FontSize = 13,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 19
            });

            if (!string.IsNullOrEmpty(n.Author))
            {
                stack.Children.Add(new TextBlock
                {
                    Text = "— " + n.Author,
                    Foreground = new SolidColorBrush(Color.FromRgb(111, 145, 105)),
                    FontSize = 11,
                    Margin = new Thickness(0, 6, 0, 0)
                });
            }

            card.Child = stack;
            // The effect is applied last so that "golden" can replace the border brush set above.
            ApplyNewsEffect(card, n.Effect);
            return card;
        }

        void ApplyNewsEffect(Border card, string effect)
        {
            // A null or empty effect leaves the card plain. Matching ignores case, and unknown
            // names change nothing.
            if (string.IsNullOrEmpty(effect)) return;
            switch (effect.ToLowerInvariant())
            {
                // "fel" and "glow" share a fixed green halo; ShadowDepth 0 centres the shadow, so
                // it reads as a glow.
                case "fel":
                case "glow":
                    card.Effect = new DropShadowEffect
                    {
                        Color = Color.FromRgb(108, 220, 72),
                        BlurRadius = 18, ShadowDepth = 0, Opacity = 0.6
                    };
                    break;
                case "pulse":
                    var glow = new DropShadowEffect
                    {
                        Color = Color.FromRgb(141, 255, 106),
                        BlurRadius = 8, ShadowDepth = 0, Opacity = 0.4
                    };
                    card.Effect = glow;
                    // The blur animates between 6 and 22 over 1.4 s, reversing and repeating
                    // forever, which replaces the starting value of 8.
                    var da = new DoubleAnimation(6, 22, TimeSpan.FromSeconds(1.4))
                    {
                        AutoReverse = true,
                        RepeatBehavior = RepeatBehavior.Forever
                    };
                    glow.BeginAnimation(DropShadowEffect.BlurRadiusProperty, da);
                    break;
                // "golden" and "shine" recolor both the left stripe and the glow.
                case "golden":
                case "shine":
                    card.BorderBrush = new SolidColorBrush(Color.FromRgb(232, 199, 102));
                    card.Effect = new DropShadowEffect
                    {
                        Color = Color.FromRgb(232, 199, 102),
                        BlurRadius = 16, ShadowDepth = 0, Opacity = 0.5
                    };
                    break;
            }
        }

        void NewsClose_Click(object sender, RoutedEventArgs e) { CloseNews(); }
        void NewsBackdrop_Click(object sender, MouseButtonEventArgs e)
        {
            // OriginalSource is compared so that only clicks on the backdrop itself close the
            // overlay; clicks inside the panel bubble up with a different source.
            if (e.OriginalSource == NewsOverlay) CloseNews();
        }
        void CloseNews()
        {
            AudioManager.Play("ui_news_close");
            NewsOverlay.Visibility = Visibility.Collapsed;
        }

        // ── Social buttons ──
        void Web_Click(object sender, RoutedEventArgs e) { AudioManager.Play("ui_click"); Open("https://gameserver.example"); }
        void Social_Click(object sender, RoutedEventArgs e)
        {
            AudioManager.Play("ui_click");
            var b = sender as Button;
            if (b != null)
            {
                var tag = b.Tag as string;
                if (tag != null)
                {
                    string url = tag == "yt" ? ""
                        : "";
                    if (!string.IsNullOrEmpty(url)) Open(url);
                }
            }
        }
        void Open(string url)
        {
            // UseShellExecute lets the OS open the URL with its default handler; failures are
            // ignored.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }
        void Hover(object sender, MouseEventArgs e) { AudioManager.Play("ui_hover"); }

        // ── Window chrome ──
        void TitleBar_Drag(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is not down, so it is guarded by the state check
            // and a catch.
            if (e.ButtonState == MouseButtonState.Pressed) { try { DragMove(); } catch { } }
        }
        void Min_Click(object sender, RoutedEventArgs e) { WindowState = WindowState.Minimized; }
        void Close_Click(object sender, RoutedEventArgs e) { Close(); }
        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) { AudioManager.Stop(); }

        // ────────────── PLAY / UPDATE ──────────────
        async void Play_Click(object sender, RoutedEventArgs e)
        {
            // Blocks a second run while Play or Repair is in progress.
            if (_busy) return;
            string user = (TxtUser.Text ?? "").Trim();
            string pass = TxtPass.Password ?? "";
            // Only the username is trimmed; the password is used exactly as typed. If either is
            // empty, an error shows and no settings are touched.
            if (user.Length == 0 || pass.Length == 0) { SetStatus(Lang.T("need_creds"), true); return; }

            AudioManager.Play("ui_play");
            // The user is saved before any network step, so a remembered name persists even if
            // login fails.
            PersistUser(user);
            SetBusy(true);
            SetStatus("", false);
            ShowProgress(true);

            // Every exit, including the early returns, reaches the finally that re-enables the
            // controls; the progress area stays visible.
            try
            {
                if (!GameLauncher.IsValidWowFolder(_wowRoot))
                {
                    SetStatus(Lang.T("no_wow"), true);
                    return;
                }

                // A value of -1 means indeterminate: SetProgress updates only the label and leaves
                // the bar and _targetPct unchanged.
                SetProgress(Lang.T("hwid"), -1);
                // The hardware ID is computed on a worker thread so the UI is not blocked.
                string hwid = await Task.Run(() => HwidProvider.GetHwid());

                SetProgress(Lang.T("connecting"), -1);
                AuthResult auth = await ApiClient.VerifyAsync(user, pass, hwid);
                if (!auth.Ok)
                {
                    // The server's reason is shown when present; otherwise the generic login
                    // failure text is used.
                    SetStatus(string.IsNullOrEmpty(auth.Reason) ? Lang.T("login_fail") : auth.Reason, true);
                    return;
                }

                // before touching patches: close the game if it's running
                SetProgress(Lang.T("closing_wow"), -1);
                GameLauncher.CloseRunningWow();
                await Task.Delay(600);

                StartMascot();
                var pm = new PatchManager(_wowRoot);
                // The callback may run off the UI thread, so Dispatcher.Invoke sends each report
                // to the UI thread and blocks the caller until the update is done.
                await pm.UpdateAsync((msg, pct) => Dispatcher.Invoke(() => SetProgress(msg, pct)), UpdateMode.Normal);

                StopMascot();
                SetProgress(Lang.T("preparing"), -1);
                GameLauncher.WriteRealmlist(_wowRoot);
                GameLauncher.LaunchWow(_wowRoot);
                AudioManager.Play("ui_done");
                SetProgress(Lang.T("launching"), 100);
                await Task.Delay(800);
                // After a launch, the window waits briefly so the final message stays visible,
                // then closes itself.
                Close();
            }
            catch (Exception ex)
            {
                AudioManager.Play("ui_error");
                SetStatus(Lang.T("error") + ": " + ex.Message, true);
                // On error the mascot stops, and the progress area keeps showing the last message.
                StopMascot();
            }
            finally { SetBusy(false); }
        }

        // "Repair client" link under Play -> update pass in repair mode.
        async void Repair_Click(object sender, MouseButtonEventArgs e)
        {
            // Uses the same busy guard as Play; the confirm dialog comes before anything is saved
            // or locked.
            if (_busy) return;
            AudioManager.Play("ui_click");
            if (MessageBox.Show(Lang.T("repair_ask"), Lang.T("repair_title"),
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // No credentials are checked or sent here; repair goes straight to closing the game
            // and patching in Repair mode.
            PersistUser((TxtUser.Text ?? "").Trim());
            SetBusy(true);
            SetStatus("", false);
            ShowProgress(true);
            try
            {
                if (!GameLauncher.IsValidWowFolder(_wowRoot))
                {
                    SetStatus(Lang.T("no_wow"), true);
                    return;
                }
                SetProgress(Lang.T("closing_wow"), -1);
                GameLauncher.CloseRunningWow();
                await Task.Delay(600);
                StartMascot();
                var pm = new PatchManager(_wowRoot);
                await pm.UpdateAsync((msg, pct) => Dispatcher.Invoke(() => SetProgress(msg, pct)), UpdateMode.Repair);
                StopMascot();
                // The realmlist is rewritten but the game is not launched, and the window stays
                // open with a success status.
                GameLauncher.WriteRealmlist(_wowRoot);
                AudioManager.Play("ui_done");
                SetStatus(Lang.T("repair_done"), false);
            }
            catch (Exception ex)
            {
                AudioManager.Play("ui_error");
                SetStatus(Lang.T("error") + ": " + ex.Message, true);
                StopMascot();
            }
            finally { SetBusy(false); }
        }

        void PersistUser(string user)
        {
            // If remember is unchecked, the saved name is cleared to empty rather than kept;
            // settings are saved right away.
            Settings.RememberUser = ChkRemember.IsChecked == true;
            Settings.SavedUser = Settings.RememberUser ? user : "";
            Settings.Save();
        }

        void SetBusy(bool b)
        {
            _busy = b;
            BtnPlay.IsEnabled = !b;
            TxtUser.IsEnabled = !b;
            TxtPass.IsEnabled = !b;
            ChkRemember.IsEnabled = !b;
            // The repair link is only dimmed, not disabled; the _busy check in Repair_Click is
            // what blocks it.
            LnkRepair.Opacity = b ? 0.4 : 1.0;
            BtnPlay.Content = b ? Lang.T("working") : Lang.T("play");
        }

        void SetStatus(string msg, bool err)
        {
            LblStatus.Text = msg;
            // The error flag picks the reddish color; otherwise the greenish one is used.
            LblStatus.Foreground = new SolidColorBrush(err ? Color.FromRgb(224, 122, 95) : Color.FromRgb(156, 199, 154));
        }

        void ShowProgress(bool show)
        {
            ProgressArea.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        void SetProgress(string msg, int pct)
        {
            ShowProgress(true);
            LblProgress.Text = msg;
            // A negative percentage updates only the text; any other value is stored in _targetPct
            // for the mascot.
            if (pct < 0) return;
            _targetPct = pct;
            double trackW = BarTrack.ActualWidth > 0 ? BarTrack.ActualWidth : 460;
            // The fill width is the clamped fraction of the track minus 2 pixels. For example, 25%
            // on a 460 track gives 0.25 * 458 = 114.5.
            BarFill.Width = Math.Max(0, Math.Min(1, pct / 100.0)) * (trackW - 2);
        }
    }
}
