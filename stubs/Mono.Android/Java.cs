// Stand-in for the Java.* bindings of Mono.Android (Java.Lang, Java.IO, Java.Interop): plain .NET objects and files.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        /// <summary>
        /// Dispose(bool) does nothing in this stub, while the Mono.Android Java.Lang.Object
        /// releases its JNI handle when disposed.
        /// </summary>
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }
        public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message, System.Exception inner = null) : base(message, inner) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.Lang.Ref
{
    public class WeakReference : Java.Lang.Object
    {
        private readonly System.WeakReference _target;
        public WeakReference(object target) { _target = new System.WeakReference(target); }
        public object Get() => _target.Target;
    }
}

namespace Java.Interop
{
    /// <summary>Names the Java method a managed method is exported as (a JS bridge calls it by that name).</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message, System.Exception inner = null) : base(message, inner) { }
    }

    /// <summary>A java.io.File over a path of the device's file system.</summary>
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) : this(System.IO.Path.Combine(parent.Path, child)) { }
        public File(string parent, string child) : this(System.IO.Path.Combine(parent, child)) { }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path.TrimEnd('/'));
        /// <summary>
        /// The parent comes from the absolute path here, so a relative path such as "a" gets the
        /// working directory as its parent; java.io.File.getParentFile gives null when the path as
        /// written has no parent part.
        /// </summary>
        public File ParentFile => System.IO.Path.GetDirectoryName(AbsolutePath) is string p ? new File(p) : null;
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new FileInfo(Path).Length : 0;
        /// <summary>
        /// A plain file already at this path makes Directory.CreateDirectory throw here, where
        /// java.io.File.mkdirs returns false.
        /// </summary>
        public bool Mkdirs() { if (IsDirectory) return false; Directory.CreateDirectory(Path); return true; }

        public bool CreateNewFile()
        {
            try { using (new FileStream(Path, FileMode.CreateNew)) { } return true; }
            catch (System.IO.IOException) when (Exists()) { return false; }
            catch (System.Exception e) { throw new IOException(e.Message, e); }
        }

        public bool Delete()
        {
            if (IsFile) System.IO.File.Delete(Path);
            else if (IsDirectory && Directory.GetFileSystemEntries(Path).Length == 0) Directory.Delete(Path);
            else return false;
            return true;
        }

        public File[] ListFiles() => IsDirectory ? Array.ConvertAll(Directory.GetFileSystemEntries(Path), p => new File(p)) : null;
        public override string ToString() => Path;
    }

    /// <summary>An open file handle (what a ParcelFileDescriptor carries).</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) { FilePath = path; }
        public string FilePath { get; }
        /// <summary>
        /// Valid only checks that a file still exists at the path, unlike
        /// java.io.FileDescriptor.valid, which checks that the handle is open.
        /// </summary>
        public bool Valid() => System.IO.File.Exists(FilePath);
    }

    /// <summary>java.io.InputStream/OutputStream over a .NET stream.</summary>
    public class InputStream : Java.Lang.Object
    {
        protected Stream Stream;
        protected InputStream(Stream stream) { Stream = stream; }
        public int Read(byte[] buffer) => Read(buffer, 0, buffer.Length);
        public int Read(byte[] buffer, int offset, int length) { var n = Stream.Read(buffer, offset, length); return n == 0 && length > 0 ? -1 : n; }
        public virtual void Close() => Stream.Dispose();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(FileDescriptor fd) : base(System.IO.File.OpenRead(fd.FilePath)) { }
        public FileInputStream(File file) : base(System.IO.File.OpenRead(file.Path)) { }
        public FileInputStream(string path) : base(System.IO.File.OpenRead(path)) { }
    }

    public class OutputStream : Java.Lang.Object
    {
        protected Stream Stream;
        protected OutputStream(Stream stream) { Stream = stream; }
        public void Write(byte[] buffer) => Stream.Write(buffer, 0, buffer.Length);
        public void Write(byte[] buffer, int offset, int count) => Stream.Write(buffer, offset, count);
        public Task WriteAsync(byte[] buffer, int offset, int count) => Stream.WriteAsync(buffer, offset, count);
        public void Flush() => Stream.Flush();
        public virtual void Close() { Stream.Flush(); Stream.Dispose(); }
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(string path) : base(System.IO.File.Create(path)) { }
        public FileOutputStream(File file) : base(System.IO.File.Create(file.Path)) { }
    }

    public class BufferedOutputStream : OutputStream
    {
        public BufferedOutputStream(Stream stream) : base(new BufferedStream(stream)) { }
    }
}
