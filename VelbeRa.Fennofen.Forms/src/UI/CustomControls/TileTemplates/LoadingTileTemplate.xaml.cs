/*
 * A content view that adds one bindable LabelColor, which defaults to a color taken from the
 * application's resources.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StyleSheets;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.Common;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.TileTemplates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingTileTemplate : ContentView
    {
        /// <summary>
        /// Read once, when the type is first used, so Application.Current and its GoldenrodColor
        /// resource must exist before any tile is created.
        /// </summary>
        private static readonly Color _defaultColor = (Color)Application.Current.Resources["GoldenrodColor"];

        /// <summary>
        /// Bindings flow only from source to tile by default.
        /// </summary>
        public static readonly BindableProperty LabelColorProperty = BindableProperty.Create(nameof(LabelColor), 
            typeof(Color), 
            typeof(LoadingTileTemplate),
            _defaultColor, 
            BindingMode.OneWay);

        public Color LabelColor
        {
            get => (Color) GetValue(LabelColorProperty);
            set => SetValue(LabelColorProperty, value);
        }

        public LoadingTileTemplate()
        {
            // Builds the view from the compiled XAML.
            InitializeComponent();
        }
    }
}
