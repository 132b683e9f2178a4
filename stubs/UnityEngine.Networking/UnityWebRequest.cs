// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP through one HttpClient on a
// background task; the outcome reaches the request on the main loop (a later frame). PROGRAM_HOSTS maps host names to loopback ports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Unlike Unity's UnityWebRequestAsyncOperation, this one has no webRequest property leading
    /// back to its request.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        /// <summary>
        /// Every request here is cut off after 100 s, whereas a Unity request has no time limit
        /// unless its timeout property is set.
        /// </summary>
        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(100) };
        static readonly AutoResetEvent s_arrived = new AutoResetEvent(false);
        static int s_inFlight;
        static readonly List<UnityWebRequest> s_unseen = new List<UnityWebRequest>();

        // Simulated frames take no time: a frame waits for the replies in flight (up to 10 s), so a run takes the same
        // frames every time, however long the local services take to answer. Code that awaits a request polls isDone
        // on a real-time delay (100 ms), so once a polled request is done and its poller has not seen it yet, a frame
        // also waits (up to 150 ms) for that poll to come back to the main loop.
        static UnityWebRequest()
        {
            UnityPlayer.FrameStarted += () =>
            {
                var until = DateTime.UtcNow.AddSeconds(10);
                while (Volatile.Read(ref s_inFlight) > 0 && DateTime.UtcNow < until)
                    s_arrived.WaitOne(TimeSpan.FromMilliseconds(50));
                while (!UnityPlayer.HasPosted)
                {
                    lock (s_unseen)
                    {
                        s_unseen.RemoveAll(r => DateTime.UtcNow - r._doneAt > TimeSpan.FromMilliseconds(150));
                        if (s_unseen.Count == 0)
                            break;
                    }
                    Thread.Sleep(2);
                }
            };
            UnityPlayer.Resetting += () => { lock (s_unseen) s_unseen.Clear(); };
        }

        readonly string _url;
        readonly string _method;
        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation _operation;
        Task _task;
        volatile bool _done;
        volatile float _down, _up;
        long _received, _length;
        (Result result, long code, string error, byte[] body) _outcome;

        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        bool _polled;
        DateTime _doneAt;

        public bool isDone
        {
            get
            {
                if (!_done)
                    _polled = true;
                else if (_polled)
                {
                    _polled = false;
                    lock (s_unseen) s_unseen.Remove(this);
                }
                return _done;
            }
        }
        public float downloadProgress => _done ? 1f : _down;
        public float uploadProgress => _done ? 1f : _up;

        internal UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            _url = url;
            _method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE", null, null);

        public static UnityWebRequest Put(string uri, string bodyData) =>
            new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyData ?? "")));

        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] });

        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        public void SetRequestHeader(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent.");
            _operation = new UnityWebRequestAsyncOperation();
            Uri target = MapUrl(_url);
            if (target == null)
            {
                _outcome = (Result.ConnectionError, 0, "Cannot resolve destination host", null);
                UnityPlayer.Post(Finish);
            }
            else
            {
                Interlocked.Increment(ref s_inFlight);
                _task = Task.Run(() => Send(target));
            }
            return _operation;
        }

        // A host mapped by PROGRAM_HOSTS (StandIn.MapUrl) goes to this machine; an unmapped *.example host cannot be resolved (null);
        // other hosts are tried as they are.
        static Uri MapUrl(string url)
        {
            string mapped = StandIn.MapUrl(url);
            if (!Uri.TryCreate(mapped, UriKind.Absolute, out Uri target) || mapped == url && target.Host.EndsWith(".example", StringComparison.OrdinalIgnoreCase))
                return null;
            return target;
        }

        async Task Send(Uri target)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(_method), target);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null)
                        message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var header in _headers)
                {
                    if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        continue;
                    message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                    message.Content.Headers.Remove(header.Key);
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                using var response = await s_client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, _cancel.Token);
                _up = 1f;
                _length = response.Content.Headers.ContentLength ?? 0;
                var body = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync(_cancel.Token))
                {
                    var buffer = new byte[16384];
                    int read;
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, _cancel.Token)) > 0)
                    {
                        body.Write(buffer, 0, read);
                        _received += read;
                        if (_length > 0)
                            _down = Math.Min(1f, (float)_received / _length);
                    }
                }
                int code = (int)response.StatusCode;
                _outcome = code >= 400
                    ? (Result.ProtocolError, code, "HTTP/1.1 " + code + " " + response.ReasonPhrase, body.ToArray())
                    : (Result.Success, code, null, body.ToArray());
            }
            catch (Exception e)
            {
                _outcome = (Result.ConnectionError, 0, Describe(e), null);
            }
            UnityPlayer.Post(Finish);
            Interlocked.Decrement(ref s_inFlight);
            s_arrived.Set();
        }

        static string Describe(Exception e)
        {
            if (e is OperationCanceledException)
                return e.InnerException is TimeoutException ? "Request timeout" : "Request aborted";
            for (var inner = e; inner != null; inner = inner.InnerException)
                if (inner is SocketException socket && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.TryAgain || socket.SocketErrorCode == SocketError.NoData))
                    return "Cannot resolve destination host";
            return "Cannot connect to destination host";
        }

        void Finish()
        {
            if (_done)
                return;
            result = _outcome.result;
            responseCode = _outcome.code;
            error = _outcome.error;
            if (downloadHandler != null && _outcome.body != null)
                downloadHandler._data = _outcome.body;
            _done = true;
            if (_polled)
            {
                _doneAt = DateTime.UtcNow;
                lock (s_unseen) s_unseen.Add(this);
            }
            _operation.Complete();
        }

        // Used by the Addressables stand-in's WaitForCompletion: block until the reply is in.
        internal void WaitNow()
        {
            _task?.Wait();
            Finish();
        }

        /// <summary>
        /// Dispose here only cancels a request that is still in flight, whereas Unity's Dispose
        /// also frees the request and, by default, its upload and download handlers.
        /// </summary>
        public void Dispose()
        {
            _cancel.Cancel();
        }
    }
}
