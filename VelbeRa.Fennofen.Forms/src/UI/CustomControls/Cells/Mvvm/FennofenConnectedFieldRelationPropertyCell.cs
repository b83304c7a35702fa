namespace VelbeRa.Fennofen.Forms.UI.CustomControls.Cells.Mvvm
{
    /// <summary>Cell of a field that shows a value taken over from a related record; never editable.</summary>
    public class FennofenConnectedFieldRelationPropertyCell : FennofenBaseCell
    {
        public FennofenConnectedFieldRelationPropertyCell()
        {
            AllowHighlight = false;
        }
    }
}
