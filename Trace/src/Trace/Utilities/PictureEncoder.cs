using System;
using System.IO;

namespace Trace.Utilities
{
    public static class PictureEncoder
    {
        /// <summary>
        /// The picture from the stream's position to its end as a data URI the annotation page can show, typed by
        /// the file's signature (PNG, GIF, WebP, BMP; JPEG otherwise).
        /// </summary>
        public static string Encode(Stream stream)
        {
            byte[] bytes;
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                bytes = memory.ToArray();
            }

            return $"data:{MimeType(bytes)};base64,{Convert.ToBase64String(bytes)}";
        }

        private static string MimeType(byte[] bytes)
        {
            bool StartsWith(int offset, params byte[] signature)
            {
                if (bytes.Length < offset + signature.Length)
                {
                    return false;
                }

                for (var i = 0; i < signature.Length; i++)
                {
                    if (bytes[offset + i] != signature[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            if (StartsWith(0, 0x89, (byte)'P', (byte)'N', (byte)'G')) return "image/png";
            if (StartsWith(0, (byte)'G', (byte)'I', (byte)'F')) return "image/gif";
            if (StartsWith(8, (byte)'W', (byte)'E', (byte)'B', (byte)'P')) return "image/webp";
            if (StartsWith(0, (byte)'B', (byte)'M')) return "image/bmp";
            return "image/jpeg";
        }
    }
}
