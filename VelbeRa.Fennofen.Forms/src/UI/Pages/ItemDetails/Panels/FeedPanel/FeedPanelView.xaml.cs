/*
 * Code-behind for the compiled feed panel view that builds its XAML tree, sets the debug rainbow
 * overlay from an app-wide flag, and hands the view and each non-null binding context to
 * ReferenceCounter.
 */
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Panels.FeedPanel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPanelView 
    {
        public FeedPanelView()
        {
            InitializeComponent();
            
            // Add debug rainbow
            Xamarin.Forms.DebugRainbows.DebugRainbow.SetIsDebug(this, Common.PersistentAppContext.EnableDebugRainbow);
            
            // Start memory analysis
            ReferenceCounter.Add(this);
        }
        
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context is skipped, and every later rebinding adds its new object, so a view
            // rebound three times passes three contexts.
            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }
    }
}
