/*
 * Ties the control to the first AttachmentFieldViewModel bound to it, so that the view model's
 * DestroyAnimations event makes each loading placeholder in MediaList unsubscribe; Destroy
 * detaches that handler.
 */
using VelbeRa.Fennofen.Forms.UI.Converters;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms.Xaml;
using XamarinDispatchScheduler;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Attachments
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttachmentsField
	{
        private AttachmentFieldViewModel _attachmentFieldViewModel;

		public AttachmentsField ()
		{
			InitializeComponent();
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as AttachmentFieldViewModel;
            if (viewModel == null)
                return;
            // Only the first view model is kept; a later binding context is ignored, so the
            // handler is never added twice.
            if (_attachmentFieldViewModel != null)
                return;
            _attachmentFieldViewModel = viewModel;
            _attachmentFieldViewModel.DestroyAnimations += DestroyAnimations;
        }

        private void DestroyAnimations()
        {
            foreach (var child in MediaList.Children)
            {
                // Other child types give null and are skipped.
                var view = child as AttachmentLoadingPlaceholderView;
                view?.Unsubscribe();
            }
        }

        public void Destroy()
        {
            _attachmentFieldViewModel.DestroyAnimations -= DestroyAnimations;
        }
    }
}
