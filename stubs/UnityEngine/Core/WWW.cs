// Plain stand-in for the Unity engine: WWW, reading a local file (a path or file:// URL) as bytes.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        byte[] _bytes;

        public WWW(string url)
        {
            string path = url;
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) path = path.Substring(7);
            try
            {
                _bytes = File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                _bytes = new byte[0];
            }
        }

        /// <summary>The file is read when the request is made.</summary>
        public bool isDone { get { return true; } }
        public byte[] bytes { get { return _bytes ?? new byte[0]; } }

        public void Dispose() { _bytes = null; }
    }
}
