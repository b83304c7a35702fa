/*
 * Reads layout spacings, font sizes, a corner radius and a text color from the running Prism
 * application's resource dictionary, so Android renderers draw cards with the same values as the
 * shared Forms styles. Every field is static and is set when the class is first used, so the
 * application and its resources must be loaded before any renderer reads one. A missing key or a
 * value of another type throws at that moment, and the exception surfaces as a type initialization
 * failure.
 */
using System;
using Prism;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Android.Renderers
{
    public static class CardsStyle
    {
        public static Thickness M1 = (Thickness) PrismApplicationBase.Current.Resources["m-1"];
        
        public static Thickness M2 = (Thickness) PrismApplicationBase.Current.Resources["m-2"];
        
        public static Thickness MY1 = (Thickness) PrismApplicationBase.Current.Resources["my-1"];
        
        /// <summary>
        /// The field name drops the leading minus of its resource key, so renaming the field must
        /// not change the lookup string "-mb-05".
        /// </summary>
        public static Thickness Mb05 = (Thickness) PrismApplicationBase.Current.Resources["-mb-05"];

        public static Thickness DisplayValueMargin = (Thickness) PrismApplicationBase.Current.Resources["DisplayValueMargin"];
        public static Thickness DisplayValuePadding = (Thickness) PrismApplicationBase.Current.Resources["DisplayValuePadding"];

        public static Thickness CheckboxPadding = (Thickness) PrismApplicationBase.Current.Resources["CheckboxPadding"];

        public static Thickness P1 = (Thickness) PrismApplicationBase.Current.Resources["p-1"];
        
        public static Thickness PT1 = (Thickness) PrismApplicationBase.Current.Resources["pt-1"];
        
        public static Thickness Px2 = (Thickness) PrismApplicationBase.Current.Resources["px-2"];

        /// <summary>
        /// Convert.ToSingle accepts any convertible resource value, whether double, int or numeric
        /// string, so these fields do not depend on how the XAML typed the value; a non-numeric
        /// value throws.
        /// </summary>
        public static float StepTitleFontSize = Convert.ToSingle(PrismApplicationBase.Current.Resources["StepTitleFontSize"]);
        
        public static float LabelOpacity = Convert.ToSingle(PrismApplicationBase.Current.Resources["LabelOpacity"]);
        
        public static float LabelFontSize = Convert.ToSingle(PrismApplicationBase.Current.Resources["LabelFontSize"]);

        public static float DisplayValueFontSize = Convert.ToSingle(PrismApplicationBase.Current.Resources["DisplayValueFontSize"]);
        
        public static float DisplayValueHeight = Convert.ToSingle(PrismApplicationBase.Current.Resources["DisplayValueHeight"]);
        
        public static float TagCardCornerRadius = Convert.ToSingle(PrismApplicationBase.Current.Resources["TagCardCornerRadius"]);

        public static Thickness TagCardMargin = (Thickness) PrismApplicationBase.Current.Resources["TagCardMargin"];

        public static Thickness TagTextPadding = (Thickness) PrismApplicationBase.Current.Resources["TagTextPadding"];
        
        public static Thickness TagTextMargin = (Thickness) PrismApplicationBase.Current.Resources["TagTextMargin"];

        /// <summary>
        /// The color comes from the general "Foreground" key rather than a tag-specific one, so
        /// changing the app's foreground color also recolors tag text.
        /// </summary>
        public static Color TagTextColor = (Color)PrismApplicationBase.Current.Resources["Foreground"];
    }
}
