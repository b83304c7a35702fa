/*
 * Builds a question panel view from compiled XAML and hands both the view and each non-null
 * binding context it receives to ReferenceCounter from the memory diagnostics namespace.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using Task = System.Threading.Tasks.Task;
using Rg.Plugins.Popup.Services;
using System.Collections.Concurrent;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionsPanel : ContentView
	{		

		public QuestionsPanel ()
		{			
			InitializeComponent ();
			// Registration follows InitializeComponent, so the view is handed over only after its
			// XAML content is built.
			ReferenceCounter.Add (this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A cleared (null) binding context is not passed on, while setting the same object
            // again calls Add again.
            if (BindingContext != null)
            {
                ReferenceCounter.Add(BindingContext);
            }
        }
    }
}
