/*
 * Static app-wide styling values: screen size, font family names, font sizes, spacing steps, named
 * colors and the wallpaper image. The constants are compiled into the code that uses them, while
 * ScreenHeight, ScreenWidth and the color fields are mutable statics read at each use.
 */
using ImageStub = Xamarin.Forms.FileImageSource;
using Xamarin.Forms;

namespace Sidelines.App.Domain
{
    public static class Styling
    {
        /// <summary>
        /// These are zero until assigned; nothing in this class sets them.
        /// </summary>
        public static double ScreenHeight { get; set; }
        public static double ScreenWidth { get; set; }

        public const int MainMargin = 8;

        /// <summary>
        /// Font family names assigned to a label's FontFamily, as ElroFenLink does with FontBold
        /// and FontStandard.
        /// </summary>
        public const string FontHeader = "fontheader";
        public const string FontStandard = "fontstandard";
        public const string FontBold = "fontbold";
        public const string FaRegular = "FaRegular";
        public const string FaSolid = "FaSolid";
        public const string FaBrand = "FaBrands";
        public const string Mono = "fontmono";
        public const string MonoBold = "fontmonobold";

        /// <summary>
        /// StandardFontSize is the size ElroFenLink gives every link.
        /// </summary>
        public const int StandardFontSize = 15;
        public const int PromotedFontSize = 16;
        public const int HeaderFontSize = 17;
        public const int BigIconSize = 20;
        public const int BigHeaderFontSize = 30;
        public const int LearnRolePct95Pct = 95;

        #region Air
        /// <summary>
        /// Spacing values rising from 2 (TinyAir) to 40 (SuperHugeAir).
        /// </summary>
        public const int TinyAir = 2;
        public const int SmallAir = 5;
        public const int BoxPadding = 6;
        public const int Air = 10;
        public const int MediumAir = 15;
        public const int BigAir = 20;
        public const int HugeAir = 30;
        public const int SuperHugeAir = 40;
        #endregion

        #region Colours
        /// <summary>
        /// Color fields are static and not readonly, so assigning one changes it for every later
        /// reader, while colors already copied into controls keep the old value.
        /// </summary>
        public static Color Yellow = Color.Yellow;
        public static Color YellowGreen = Color.GreenYellow;
        public static Color ColorDarkOrange = Color.FromHex("#ff5500");
        public static Color ColorOrange = Color.FromHex("#ff7500");
        public static Color ColorCream = Color.FromHex("#ffd0b4");
        public static Color ColorBlue = Color.FromHex("#33a1ff");
        public static Color ColorPurple = Color.FromHex("#663a82");
        public static Color LinkColor = Color.FromHex("#ffbf00");
        /// <summary>
        /// Eight-digit hex is read alpha first: FadedLinkColor is LinkColor's #ffbf00 at alpha
        /// 0x77, about 47% opaque, and the dimmed and transparent-black entries work the same way.
        /// </summary>
        public static Color FadedLinkColor = Color.FromHex("#77ffbf00");
        public static Color ColorBlack = Color.FromHex("#000000");
        /// <summary>
        /// ColorWhite is the light gray #bcb9b9, not pure white.
        /// </summary>
        public static Color ColorWhite = Color.FromHex("#bcb9b9");
        public static Color ColorDarkGray = Color.FromHex("#222222");
        public static Color ColorDarkerGray = Color.FromHex("#191919");
        public static Color ColorDarkestGray = Color.FromHex("#0e0e0e");
        public static Color ColorEvenLessLightGray = Color.FromHex("#2a2a2a");
        public static Color ColorLessLightGray = Color.FromHex("#444444");
        public static Color ColorLightGray = Color.FromHex("#555555");
        public static Color ColorLighterGray = Color.FromHex("#787878");
        /// <summary>
        /// ElroFenLink shows this color for links without an action and while they are disabled.
        /// </summary>
        public static Color ColorVeryLightGray = Color.FromHex("#888888");
        public static Color ColorGreen = Color.FromHex("#32cd32");
        public static Color ColorRed = Color.FromHex("#ff0000");
        public static Color MoreDimmedColorGreen  = Color.FromHex("#6632cd32");
        public static Color DimmedColorGreen = Color.FromHex("#9932cd32");
        public static Color DimmedColorRed  = Color.FromHex("#88ff0000");
        public static Color ColorEvenLessTransparentBlack = Color.FromHex("#CC000000");
        public static Color ColorLessTransparentBlack = Color.FromHex("#AA000000");
        public static Color ColorTransparentBlack = Color.FromHex("#80000000");
        public static Color ColorMoreTransparentBlack = Color.FromHex("#60000000");

        /// <summary>
        /// A single shared image source pointing at the stadium_bg_2.png file.
        /// </summary>
        public static readonly ImageStub Wallpaper = new ImageStub { File = "stadium_bg_2.png" };
        #endregion
    }
}
