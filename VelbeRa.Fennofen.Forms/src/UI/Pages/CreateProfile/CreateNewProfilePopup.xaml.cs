/*
 * Keeps this popup's frame and scanner view square: once the XAML loads, each width change on the
 * frame is copied into the height request of both.
 */
using System.ComponentModel;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Popups;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinDispatchScheduler;
using ZXing.Net.Mobile.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.CreateProfile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewProfilePopup : BasePopup
    {
        public CreateNewProfilePopup()
        {
            InitializeComponent();

            frame.PropertyChanged += Frame_PropertyChanged;
        }

        private void Frame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other properties, including the height requests set below, are ignored, so this
            // handler does not loop.
            if (e.PropertyName == nameof(Frame.Width))
            {
                frame.HeightRequest = frame.Width;
                Scanner.HeightRequest = frame.Width;
            }
        }
    }
}
