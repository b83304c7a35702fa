/*
 * When the cell's location request fires, a fade-in animation runs on the Location element while
 * the bound property updates its location, then stops once the update has finished. The animator
 * is built on first use and the same instance is reused by every later request, so start and stop
 * act on one object.
 */
using System;
using System.Threading.Tasks;
using VelbeRa.Controls.Utils;
using VelbeRa.Fennofen.Forms.Data.Models.Properties;
using VelbeRa.UIFramework.Controls;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Fields
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPropertyViewCell : FennofenBaseCell
    {
        FadeInAnimator _fadeInAnimator;

        public LocationPropertyViewCell()
        {
            InitializeComponent();
        }

        Task StartAnimation()
        {
            // Built lazily, so cells that never request a location never create an animator.
            if (_fadeInAnimator == null)
            {
                _fadeInAnimator = new FadeInAnimator(new [] { Location })
                {
                    AnimationInterval = 500,
                    HighestOpacity = 1
                };
            }

            return _fadeInAnimator.Start();
        }

        Task StopAnimation()
        {
            return _fadeInAnimator?.Stop();
        }

        async void OnCurrentLocationRequested(object sender, EventArgs e)
        {
            // Read-only properties and any other binding context leave the request without
            // animation or update.
            if (BindingContext is LocationProperty locationProperty && !locationProperty.ReadOnly)
            {
                await StartAnimation();
                // Start update
                await locationProperty.UpdateLocationProperty();
                // End update

                await StopAnimation();
            }
        }
    }
}
