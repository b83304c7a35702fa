/*
 * Looks up one entry by a fixed key in bound data and returns its display value. The data is
 * either a sequence of IProperty items matched by Code or an IDictionary. Anything else passes
 * through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;

using VelbeRa.Fennofen.Core.Models;

namespace VelbeRa.Fennofen.Forms.UI.Converters
{	
	public class DictionaryToObjectConverter : IValueConverter
    {
        private readonly string _key;

        public DictionaryToObjectConverter(string key)
        {
            // The key is lowercased once here; a null key throws NullReferenceException at
            // construction.
            _key = key.ToLowerInvariant();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(_key))
            {
                if (value is IEnumerable<IProperty> properties)
                {
                    // Matching is case-insensitive on Code; with no match the result is null and
                    // the dictionary branch is not tried.
                    return properties.FirstOrDefault(f => f.Code?.ToLowerInvariant() == _key)?.DisplayValue;
                }
            }

            if (!string.IsNullOrEmpty(_key))
            {
                // Uses the already-lowercased key, so a dictionary entry stored under "Name" is
                // not found for key "name".
                if (value is IDictionary dict && dict.Contains(_key))
                {
                    var dictValue = dict[_key];
                    if (dictValue is IProperty prop)
                    {
                        return prop.DisplayValue;
                    }
                    // Non-IProperty entries are returned as stored.
                    return dictValue;
                }
            }

            // Also reached with an empty key.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
