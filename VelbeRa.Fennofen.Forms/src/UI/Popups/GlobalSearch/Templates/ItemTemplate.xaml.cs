/*
 * Defines a cell, derived from FennofenBaseCell, whose layout comes from XAML compiled at build
 * time.
 */
using System.Diagnostics.CodeAnalysis;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class ItemTemplate : FennofenBaseCell
  {
    public ItemTemplate()
    {
      // Builds the XAML-declared content; without this call the cell shows nothing.
      InitializeComponent();
    }
  }
}
