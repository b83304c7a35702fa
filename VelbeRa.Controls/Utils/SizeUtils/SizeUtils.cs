using System;
using Xamarin.Forms;

namespace VelbeRa.Controls.Utils.SizeUtils
{
    /// <summary>Sizes that follow the screen: tiles per row on the profiles page, width of the side navigator.</summary>
    public static class SizeUtils
    {
        /// <summary>Width of a profile tile with its spacing.</summary>
        public const double TileWidth = 175;

        /// <summary>Width assumed before the app has a laid-out page (a phone in portrait).</summary>
        public const double DefaultScreenWidth = 360;

        /// <summary>The screen width in device-independent units.</summary>
        public static double ScreenWidth
        {
            get
            {
                var width = Application.Current?.MainPage?.Width ?? -1;
                return width > 0 ? width : DefaultScreenWidth;
            }
        }

        public static int CalculateColumnCount() => CalculateColumnCount(ScreenWidth);

        /// <summary>The tiles that fit across width, at least one.</summary>
        public static int CalculateColumnCount(double width) => Math.Max(1, (int)(width / TileWidth));

        public static double CalculateNavigatorWidth() => CalculateNavigatorWidth(ScreenWidth);

        /// <summary>The side navigator covers most of a phone screen but at most 350 units of a wide one.</summary>
        public static double CalculateNavigatorWidth(double screenWidth) => Math.Min(350, screenWidth * 0.85);
    }
}
