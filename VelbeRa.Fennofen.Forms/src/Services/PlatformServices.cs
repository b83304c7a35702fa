namespace VelbeRa.Fennofen.Forms.Services
{
    /// <summary>Platform hook that colours the status bar to match the page shown.</summary>
    public interface IStatusBarStyleManager
    {
        void SetTheme();
    }

    /// <summary>Platform hook that opens a URL in the app the system picks for it.</summary>
    public interface IIntentService
    {
        bool OpenUrl(string url);
    }

    /// <summary>What the parameters of a pending app link name.</summary>
    public enum ParamsType
    {
        None,
        Item,
        Image
    }
}
