namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells
{
    /// <summary>A list cell that can switch its tap highlight off and be asked to re-measure.</summary>
    public interface IFennofenCell
    {
        bool AllowHighlight { get; set; }
        void RefreshCell();
    }
}
