/*
 * Runs a fade-in animation on a stack layout while its bound attachment is being deleted. The
 * layout listens to the bound Attachment's PropertyChanged and starts or stops the animator on the
 * main thread when IsDeleting changes. The animator is only built once a child is added, so
 * IsDeleting changes before then have nothing to animate.
 */
using System.ComponentModel;
using VelbeRa.Controls.Layouts.AnimatedStackLayout;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    public class AttachmentLoadingLayout: StackLayout
    {
        private AnimatedFadeIn _animator;
        private ILoadingLayout _loadingInfo;
        private Attachment _model;

        public AttachmentLoadingLayout()
        {
            // Loading settings handed to each animator that OnAdded creates.
            _loadingInfo = new AttachmentLoadingLayoutInfo();
        }

        protected override void OnAdded(View view)
        {
            base.OnAdded(view);
            // Each added child creates a new animator and replaces the previous reference.
            _animator = new AnimatedFadeIn(this);
            _animator.LoadingInfo = _loadingInfo;

        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is Attachment attachment)
            {
                _model = attachment;
                // Subscribed so that later IsDeleting changes reach ToggleAnimation; the next call
                // applies the current value at once.
                _model.PropertyChanged += _model_PropertyChanged;
                ToggleAnimation();
            }
            else
            {
                // The animator may be absent if no child was added before the context changes,
                // since it is only created in OnAdded.
                _animator?.Stop();
                if(_model != null)
                    _model.PropertyChanged-= _model_PropertyChanged;
            }
        }

        private void ToggleAnimation()
        {
            if (_model.IsDeleting)
            {
                _animator?.Start();
            }
            else
            {
                _animator?.Stop();
            }
        }

        private void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_model.IsDeleting))
            {
                // The animator is started or stopped on the main thread, whatever thread raised
                // the change.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ToggleAnimation();
                });
            }
        }

        /// <summary>
        /// After this, a later IsDeleting change leaves the view unanimated.
        /// </summary>
        public void Destroy()
        {
            _animator?.Stop();
            _animator = null;
        }
    }
}
