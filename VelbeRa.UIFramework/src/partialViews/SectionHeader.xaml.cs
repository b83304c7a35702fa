/*
 * Provides a section header view with two string bindable properties, Title and AutomationID, that
 * default to an empty string and bind two-way. Their wrapper properties read and write the
 * bindable store, so bindings and code share one value. The constructor loads the markup when the
 * view is built and then stores the element named self.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls.partialViews
{
    [XamlFilePath("Controls\\partialViews\\SectionHeader.xaml")]
    public partial class SectionHeader : ContentView
    {
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentView self;

        /// <summary>
        /// Two-way mode lets a bound source receive values set on the view.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title", typeof(string), typeof(SectionHeader), string.Empty, BindingMode.TwoWay);

       

      
        public static readonly BindableProperty AutomationIDProperty = BindableProperty.Create(
            "AutomationID", typeof(string), typeof(SectionHeader), string.Empty, BindingMode.TwoWay);




        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string AutomationID
        {
            get => (string)GetValue(AutomationIDProperty);
            set => SetValue(AutomationIDProperty, value);
        }

        public SectionHeader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The lookup of self gives null if the markup names no such element.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void InitializeComponent()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SectionHeader));
            self = this.FindByName<ContentView>("self");
        }
    }
}
