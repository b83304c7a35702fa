/*
 * A table cell that, when its tap gesture fires, hands its bound picker value to the enclosing
 * table view's item-label command.
 */
using System;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ForceTableView.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerValueViewCell : FennofenBaseCell
    {
        public PickerValueViewCell()
        {
            InitializeComponent();
        }

        public void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // The owning ForceTableViewV2 is reached three parents up; p is null when the binding
            // context isn't an IPickerValue.
            var p = BindingContext as IPickerValue;
            (this.Parent.Parent.Parent as ForceTableViewV2).ItemLabelTappedCommand?.Execute(p);
        }
    }
}
