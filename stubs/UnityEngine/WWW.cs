// Stand-in for UnityEngine's WWW and Texture2D: WWW reads file:// and http:// URLs through .NET,
// and a texture takes its width and height from the PNG's header.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Http;

namespace UnityEngine
{
    /// <summary>
    /// The download is done when the constructor returns; error is null on success.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        byte[] bytes;

        public string error { get; }

        public WWW(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                bytes = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : client.GetByteArrayAsync(uri).GetAwaiter().GetResult();
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }
        }

        public Texture2D texture => bytes == null || bytes.Length < 24 ? null
            : new Texture2D(BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));

        public void Dispose() => bytes = null;
    }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
