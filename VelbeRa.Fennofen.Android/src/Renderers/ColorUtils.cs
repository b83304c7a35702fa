/*
 * Extension methods that convert a single Android color to a ColorStateList and back.
 */
using System;
using Android.Content.Res;
using Android.Graphics;

namespace VelbeRa.Fennofen.Android.Renderers
{
    public static class ColorUtils
    {
        public static ColorStateList ToColorList(this Color inColor)
        {
            // Every state maps to the same color, and the list has no empty state set, so the
            // first color, which is also inColor, becomes the default; ToColor reads it back
            // unchanged.
            int[][] states = new int[][]
            {
                new int[] {global::Android.Resource.Attribute.StatePressed},
                new int[] {global::Android.Resource.Attribute.StateFocused},
                new int[] { global::Android.Resource.Attribute.StateFocused, global::Android.Resource.Attribute.StatePressed},
            };

            int[] colors = new int[]
            {
                inColor,
                inColor,
                inColor,
            };
            return new ColorStateList(states, colors);
        }

        public static Color ToColor(this ColorStateList inColor)
        {
            return new Color(inColor.DefaultColor);
        }
    }
}
