using System.Threading.Tasks;

namespace VelbeRa.Controls.Mvvm
{
    /// <summary>A child view model its parent initialises with a request object after creating it.</summary>
    public interface IInitializeModel
    {
        Task InitializeAsync(object parameter);
    }
}
