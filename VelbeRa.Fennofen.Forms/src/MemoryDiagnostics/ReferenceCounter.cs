/*
 * Tracks objects by runtime type through weak references, then reports how many are still alive
 * and how many have been collected. Add records an item. Report prints per-type totals to the
 * console. GetActiveObjectsCount returns live counts keyed by type name. All three do nothing
 * while IsEnabled is false. They share one static dictionary, and nothing is ever removed from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelbeRa.Fennofen.Forms.MemoryDiagnostics
{
    public static class ReferenceCounter
    {
        // NOTE: For the time being, keep the IsEnabled property set to false!
        public static bool IsEnabled { get; set; } = false;

        /// <summary>
        /// Weak references never keep an instance alive, but each Add appends an entry, so the
        /// lists only grow and also count objects that were already collected.
        /// </summary>
        private static Dictionary<Type, List<WeakReference<object>>> Instances = new Dictionary<Type, List<WeakReference<object>>>();

        public static void Add(object item)
        {
            try
            {
                if (!IsEnabled) return;

                var reference = new WeakReference<object>(item);

                // A null item throws here, and the exception is caught below and printed, so Add
                // never throws to its caller.
                var type = item.GetType();

                if (Instances.ContainsKey(type))
                {
                    Instances[type].Add(reference);
                }
                else
                {
                    Instances.Add(type, new List<WeakReference<object>> { reference });
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"GC-Total: Fatal exception {e}");
            }
        }

        public static void Report(bool runGCBefore = false)
        {
            if (!IsEnabled) return;

            if (runGCBefore)
            {
                RunGC();
            }

            foreach (var instanceType in Instances)
            {
                var type = instanceType.Key;
                var instances = instanceType.Value;

                var activeOccurrences = 0;
                var total = 0;

                foreach (var instance in instances)
                {
                    Object result;

                    // A collected target fails TryGetTarget, and Report counts that entry as
                    // disposed. For example, 5 entries with 2 live targets print Disposed 3,
                    // Active 2.
                    if (instance.TryGetTarget(out result))
                    {
                        activeOccurrences++;
                    }

                    total++;
                }

                Console.WriteLine(
                    $"GC-Total: Type: {type.Name}, Total objects: {total}, " +
                    $"Disposed objects: {total - activeOccurrences}, " +
                    $"Active objects: {activeOccurrences}");
            }

            Console.WriteLine("GC-Total: \n\n");
        }

        public static IDictionary<string, int> GetActiveObjectsCount()
        {
            if (IsEnabled)
            {
                // A full collection runs first, so the counts include only objects that are still
                // reachable.
                RunGC();

                return Instances.Select(x => new KeyValuePair<string, int>(
                    x.Key.Name,
                    x.Value.Count(w => w.TryGetTarget(out Object _)))
                    ).ToDictionary(x => x.Key, x => x.Value);
            }
            else
            {
                return new Dictionary<string, int>();
            }
        }

        private static void RunGC()
        {
            GC.Collect();
            // Blocks until the finalizer queue has drained after the forced collection.
            GC.WaitForPendingFinalizers();
        }
    }
}
