using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;

namespace VelbeRa.Fennofen.Forms.Extensions
{
    public static class PropertyChangesExtensions
    {
        /// <summary>The object's property changes as an observable, only those of the named properties when names are given.</summary>
        public static IObservable<PropertyChangedEventArgs> OnPropertyChanges(this INotifyPropertyChanged source, params string[] propertyNamesFilter)
        {
            return Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => source.PropertyChanged += h, h => source.PropertyChanged -= h)
                .Select(e => e.EventArgs)
                .Where(e => propertyNamesFilter == null || propertyNamesFilter.Length == 0 || propertyNamesFilter.Contains(e.PropertyName));
        }
    }
}
