using System;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Utils
{
    /// <summary>Gives one shared instance of a view per view type.</summary>
    public interface IViewResolver
    {
        View Resolve(Type type);
        T Resolve<T>(Type type) where T : View;
        T Resolve<T>() where T : View;
    }
}
