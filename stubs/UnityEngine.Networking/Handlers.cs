// Stand-in for Unity's UnityEngine.Networking DownloadHandler, DownloadHandlerBuffer, UploadHandler and UploadHandlerRaw: the bytes a request sends and receives.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] _data = Array.Empty<byte>();

        public byte[] data => _data;

        public string text => Encoding.UTF8.GetString(_data).TrimStart('\uFEFF');
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
