// Stand-in for what the Unity player does around the scripts: the host API (PLAYER and tests drive
// the engine through it: scenes, frames, key presses, device state, toasts, reset).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static readonly HashSet<string> _pendingKeys = new HashSet<string>();
        private static HashSet<string> _frameKeys = new HashSet<string>();
        private static readonly object _keyLock = new object();

        /// <summary>Builder that creates that scene's GameObjects/components and sets their fields.</summary>
        public static void RegisterScene(string name, Action build) { Runtime.RegisterScene(name, build); }

        /// <summary>Loads a scene now (same path as SceneManager.LoadSceneAsync, which loads at the frame's end).</summary>
        public static void LoadScene(string name) { Runtime.LoadSceneNow(name); }

        /// <summary>One frame on the calling thread, deltaTime from real time.</summary>
        public static void RunFrame() { Runtime.RunFrame(); }

        /// <summary>Frames in real time (~60 fps) for that long; stops early once the application has quit.</summary>
        public static void RunFor(float seconds)
        {
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds && !Runtime.QuitDone) Frame();
        }

        /// <summary>Frames until the condition holds (true) or the timeout passes (false).</summary>
        public static bool RunUntil(Func<bool> condition, float timeoutSeconds)
        {
            var sw = Stopwatch.StartNew();
            while (true)
            {
                if (condition()) return true;
                if (sw.Elapsed.TotalSeconds >= timeoutSeconds || Runtime.QuitDone) return false;
                Frame();
            }
        }

        private static void Frame()
        {
            var sw = Stopwatch.StartNew();
            Runtime.RunFrame();
            int left = 16 - (int)sw.ElapsedMilliseconds;
            if (left > 0) Thread.Sleep(left);
        }

        // ---- keys ----
        /// <summary>One key press seen during the next frame (lower-case Input System control name: "enter", "escape", "f11", "0", "c"...).</summary>
        public static void PressKey(string name) { lock (_keyLock) _pendingKeys.Add(name.ToLowerInvariant()); }
        public static bool IsKeyDown(string name) { lock (_keyLock) return _frameKeys.Contains(name.ToLowerInvariant()); }

        internal static void BeginFrameKeys()
        {
            lock (_keyLock)
            {
                _frameKeys = new HashSet<string>(_pendingKeys);
                _pendingKeys.Clear();
            }
        }

        // ---- device state ----
        /// <summary>Application.internetReachability NotReachable; UnityWebRequest fails with ConnectionError.</summary>
        public static bool Offline { get; set; }
        /// <summary>Set by Application.Quit(); the frame then sends OnApplicationQuit and destroys every object.</summary>
        public static bool QuitRequested { get; internal set; }

        // ---- toasts ----
        public static readonly List<string> Toasts = new List<string>();
        public static event Action<string> ToastShown;
        public static void ShowToast(string text, float seconds)
        {
            Toasts.Add(text);
            ToastShown?.Invoke(text);
        }

        // ---- sounds ----
        /// <summary>Raised with the clip's name each time an AudioSource starts a clip (Play, PlayOneShot).</summary>
        public static event Action<string> SoundPlayed;
        internal static void PlaySound(AudioClip clip) { SoundPlayed?.Invoke(clip.name); }

        // ---- frame hooks ----
        /// <summary>Raised at the start of each frame after the key presses are taken, before Start/Update (InputActions fire here).</summary>
        public static event Action EarlyUpdate;
        /// <summary>Raised once a frame after Update/LateUpdate with deltaTime (DOTween runs on it).</summary>
        public static event Action<float> FrameTick;
        internal static void RaiseEarlyUpdate() { Invoke(EarlyUpdate); }
        internal static void RaiseFrameTick(float dt)
        {
            if (FrameTick == null) return;
            foreach (Action<float> a in FrameTick.GetInvocationList())
            {
                try { a(dt); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void Invoke(Action ev)
        {
            if (ev == null) return;
            foreach (Action a in ev.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---- objects ----
        /// <summary>Live root objects: DontDestroyOnLoad ones first, then the scene's, creation order (templates excluded).</summary>
        public static IEnumerable<GameObject> Roots() { return Runtime.RootObjects(); }

        /// <summary>Makes an existing (not yet woken) root a template (prefab): it and everything under it get no lifecycle
        /// calls, are not in any scene (not found, not destroyed by scene loads); Instantiate makes live copies of it.</summary>
        public static void MarkPrefab(GameObject go) { Runtime.MarkPrefab(go); }

        /// <summary>Tests: destroys every object now, forgets the scenes loaded (the next LoadScene runs the
        /// [RuntimeInitializeOnLoadMethod]s again), clears toasts/quit/offline/keys and raises ResetHandlers.</summary>
        public static void Reset()
        {
            Runtime.ResetAll();
            Toasts.Clear();
            QuitRequested = false;
            Offline = false;
            lock (_keyLock) { _pendingKeys.Clear(); _frameKeys.Clear(); }
            PlayerPrefs.ForgetCache();
            Invoke(ResetHandlers);
        }

        public static event Action ResetHandlers;
    }
}
