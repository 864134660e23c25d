// The start: does Unity's part for the game's scripts. Registers the scene stand-ins, loads Splash,
// runs frames in real time and applies the player's typed commands between frames.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using ElroDex.Core;
using UnityEngine;

namespace ElroDex.Player
{
    public static class Program
    {
        private const string Help =
            "commands: click PATH | type PATH TEXT | key NAME | wait SECONDS | show | offline on|off | quit";

        public static int Main(string[] args)
        {
            string url = Environment.GetEnvironmentVariable("ELRODEX_SERVER_URL");
            if (string.IsNullOrWhiteSpace(url)) url = "http://127.0.0.1:3000/";

            Scenes.RegisterAll(url);
            EngineHost.ToastShown += text => Console.WriteLine("[toast] " + text);
            EngineHost.SoundPlayed += name => Console.WriteLine("[sound] " + name);
            // The device's network before the first frame; `offline off` switches it on.
            EngineHost.Offline = Environment.GetEnvironmentVariable("ELRODEX_OFFLINE") == "1";
            Console.WriteLine("[player] ElroDex, server " + Scenes.ServerUrl + " - " + Help);

            // Lines typed (or piped) on stdin; null marks the end of input.
            var lines = new ConcurrentQueue<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    lines.Enqueue(line);
                lines.Enqueue(null);
            }) { IsBackground = true, Name = "stdin" };
            reader.Start();

            EngineHost.LoadScene(SceneNames.Splash);

            DateTime waitUntil = DateTime.MinValue;
            bool stop = false;
            while (!stop && !EngineHost.QuitRequested)
            {
                EngineHost.RunFrame();
                if (DateTime.UtcNow >= waitUntil && lines.TryDequeue(out string command))
                {
                    if (command == null)
                        stop = true;
                    else
                        stop = Apply(command.Trim(), ref waitUntil);
                }
                Thread.Sleep(15);
            }

            if (!EngineHost.QuitRequested)
                Application.Quit();
            EngineHost.RunFrame();
            PlayerPrefs.Save();
            Console.WriteLine("[player] bye");
            Console.Out.Flush();
            return 0;
        }

        /// <summary>Applies one command; true when the player quits.</summary>
        private static bool Apply(string command, ref DateTime waitUntil)
        {
            if (command.Length == 0 || command.StartsWith("#")) return false;
            Console.WriteLine("> " + command);

            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            string error = null;

            switch (verb)
            {
                case "click":
                    error = Host.Click(rest);
                    break;
                case "type":
                {
                    int split = rest.IndexOf(' ');
                    error = split < 0 ? Host.Type(rest, "") : Host.Type(rest.Substring(0, split), rest.Substring(split + 1));
                    break;
                }
                case "key":
                    if (rest.Length == 0) error = "key NAME";
                    else EngineHost.PressKey(rest.ToLowerInvariant());
                    break;
                case "wait":
                    if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                        waitUntil = DateTime.UtcNow.AddSeconds(seconds);
                    else
                        error = "wait SECONDS";
                    break;
                case "show":
                    Console.WriteLine("[screen] " + Screen.width + "x" + Screen.height + " " + Screen.fullScreenMode);
                    Console.Write(Host.Screen());
                    break;
                case "offline":
                    if (rest == "on" || rest == "off") EngineHost.Offline = rest == "on";
                    else error = "offline on|off";
                    break;
                case "quit":
                    return true;
                default:
                    error = Help;
                    break;
            }

            if (error != null)
                Console.WriteLine("[player] " + error);
            return false;
        }
    }
}
