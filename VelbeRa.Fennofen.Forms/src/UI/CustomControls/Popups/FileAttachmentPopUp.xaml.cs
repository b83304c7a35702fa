/*
 * Pulses the open-file button of an attachment popup with a fade-in animation while the view model
 * reports that a file is opening. The popup subscribes to the view model's property changes when
 * it appears and unsubscribes when it disappears. Each IsFileOpening change starts or stops the
 * animator, which is created on the first start and reused afterwards.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using VelbeRa.Controls.Utils;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.UI.ViewModels;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileAttachmentPopUp : BasePopup<Attachment>
    {
        private FadeInAnimator _fadeInAnimator;

        public FileAttachmentPopUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The as cast yields null when the binding context is unset or is another type.
        /// </summary>
        private FileAttachmentPopUpViewModel Model => BindingContext as FileAttachmentPopUpViewModel;

        private Task StartAnimation()
        {
            if (_fadeInAnimator == null)
            {
                _fadeInAnimator = new FadeInAnimator(OpenFileButton)
                {
                    AnimationInterval = 500,
                    HighestOpacity = 1
                };
            }
            return _fadeInAnimator.Start();
        }

        private Task StopAnimation()
        {
            // Stopping before any start has created the animator just returns a completed task.
            return _fadeInAnimator?.Stop() ?? Task.CompletedTask;
        }

        private async void OnPropertyChange(object sender, PropertyChangedEventArgs e)
        {
            // Other property changes leave the animation as it is.
            if (e.PropertyName == nameof(FileAttachmentPopUpViewModel.IsFileOpening))
            {
                if (Model == null)
                {
                    return;
                }
                if (Model.IsFileOpening)
                {
                    await StartAnimation().ConfigureAwait(true);
                }
                else
                {
                    await StopAnimation().ConfigureAwait(true);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Model.PropertyChanged += OnPropertyChange;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The stop task is not awaited, so the page does not wait for the animation to end.
            StopAnimation();
            Model?.PropertyChanged -= OnPropertyChange;
        }
    }
}
