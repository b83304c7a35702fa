/*
 * A popup dialog whose layout is compiled from XAML, which passes itself to ReferenceCounter.Add
 * each time it appears and does the same with each non-null binding context it receives.
 * CreateItemPopupResult holds whether an item was created and a child list server id.
 */
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.CreateItem
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateItemPopup : CustomControls.Popups.BaseDialogPopup
    {
        public CreateItemPopup()
        {
            InitializeComponent();
        }
		
        protected override void OnAppearing()
        {
            base.OnAppearing();
            ReferenceCounter.Add(this);
        }
 
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Binding context changes can also clear it to null, so only real contexts are passed
            // to ReferenceCounter.
            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }  
    }

    public class CreateItemPopupResult
    {
        public bool IsItemCreated { get; set; }

        /// <summary>
        /// Stays zero unless a caller sets it.
        /// </summary>
        public int ChildListServerId { get; set; } = 0;
    }
}
