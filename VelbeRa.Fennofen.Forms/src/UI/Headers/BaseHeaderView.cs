/*
 * Defines the shared bindable settings of card headers: texts, an automation id, text and
 * title-box colours, a font family, a background switch and a selection-icon colour. All of them
 * are registered through one generic helper. Each property's runtime type comes from its type
 * argument, and its default from the value given or else the type's default. The class sets no
 * Content, so it draws nothing itself.
 */
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Headers
{
    /// <summary>Base of the card headers: a title (HeaderText) above an optional list label, in the given colours and font.</summary>
    public class BaseHeaderView : ContentView
    {
        public static readonly BindableProperty HeaderTextProperty = Create<string>(nameof(HeaderText));
        public static readonly BindableProperty LabelTextProperty = Create<string>(nameof(LabelText));
        public static readonly BindableProperty AutomationIDProperty = Create<string>(nameof(AutomationID));
        public static readonly BindableProperty TextColorProperty = Create<Color>(nameof(TextColor), Color.Black);
        public static readonly BindableProperty TextFontFamilyProperty = Create<string>(nameof(TextFontFamily));
        public static readonly BindableProperty TitleBoxColorProperty = Create<Color>(nameof(TitleBoxColor), Color.Transparent);
        public static readonly BindableProperty DrawHeaderBackroundProperty = Create<bool>(nameof(DrawHeaderBackround), true);
        public static readonly BindableProperty SelectionIconColorProperty = Create<Color>(nameof(SelectionIconColor), Color.Black);

        public string HeaderText { get => (string)GetValue(HeaderTextProperty); set => SetValue(HeaderTextProperty, value); }
        public string LabelText { get => (string)GetValue(LabelTextProperty); set => SetValue(LabelTextProperty, value); }
        public string AutomationID { get => (string)GetValue(AutomationIDProperty); set => SetValue(AutomationIDProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public string TextFontFamily { get => (string)GetValue(TextFontFamilyProperty); set => SetValue(TextFontFamilyProperty, value); }
        public Color TitleBoxColor { get => (Color)GetValue(TitleBoxColorProperty); set => SetValue(TitleBoxColorProperty, value); }
        public bool DrawHeaderBackround { get => (bool)GetValue(DrawHeaderBackroundProperty); set => SetValue(DrawHeaderBackroundProperty, value); }
        public Color SelectionIconColor { get => (Color)GetValue(SelectionIconColorProperty); set => SetValue(SelectionIconColorProperty, value); }

        /// <summary>
        /// The owner is always BaseHeaderView, so every subclass shares these same property
        /// instances. Without an explicit default, strings start null, bools false and colours the
        /// type's default value. This is why TextColor, TitleBoxColor, SelectionIconColor and
        /// DrawHeaderBackround pass their own defaults.
        /// </summary>
        private static BindableProperty Create<T>(string name, T defaultValue = default)
        {
            return BindableProperty.Create(name, typeof(T), typeof(BaseHeaderView), defaultValue);
        }
    }
}
