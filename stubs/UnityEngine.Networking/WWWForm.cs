// Stand-in for Unity's UnityEngine.WWWForm (UnityWebRequest module): form fields encoded as url-encoded text, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] value, string file, string mime)> _fields = new List<(string, byte[], string, string)>();
        readonly string _boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        bool _multipart;

        public void AddField(string fieldName, string value)
        {
            _fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString(CultureInfo.InvariantCulture));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _multipart = true;
            _fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = _multipart ? "multipart/form-data; boundary=" + _boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void Write(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                for (int i = 0; i < _fields.Count; i++)
                {
                    var f = _fields[i];
                    if (!_multipart)
                    {
                        Write((i > 0 ? "&" : "") + WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)));
                        continue;
                    }
                    Write("--" + _boundary + "\r\n");
                    Write(f.file == null
                        ? "Content-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n"
                        : "Content-Type: " + f.mime + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.file + "\"\r\n\r\n");
                    ms.Write(f.value, 0, f.value.Length);
                    Write("\r\n");
                }
                if (_multipart)
                    Write("--" + _boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
