/*
 * Gives attachment subviews the element found by GetParent with an AttachmentFieldViewModel
 * binding context, and that view model as Model.
 */
using VelbeRa.Controls;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
    public class AttachmentElementView : ContentView
    {
        private Element _parent;

        /// <summary>
        /// Cached once found; a null result is searched again on the next access.
        /// </summary>
        protected Element ParentElement => _parent ?? (_parent = this.GetParent(p =>
                                               p.BindingContext is AttachmentFieldViewModel));

        protected AttachmentFieldViewModel Model => ParentElement?.BindingContext as AttachmentFieldViewModel;
        
    }
}
