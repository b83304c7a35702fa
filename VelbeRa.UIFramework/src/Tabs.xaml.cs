/*
 * Tab view control built either from its compiled XAML markup or from tab items passed in code.
 */
using System.Collections.Generic;
using VelbeRa.Controls.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Tabs : TabViewControl
    {
        public Tabs()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Skips InitializeComponent, so the XAML markup is never loaded for this instance.
        /// </summary>
        public Tabs(IList<TabItem> tabItems, int selectedTabIndex = 0) : base(tabItems, selectedTabIndex)
        {
        }
    }
}
