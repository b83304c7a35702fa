/*
 * Adds two bindable colour settings, LabelColor and IconColor, to a compiled XAML tile whose
 * visual tree is loaded by InitializeComponent. Both default to black and are stored through the
 * bindable-property system, so each tile instance can take its own values from XAML, a style or a
 * binding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.TileTemplates
{
    /// <summary>Tile of a bookmark on the welcome and workspace pages: its icon, title and workspace.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BookmarkListColumnItemTemplate : ContentView
    {
        public static readonly BindableProperty LabelColorProperty =
            BindableProperty.Create(nameof(LabelColor), typeof(Color), typeof(BookmarkListColumnItemTemplate), Color.Black);

        public static readonly BindableProperty IconColorProperty =
            BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(BookmarkListColumnItemTemplate), Color.Black);

        public BookmarkListColumnItemTemplate()
        {
            InitializeComponent();
        }

        public Color LabelColor
        {
            get => (Color)GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
    }
}
