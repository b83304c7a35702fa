/*
 * Converts between dp and pixels using the display density, rounding to the nearest whole number.
 * For example, 10 dp at density 2.625 is 26.25, which rounds to 26 px. The float and int overloads
 * widen to double and reuse the same formula.
 */
using System;
using Android.Content;

namespace VelbeRa.Controls.Droid
{
    /// <summary>Density-independent pixels (dp) to screen pixels and back, on the context's display.</summary>
    public static class DimensionExtensions
    {
        public static int ToPx(this double dp, Context context) => (int)Math.Round(dp * context.Resources.DisplayMetrics.Density);

        public static int ToPx(this float dp, Context context) => ToPx((double)dp, context);

        public static int ToPx(this int dp, Context context) => ToPx((double)dp, context);

        public static int ToDpi(this int px, Context context) => (int)Math.Round(px / context.Resources.DisplayMetrics.Density);
    }
}
