using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Tags : ContentView
	{
		/// <summary>
		/// Chips bind to the inherited BindingContext's Tags collection.
		/// </summary>
		public Tags()
		{
			// Fails if the VelbeRaRegular static resource cannot be found.
			InitializeComponent();
		}
	}
}
