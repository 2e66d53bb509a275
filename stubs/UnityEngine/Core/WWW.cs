// Plain stand-in for the Unity engine: WWW, reading a local file (a path or file:// URL) as bytes or text.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        byte[] _bytes;

        public WWW(string url)
        {
            this.url = url;
            string path = url;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring(7);
            try
            {
                _bytes = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = "Couldn't open file " + path;
                _bytes = new byte[0];
            }
        }

        public string url { get; private set; }
        /// <summary>The file is read when the request is made.</summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        /// <summary>null when the file was read.</summary>
        public string error { get; private set; }
        public byte[] bytes { get { return _bytes ?? new byte[0]; } }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public void Dispose() { _bytes = null; }
    }
}
