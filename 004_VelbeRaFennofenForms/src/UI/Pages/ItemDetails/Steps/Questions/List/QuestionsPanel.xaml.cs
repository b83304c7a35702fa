using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using VelbeRa.Execution;
using Velbera.Fennofen.Dto.Batch;
using Velbera.Fennofen.Dto.Batch.State;
using VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List.Tree;
using VelbeRa.Fennofen.Forms.Application.Batch.State;
using Task = System.Threading.Tasks.Task;
using ServiceProvider = VelbeRa.Fennofen.Forms.Application.Service.ServiceProvider;
using Rg.Plugins.Popup.Services;
using System.Collections.Concurrent;
using VelbeRa.Fennofen.Forms.MemoryDiagnostics;
using VelbeRa.Fennofen.Forms.UI.Pages.Base;
using Velbera.Fennofen.Dto.Batch.Answer;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps.Questions.List
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class QuestionsPanel : ContentView
	{		

		public QuestionsPanel ()
		{			
			InitializeComponent ();
			// Registered only after InitializeComponent, so the counter sees the panel once it has
			// its compiled XAML tree.
			ReferenceCounter.Add (this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // Each new non-null context is registered too, so a replaced view model is counted
                // separately; clearing the context to null registers nothing.
                ReferenceCounter.Add(BindingContext);
            }
        }
    }
}
