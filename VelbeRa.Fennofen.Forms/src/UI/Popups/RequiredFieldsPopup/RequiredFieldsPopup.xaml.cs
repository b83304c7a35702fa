/*
 * Declares a XAML-compiled dialog popup deriving from BaseDialogPopup, with a list of IProperty as
 * its type argument.
 */
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using VelbeRa.Fennofen.Core.Models;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.RequiredFieldsPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequiredFieldsPopup : BaseDialogPopup<List<IProperty>>
    {
        public RequiredFieldsPopup()
        {
            // Builds the view declared in the XAML, so it must run before any code uses its named
            // elements.
            InitializeComponent();
        }
    }
}
