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
        private string _wowRoot = "";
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
            _wowRoot = GameLauncher.FindWowRoot();
            Settings.Init(_wowRoot);
            Assets.Extract(_wowRoot);
            AudioManager.Init();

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
                TxtPass.Focus();
            }

            ApplyLanguage();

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
        private const string UsFlagB64 = "iVBORw0KGgoAAAANSUhEUgAAADwAAAAqCAIAAABgEa+jAAABt0lEQVR4nO2YS3KEIBCGG4oDJEcYD5AsPdN4oLnR1CRLL+AVvIFm0REJQtM8NFjlvxgfSPPXN9DSCnG7v8ZnO/awSDYdJGkaHgDw/f65bcL4yZF1cIwvX+PTGkk31yONA32qduzxDH8RCT6UA6aUTMB40o69xIOeHlUhtwDDwlQhzml4VIXcCVi3yt9D00E1yH2AUbLp5J+LxTreMbsd5ttKQSZH7VBafQjk0/DY1bqO7wO8nm87O5GboXcwTE0J7Wd16ItCT5WC1p2ATccOb0S4A1ZncM05eyk66H4JMZDUyJgUaStEQeRpgNcHmMMUTIicpEZLiNudPx6E/lYgd3nbZ9J2l9GmUURCpU2brXSKICTmeY7qEBSHdKa4c7oqia+3j//2EK1Tkr5MH6XL9FE6penr5XKUVM5u2LdnIlRm73HGXV7c9KDLz/BghUpmrumE8tM7ZHbJzDKdWR05Rs2r3wKFbU75SSunZKZIFwfssx6L3Gs6v/xkKqFkdpjmf1MrqKhviLbpqG9qZcVPiNK8Wyqp5YiTEKW+hp3XHF/B1an2S2o5ohOihGoAb+VDruq0q+VE/gPo0+EsY+y14wAAAABJRU5ErkJggg==";
        private const string FrFlagB64 = "iVBORw0KGgoAAAANSUhEUgAAADwAAAAqCAIAAABgEa+jAAAAW0lEQVR4nO3OMRGAMADAwIIVNiQgCT+4QwMWwEOHsPzvucsytmvMeu9zun32Y7pdp8sfma6YrpiumK6YrpiumK6YrpiumK6YrpiumK6YrpiumK6YrpiumK6YrnzH+wSjYiHAyQAAAABJRU5ErkJggg==";
        private const string EsFlagB64 = "iVBORw0KGgoAAAANSUhEUgAAADwAAAAqCAIAAABgEa+jAAAAXUlEQVR4nO3YsQ0AIAzEQELLDuw/CGItmAEKR5HsCU5ffuwxW7V6NuAn0VSiqURTiaaKs7IJ75VcWjSVaCrRVKKpRFOJphJNJZpKNFVJdHj1QommEk0lmko0VUn0BbYEA/PIpbl/AAAAAElFTkSuQmCC";
        private const string RuFlagB64 = "iVBORw0KGgoAAAANSUhEUgAAADwAAAAqCAIAAABgEa+jAAAAYElEQVR4nO3QQQ3AMAzAwKZASmAIRriMiifD0D0cRfIhsByZObqZ1QF/GE0xmmI0xWiK0RSjKTHeXd1wreVpoylGU4ymGE0xmmI0Jc6zqhuutTxtNMVoitEUoylGU4ymfOb6BUyYFNufAAAAAElFTkSuQmCC";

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
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.EndInit();
                img.Source = bmp;
            }
            catch { }
        }

        private void HighlightFlag()
        {
            FlagEn.Opacity = Lang.Current == "en" ? 1.0 : 0.5;
            FlagFr.Opacity = Lang.Current == "fr" ? 1.0 : 0.5;
            FlagEs.Opacity = Lang.Current == "es" ? 1.0 : 0.5;
            FlagRu.Opacity = Lang.Current == "ru" ? 1.0 : 0.5;
        }

        private void Flag_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button b && b.Tag is string code)
            {
                AudioManager.Play("ui_click");
                Lang.Set(code);
            }
        }
    }
}
