using System.Collections.Generic;
using System.Linq;

namespace VelbeRa.Fennofen.Forms.Data.Models
{
    /// <summary>
    /// Sequence dictionary.
    /// Optimized for when you plan to add values on sequential keys and want it to be indexed on keys.
    /// </summary>
    public class FastList<T> : Dictionary<int, T>
    {
        /// <summary>
        /// Construct with a preset of elements.
        /// </summary>
        public FastList(List<T> elements)
        {
            // Keys are the list indexes 0 to Count-1.
            for (int i = 0; i < elements.Count; i++)
            {
                this[i] = elements[i];
            }
        }

        /// <summary>
        /// Just sets them. Not throwing any errors when existing.
        /// Can be used as a replacement later on.
        /// </summary>
        public void Add(int position, T element)
        {
            // The indexer overwrites an existing key, unlike Dictionary.Add, which throws on a
            // duplicate. This method hides that Add, so a call made through a Dictionary reference
            // still throws.
            this[position] = element;
        }
    }

    public static class FastListEx
    {
        /// <summary>
        /// Converts any list to a FastList.
        /// </summary>
        public static FastList<T> ToFastList<T>(this IEnumerable<T> enumerable)
        {
            return new FastList<T>(enumerable.ToList());
        }
    }
}
