namespace VelbeRa.Fennofen.Forms.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;

    // Custom list implementation in place of official iList.
    // This is due to official IList implementation: exception is thrown when accessing any index
    // outside of valid list range.
    public class SafeAccessibleList<T> : List<T>
    {
        /// <summary>
        /// Out-of-range reads give default(T). Writes still throw, and access through List&lt;T&gt;
        /// or IList&lt;T&gt; uses the throwing indexer.
        /// </summary>
        public new T this[int index]
        {
            get { return this.ElementAtOrDefault(index); }
            set { base[index] = value; }
        }
    }
}
