using System.Threading.Tasks;
using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Pages.ItemDetails.Steps
{
    /// <summary>A tab or panel view model that knows the step hosting it.</summary>
    public interface IStepAccessor
    {
        StepItemViewModel Step { get; set; }
    }

    /// <summary>A tab or panel view model the step can reload, from the server or from the given item.</summary>
    public interface IRefreshable
    {
        Task Refresh(bool fetchFromServer = false, Item item = null);
    }
}
