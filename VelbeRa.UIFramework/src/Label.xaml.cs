/*
 * A TenLabel subclass whose constructor only loads its compiled XAML markup.
 */
using VelbeRa.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VelbeRa.UIFramework.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Label : TenLabel
    {
        public Label()
        {
            InitializeComponent();
        }
    }
}
