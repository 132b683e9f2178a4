/*
 * Checks how WebUtilities turns raw replies into callbacks. Serve answers one request with a fixed
 * body on a loopback port and pumps player frames until the caller's done flag is set. Login
 * records every callback of MakeLoginRequest into a list, so the tests can assert which callbacks
 * fired, in what order and how often. The last test runs a generic data request through the same
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LanteMex.Utilities.Web;
using UnityEngine;
using Xunit;

namespace Program.Tests.Assets
{
    // How WebUtilities reads the replies: the licence login's three shapes and a data reply without data.
    public class WebUtilitiesReplyTests : PlayerTest
    {
        /// <summary>
        /// Empty component that gives the request coroutine a MonoBehaviour to run on, since
        /// StartCoroutine needs one.
        /// </summary>
        private class Runner : MonoBehaviour { }

        /// <summary>
        /// Serializable with a public field so JsonUtility can fill it as the data type of
        /// MakeSimpleDataRequest.
        /// </summary>
        [Serializable]
        public class Item
        {
            public string title;
        }

        // Serves this body on a loopback port for reply.test.example while the request runs.
        private static void Serve(string body, Func<IEnumerator> request, Func<bool> done)
        {
            // Binding port 0 lets the OS choose a free port; the listener is stopped at once so
            // HttpListener can take that number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // GetContext is called once, so only the first request is answered; closing the
            // response ends the body the client reads.
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            });
            // The host name in the request URLs resolves through this mapping to the loopback port
            // just chosen.
            Environment.SetEnvironmentVariable("PROGRAM_HOSTS", "reply.test.example=127.0.0.1:" + port);
            UnityPlayer.Reset();
            new GameObject("runner").AddComponent<Runner>().StartCoroutine(request());
            // The listener is stopped before the assert so it is released even when the done flag
            // never turns true within the 600 limit.
            bool finished = UnityPlayer.RunUntil(done, 600);
            listener.Stop();
            Assert.True(finished);
        }

        /// <summary>
        /// Callbacks are recorded in order: reply objects as they are, route codes as "route X",
        /// messages as "error X", server errors as "server X". When acceptOnSuccess returns false,
        /// the success callback throws FormatException, which lets a test see how WebUtilities
        /// reacts to a rejected reading.
        /// </summary>
        private static List<object> Login(string body, Func<LoginResponse<LoginAllData>, bool> acceptOnSuccess = null)
        {
            List<object> calls = new List<object>();
            bool complete = false;
            Serve(body, () => WebUtilities.MakeLoginRequest("https://reply.test.example/device/login?email=a",
                r => { calls.Add(r); if (acceptOnSuccess != null && !acceptOnSuccess(r)) throw new FormatException(); },
                code => calls.Add("route " + code), message => calls.Add("error " + message), error => calls.Add("server " + error),
                () => complete = true), () => complete);
            return calls;
        }

        [Fact]
        public void ALicenceReplyWithDataReachesTheCallerAsOneShape()
        {
            List<object> calls = Login("{\"status\":\"success\",\"code\":\"OK\",\"message\":\"\",\"data\":{\"language\":[\"EN\"],\"version\":\"Premium\"," +
                "\"license_type\":\"yearly\",\"expires\":\"2031-5-1\",\"xrimagingpro\":1,\"assetmanagment\":1,\"examverse\":\"user\",\"igloo\":1}}");

            LoginResponse<LoginAllData> reply = Assert.IsType<LoginResponse<LoginAllData>>(Assert.Single(calls));
            Assert.Equal("success", reply.status);
            Assert.Equal("2031-5-1", reply.data.expires);
            Assert.Equal(1, reply.data.assetmanagment);
            Assert.Equal("user", reply.data.examverse);
            // The reply has no seats_total field, so the int keeps its default of 0.
            Assert.Equal(0, reply.data.seats_total);
        }

        [Fact]
        public void WhenTheFirstReadingFailsTheSeatReadingFollowsWithAPastExpiryAndNoModules()
        {
            // The first reading lacks seats, so the accept check returns false and the callback
            // throws. The recorded count of 2 then shows that a second reading with the seat
            // fields followed.
            List<object> calls = Login("{\"status\":\"success\",\"code\":\"OK\",\"message\":\"\",\"data\":{\"language\":[\"EN\"],\"version\":\"Standard\"," +
                "\"license_type\":\"seat\",\"seats_occupied\":2,\"seats_total\":5,\"release_year\":2024}}", r => r.data.seats_total > 0);

            Assert.Equal(2, calls.Count);
            LoginAllData seat = ((LoginResponse<LoginAllData>)calls[1]).data;
            Assert.Equal(5, seat.seats_total);
            Assert.Equal("2020-1-1", seat.expires);
            Assert.Equal(0, seat.assetmanagment);
            Assert.Equal("no", seat.examverse);
        }

        [Fact]
        public void AReplyWithoutDataRoutesByItsCodeOrReportsItsMessage()
        {
            // Without data, a success reply goes to the route callback with its code, and an error
            // reply goes to the error callback with its message. Each produces exactly one call.
            Assert.Equal(new object[] { "route ASSET_MANAGMENT" }, Login("{\"status\":\"success\",\"code\":\"ASSET_MANAGMENT\",\"message\":\"m\"}"));
            Assert.Equal(new object[] { "error No licence" }, Login("{\"status\":\"error\",\"code\":\"LICENSE_REFUSED\",\"message\":\"No licence\"}"));
        }

        [Fact]
        public void ADataReplyWithoutDataIsAParseError()
        {
            Item item = null;
            string error = null;
            bool complete = false;
            // The reply has status and code but no data field, so the data callback never runs and
            // only the error callback receives the parse message.
            Serve("{\"status\":\"success\",\"code\":200}", () => WebUtilities.MakeSimpleDataRequest<Item>("https://reply.test.example/api/items",
                i => item = i, e => error = e, () => complete = true), () => complete);

            Assert.Null(item);
            Assert.Equal("Error parsing json", error);
        }
    }
}
