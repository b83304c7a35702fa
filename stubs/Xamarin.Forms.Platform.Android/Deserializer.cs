// Stand-in for the Android platform's Deserializer: Application.Properties kept in PropertyStore.forms in the
// device's data folder (DataContractSerializer, as the platform does).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        static string StorePath => Path.Combine(DeviceHost.DataDirectory ?? Path.GetTempPath(), PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.Run(() =>
        {
            if (!File.Exists(StorePath))
                return (IDictionary<string, object>)null;
            try
            {
                using (var stream = File.OpenRead(StorePath))
                    return (IDictionary<string, object>)new DataContractSerializer(typeof(Dictionary<string, object>)).ReadObject(stream);
            }
            catch (Exception e) when (e is SerializationException || e is IOException)
            {
                Log.Warning("Xamarin.Forms PropertyStore", $"Exception while reading Application properties: {e}");
                return null;
            }
        });

        // The folder is taken when the app saves: an app closed as the next phone starts writes to its own folder.
        public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Serialize(properties, StorePath);

        static Task Serialize(IDictionary<string, object> properties, string storePath) => Task.Run(() =>
        {
            var temp = storePath + ".tmp";
            using (var stream = File.Create(temp))
                new DataContractSerializer(typeof(Dictionary<string, object>)).WriteObject(stream, new Dictionary<string, object>(properties));
            File.Copy(temp, storePath, true);
            File.Delete(temp);
        });
    }
}
