using VelbeRa.Controls.FlowListView;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ListPage.Views.MapViews
{
    public partial class PinPopupView : VelbeRa.Fennofen.Forms.UI.CustomControls.Popups.BasePopup
    {
        private double _width;
        private double _height;

        public PinPopupView()
        {
            InitializeComponent();

            // Bug fix: sometimes size is set later for reasons unknown. When this is the case, show items in 1 row
            SizeChanged += PinPopupView_SizeChanged;
        }

        private void PinPopupView_SizeChanged(object sender, System.EventArgs e)
        {
            UpdateListSize();
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            // Work-around to make sure the size is set after display alert AND being able to rotate.
            if (_width.Equals(width) && _height.Equals(height))
                return;
            
            // Repeated calls with the same size skip the relayout; both start at 0, so a first 0x0
            // allocation does nothing.
            _width = width;
            _height = height;

            UpdateListSize();
        }

        private void UpdateListSize()
        {
            var bindingContext = BindingContext as PinPopupViewViewModel;
            // A missing view model compares null with 1, which is false, so the list keeps the
            // full width.
            var oneLocationPinsOnly = bindingContext?.ListPinsWithSameLocation.Count == 1;
            var columnCount = ngvList.CalculateColumnCount(Width, Height);
            
            if (oneLocationPinsOnly)
            {
                // One location gets a single column's width, e.g. Width 900 and 3 columns give
                // 300.
                ngvList.WidthRequest = Width / columnCount;
                ngvList.DesiredColumnCount = 1;
            }
            else
                ngvList.WidthRequest = Width;
        }
    }
}
