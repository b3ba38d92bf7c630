/*
 * Stand-in for Telerik UI for WPF's theming: the application theme setting, the Windows 11 theme
 * and its palette, and the icon set switch. The palette is a set of colours and opacities that
 * LoadPreset fills with light or dark values (Default gives the light ones) and that the program
 * overwrites and reads to draw its graphs. These stand-ins restyle no control themselves.
 */
using System.Globalization;
using System.Reflection;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public enum IconsSet
    {
        Modern,
        VectorIcons,
    }

    public static class IconSources
    {
        /// <summary>The stand-in controls draw no icons, so there is nothing to switch.</summary>
        public static void ChangeIconsSet(IconsSet iconsSet)
        {
        }
    }

    public static class StyleManager
    {
        /// <summary>
        /// Only stored in this stub and typed as Windows11Theme; Telerik's
        /// StyleManager.ApplicationTheme is typed as Theme, and setting it restyles the Telerik
        /// controls.
        /// </summary>
        public static Windows11Theme ApplicationTheme { get; set; }
    }

    public class Windows11Theme
    {
        /// <summary>Loads the palette preset of the given variation.</summary>
        public Windows11Theme(Windows11Palette.ColorVariation variation)
        {
            Windows11Palette.LoadPreset(variation);
        }
    }

    public class Windows11Palette
    {
        public enum ColorVariation
        {
            Light,
            Dark,
            Default,
        }

        const string LightPreset =
            "PrimaryForegroundColor=#E4000000 SecondaryForegroundColor=#C4000000 TertiaryForegroundColor=#72000000 " +
            "DisabledForegroundColor=#FF000000 AccentControlForegroundColor=#FFFFFFFF IconColor=#E4000000 " +
            "IconSecondaryColor=#9B000000 PrimaryBackgroundColor=#B3FFFFFF PrimarySolidBackgroundColor=#FFFFFFFF " +
            "SecondaryBackgroundColor=#FFEEEEEE TertiaryBackgroundColor=#FFF9F9F9 TertiarySmokeBackgroundColor=#4D000000 " +
            "SubtleColor=#0A000000 SubtleSecondaryColor=#06000000 AlternativeColor=#FFF3F3F3 OverlayColor=#FFFBFBFB " +
            "PrimaryBorderColor=#0F000000 PrimarySolidBorderColor=#FFECECEC SecondaryBorderColor=#29000000 " +
            "TertiaryBorderColor=#FFEBEBEB ButtonBorderGradientStop1Color=#0E000000 ButtonBorderGradientStop2Color=#29000000 " +
            "InputBorderGradientStop1Color=#0F000000 InputBorderGradientStop2Color=#72000000 " +
            "AccentControlBorderGradientStop1Color=#14FFFFFF AccentControlBorderGradientStop2Color=#66000000 " +
            "FocusColor=#E4000000 FocusInnerColor=#B3FFFFFF MouseOverBackgroundColor=#B3F9F9F9 " +
            "MouseOverBorderGradientStop1Color=#0F000000 MouseOverBorderGradientStop2Color=#71000000 " +
            "PressedBackgroundColor=#4DF9F9F9 SelectedColor=#0A000000 SelectedMouseOverColor=#06000000 " +
            "SelectedUnfocusedColor=#FFD9D9D9 StrokeColor=#FFC4C4C4 ReadOnlyBackgroundColor=#E6F6F6F6 " +
            "ReadOnlyBorderColor=#FFEBEBEB DisabledBackgroundColor=#4DF9F9F9 DisabledBorderColor=#0F000000 " +
            "ValidationColor=#FFC42B1C AccentColor=#FF005FB8 AccentMouseOverColor=#B2005FB8 AccentPressedColor=#CC005FB8 " +
            "AccentSelectedColor=#E5005FB8 DisabledOpacity=0.36 ReadOnlyOpacity=0.61";

        const string DarkPreset =
            "PrimaryForegroundColor=#FFFFFFFF SecondaryForegroundColor=#C8FFFFFF TertiaryForegroundColor=#8BFFFFFF " +
            "DisabledForegroundColor=#FFFFFFFF AccentControlForegroundColor=#FF000000 IconColor=#FFFFFFFF " +
            "IconSecondaryColor=#C8FFFFFF PrimaryBackgroundColor=#0FFFFFFF PrimarySolidBackgroundColor=#FF1E1E1E " +
            "SecondaryBackgroundColor=#FF1C1C1C TertiaryBackgroundColor=#FF282828 TertiarySmokeBackgroundColor=#4D000000 " +
            "SubtleColor=#0FFFFFFF SubtleSecondaryColor=#0BFFFFFF AlternativeColor=#FF202020 OverlayColor=#FF2D2D2D " +
            "PrimaryBorderColor=#12FFFFFF PrimarySolidBorderColor=#FF2C2C2C SecondaryBorderColor=#18FFFFFF " +
            "TertiaryBorderColor=#FF262626 ButtonBorderGradientStop1Color=#17FFFFFF ButtonBorderGradientStop2Color=#11FFFFFF " +
            "InputBorderGradientStop1Color=#14FFFFFF InputBorderGradientStop2Color=#8AFFFFFF " +
            "AccentControlBorderGradientStop1Color=#14FFFFFF AccentControlBorderGradientStop2Color=#23000000 " +
            "FocusColor=#FFFFFFFF FocusInnerColor=#B3000000 MouseOverBackgroundColor=#15FFFFFF " +
            "MouseOverBorderGradientStop1Color=#14FFFFFF MouseOverBorderGradientStop2Color=#8AFFFFFF " +
            "PressedBackgroundColor=#08FFFFFF SelectedColor=#0FFFFFFF SelectedMouseOverColor=#0BFFFFFF " +
            "SelectedUnfocusedColor=#FF404040 StrokeColor=#FF313131 ReadOnlyBackgroundColor=#08FFFFFF " +
            "ReadOnlyBorderColor=#FF1C1C1C DisabledBackgroundColor=#0BFFFFFF DisabledBorderColor=#12FFFFFF " +
            "ValidationColor=#FFFF99A4 AccentColor=#FF60CDFF AccentMouseOverColor=#B260CDFF AccentPressedColor=#CC60CDFF " +
            "AccentSelectedColor=#E560CDFF DisabledOpacity=0.36 ReadOnlyOpacity=0.79";

        public static Windows11Palette Palette { get; } = new Windows11Palette();

        static Windows11Palette()
        {
            LoadPreset(ColorVariation.Light);
        }

        /// <summary>Sets every entry of Palette from the preset: "Name=value" pairs, colours as #AARRGGBB.</summary>
        public static void LoadPreset(ColorVariation variation)
        {
            string preset = variation == ColorVariation.Dark ? DarkPreset : LightPreset;
            foreach (string entry in preset.Split(' '))
            {
                string[] pair = entry.Split('=');
                PropertyInfo property = typeof(Windows11Palette).GetProperty(pair[0]);
                property.SetValue(Palette, property.PropertyType == typeof(double)
                    ? double.Parse(pair[1], CultureInfo.InvariantCulture)
                    : ColorConverter.ConvertFromString(pair[1]));
            }
        }

        public Color PrimaryForegroundColor { get; set; }
        public Color SecondaryForegroundColor { get; set; }
        public Color TertiaryForegroundColor { get; set; }
        public Color DisabledForegroundColor { get; set; }
        public Color AccentControlForegroundColor { get; set; }
        public Color IconColor { get; set; }
        public Color IconSecondaryColor { get; set; }
        public Color PrimaryBackgroundColor { get; set; }
        public Color PrimarySolidBackgroundColor { get; set; }
        public Color SecondaryBackgroundColor { get; set; }
        public Color TertiaryBackgroundColor { get; set; }
        public Color TertiarySmokeBackgroundColor { get; set; }
        public Color SubtleColor { get; set; }
        public Color SubtleSecondaryColor { get; set; }
        public Color AlternativeColor { get; set; }
        public Color OverlayColor { get; set; }
        public Color PrimaryBorderColor { get; set; }
        public Color PrimarySolidBorderColor { get; set; }
        public Color SecondaryBorderColor { get; set; }
        public Color TertiaryBorderColor { get; set; }
        public Color ButtonBorderGradientStop1Color { get; set; }
        public Color ButtonBorderGradientStop2Color { get; set; }
        public Color InputBorderGradientStop1Color { get; set; }
        public Color InputBorderGradientStop2Color { get; set; }
        public Color AccentControlBorderGradientStop1Color { get; set; }
        public Color AccentControlBorderGradientStop2Color { get; set; }
        public Color FocusColor { get; set; }
        public Color FocusInnerColor { get; set; }
        public Color MouseOverBackgroundColor { get; set; }
        public Color MouseOverBorderGradientStop1Color { get; set; }
        public Color MouseOverBorderGradientStop2Color { get; set; }
        public Color PressedBackgroundColor { get; set; }
        public Color SelectedColor { get; set; }
        public Color SelectedMouseOverColor { get; set; }
        public Color SelectedUnfocusedColor { get; set; }
        public Color StrokeColor { get; set; }
        public Color ReadOnlyBackgroundColor { get; set; }
        public Color ReadOnlyBorderColor { get; set; }
        public Color DisabledBackgroundColor { get; set; }
        public Color DisabledBorderColor { get; set; }
        public Color ValidationColor { get; set; }
        public Color AccentColor { get; set; }
        public Color AccentMouseOverColor { get; set; }
        public Color AccentPressedColor { get; set; }
        public Color AccentSelectedColor { get; set; }
        public double DisabledOpacity { get; set; }
        public double ReadOnlyOpacity { get; set; }
    }
}
