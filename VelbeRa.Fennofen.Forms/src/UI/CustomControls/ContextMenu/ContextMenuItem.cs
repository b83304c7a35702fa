namespace VelbeRa.Fennofen.Forms.UI.CustomControls.ContextMenu
{
    /// <summary>One entry of the context menu popup; the tapped entry itself is the popup's result.</summary>
    public class ContextMenuItem
    {
        public ContextMenuItem(string label, string automationId, bool isVisible = true)
        {
            Label = label;
            AutomationId = automationId;
            IsVisible = isVisible;
        }

        public string Label { get; }
        public string AutomationId { get; }
        public bool IsVisible { get; }
    }
}
