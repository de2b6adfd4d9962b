using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace BelviRex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Game folder path, found once on load and then used for setup and the folder validity
        /// checks.
        /// </summary>
        private string _wowRoot = "";
        /// <summary>
        /// While true, ApplyLanguage shows the "working" text on the Play button instead of "play".
        /// </summary>
        private bool _busy;
        private bool _volOpen;
        private DispatcherTimer? _mascotTimer;
        private BitmapSource[]? _mascotFrames;
        private int _mascotFrame;
        private double _targetPct;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The root is found first because the settings and asset extraction both take it, and
            // LoadLogo later reads from the extracted asset folder, so Extract must run before it.
            _wowRoot = GameLauncher.FindWowRoot();
            Settings.Init(_wowRoot);
            Assets.Extract(_wowRoot);
            AudioManager.Init();

            // Set before ApplyLanguage and HighlightFlag run, since both read Lang.Current to pick
            // texts and the highlighted flag.
            Lang.Current = Settings.Language;
            Lang.Changed += ApplyLanguage;
            LoadFlags();
            LoadLogo();
            StartVideo();
            LoadMascotFrames();
            VolSlider.Value = Settings.Volume;
            UpdateAudioIcon();

            ChkRemember.IsChecked = Settings.RememberUser;
            if (Settings.RememberUser && !string.IsNullOrEmpty(Settings.SavedUser))
            {
                TxtUser.Text = Settings.SavedUser;
                // With the account name already filled in, the cursor goes straight to the
                // password field.
                TxtPass.Focus();
            }

            ApplyLanguage();

            // For an invalid folder, the status tells apart a folder with the game executable but
            // missing data from one with no executable; Play is disabled in both cases.
            if (!GameLauncher.IsValidWowFolder(_wowRoot))
            {
                if (GameLauncher.WowExeExists(_wowRoot))
                {
                    SetStatus(Lang.T("no_data"), true);
                }
                else
                {
                    SetStatus(Lang.T("no_wow"), true);
                }
                BtnPlay.IsEnabled = false;
            }
        }

        private void ApplyLanguage()
        {
            LblAccount.Text = Lang.T("account");
            LblPassword.Text = Lang.T("password");
            ChkRemember.Content = Lang.T("remember");
            // Reading _busy here keeps the working text on the button if the language changes
            // during an operation.
            BtnPlay.Content = _busy ? Lang.T("working") : Lang.T("play");
            LnkRepair.Text = Lang.T("repair");
            LblNews.Text = Lang.T("news");
            LblNewsTitle.Text = Lang.T("news");
            LblTagline.Text = Lang.T("tagline");
            BtnWeb.ToolTip = Lang.T("website");
            BtnYt.ToolTip = Lang.T("soon");
            BtnTt.ToolTip = Lang.T("soon");
            HighlightFlag();
        }

        // --- drapeaux (images intégrées) ---
        private void LoadFlags()
        {
            SetFlag(ImgEn, FlagImages.EN);
            SetFlag(ImgFr, FlagImages.FR);
            SetFlag(ImgEs, FlagImages.ES);
            SetFlag(ImgRu, FlagImages.RU);
            HighlightFlag();
        }

        // logo from the extracted embedded assets
        private void LoadLogo()
        {
            // Any load failure is swallowed, leaving the logo image empty rather than stopping
            // startup.
            try { ImgLogo.Source = new BitmapImage(new Uri(Path.Combine(Assets.SfxDir, "logo.png"))); } catch { }
        }

        private static void SetFlag(Image img, string b64)
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(b64);
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.StreamSource = new MemoryStream(bytes);
                // OnLoad decodes the whole stream at EndInit, so the image does not depend on the
                // MemoryStream afterwards; bad Base64 or image data is swallowed and the flag
                // stays blank.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                img.Source = bmp;
            }
            catch { }
        }

        private void HighlightFlag()
        {
            // Only exact lowercase codes match, so any other current language leaves all four
            // flags at half opacity.
            FlagEn.Opacity = Lang.Current == "en" ? 1.0 : 0.5;
            FlagFr.Opacity = Lang.Current == "fr" ? 1.0 : 0.5;
            FlagEs.Opacity = Lang.Current == "es" ? 1.0 : 0.5;
            FlagRu.Opacity = Lang.Current == "ru" ? 1.0 : 0.5;
        }

        private void Flag_Click(object sender, RoutedEventArgs e)
        {
            // Each flag button carries its language code in Tag; senders that are not buttons, or
            // tags that are not strings, are ignored without a sound.
            if (sender is Button b && b.Tag is string code)
            {
                AudioManager.Play("ui_click");
                Lang.Set(code);
            }
        }
    }
}
