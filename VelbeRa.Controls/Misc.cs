using Xamarin.Forms;

namespace VelbeRa.Controls.DataGrid
{
    public static class DataGridComponent
    {
        /// <summary>Keeps the component in linked builds; it needs no set-up.</summary>
        public static void Init()
        {
        }
    }
}

namespace VelbeRa.Controls.Gradient
{
    /// <summary>
    /// The animated colour gradient behind the loading screen; the platform renderer draws the
    /// animation, elsewhere it shows a still gradient.
    /// </summary>
    public class GradientView : View
    {
        public GradientView()
        {
            Background = new LinearGradientBrush(
                new GradientStopCollection { new GradientStop(Color.FromHex("#00BFFF"), 0), new GradientStop(Color.FromHex("#1D3557"), 1) },
                new Point(0, 0), new Point(1, 1));
        }
    }
}

namespace VelbeRa.Controls.Abstraction
{
    /// <summary>A list cell that can redraw itself when its data changed in place.</summary>
    public interface IFennofenCell
    {
        void RefreshCell();
    }
}
