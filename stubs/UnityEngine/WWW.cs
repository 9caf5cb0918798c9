// Stand-in for the Unity engine (UnityEngine): WWW; reads file:// URLs and dials nothing else.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public sealed class WWW : IDisposable
    {
        readonly byte[] data = new byte[0];

        public WWW(string url)
        {
            this.url = url;
            // Done at once here, unlike Unity's WWW, which finishes loading over later frames, so
            // any wait on isDone never waits.
            isDone = true;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring("file://".Length);
                if (File.Exists(path))
                {
                    data = File.ReadAllBytes(path);
                }
                else
                {
                    error = "Couldn't open file " + path;
                }
            }
            else
            {
                error = "no network";
            }
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }

        public byte[] bytes
        {
            get { return data; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(data); }
        }

        public void Dispose()
        {
        }
    }
}
