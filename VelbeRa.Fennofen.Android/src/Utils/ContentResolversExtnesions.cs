/*
 * Takes the cursor's first column and returns the text after its last colon, so "image:42" gives
 * "42".
 */
using System.Linq;
using Android.Database;

namespace VelbeRa.Fennofen.Android.Utils
{
    public static class ContentResolversExtnesions
    {
        public static string GetFileId(this ICursor cursor)
        {
            return cursor
                .GetString(0)
                .Split(':')
                .Reverse()
                .First();
        }
    }
}
