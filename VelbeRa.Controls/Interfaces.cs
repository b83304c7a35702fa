using System.Threading.Tasks;

namespace VelbeRa.Controls
{
    /// <summary>Opens a downloaded attachment with the device's viewer; false when none could open it.</summary>
    public interface IAttachmentHelper
    {
        Task<bool> OpenAttachment(string localFilePath);
    }

    /// <summary>Platform service (DependencyService) that closes the on-screen keyboard.</summary>
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }

    /// <summary>Marks the search text fields, native and Forms, so focus handlers can tell them apart.</summary>
    public interface ITextEntry
    {
    }
}
