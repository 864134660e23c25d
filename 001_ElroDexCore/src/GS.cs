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
        /// Never null after Awake; a logged-out state holds an empty token.
        /// </summary>
        public LoginData LoginData { get; private set; } = new LoginData();

        /// <summary>
        /// Empty when no session is saved.
        /// </summary>
        public string SavedLoginJson => PlayerPrefs.GetString(LoginDataKey, string.Empty);

        private GameAccess gameAccess;

        /// <summary>
        /// Every game is allowed until a login or profile reply says otherwise.
        /// </summary>
        public GameAccess GameAccess => gameAccess ?? (gameAccess = GameAccess.AllAllowed());

        // Socket.IO callbacks run off the main thread, so their work is queued for Update.
        private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();
        private SocketIOUnity globalSocket;
        private string globalSocketToken;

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
                LoginData = JsonUtility.FromJson<LoginData>(json) ?? new LoginData();
            }

#if UNITY_STANDALONE_WIN && !UNITY_EDITOR
            ApplyWindowsStartupWindowMode();
#endif
        }

        private void Update()
        {
            while (mainThreadActions.TryDequeue(out var action))
            {
                action?.Invoke();
            }
        }

        private void OnDestroy()
        {
            // A destroyed duplicate leaves the live instance and its socket alone.
            if (instance != this) return;
            DisconnectGlobalSocket();
            instance = null;
        }

        private void OnApplicationQuit()
        {
            if (instance == this) DisconnectGlobalSocket();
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
            GameLog.Log("Login saved for " + email);
        }

        public void ClearLoginData()
        {
            LoginData = new LoginData();
            PlayerPrefs.DeleteKey(LoginDataKey);
            PlayerPrefs.Save();
            GameLog.Log("Login cleared");
        }

        private bool HasSession => LoginData != null && !string.IsNullOrEmpty(LoginData.token);

        public void SetGameAccess(GameAccess access)
        {
            gameAccess = access ?? GameAccess.AllAllowed();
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
            if (request == null || request.responseCode != 401) return false;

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
            if (data == null || !data.forceLogout || !HasSession) return;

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
        /// One connection per login, with the token in the handshake auth. A socket already open
        /// for the same token is kept, so restoring the session on each Dash load does not stack
        /// connections.
        /// </summary>
        public async void ConnectGlobalSocket()
        {
            string token = LoginData != null ? LoginData.token : null;
            if (string.IsNullOrEmpty(token)) return;
            if (globalSocket != null && globalSocketToken == token) return;

            DisconnectGlobalSocket();

            var socket = new SocketIOUnity(new Uri(URL), new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Reconnection = true,
                ReconnectionAttempts = 9999,
                ReconnectionDelay = 2000,
                Auth = new Dictionary<string, object>
                {
                    { "token", token }
                }
            });
            socket.JsonSerializer = new NewtonsoftJsonSerializer();

            socket.OnConnected += (sender, e) =>
            {
                Debug.Log("[GS] Global socket connected.");
            };

            socket.OnDisconnected += (sender, e) =>
            {
                Debug.Log($"[GS] Global socket disconnected: {e}");
            };

            socket.OnError += (sender, e) =>
            {
                Debug.LogError($"[GS] Global socket error: {e}");
            };

            socket.On("device-forceLogout", response =>
            {
                try
                {
                    var data = response.GetValue<ForceLogoutData>(0);
                    if (data == null || !data.forceLogout) return;
                    mainThreadActions.Enqueue(() => HandleForceLogout(data));
                }
                catch (Exception e)
                {
                    Debug.LogError("[GS] device-forceLogout parse error: " + e.Message);
                }
            });

            globalSocket = socket;
            globalSocketToken = token;

            try
            {
                await socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[GS] Global socket connection failed: {ex.Message}");
            }
        }

        public async void DisconnectGlobalSocket()
        {
            var socket = globalSocket;
            globalSocket = null;
            globalSocketToken = null;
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
        /// The windowed mode the Windows build starts in.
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
