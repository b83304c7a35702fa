/*
 * Supplies the platform root folder for the shared storage service: the app's personal folder from
 * System.Environment, resolved on each read of RootFolder.
 */
using System;
using Android.OS;

namespace VelbeRa.Fennofen.Android.Services
{
    using VelbeRa.Fennofen.Core.Services.Storage;
    using Environment = System.Environment;

    public class AndroidStorageService : BaseStorageService
    {
        public override string RootFolder
        {
            get
            {
                string storageDir;
                storageDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                return storageDir;
            }
        }
    }
}
