/*
 * Turns Android content, document and file URIs into local filesystem paths, and reads a photo's
 * EXIF capture time. GetActualPathForFile dispatches on the URI's authority and scheme:
 * document-provider URIs are split by provider, and some are resolved by querying the provider's
 * _data column. Others are resolved by copying the content into the app cache and returning the
 * copy's path. GenerateFileName, GetFileName and SaveFileFromUri together make that cache copy,
 * while the Is* helpers compare URI authorities with the constants at the top. Results may be null
 * or empty when nothing matches or a query fails.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Java.IO;
using System;
using System.IO;
using System.Threading.Tasks;
using Console = System.Console;
using System.Globalization;
using Android.Media;
using VelbeRa.Fennofen.Core.Analytics.Utils;
using UtilityFile = Java.IO.File;
using Uri = Android.Net.Uri;
using Environment = Android.OS.Environment;

namespace VelbeRa.Fennofen.Android.Utils
{
    public class MediaResolver
    {
        /// <summary>
        /// These are the authorities of the document and content providers the resolver recognises;
        /// each one is compared against Uri.Authority by an Is* helper below.
        /// </summary>
        private const string ExternalStorageAuthority = "com.android.externalstorage.documents";
        private const string DownloadsAuthority = "com.android.providers.downloads.documents";
        private const string MediaAuthority = "com.android.providers.media.documents";
        private const string PhotoAuthority = "com.google.android.apps.photos.content";
        private const string DiskAuthority = "com.google.android.apps.docs.storage";
        private const string DiskLegacyAuthority = "com.google.android.apps.docs.storage.legacy";
        /// <summary>
        /// Returns the EXIF DateTime tag parsed in the colon-separated EXIF format. Any failure,
        /// such as a missing file, a missing tag or unparsable text, returns the current local time
        /// instead.
        /// </summary>
        public DateTime GetTimeCreated(string path)
        {
            try
            {
                ExifInterface exif = new ExifInterface(path);
                string timeCreated = exif.GetAttribute(ExifInterface.TagDatetime);
                return DateTime.ParseExact(timeCreated, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DateTime.Now;
            }

        }
        /// <summary>
        /// Resolves a URI to a local path, or returns null when no branch matches. The method is
        /// async only because the downloads branch may copy content into the cache before
        /// returning; every other branch returns immediately.
        /// </summary>
        public async Task<string> GetActualPathForFile(Uri uri, Context context)
        {
            string path;
            bool isKitKat = Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat;
            //Find file path from Document Provider uri

            if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
            {
                if (IsExternalStorageDocument(uri))
                {
                    // External storage document ids look like "primary:DCIM/a.jpg". Only the
                    // primary volume is mapped, to the external storage root plus "/DCIM/a.jpg";
                    // other volumes drop out of the branch and the method returns null.
                    string docId = DocumentsContract.GetDocumentId(uri);
                    char[] chars = { ':' };
                    string[] split = docId.Split(chars);
                    string type = split[0];

                    if ("primary".Equals(type, StringComparison.OrdinalIgnoreCase))
                    {
                        path = Environment.ExternalStorageDirectory + "/" + split[1];

                        return path;
                    }

                }
                else if (IsDiskContentUri(uri))
                {
                    // Drive storage documents have no usable path, so the content is copied into
                    // the app cache and the copy's path is returned.
                    path = GetDriveFileAbsolutePath(context, uri);
                    return path;
                }
                else if (IsDownloadsDocument(uri))
                {
                    string fileName = null;

                    try
                    {
                        var id = DocumentsContract.GetDocumentId(uri);

                        // An empty document id skips the rest of this branch, and the method
                        // returns null.
                        if (!TextUtils.IsEmpty(id))
                        {
                            // Some download ids already carry a path behind a "raw:" prefix, which
                            // is returned with the prefix removed.
                            if (id.StartsWith("raw:"))
                            {
                                path = id.Replace("raw:", "");
                                return path;
                            }
                            // A numeric id is tried against each downloads content URI in turn,
                            // and the first non-empty _data value wins. A non-numeric id makes
                            // long.Parse throw, which lands in the catch fallback.
                            string[] contentUriPrefixesToTry = new string[]{
                        "content://downloads/public_downloads",
                        "content://downloads/my_downloads",
                        "content://downloads/all_downloads"
                            };

                            fileName = null;

                            foreach (var contentUriPrefix in contentUriPrefixesToTry)
                            {
                                var contentUri = ContentUris.WithAppendedId(Uri.Parse(contentUriPrefix), long.Parse(id));
                                fileName = GetDataColumn(context, contentUri, null, null);

                                if (!System.String.IsNullOrEmpty(fileName))
                                {
                                    path = fileName;
                                    return path;
                                }


                            }

                            // When no prefix yields a path, the document is copied into
                            // cache/documents under a unique name, and the copy's path is
                            // returned.
                            var name = GetFileName(context, uri);
                            var cacheDir = GetDocumentCacheDir(context);
                            var file = GenerateFileName(name, cacheDir);

                            if (file != null)
                            {
                                fileName = file.AbsolutePath;
                                await SaveFileFromUri(context, uri, fileName);
                            }
                            // An empty value here means GenerateFileName returned null, so a
                            // guessed path in the Download folder is used instead.
                            if (String.IsNullOrEmpty(fileName))
                            {
                                fileName = Environment.ExternalStorageDirectory + "/Download/" + GetFileName(context, uri);
                                path = fileName;
                                return path;
                            }
                            else
                            {
                                path = fileName;
                                return path;
                            }
                        }

                    }
                    catch
                    {
                        // Any exception in the downloads branch falls back to a guessed path in
                        // the public Download folder, built from the display name.
                        fileName =
                        Environment.ExternalStorageDirectory + "/Download/" + GetFileName(context, uri);
                        path = fileName;
                        return path;
                    }

                }
                else if (IsMediaDocument(uri))
                {
                    // Media document ids look like "image:42": the type picks the MediaStore table
                    // and the number is matched against _id.
                    string docId = DocumentsContract.GetDocumentId(uri);
                    char[] chars = { ':' };
                    string[] split = docId.Split(chars);
                    string type = split[0];
                    // A type other than image, video or audio leaves contentUri null for the
                    // GetDataColumn lookup.
                    global::Android.Net.Uri contentUri = null;
                    if ("image".Equals(type))
                    {
                        contentUri = global::Android.Provider.MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type))
                    {
                        contentUri = global::Android.Provider.MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type))
                    {
                        contentUri = global::Android.Provider.MediaStore.Audio.Media.ExternalContentUri;
                    }

                    string selection = "_id=?";
                    string[] selectionArgs = new String[] { split[1] };
                    path = GetDataColumn(context, contentUri, selection, selectionArgs);
                    return path;
                }
            }
            //MediaStore (and general)
            else if ("content".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {


                // Return the remote address
                if (IsGooglePhotosUri(uri))
                {
                    // For the photos authority, the last path segment is returned as is, and it is
                    // not a local file path.
                    path = uri.LastPathSegment;
                    return path;
                }

                else if (IsDiskLegacyContentUri(uri))
                {
                    // The legacy Drive authority is handled like the Drive document case, by
                    // copying the content into the cache.
                    path = GetDriveFileAbsolutePath(context, uri);
                    return path;
                }
                // Any other content URI is resolved through the provider's _data column.
                path = GetDataColumn(context, uri, null, null);
                return path;
            }
            // File
            else if ("file".Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase))
            {
                // A file URI already holds the path.
                path = uri.Path;
                return path;
            }
            return null;
        }
        /// <summary>
        /// Creates an empty new file named name in directory, or returns null for a null name or
        /// when creation fails. If the name is taken and has an extension after a non-leading dot,
        /// a counter is inserted before the extension until the name is free: "a.pdf" becomes
        /// "a(1).pdf", then "a(2).pdf". A taken name without such a dot is not renamed, so
        /// CreateNewFile returns false and the method returns null.
        /// </summary>
        public Java.IO.File GenerateFileName(string name, Java.IO.File directory)
        {
            if (name == null)
            {
                return null;
            }

            UtilityFile newFile = new Java.IO.File(directory, name);
            if (newFile.Exists())
            {
                int dotIndex = name.LastIndexOf('.');
                if (dotIndex > 0)
                {
                    String fileName = name.Substring(0, dotIndex);
                    String extension = name.Substring(dotIndex);
                    int index = 0;
                    while (newFile.Exists())
                    {
                        index++;
                        name = string.Format("{0}({1}){2}", fileName, index, extension);
                        newFile = new Java.IO.File(directory, name);
                    }
                }
            }

            try
            {
                if (!newFile.CreateNewFile())
                {
                    return null;
                }
            }
            catch (System.Exception ex)
            {
                AnalyticsHelper.Exception(ex);
                return null;
            }

            return newFile;
        }
        /// <summary>
        /// Copies the provider content named by uri into the app cache under its display name and
        /// returns the copy's absolute path. An empty string means there was no row, the name was
        /// unusable (empty, "." or "..") or an IOException occurred during the copy. An existing
        /// cache file with the same name is overwritten.
        /// </summary>
        private string GetDriveFileAbsolutePath(Context context, Uri uri)
        {
            ICursor returnCursor = null;
            Java.IO.FileInputStream fileInputStream = null;
            Java.IO.FileOutputStream fileOutputStream = null;
            try
            {
                returnCursor = context.ContentResolver.Query(uri, new string[] { OpenableColumns.DisplayName }, null, null, null);
                if (returnCursor != null && returnCursor.MoveToFirst())
                {
                    int column_index = returnCursor.GetColumnIndexOrThrow(OpenableColumns.DisplayName);
                    var name = GetLastNameSegment(returnCursor.GetString(column_index));
                    if (uri == null) return null;
                    if (string.IsNullOrEmpty(name)) return string.Empty;
                    var outpath = new UtilityFile(context.CacheDir, name).AbsolutePath;
                    var filePathDescriptor = context.ContentResolver.OpenFileDescriptor(uri, "r");
                    var descriptor = filePathDescriptor.FileDescriptor;
                    fileInputStream = new Java.IO.FileInputStream(descriptor);
                    fileOutputStream = new Java.IO.FileOutputStream(outpath);
                    int read = 0;
                    var bytes = new byte[4096];
                    // Read returns -1 at the end of the stream, and each chunk of up to 4096 bytes
                    // is written with its actual length.
                    while ((read = fileInputStream.Read(bytes)) != -1)
                    {
                        fileOutputStream.Write(bytes, 0, read);
                    }
                    return new UtilityFile(outpath).AbsolutePath;
                }
            }
            catch (Java.IO.IOException ex)
            {
                AnalyticsHelper.Exception(ex);
            }
            finally
            {
                returnCursor?.Close();
                fileInputStream?.Close();
                fileOutputStream?.Close();
            }
            return string.Empty;

        }
        /// <summary>
        /// Prefers the provider's display name for content URIs and falls back to the last segment
        /// of the URI path. Either way, any directory part is stripped, so a name like "x/../y.txt"
        /// reduces to "y.txt".
        /// </summary>
        private string GetFileName(Context context, Uri uri)
        {
            String result = string.Empty;
            if (uri.Scheme.Equals("content"))
            {
                ICursor cursor = context.ContentResolver.Query(uri, null, null, null, null);
                try
                {
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        result = GetLastNameSegment(cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName)));
                    }
                }
                finally
                {
                    if (cursor != null)
                    {
                        cursor.Close();
                    }
                }
            }
            if (string.IsNullOrEmpty(result))
            {
                result = uri.Path;
                int cut = result.LastIndexOf('/');
                if (cut != -1)
                {
                    result = result.Substring(cut + 1);
                }
            }
            return GetLastNameSegment(result);
        }
        /// <summary>
        /// Keeps the text after the last slash, so "a/b.txt" gives "b.txt" and a name without a
        /// slash is unchanged. "." and ".." become empty, so a name joined to a folder never refers
        /// to the current or parent directory.
        /// </summary>
        private static string GetLastNameSegment(string name)
        {
            if (name == null)
            {
                return null;
            }

            var segment = name.Substring(name.LastIndexOf('/') + 1);
            return segment == "." || segment == ".." ? string.Empty : segment;
        }
        /// <summary>
        /// Returns the documents folder inside the app cache, creating it and any missing parents
        /// when it is absent.
        /// </summary>
        private UtilityFile GetDocumentCacheDir(Context context)
        {
            var documentsDir = new UtilityFile(context.CacheDir, "documents");
            if (!documentsDir.Exists())
            {
                documentsDir.Mkdirs();
            }

            return documentsDir;
        }
        /// <summary>
        /// Streams the URI's content into destinationPath in 4 KB chunks until ReadAsync returns 0.
        /// Errors during the copy or while closing are reported to analytics and swallowed, so a
        /// failed copy still leaves the caller returning the destination path.
        /// </summary>
        private async Task SaveFileFromUri(Context context, Uri uri, string destinationPath)
        {
            Stream stream = context.ContentResolver.OpenInputStream(uri);
            BufferedOutputStream bos = null;
            try
            {
                bos = new BufferedOutputStream(System.IO.File.OpenWrite(destinationPath));
                int bytesRead;
                int bufferSize = 4 * 1024;
                byte[] buffer = new byte[bufferSize];
                while ((bytesRead = await stream.ReadAsync(buffer, 0, bufferSize)) != 0)
                {
                    await bos.WriteAsync(buffer, 0, bytesRead);
                }
            }
            catch (Exception exception)
            {
                AnalyticsHelper.Exception(exception);
            }
            finally
            {
                try
                {
                    stream?.Close();
                    bos?.Close();
                }
                catch (Exception ex)
                {
                    AnalyticsHelper.Exception(ex);
                }
            }
        }
        /// <summary>
        /// Queries the provider for the _data column and returns the first row's value. It returns
        /// null when there is no row, the column is missing or the query throws, and the cursor is
        /// closed in every case.
        /// </summary>
        private string GetDataColumn(Context context, Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            var column = "_data";
            string[] projection = { column };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    var column_index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(column_index);
                }
            }
            catch
            {

            }
            finally
            {
                if (cursor != null)
                {
                    cursor.Close();

                }

            }
            return null;
        }
        static bool IsExternalStorageDocument(Uri uri)
        {
            return ExternalStorageAuthority.Equals(uri.Authority);
        }
        static bool IsDownloadsDocument(Uri uri)
        {
            return DownloadsAuthority.Equals(uri.Authority);
        }
        static bool IsMediaDocument(Uri uri)
        {
            return MediaAuthority.Equals(uri.Authority);
        }
        static bool IsGooglePhotosUri(Uri uri)
        {
            return PhotoAuthority.Equals(uri.Authority);
        }
        static bool IsDiskContentUri(Uri uri)
        {
            return DiskAuthority.Equals(uri.Authority);
        }
        static bool IsDiskLegacyContentUri(Uri uri)
        {
            return DiskLegacyAuthority.Equals(uri.Authority);
        }
        private static bool IsValidUri(Uri uri)
        {
            return IsExternalStorageDocument(uri) || IsDownloadsDocument(uri) || IsMediaDocument(uri) || IsDiskContentUri(uri);
        }
    }
}
