namespace VelbeRa.Fennofen.Forms.Common
{
    /// <summary>
    /// A popup that may refuse to close (its content fails validation); pages ask the top popup
    /// before acting on the back button.
    /// </summary>
    public interface IFennofenPopup
    {
        bool OnClosePopup(bool setNullResult = true);
    }
}
