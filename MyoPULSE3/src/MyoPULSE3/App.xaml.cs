/*
 * Sets up the application at start by applying a Telerik Windows 11 theme, loading the saved theme
 * mode from the shared user configuration, and using a named mutex to detect whether another copy
 * is already running. The constructor reads the configuration and hands its saved mode to
 * SetThemeMode. SetThemeMode loads a Windows11Palette preset and, for light and dark, overwrites
 * palette entries with fixed colours. SetCurrentTheme handles later changes: it applies the mode
 * at once and then writes it back to the configuration, which the constructor reads again on the
 * next start.
 */
using MyoPULSE32;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace MyoPULSE3
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Modes stored in the user configuration's ThemeMode and handled by SetThemeMode; as the
        /// first member, LightMode is also the enum's default value (0).
        /// </summary>
        public enum ThemeModes
        {
            LightMode,
            DarkMode,
            /// <summary>
            /// Loads the library's default variation and applies none of the custom colours defined
            /// further down.
            /// </summary>
            SameAsSystem,
        }

        /// <summary>
        /// Held in a static field so the mutex object stays reachable, together with the ownership
        /// taken in OnStartup, for as long as the process runs; a local variable could be collected
        /// once OnStartup returns.
        /// </summary>
        static Mutex _mutex;
        public App()
        {
            // Set before InitializeComponent so the Windows 11 theme is in place before this
            // application's XAML is loaded; the Light variation chosen here is replaced by the
            // saved mode a few lines below.
            StyleManager.ApplicationTheme = new Windows11Theme(Windows11Palette.ColorVariation.Light);
            InitializeComponent();

            // The using block disposes the lock even if creating or reading the configuration
            // throws, and CreateConfig runs before UserConfig is read inside it.
            using (SharedConfigLock configLock = new SharedConfigLock())
            {
                configLock.Instance.CreateConfig();
                // The saved mode is applied here at start and, later, only through
                // SetCurrentTheme.
                SetThemeMode(configLock.Instance.UserConfig.ThemeMode);
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isCreatedNew;
            // Requests initial ownership of a mutex with this fixed name; isCreatedNew comes back
            // false when a mutex of that name already exists, which is how a second running copy
            // is detected.
            _mutex = new Mutex(true, "MyoPULSE3", out isCreatedNew);

            // When the name already existed, the application is asked to shut down, so only the
            // first copy keeps running.
            if (!isCreatedNew)
                Current.Shutdown();

            base.OnStartup(e);
        }

        public ThemeModes GetCurrentTheme()
        {
            return ThemeModes.LightMode;
        }

        /// <summary>
        /// Run-time entry for changing the theme: the palette is updated before the lock is taken,
        /// so the new look appears even if saving fails afterwards, and the saved mode is what the
        /// constructor applies on the next start.
        /// </summary>
        public void SetCurrentTheme(ThemeModes mode)
        {
            SetThemeMode(mode);
            using(SharedConfigLock configLock = new SharedConfigLock())
            {
                // The mode is changed on the shared UserConfig and saved while the lock is still
                // held, so the change and the save fall within one lock scope.
                var config = configLock.Instance.UserConfig;
                config.ThemeMode = mode;
                config.SaveConfig();
            }
        }

        /// <summary>
        /// Each case loads a preset first and then overwrites entries, so the custom colours take
        /// precedence; swapping the two calls would let the preset replace them. A value outside
        /// the three members matches no case and loads no preset, but the two settings after the
        /// switch still run.
        /// </summary>
        void SetThemeMode(ThemeModes mode)
        {
            switch (mode)
            {
                case ThemeModes.LightMode:
                    Windows11Palette.LoadPreset(Windows11Palette.ColorVariation.Light);
                    ChangeLightThemeColors();
                    break;

                case ThemeModes.DarkMode:
                    Windows11Palette.LoadPreset(Windows11Palette.ColorVariation.Dark);
                    ChangeDarkThemeColors();
                    break;

                case ThemeModes.SameAsSystem:
                    Windows11Palette.LoadPreset(Windows11Palette.ColorVariation.Default);
                    break;
            }

            // These two settings do not depend on the mode and are applied again after every
            // palette change.
            RadRibbonWindow.IsWindowsThemeEnabled = false;
            IconSources.ChangeIconsSet(IconsSet.Modern);
        }

        /// <summary>
        /// Overwrites the light preset's entries with fixed colours in #AARRGGBB form, where the
        /// first byte after # is opacity; most entries are black or white made fainter through that
        /// alpha byte. ConvertFromString throws on a malformed string, and this method runs from
        /// the constructor during startup.
        /// </summary>
        void ChangeLightThemeColors()
        {
            // Six hex digits with no alpha byte; each of the four accent entries below prepends
            // its own alpha byte to it.
            string primaryAccentHexString = "546b73";

            Windows11Palette.Palette.PrimaryForegroundColor = (Color)ColorConverter.ConvertFromString("#E4000000");
            Windows11Palette.Palette.SecondaryForegroundColor = (Color)ColorConverter.ConvertFromString("#C4000000");
            Windows11Palette.Palette.TertiaryForegroundColor = (Color)ColorConverter.ConvertFromString("#72000000");
            Windows11Palette.Palette.DisabledForegroundColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            Windows11Palette.Palette.AccentControlForegroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Windows11Palette.Palette.IconColor = (Color)ColorConverter.ConvertFromString("#E4000000");
            Windows11Palette.Palette.IconSecondaryColor = (Color)ColorConverter.ConvertFromString("#9B000000");
            Windows11Palette.Palette.PrimaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#B3FFFFFF");
            Windows11Palette.Palette.PrimarySolidBackgroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Windows11Palette.Palette.SecondaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#FFEEEEEE");
            Windows11Palette.Palette.TertiaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#FFF9F9F9");
            Windows11Palette.Palette.TertiarySmokeBackgroundColor = (Color)ColorConverter.ConvertFromString("#4D000000");
            Windows11Palette.Palette.SubtleColor = (Color)ColorConverter.ConvertFromString("#0A000000");
            Windows11Palette.Palette.SubtleSecondaryColor = (Color)ColorConverter.ConvertFromString("#06000000");
            Windows11Palette.Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FFF3F3F3");
            Windows11Palette.Palette.OverlayColor = (Color)ColorConverter.ConvertFromString("#FFFBFBFB");
            Windows11Palette.Palette.PrimaryBorderColor = (Color)ColorConverter.ConvertFromString("#0F000000");
            Windows11Palette.Palette.PrimarySolidBorderColor = (Color)ColorConverter.ConvertFromString("#FFECECEC");
            Windows11Palette.Palette.SecondaryBorderColor = (Color)ColorConverter.ConvertFromString("#29000000");
            Windows11Palette.Palette.TertiaryBorderColor = (Color)ColorConverter.ConvertFromString("#FFEBEBEB");
            Windows11Palette.Palette.ButtonBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#0E000000");
            Windows11Palette.Palette.ButtonBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#29000000");
            Windows11Palette.Palette.InputBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#0F000000");
            Windows11Palette.Palette.InputBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#72000000");
            Windows11Palette.Palette.AccentControlBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#14FFFFFF");
            Windows11Palette.Palette.AccentControlBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#66000000");
            Windows11Palette.Palette.FocusColor = (Color)ColorConverter.ConvertFromString("#E4000000");
            Windows11Palette.Palette.FocusInnerColor = (Color)ColorConverter.ConvertFromString("#B3FFFFFF");
            Windows11Palette.Palette.MouseOverBackgroundColor = (Color)ColorConverter.ConvertFromString("#B3F9F9F9");
            Windows11Palette.Palette.MouseOverBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#0F000000");
            Windows11Palette.Palette.MouseOverBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#71000000");
            Windows11Palette.Palette.PressedBackgroundColor = (Color)ColorConverter.ConvertFromString("#4DF9F9F9");
            Windows11Palette.Palette.SelectedColor = (Color)ColorConverter.ConvertFromString("#0A000000");
            Windows11Palette.Palette.SelectedMouseOverColor = (Color)ColorConverter.ConvertFromString("#06000000");
            Windows11Palette.Palette.SelectedUnfocusedColor = (Color)ColorConverter.ConvertFromString("#FFD9D9D9");
            Windows11Palette.Palette.StrokeColor = (Color)ColorConverter.ConvertFromString("#FFC4C4C4");
            Windows11Palette.Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#E6F6F6F6");
            Windows11Palette.Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FFEBEBEB");
            Windows11Palette.Palette.DisabledBackgroundColor = (Color)ColorConverter.ConvertFromString("#4DF9F9F9");
            Windows11Palette.Palette.DisabledBorderColor = (Color)ColorConverter.ConvertFromString("#0F000000");
            Windows11Palette.Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFC42B1C");
            // For example "#FF" + "546b73" gives "#FF546b73", fully opaque, while the mouse-over
            // entry gives "#B2546b73", the same colour at 178 of 255 opacity (about 70 %); the
            // pressed entry uses 0xCC (204) and the selected entry 0xE5 (229).
            Windows11Palette.Palette.AccentColor = (Color)ColorConverter.ConvertFromString("#FF" + primaryAccentHexString);
            Windows11Palette.Palette.AccentMouseOverColor = (Color)ColorConverter.ConvertFromString("#B2" + primaryAccentHexString);
            Windows11Palette.Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#cc" + primaryAccentHexString);
            Windows11Palette.Palette.AccentSelectedColor = (Color)ColorConverter.ConvertFromString("#e5" + primaryAccentHexString);
            // Opacity factors for disabled and read-only controls; the read-only factor differs
            // between the light and dark methods, while the disabled factor is the same in both.
            Windows11Palette.Palette.DisabledOpacity = 0.36;
            Windows11Palette.Palette.ReadOnlyOpacity = 0.61;
        }

        /// <summary>
        /// Dark counterpart of ChangeLightThemeColors that sets the same list of palette entries,
        /// so whichever method runs last leaves none of the other's custom values behind;
        /// foreground and icon colours become white and backgrounds become dark greys.
        /// </summary>
        void ChangeDarkThemeColors()
        {
            // Six hex digits with no alpha byte, combined with alpha prefixes below exactly as in
            // the light method.
            string primaryAccentHexString = "dfedf2";

            Windows11Palette.Palette.PrimaryForegroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Windows11Palette.Palette.SecondaryForegroundColor = (Color)ColorConverter.ConvertFromString("#C8FFFFFF");
            Windows11Palette.Palette.TertiaryForegroundColor = (Color)ColorConverter.ConvertFromString("#8BFFFFFF");
            Windows11Palette.Palette.DisabledForegroundColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            // Opaque black here, where the light method uses opaque white, for text drawn on
            // accent-coloured controls.
            Windows11Palette.Palette.AccentControlForegroundColor = (Color)ColorConverter.ConvertFromString("#FF000000");
            Windows11Palette.Palette.IconColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Windows11Palette.Palette.IconSecondaryColor = (Color)ColorConverter.ConvertFromString("#C8FFFFFF");
            Windows11Palette.Palette.PrimaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#0FFFFFFF");
            Windows11Palette.Palette.PrimarySolidBackgroundColor = (Color)ColorConverter.ConvertFromString("#FF1E1E1E");
            Windows11Palette.Palette.SecondaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#FF1C1C1C");
            Windows11Palette.Palette.TertiaryBackgroundColor = (Color)ColorConverter.ConvertFromString("#FF282828");
            Windows11Palette.Palette.TertiarySmokeBackgroundColor = (Color)ColorConverter.ConvertFromString("#4D000000");
            Windows11Palette.Palette.SubtleColor = (Color)ColorConverter.ConvertFromString("#0FFFFFFF");
            Windows11Palette.Palette.SubtleSecondaryColor = (Color)ColorConverter.ConvertFromString("#0BFFFFFF");
            Windows11Palette.Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FF202020");
            Windows11Palette.Palette.OverlayColor = (Color)ColorConverter.ConvertFromString("#FF2D2D2D");
            Windows11Palette.Palette.PrimaryBorderColor = (Color)ColorConverter.ConvertFromString("#12FFFFFF");
            Windows11Palette.Palette.PrimarySolidBorderColor = (Color)ColorConverter.ConvertFromString("#FF2C2C2C");
            Windows11Palette.Palette.SecondaryBorderColor = (Color)ColorConverter.ConvertFromString("#18FFFFFF");
            Windows11Palette.Palette.TertiaryBorderColor = (Color)ColorConverter.ConvertFromString("#FF262626");
            Windows11Palette.Palette.ButtonBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#17FFFFFF");
            Windows11Palette.Palette.ButtonBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#11FFFFFF");
            Windows11Palette.Palette.InputBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#14FFFFFF");
            Windows11Palette.Palette.InputBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#8AFFFFFF");
            Windows11Palette.Palette.AccentControlBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#14FFFFFF");
            Windows11Palette.Palette.AccentControlBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#23000000");
            Windows11Palette.Palette.FocusColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
            Windows11Palette.Palette.FocusInnerColor = (Color)ColorConverter.ConvertFromString("#B3000000");
            Windows11Palette.Palette.MouseOverBackgroundColor = (Color)ColorConverter.ConvertFromString("#15FFFFFF");
            Windows11Palette.Palette.MouseOverBorderGradientStop1Color = (Color)ColorConverter.ConvertFromString("#14FFFFFF");
            Windows11Palette.Palette.MouseOverBorderGradientStop2Color = (Color)ColorConverter.ConvertFromString("#8AFFFFFF");
            Windows11Palette.Palette.PressedBackgroundColor = (Color)ColorConverter.ConvertFromString("#08FFFFFF");
            Windows11Palette.Palette.SelectedColor = (Color)ColorConverter.ConvertFromString("#0FFFFFFF");
            Windows11Palette.Palette.SelectedMouseOverColor = (Color)ColorConverter.ConvertFromString("#0BFFFFFF");
            Windows11Palette.Palette.SelectedUnfocusedColor = (Color)ColorConverter.ConvertFromString("#FF404040");
            Windows11Palette.Palette.StrokeColor = (Color)ColorConverter.ConvertFromString("#FF313131");
            Windows11Palette.Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#08FFFFFF");
            Windows11Palette.Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FF1C1C1C");
            Windows11Palette.Palette.DisabledBackgroundColor = (Color)ColorConverter.ConvertFromString("#0BFFFFFF");
            Windows11Palette.Palette.DisabledBorderColor = (Color)ColorConverter.ConvertFromString("#12FFFFFF");
            Windows11Palette.Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFFF99A4");
            // Same alpha prefixes as the light method: "#FF" + "dfedf2" gives "#FFdfedf2", and the
            // mouse-over, pressed and selected accents use 0xB2, 0xCC and 0xE5 with the same six
            // digits.
            Windows11Palette.Palette.AccentColor = (Color)ColorConverter.ConvertFromString("#FF" + primaryAccentHexString);
            Windows11Palette.Palette.AccentMouseOverColor = (Color)ColorConverter.ConvertFromString("#B2" + primaryAccentHexString);
            Windows11Palette.Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#cc" + primaryAccentHexString);
            Windows11Palette.Palette.AccentSelectedColor = (Color)ColorConverter.ConvertFromString("#e5" + primaryAccentHexString);
            Windows11Palette.Palette.DisabledOpacity = 0.36;
            Windows11Palette.Palette.ReadOnlyOpacity = 0.79;
        }
    }
}
