using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using SocketIOClient;
using SocketIOClient.Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using ElroDex.Dash;
using EasyUI.Toast;

namespace ElroDex.Core
{
    /// <summary>
    /// Global state kept for the whole run: server URL, game routing, the logged-in session (saved
    /// in PlayerPrefs as JSON), the session-wide socket and the shared popup prefabs. One per run;
    /// a second copy destroys itself.
    /// </summary>
    public class GS : MonoBehaviour
    {
        public static GS instance;

        // The session survives restarts under this key; DashManager.Start restores it.
        private const string LoginDataKey = "LoginData";

        [Header("Server")]
        [Tooltip("Base URL of the game server, ending in '/'.")]
        public string URL = "http://127.0.0.1:3000/";

        // Set by DashManager's routing before a game scene loads, read by the game managers.
        public string EventStartPoint = "";
        public string URLEndPoint = "";

        [Header("Popups")]
        public QuitPopup QuitPopupPrefab;
        public GameObject TimeoutPopupPrefab;
        public GameObject InternetAlertPopup;

        /// <summary>
        /// A logged-out state holds an empty token.
        /// </summary>
        public LoginData LoginData { get; private set; } = new LoginData();

        /// <summary>
        /// Empty when no session is saved.
        /// </summary>
        public string SavedLoginJson => PlayerPrefs.GetString(LoginDataKey, string.Empty);

        /// <summary>
        /// Every game is allowed until a login or profile reply says otherwise.
        /// </summary>
        public GameAccess GameAccess { get; private set; } = GameAccess.AllAllowed();

        // Socket.IO callbacks run off the main thread, so their work is queued for Update.
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        private SocketIOUnity globalSocket;

        void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);

            string json = SavedLoginJson;
            if (!string.IsNullOrEmpty(json))
            {
                LoginData = JsonUtility.FromJson<LoginData>(json);
            }
        }

        private void Update()
        {
            while (mainThreadActions.TryDequeue(out var action))
            {
                action();
            }
        }

        private void OnDestroy()
        {
            DisconnectGlobalSocket();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        // ----- Session ------------------------------------------------------------------

        public void SaveLoginData(string email, string token)
        {
            LoginData = new LoginData { email = email, token = token };
            PlayerPrefs.SetString(LoginDataKey, JsonUtility.ToJson(LoginData));
            PlayerPrefs.Save();
        }

        public void ClearLoginData()
        {
            LoginData = new LoginData();
            PlayerPrefs.DeleteKey(LoginDataKey);
            PlayerPrefs.Save();
        }

        private bool HasSession => !string.IsNullOrEmpty(LoginData.token);

        public void SetGameAccess(GameAccess access)
        {
            GameAccess = access;
        }

        public bool IsInternetAvailable()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        /// <summary>
        /// True when the server answered 401 (the token is unknown, expired or its account is
        /// gone). The session is then ended here, so the caller only tidies its own UI and stops.
        /// </summary>
        public bool CheckSessionExpired(UnityWebRequest request)
        {
            if (request.responseCode != 401) return false;

            // Several requests can fail together; only the first one ends the session.
            if (HasSession)
            {
                EndSession("Session expired (401 from " + request.url + ")",
                    "Your session has expired. Please log in again.");
            }
            return true;
        }

        public void HandleForceLogout(ForceLogoutData data)
        {
            // Every open socket of this account gets the event; only the first one acts.
            if (!HasSession) return;

            EndSession("Forced logout: the account logged in on another device",
                "You have been logged out because your account was used on another device.");
        }

        /// <summary>
        /// Socket off, login cleared, back to the Dash scene's login page with a toast. In the Dash
        /// scene the page is shown in place; from a game scene Dash is loaded, and DashManager.Start
        /// shows the login page because no saved login is left.
        /// </summary>
        private void EndSession(string logReason, string toastMessage)
        {
            GameLog.Log(logReason);

            DisconnectGlobalSocket();
            ClearLoginData();
            Toast.Show(toastMessage, 3f);

            if (DashManager.instance != null)
            {
                DashManager.instance.SetLoadingVisible(false);
                DashManager.instance.SetLoginPageVisible(true);
            }
            else
            {
                SceneManager.LoadSceneAsync(SceneNames.Dash);
            }
        }

        // ----- Global socket ------------------------------------------------------------

        /// <summary>
        /// One connection per login, with the token in the handshake auth. Every session end
        /// disconnects it, so a socket still open belongs to this login and is kept (DashManager
        /// asks again on each Dash load).
        /// </summary>
        public async void ConnectGlobalSocket()
        {
            if (globalSocket != null) return;

            var socket = new SocketIOUnity(new Uri(URL), new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 9999,
                ReconnectionDelay = 2000,
                Auth = new Dictionary<string, object>
                {
                    { "token", LoginData.token }
                }
            });
            socket.JsonSerializer = new NewtonsoftJsonSerializer();

            socket.OnError += (sender, e) =>
            {
                Debug.LogError($"[GS] Global socket error: {e}");
            };

            socket.On("device-forceLogout", response =>
            {
                try
                {
                    var data = response.GetValue<ForceLogoutData>(0);
                    if (data.forceLogout)
                        mainThreadActions.Enqueue(() => HandleForceLogout(data));
                }
                catch (Exception e)
                {
                    Debug.LogError("[GS] device-forceLogout parse error: " + e.Message);
                }
            });

            globalSocket = socket;

            try
            {
                await socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[GS] Global socket connection failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Any exception is swallowed so teardown never throws.
        /// </summary>
        public async void DisconnectGlobalSocket()
        {
            var socket = globalSocket;
            globalSocket = null;
            if (socket == null) return;

            try
            {
                if (socket.Connected) await socket.DisconnectAsync();
                socket.Dispose();
            }
            catch (Exception)
            {
            }
        }

        // ----- Window -------------------------------------------------------------------

        /// <summary>
        /// The windowed mode JalveLinManager's fallback shows.
        /// </summary>
        public void ApplyWindowsStartupWindowMode()
        {
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
        }
    }

    /// <summary>
    /// The saved session. email holds what the player logged in with: the account number on
    /// login, the email on registration.
    /// </summary>
    [Serializable]
    public class LoginData
    {
        public string token;
        public string email;
    }

    [Serializable]
    public class ForceLogoutData
    {
        public bool forceLogout;
    }
}
