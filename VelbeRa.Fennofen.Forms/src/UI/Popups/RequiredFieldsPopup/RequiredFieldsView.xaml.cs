/*
 * A Xamarin.Forms view whose list of IProperty items is held as a two-way bindable property, so
 * XAML bindings can supply or read it; the wrapper reads and writes through the bindable property
 * store.
 */
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.Fennofen.Forms.UI.Popups.RequiredFieldsPopup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequiredFieldsView : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Defaults to null and has no change callback, so a new list only updates bindings.
        /// </summary>
        public static readonly BindableProperty RequiredFieldsBindableProperty = BindableProperty.Create(
        "RequiredFieldsProperties", typeof(List<IProperty>), typeof(RequiredFieldsView), null, BindingMode.TwoWay, propertyChanged: null);

        public RequiredFieldsView()
        {
            InitializeComponent();
        }

        public List<IProperty> RequiredFieldsProperties
        {
            // Returns null until a list is assigned or bound.
            get { return (List<IProperty>)GetValue(RequiredFieldsBindableProperty); }
            set { SetValue(RequiredFieldsBindableProperty, value); }
        }
    }
}
