/*
 * Resolves views from AppContainer and caches one instance per type. A later request for the same
 * type returns the same View object rather than a new one, so each view type is shared by every
 * caller.
 */
using System;
using System.Collections.Generic;
using VelbeRa.Fennofen.Core.DI;
using Xamarin.Forms;

namespace VelbeRa.Fennofen.Forms.Utils
{
    public class ViewResolver : IViewResolver
    {
        readonly Dictionary<Type, View> _viewCache = new Dictionary<Type, View>();

        public View Resolve(Type type)
        {
            if (_viewCache.TryGetValue(type, out var view))
            {
                return view;
            }
            // The cast throws when the container returns something that is not a View, and in that
            // case nothing is cached.
            var resolvedView = (View)AppContainer.Container.Resolve(type);
            _viewCache[type] = resolvedView;
            return resolvedView;
        }

        /// <summary>
        /// Both generic overloads go through the same cache, so the cast fails if the cached view
        /// is not a T.
        /// </summary>
        public T Resolve<T>(Type type) where T : View
        {
            return (T)Resolve(type);
        }

        public T Resolve<T>() where T : View
        {
            return (T)Resolve(typeof(T));
        }
    }
}
