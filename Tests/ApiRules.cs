// FunRollerApiManager's payload normalisation and endpoint fallback, seen from a small HTTP server that
// records what the manager sends and answers 404 on the routes it should fall past.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ElroDex.Core;
using ElroDex.FunRoller;
using UnityEngine;
using Xunit;

namespace ElroDex.Tests
{
    [Collection("game")]
    public class ApiRules : IDisposable
    {
        /// <summary>
        /// Requests arrive on the listener's thread and are checked on the test thread.
        /// </summary>
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Records each request's path and body in arrival order, which the path assertion relies
        /// on; the queue is written by Serve and read by the test, so it is concurrent.
        /// </summary>
        private readonly ConcurrentQueue<(string path, string body)> _requests = new ConcurrentQueue<(string, string)>();
        private readonly string _url;
        /// <summary>
        /// Each test instance gets its own temporary folder, which Dispose deletes.
        /// </summary>
        private readonly string _dataDir = Directory.CreateTempSubdirectory("elrodex-api-").FullName;

        public ApiRules()
        {
            // Binding port 0 lets the OS choose a free loopback port; the probe is stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            // Serve runs in the background without being awaited and keeps looping until the
            // listener stops.
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                // Once Dispose stops the listener, the pending GetContextAsync throws, and
                // returning here ends the loop.
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string path = context.Request.Url.AbsolutePath;
                _requests.Enqueue((path, body));
                // Every route answers 404 except /api/bet, which answers 400, so the expected
                // fallback runs through each 404 route and ends at /api/bet.
                context.Response.StatusCode = path == "/api/bet" ? 400 : 404;
                byte[] reply = Encoding.UTF8.GetBytes("{\"success\":false,\"message\":\"no\"}");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            // Resetting the engine host here keeps scene state from reaching later tests in the
            // "game" collection.
            EngineHost.Reset();
            _listener.Stop();
            try { Directory.Delete(_dataDir, true); } catch (Exception) { }
        }

        [Fact]
        public void SubmitBetJson_normalises_the_table_bets_and_falls_past_404_routes()
        {
            EngineHost.Reset();
            // Points ELRODEX_DATA_DIR at the per-test folder before the saved login is written.
            Environment.SetEnvironmentVariable("ELRODEX_DATA_DIR", _dataDir);
            FunRollerApiManager api = null;
            EngineHost.RegisterScene("ApiRules", () =>
            {
                GS gs = new GameObject("GS").AddComponent<GS>();
                gs.URL = _url;
                gs.URLEndPoint = "api/roulette/";
                api = new GameObject("Api").AddComponent<FunRollerApiManager>();
            });
            EngineHost.LoadScene("ApiRules");
            // The login is saved before the first frame runs.
            GS.instance.SaveLoginData("1000000001", "token");
            EngineHost.RunFrame();

            api.SubmitBetJson("{\"bets\":[{\"betType\":\"\",\"betValue\":\"1\",\"amount\":5},{\"betType\":\"CORNER\",\"amount\":3}]}");
            api.SubmitBetJson("{\"bets\":[" +
                "{\"betType\":\" split \",\"betValues\":[\"17\"],\"amount\":12.6}," +
                "{\"betType\":\"COLOR\",\"betValues\":[\"RED\"],\"amount\":-5}," +
                "{\"betType\":\"\",\"betValue\":\"1\",\"amount\":5}," +
                "{\"betType\":\"number\",\"betValue\":\"a\\\"b\",\"amount\":10}]}");
            // Waits until the last route in the fallback has been hit.
            Assert.True(EngineHost.RunUntil(() => _requests.Any(r => r.path == "/api/bet"), 10), "the requests");
            // The extra 0.3 seconds leave time for any unexpected further request to show up in
            // the path assertion.
            EngineHost.RunFor(0.3f);

            // Only one request goes to each route, so the first payload sends nothing: one bet has
            // an empty type and the CORNER bet has no value.
            Assert.Equal(new[] { "/api/ro/bets", "/api/roulette/bet", "/roulette/bet", "/api/bet" }, _requests.Select(r => r.path).ToArray());
            // The expected body shows the normalisation. " split " becomes SPLIT, 12.6 rounds to
            // 13, -5 becomes 0, and the single-entry COLOR array becomes "RED" while SPLIT keeps
            // its array. The empty-type bet is dropped, the escaped quote is kept, and gameType RO
            // is added at the front.
            Assert.Equal("{\"gameType\":\"RO\",\"bets\":[" +
                "{\"betType\":\"SPLIT\",\"betValue\":[\"17\"],\"amount\":13}," +
                "{\"betType\":\"COLOR\",\"betValue\":\"RED\",\"amount\":0}," +
                "{\"betType\":\"NUMBER\",\"betValue\":\"a\\\"b\",\"amount\":10}]}", _requests.First().body);
            // Every route in the fallback receives the same body.
            Assert.All(_requests, r => Assert.Equal(_requests.First().body, r.body));
        }
    }
}
