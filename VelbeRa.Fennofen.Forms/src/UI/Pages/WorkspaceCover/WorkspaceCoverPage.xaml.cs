/*
 * Detaches the main grid's child views when the page disappears, keeps them in a list, and puts
 * them back when it appears again. The page and each non-null binding context are added to a
 * reference counter, and Destroy drops the stored views.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Navigation;
using VelbeRa.Fennofen.Forms.UI.Layouts.Templates;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Pages.WorkspaceCover
{
    public partial class WorkspaceCoverPage : PanelPage, IDestructible
    {
        List<View> _mainGridChildren = new List<View>();

        public WorkspaceCoverPage()
        {
            InitializeComponent();
            InitPanels(1, 0, 0, true, false, false, true);
            MemoryDiagnostics.ReferenceCounter.Add(this);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
                MemoryDiagnostics.ReferenceCounter.Add(BindingContext);
        }

        protected override void OnAppearing()
        {
            // On first appearance the list is empty, so the grid keeps its markup children.
            // Clearing first keeps the restored views from being added twice.
            if (_mainGridChildren.Count > 0)
            {
                MainGrid.Children.Clear();
                foreach (var child in _mainGridChildren)
                {
                    MainGrid.Children.Add(child);
                }
            }
            
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // ToList copies the children before Clear empties the grid.
            _mainGridChildren = MainGrid.Children.ToList();
            MainGrid.Children.Clear();
        }
        
        public void Destroy()
        {
            // A second Destroy call finds the list already null and returns.
            if(_mainGridChildren == null)
                return;
            
            _mainGridChildren.Clear();
            _mainGridChildren = null;
        }
    }
}
