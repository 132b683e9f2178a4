/*
 * Checks that the web request coroutines reach a local HttpListener and hand results to their
 * callbacks. Each test points the test host name at a loopback port through PROGRAM_HOSTS before
 * calling UnityPlayer.Reset. It then runs the coroutine on a new GameObject until a callback flag
 * is set.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanteMex.Utilities.Web;
using UnityEngine;
using Xunit;

namespace Program.Tests.Web
{
    public class WebUtilitiesTests : PlayerTest
    {
        [Serializable]
        public class Reply
        {
            public string title;
            public int count;
        }

        private class Runner : MonoBehaviour { }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused loopback port. The port is read and
        /// released at once, so it is free only at that moment.
        /// </summary>
        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Fails the test unless RunUntil reports that done became true within the limit of 600.
        /// </summary>
        private static void Run(IEnumerator request, Func<bool> done)
        {
            new GameObject("runner").AddComponent<Runner>().StartCoroutine(request);
            Assert.True(UnityPlayer.RunUntil(done, 600));
        }

        [Fact]
        public void DataRequestHandsTheParsedReplyToTheCallback()
        {
            int port = FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            string path = null;
            // Serves exactly one request on a background task, records its path and replies with a
            // JSON object that has status and data fields.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                path = context.Request.Url.AbsolutePath;
                byte[] body = Encoding.UTF8.GetBytes("{\"status\":\"success\",\"data\":{\"title\":\"Heart\",\"count\":3}}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", "api.test.example=127.0.0.1:" + port);
            UnityPlayer.Reset();

            Reply reply = null;
            string error = null;
            // Waits until either callback fires, so a failure ends the wait as well as a reply.
            Run(WebUtilities.MakeSimpleDataRequest<Reply>("https://api.test.example/api/items", r => reply = r, e => error = e),
                () => reply != null || error != null);
            listener.Stop();

            Assert.Null(error);
            Assert.Equal("/api/items", path);
            Assert.Equal("Heart", reply.title);
            Assert.Equal(3, reply.count);
        }

        [Fact]
        public void RefusedConnectionReachesTheErrorCallback()
        {
            // Nothing listens on the freed port, so the connection is refused.
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", "api.test.example=127.0.0.1:" + FreePort());
            UnityPlayer.Reset();

            bool success = false;
            string error = null;
            bool complete = false;
            // Waiting on the completion callback requires it to run after a failed request too.
            Run(WebUtilities.MakeSimpleGetRequest("https://api.test.example/x", d => success = true, e => error = e, () => complete = true),
                () => complete);

            Assert.False(success);
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
