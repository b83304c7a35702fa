// Stands in for Xamarin.Forms.DebugRainbows: the attached IsDebug property gives the element and every view below it
// (also ones added later) a distinct background colour, and gives them back their own colours when switched off.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms.DebugRainbows
{
    public static class DebugRainbow
    {
        public static readonly BindableProperty IsDebugProperty = BindableProperty.CreateAttached("IsDebug", typeof(bool), typeof(DebugRainbow), false,
            propertyChanged: (b, o, n) => OnIsDebugChanged(b as Element, (bool)n));

        private static readonly ConditionalWeakTable<VisualElement, object> OriginalColors = new ConditionalWeakTable<VisualElement, object>();
        private static readonly Random Random = new Random();

        public static bool GetIsDebug(BindableObject view) => (bool)view.GetValue(IsDebugProperty);

        public static void SetIsDebug(BindableObject view, bool value) => view.SetValue(IsDebugProperty, value);

        private static void OnIsDebugChanged(Element root, bool isDebug)
        {
            if (root == null) return;
            root.DescendantAdded -= OnDescendantAdded;
            if (isDebug) root.DescendantAdded += OnDescendantAdded;
            foreach (var element in SelfAndDescendants(root))
                Paint(element as VisualElement, isDebug);
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e) => Paint(e.Element as VisualElement, true);

        private static void Paint(VisualElement element, bool isDebug)
        {
            if (element == null) return;
            if (isDebug)
            {
                if (!OriginalColors.TryGetValue(element, out _)) OriginalColors.Add(element, element.BackgroundColor);
                element.BackgroundColor = Color.FromRgb(Random.Next(256), Random.Next(256), Random.Next(256));
            }
            else if (OriginalColors.TryGetValue(element, out var original))
            {
                element.BackgroundColor = (Color)original;
                OriginalColors.Remove(element);
            }
        }

        private static IEnumerable<Element> SelfAndDescendants(Element element)
        {
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var descendant in SelfAndDescendants(child))
                    yield return descendant;
        }
    }
}
