/*
 * Caches typefaces loaded from the app's assets by file name, so each font is read once and the
 * same Typeface object is reused for every TextView it is applied to. One shared instance holds
 * the context used for asset access. Lookups lock the cache, so two threads asking for the same
 * font load it once.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace VelbeRa.Controls.Droid
{
    /// <summary>
    /// The app's fonts (assets such as "TF-Regular.ttf"), each loaded once and shared by every text view.
    /// </summary>
    public class FontManager
    {
        private static FontManager _instance;
        private readonly Context _context;
        private readonly Dictionary<string, Typeface> _typefaces = new Dictionary<string, Typeface>();

        private FontManager(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// The first caller's context is kept for good, and later calls ignore their argument.
        /// ApplicationContext is preferred over the passed context when it is available.
        /// </summary>
        public static FontManager GetInstance(Context context) => _instance ?? (_instance = new FontManager(context.ApplicationContext ?? context));

        public Typeface GetTypeface(string fontFileName)
        {
            lock (_typefaces)
            {
                if (!_typefaces.TryGetValue(fontFileName, out var typeface))
                {
                    _typefaces[fontFileName] = typeface = Typeface.CreateFromAsset(_context.Assets, fontFileName);
                }

                return typeface;
            }
        }

        public void SetFontToControl(TextView view, string fontFileName)
        {
            // A null view or an empty font name leaves the view's current typeface untouched.
            if (view == null || string.IsNullOrEmpty(fontFileName))
            {
                return;
            }

            view.Typeface = GetTypeface(fontFileName);
        }
    }
}
