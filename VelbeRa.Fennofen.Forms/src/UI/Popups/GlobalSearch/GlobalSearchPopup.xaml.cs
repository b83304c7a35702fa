/*
 * Code-behind for the global search popup: after the XAML is loaded, a scan button click builds a
 * barcode reader from the view model's analytics and dialog services and hands it a target entry
 * to read a code into.
 */
using System;
using System.CodeDom.Compiler;
using VelbeRa.Controls;
using VelbeRa.Fennofen.Core.Models;
using VelbeRa.Fennofen.Forms.Common;
using VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch.Templates;
using VelbeRa.UIFramework.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.UI.Popups.GlobalSearch
{
	public partial class GlobalSearchPopup
	{
		public GlobalSearchPopup()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Event handler for when the scan button is clicked.
		/// Starts the scan process.
		/// </summary>
		private async void ScanButton_OnClicked(object sender, EventArgs e)
		{
            // If the binding context is not this view model, the click does nothing.
            if (BindingContext is GlobalSearchPopupViewModel vm)
            {
                var reader = new BarCodeReader(vm.Analytics, vm.DialogService);
                // The sender is the target only when it implements ITextEntry; otherwise the
                // popup's search field is used.
                var entry = sender is ITextEntry ? sender : this.SearchField;
                
                await reader.ReadCode(entry);
            }
		}
	}
}
