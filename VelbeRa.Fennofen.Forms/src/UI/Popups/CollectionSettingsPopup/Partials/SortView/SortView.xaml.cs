/*
 * Code-behind for a view whose XAML is compiled at build time and loaded on construction.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CollectionSettingsPopup.Partials.SortView
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SortView
    {
        public SortView ()
        {
            // Builds the XAML-defined elements, so named elements are usable only after this call.
            InitializeComponent ();
        }
    }
}
