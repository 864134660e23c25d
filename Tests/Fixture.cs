// The server stand-in for the whole run (short rounds, any free port) and what every job test does
// first: a fresh engine, a fresh data folder, the Player's scenes, Splash loaded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using ElroDex.Player;
using Newtonsoft.Json.Linq;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElroDex.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _server;
        private readonly SocketIOUnity _watch;
        private static readonly HttpClient Http = new HttpClient();

        public string Url { get; }

        /// <summary>Every socket event the server broadcast since the run began: (name, payload).</summary>
        public readonly ConcurrentQueue<(string name, JToken data)> Events = new ConcurrentQueue<(string, JToken)>();

        public ServerFixture()
        {
            string root = RepoRoot();
            var start = new ProcessStartInfo("node", "stubs/server/server.js")
            {
                WorkingDirectory = root,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.Environment["ELRODEX_PORT"] = "0";
            start.Environment["ELRODEX_BID_SECONDS"] = "4";
            start.Environment["ELRODEX_AUTOSUBMIT_SECONDS"] = "1";
            start.Environment["ELRODEX_CALC_SECONDS"] = "1";
            start.Environment["ELRODEX_SPIN_SECONDS"] = "2";
            start.Environment["ELRODEX_RESULT_SECONDS"] = "1";
            _server = Process.Start(start);
            _server.ErrorDataReceived += (s, e) => { };
            _server.BeginErrorReadLine();
            string line;
            while ((line = _server.StandardOutput.ReadLine()) != null && !line.StartsWith("listening on "))
            {
            }
            if (line == null) throw new InvalidOperationException("server stand-in did not start");
            Url = line.Substring("listening on ".Length).Trim();

            // A watcher account of its own, so logins of the tests' accounts never force it out.
            string token = (string)Register().data["accessToken"];
            _watch = new SocketIOUnity(new Uri(Url), new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Auth = new Dictionary<string, object> { { "token", token } }
            });
            _watch.JsonSerializer = new NewtonsoftJsonSerializer();
            _watch.OnAny((name, response) => Events.Enqueue((name, response.GetValue<JToken>(0))));
            _watch.ConnectAsync().Wait(10000);
        }

        public void Dispose()
        {
            try { _watch.DisconnectAsync().Wait(2000); } catch (Exception) { }
            try { _server.Kill(true); _server.WaitForExit(5000); } catch (Exception) { }
        }

        private static string RepoRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "ElroDex.sln")) || File.Exists(Path.Combine(dir.FullName, "ElroDex.csproj")))
                    return dir.FullName;
            throw new DirectoryNotFoundException("repo root (ElroDex.sln) not found above " + AppContext.BaseDirectory);
        }

        // ----- REST, as another client of the server would call it -----------------------------

        public (int status, JObject body) Call(string method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Url + path);
            if (body != null) request.Content = new StringContent(JObject.FromObject(body).ToString(), Encoding.UTF8, "application/json");
            if (token != null) request.Headers.Add("Authorization", "Bearer " + token);
            HttpResponseMessage response = Http.Send(request);
            string text = response.Content.ReadAsStringAsync().Result;
            return ((int)response.StatusCode, JObject.Parse(text));
        }

        /// <summary>A fresh account (1000 coins, every game): its account number, password, token.</summary>
        public (string acnumber, string password, string token, JObject data) Register()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 10);
            var (_, body) = Call("POST", "api/users/register", new
            {
                mobile = "9" + (Math.Abs(id.GetHashCode()) % 1000000000).ToString("D9"),
                email = id + "@test.example",
                password = "secret123",
                deviceId = "test-device"
            });
            var data = (JObject)body["data"];
            return ((string)data["user"]["acnumber"], "secret123", (string)data["accessToken"], data);
        }

        /// <summary>Payloads of the named event broadcast after the given count of events seen.</summary>
        public List<JToken> EventsNamed(string name, int after = 0)
        {
            return Events.Skip(after).Where(e => e.name == name).Select(e => e.data).ToList();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<ServerFixture>
    {
    }

    /// <summary>Base of the job tests: the engine reset, a fresh install, the Player's scenes, Splash.</summary>
    [Collection("game")]
    public abstract class GameTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected string DataDir { get; private set; }

        protected GameTest(ServerFixture server)
        {
            Server = server;
            DataDir = Directory.CreateTempSubdirectory("elrodex-test-").FullName;
            EngineHost.Reset();
            Environment.SetEnvironmentVariable("ELRODEX_DATA_DIR", DataDir);
        }

        public void Dispose()
        {
            EngineHost.Reset();
            try { Directory.Delete(DataDir, true); } catch (Exception) { }
        }

        /// <summary>Starts the game as on a device: the scenes registered and Splash loaded.</summary>
        protected void StartGame()
        {
            Scenes.RegisterAll(Server.Url);
            EngineHost.LoadScene("Splash");
        }

        /// <summary>Quits and starts again on the same install (data folder kept).</summary>
        protected void Restart()
        {
            EngineHost.Reset();
            StartGame();
        }

        protected static bool Until(Func<bool> condition, float seconds = 10f)
        {
            return EngineHost.RunUntil(condition, seconds);
        }

        protected static void WaitFor(Func<bool> condition, string what, float seconds = 10f)
        {
            Assert.True(EngineHost.RunUntil(condition, seconds), "timed out waiting for " + what
                + "; toasts: " + string.Join(" | ", EngineHost.Toasts.TakeLast(5)));
        }

        protected static GameObject Find(string path)
        {
            return Host.Find(path);
        }

        protected static bool Shown(string path)
        {
            GameObject go = Host.Find(path);
            return go != null && go.activeInHierarchy;
        }

        protected static void Click(string path)
        {
            Assert.Null(Host.Click(path));
            EngineHost.RunFrame();
        }

        protected static void Type(string path, string text)
        {
            Assert.Null(Host.Type(path, text));
        }

        /// <summary>The text shown at PATH; null while there is no such object.</summary>
        protected static string Text(string path)
        {
            GameObject go = Host.Find(path);
            if (go == null) return null;
            UnityEngine.UI.Text text = go.GetComponent<UnityEngine.UI.Text>();
            if (text != null) return text.text;
            TMPro.TMP_Text tmp = go.GetComponent<TMPro.TMP_Text>();
            Assert.NotNull(tmp);
            return tmp.text;
        }

        protected static bool Interactable(string path)
        {
            return Find(path).GetComponent<UnityEngine.UI.Selectable>().IsInteractable();
        }

        protected static bool ToastSeen(string text)
        {
            return EngineHost.Toasts.Any(t => t.Contains(text));
        }

        /// <summary>From Splash to the dashboard's login page.</summary>
        protected void ToLoginPage()
        {
            StartGame();
            WaitFor(() => Shown("Canvas/LoginPage"), "the login page", 12);
        }

        /// <summary>Logs in through the login page and waits for the dashboard with the profile.</summary>
        protected void LogIn(string acnumber, string password)
        {
            Type("Canvas/LoginPage/AccountInput", acnumber);
            Type("Canvas/LoginPage/PasswordInput", password);
            Click("Canvas/LoginPage/LoginButton");
            WaitFor(() => !Shown("Canvas/LoginPage") && Text("Canvas/Home/AccountId") == acnumber, "the dashboard after login");
        }

        /// <summary>A fresh account logged in on the dashboard; returns its account number.</summary>
        protected string NewPlayerOnDash()
        {
            var account = Server.Register();
            ToLoginPage();
            LogIn(account.acnumber, account.password);
            return account.acnumber;
        }
    }
}
