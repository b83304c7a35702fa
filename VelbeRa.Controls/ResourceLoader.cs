using System;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace VelbeRa.Controls
{
    /// <summary>Finds images embedded in the app assembly by their file name.</summary>
    public static class ResourceLoader
    {
        private static Assembly _assembly;

        /// <summary>The assembly whose embedded resources are searched (the app's, set at start-up).</summary>
        public static void SetCallingAssembly(Assembly assembly)
        {
            _assembly = assembly;
        }

        /// <summary>
        /// The full manifest name of the resource whose name ends with fileName (".png" names keep
        /// their dots, folders are dot-separated); null when there is none.
        /// </summary>
        public static string FindResourceName(string fileName)
        {
            if (_assembly == null || string.IsNullOrEmpty(fileName))
                return null;

            return _assembly.GetManifestResourceNames()
                .FirstOrDefault(name => name.Equals(fileName, StringComparison.OrdinalIgnoreCase)
                                        || name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The embedded image called fileName; null when the assembly holds none.</summary>
        public static ImageSource GetImageSource(string fileName)
        {
            var resourceName = FindResourceName(fileName);
            return resourceName == null ? null : ImageSource.FromResource(resourceName, _assembly);
        }
    }
}
