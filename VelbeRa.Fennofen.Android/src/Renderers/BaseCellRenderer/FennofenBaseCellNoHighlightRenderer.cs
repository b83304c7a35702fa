using Android.Content;
using Android.Views;
using VelbeRa.Fennofen.Android.Renderers.BaseCellRenderer;
using VelbeRa.Fennofen.Forms.UI.CustomControls.Cells;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FennofenBaseCell), typeof(FennofenBaseCellNoHighlightRenderer))]
namespace VelbeRa.Fennofen.Android.Renderers.BaseCellRenderer
{
    /// <summary>
    /// Renderer version of the <see cref="FennofenBaseCell"/> used to remove the
    /// highlight (selection) animation from single cells (of FennofenListView's in this instance).
    ///
    /// This is done by favoring the method of disabling the view to manually overriding ITouchListener behaviors.
    /// </summary>
    public class FennofenBaseCellNoHighlightRenderer : ViewCellRenderer
    {
        private View _nativeCell;

        protected override View GetCellCore(Xamarin.Forms.Cell item, View convertView, ViewGroup parent, Context context)
        {
            // The native view is kept so SetStyle can update it when AllowHighlight changes later.
            _nativeCell = base.GetCellCore(item, convertView, parent, context);

            SetStyle();

            return _nativeCell;
        }

        protected override void OnCellPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnCellPropertyChanged(sender, e);
            
            if (e.PropertyName == FennofenBaseCell.AllowHighlightProperty.PropertyName)
            {
                SetStyle();
            }
        }

        private void SetStyle()
        {
            // Cells of other types keep the default highlight behaviour.
            if (!(Cell is FennofenBaseCell cell))
                return;

            // A clickable cell view consumes the tap itself, so the list draws no selection
            // highlight. When AllowHighlight is true, the view is not clickable and the list
            // highlights the row again.
            _nativeCell.Clickable = !cell.AllowHighlight;
        }
    }
}
