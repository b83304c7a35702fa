/*
 * Holds app-link state in static properties that any code reads directly; Reset clears the pending
 * flag and the type but leaves ItemId and ImagePath as they were.
 */
using VelbeRa.Fennofen.Core.DI;
using VelbeRa.Fennofen.Forms.Services;

namespace VelbeRa.Fennofen.Forms
{
    public class FennofenAppLink
    {
        private static readonly FennofenAppLink This = new FennofenAppLink();
        public static ParamsType ParamsType { get; private set; } = ParamsType.None;

        public static bool ThereAreParameters { get; set; }
        
        public static long ItemId { get; private set; }
        
        public static string ImagePath { get; private set; }
        
        public static string DictionaryKey => "TempLogin";
        
        /// <summary>
        /// Resolves IIntentService from the global container at call time; any exception, including
        /// a failed resolve, becomes false.
        /// </summary>
        private static bool OpenUrl(string url)
        {
            try
            {
                var intentService = AppContainer.Container.Resolve<IIntentService>();

                return intentService.OpenUrl(url);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        public static void Reset()
        {
            ThereAreParameters = false;
            ParamsType = ParamsType.None;
        }
    }
}
