using System;
using System.IO;

namespace WormholeIndexService.Util
{
    /// <summary>
    /// String, text file and time helpers for the service and its typed commands.
    /// </summary>
    public static class UtilString
    {
        /// <summary>
        /// Decodes a URI-encoded string, for example "C:%5Cmy%20data" gives "C:\my data".
        /// </summary>
        public static string DecodeURI(string uri)
        {
            return Uri.UnescapeDataString(uri);
        }

        /// <summary>
        /// Replaces the whole file with content.
        /// </summary>
        public static void WriteTxt(string content, string path)
        {
            File.WriteAllText(path, content);
        }

        public static string ReadTxt(string path)
        {
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC.
        /// </summary>
        public static long getNowTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
