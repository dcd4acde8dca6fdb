// Stand-in for the host game's API.
namespace Vintagestory.API.Client
{
    public static class GuiStyle
    {
        public static double ElementToDialogPadding = 20;
        public static double[] XPBarColor = { 0.785, 0.7, 0.34, 1 };
        public static double HalfPadding = 5;
        public static double DialogToScreenPadding = 10;
        public static double TitleBarHeight = 31;
        public static double DialogBGRadius = 1;
        public static double ElementBGRadius = 1;
        public static double LargeFontSize = 40;
        public static double NormalFontSize = 30;
        public static double SubNormalFontSize = 24;
        public static double SmallishFontSize = 20;
        public static double SmallFontSize = 16;
        public static double DetailFontSize = 14;
        public static string StandardFontName = "sans-serif";
        public static string DecorativeFontName = "Lora";
        public static double[] DialogDefaultBgColor = { 0.25, 0.2, 0.16, 0.9 };
        public static double[] DialogDefaultTextColor = { 0.91, 0.87, 0.81, 1 };
        public static double[] DialogStrongBgColor = { 0.2, 0.16, 0.12, 1 };
        public static double[] DarkBrownColor = { 0.29, 0.2, 0.15, 1 };
        public static double[] ActiveButtonTextColor = { 0.77, 0.65, 0.47, 1 };
        public static double[] ButtonTextColor = { 0.88, 0.8, 0.65, 1 };
        public static double[] SuccessTextColor = { 0.5, 1, 0.5, 1 };
        public static double[] ErrorTextColor = { 1, 0.5, 0.5, 1 };
        public static double[] WarningTextColor = { 0.95, 0.83, 0.45, 1 };
        public static double[] LinkTextColor = { 0.5, 0.5, 1, 1 };
        public static double[] ColorTime1 = { 0.3, 0.3, 1, 1 };
        public static double[] ColorTime2 = { 0.9, 0.9, 0.2, 1 };
    }
}
