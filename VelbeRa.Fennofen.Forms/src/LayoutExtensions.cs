using System;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms
{
    public static class LayoutExtensions
    {
        /// <summary>Places the view in a grid row (and row span); returns the view for chaining.</summary>
        public static TView Row<TView>(this TView view, int row, int span = 1) where TView : BindableObject
        {
            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, span);
            return view;
        }


        /// <summary>Places the view in a grid column (and column span); returns the view for chaining.</summary>
        public static TView Col<TView>(this TView view, int column, int span = 1) where TView : BindableObject
        {
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, span);
            return view;
        }

        /// <summary>The nearest ancestor that matches; null when none does.</summary>
        public static Element GetParent(this Element element, Func<Element, bool> predicate)
        {
            for (var parent = element?.Parent; parent != null; parent = parent.Parent)
            {
                if (predicate(parent))
                    return parent;
            }

            return null;
        }
    }
}
