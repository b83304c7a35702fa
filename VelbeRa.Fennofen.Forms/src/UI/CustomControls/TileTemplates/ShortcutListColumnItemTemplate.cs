using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.TileTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShortcutListColumnItemTemplate : ContentView
	{
		/// <summary>
		/// Read once when the type loads, so Application.Current must already hold
		/// "GoldenrodColor"; otherwise constructing any tile throws.
		/// </summary>
		private readonly static Color _defaultColor = (Color)Application.Current.Resources["GoldenrodColor"];

		public static readonly BindableProperty LabelColorProperty =
			BindableProperty.Create(
				propertyName: "LabelColor",
				returnType: typeof(Color),
				declaringType: typeof(ShortcutListColumnItemTemplate),
				defaultValue: _defaultColor,
				defaultBindingMode: BindingMode.OneWay
			);
		/// <summary>
		/// The XAML title label binds its text colour here through x:Reference Self.
		/// </summary>
		public Color LabelColor
		{
			get { return (Color)GetValue(LabelColorProperty); }
			set { SetValue(LabelColorProperty, value); }
		}

		public ShortcutListColumnItemTemplate()
		{
			InitializeComponent();
		}
	}
}
