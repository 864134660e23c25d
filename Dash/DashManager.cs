/*
 * Drives the dashboard screen. On start it wires the game-tile, play, logout and delete-account
 * buttons, then either shows the login panel or connects the global socket and requests the user
 * profile. A successful profile response fills the account number and coin text, stores per-game
 * access on GS, and hides and re-centres the game tiles to match. The chosen game is kept in
 * selectedGame; the play button writes that mode's routing prefixes to GS and loads a scene.
 * Logout and delete requests arrive through QuitPopup's static events, which are subscribed only
 * while this component is enabled.
 */
using ElroDex.Core;
using ElroDex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using ElroDex.UI;
using EasyUI.Toast;

namespace ElroDex.Dash
{
    public class DashManager : MonoBehaviour
    {
        /// <summary>
        /// Checkmark shown only while mode 2 is selected.
        /// </summary>
        [SerializeField][FormerlySerializedAs("funRollerButton")] private Button _funRollerButton;
        [SerializeField][FormerlySerializedAs("funRollerCheckmark")] private GameObject _funRollerCheckmark;

        [Header("TMP Text Elements")]
        [SerializeField][FormerlySerializedAs("loggedIDText")] private Text _loggedIDText;
        /// <summary>
        /// Receives the coin count one character at a time through TypeWriter.
        /// </summary>
        [SerializeField][FormerlySerializedAs("coinsText")] private TMP_Text _coinsText;

        [Header("Buttons")]
        [SerializeField][FormerlySerializedAs("LuckySpinButton")] private Button _luckySpinButton;
        [SerializeField][FormerlySerializedAs("LuckySpin1Button")] private Button _luckySpin1Button;
        [SerializeField][FormerlySerializedAs("logoutButton")] private Button _logoutButton;
        [SerializeField][FormerlySerializedAs("delateAccountButton")] private Button _delateAccountButton;
        [SerializeField][FormerlySerializedAs("playButton")] private Button _playButton;

        [Header("Selection Checkmarks")]
        [SerializeField][FormerlySerializedAs("luckySpinCheckmark")] private GameObject _luckySpinCheckmark;
        [SerializeField][FormerlySerializedAs("luckySpin1Checkmark")] private GameObject _luckySpin1Checkmark;

        /// <summary>
        /// Full-screen loading overlay, shown while a profile or delete request is in flight.
        /// </summary>
        [SerializeField][FormerlySerializedAs("loaddingPage")] private GameObject _loaddingPage;

        [Header("Panels")]
        [SerializeField][FormerlySerializedAs("loginPage")] private GameObject _loginPage;
        [SerializeField][FormerlySerializedAs("registrationPage")] private GameObject _registrationPage;

        // --- Backend routing for the three game modes --------------------------------------
        // Optional config. When assigned it supplies the per-mode event/URL prefixes; when empty,
        // the inline defaults below are used (modes 0, 1 and 2).
        [Header("Config")]
        [Tooltip("Optional backend routing config. When assigned it supplies the event/URL prefixes per game mode; when empty, the inline defaults below are used and behaviour is unchanged.")]
        [SerializeField] private GameModeConfig _gameModeConfig;

        /// <summary>
        /// Assigned in Awake, so if two dashboards exist the last one to wake wins.
        /// </summary>
        public static DashManager instance;
        /// <summary>
        /// 0 = LuckySpin, 1 = LuckySpin1, 2 = FunRoller, matching the checkmarks in SelectGame. Set
        /// to -1 when the account has no allowed game, which blocks the play button.
        /// </summary>
        private int selectedGame = 0;
        // The landing screen's three game tiles sit on one row at captured positions, and they are
        // spread to the outer positions / centred between them depending on which games are enabled.
        private bool hasCapturedTileLayout = false;
        /// <summary>
        /// Midpoint between the outermost tiles, measured from their scene positions.
        /// </summary>
        private float tileRowCenterX;
        /// <summary>
        /// Distance between neighbouring tiles, measured once from the scene.
        /// </summary>
        private float tileSpacingX;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Pairs with OnDisable, so confirmations from a QuitPopup reach this dashboard only while
        /// it is enabled. GetProfileAPI disabling this object also removes these handlers.
        /// </summary>
        private void OnEnable()
        {
            QuitPopup.LogoutConfirmed += LogOut;
            QuitPopup.DeleteAccountConfirmed += DelateAccount;
        }

        private void OnDisable()
        {
            QuitPopup.LogoutConfirmed -= LogOut;
            QuitPopup.DeleteAccountConfirmed -= DelateAccount;
        }


        /// <summary>
        /// Sets the default selection to 0 by switching its checkmarks directly, without going
        /// through SelectGame. The saved login JSON decides between showing the login panel and
        /// restoring the session.
        /// </summary>
        void Start()
        {
            _luckySpinButton.onClick.AddListener(OnLuckySpinSelected);
            _luckySpin1Button.onClick.AddListener(OnLuckySpin1Selected);
            _funRollerButton.onClick.AddListener(OnFunRollerSelected);

            _playButton.onClick.AddListener(OnPlayButtonClicked);
            _logoutButton.onClick.AddListener(OnLogoutClicked);
            _delateAccountButton.onClick.AddListener(OnDelateAccountClicked);

            selectedGame = 0;

            if (_luckySpinCheckmark != null) _luckySpinCheckmark.SetActive(true);
            if (_luckySpin1Checkmark != null) _luckySpin1Checkmark.SetActive(false);
            if (_funRollerCheckmark != null) _funRollerCheckmark.SetActive(false);

            if (string.IsNullOrEmpty(GS.instance.SavedLoginJson))
            {
                _loginPage.SetActive(true);
            }
            else
            {
                // Connects the socket before the profile request starts, so it is already
                // connecting while the profile loads.
                GS.instance.ConnectGlobalSocket();
                CallGetProfileAPI(GS.instance.LoginData.token);
            }
        }

        public void SetLoadingVisible(bool visible)
        {
            if (_loaddingPage != null)
            {
                _loaddingPage.SetActive(visible);
            }
        }

        public void SetLoginPageVisible(bool visible)
        {
            if (_loginPage != null)
            {
                _loginPage.SetActive(visible);
            }
        }

        /// <summary>
        /// Starts the profile request without awaiting it. This lets button callbacks and the
        /// timeout popup's retry fire it from a plain void context.
        /// </summary>
        public void CallGetProfileAPI(string token)
        {
            GetProfileAPI(token);
        }


        /// <summary>
        /// Handler for QuitPopup.DeleteAccountConfirmed, which is raised after the user confirms a
        /// popup opened with IsDelateAccount set.
        /// </summary>
        public void DelateAccount()
        {
            Debug.Log("DELETE ACCOUNT CALLED");
            DeleteMyAccountAPI(GS.instance.LoginData.token);
        }

        /// <summary>
        /// Handler for QuitPopup.LogoutConfirmed. GetProfileAPI also calls it when the profile has
        /// no user. It drops the socket and the stored login, then shows the login panel.
        /// </summary>
        public void LogOut()
        {
            Debug.Log("LOGGED OUT");

            GS.instance.DisconnectGlobalSocket();
            GS.instance.ClearLoginData();
            _loginPage.SetActive(true);
        }

        // Reset the static instance reference on subsystem registration so a stale
        // instance from a previous play session can't linger.
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            // Runs before scene load on play-mode entry, so a reference left over from an earlier
            // session is cleared.
            instance = null;
        }

        /// <summary>
        /// A config entry for the mode takes priority. Otherwise mode 1 maps to "lt1-" and "lt1/",
        /// and mode 2 to "ro-" and "api/roulette/". Mode 0 and any other value clear both prefixes
        /// to empty strings.
        /// </summary>
        private void ApplyGameModeRouting(int mode)
        {
            GameModeSettings settings;
            if (_gameModeConfig != null && _gameModeConfig.TryGet(mode, out settings))
            {
                GS.instance.EventStartPoint = settings.EventStartPoint;
                GS.instance.URLEndPoint = settings.UrlEndPoint;
                return;
            }

            switch (mode)
            {
                case 1:
                    GS.instance.EventStartPoint = "lt1-";
                    GS.instance.URLEndPoint = "lt1/";
                    break;
                case 2:
                    GS.instance.EventStartPoint = "ro-";
                    GS.instance.URLEndPoint = "api/roulette/";
                    break;
                default:
                    GS.instance.EventStartPoint = "";
                    GS.instance.URLEndPoint = "";
                    break;
            }
        }

        async Awaitable GetProfileAPI(string token)
        {
            // Checked before the loading overlay is shown, so an offline start shows only the
            // internet alert and leaves no spinner behind.
            if (!GS.instance.IsInternetAvailable())
            {
                Instantiate(GS.instance.InternetAlertPopup, transform);
                return;
            }
            string url = GS.instance.URL + "api/users/profile";



            _loaddingPage.SetActive(true);


            // With no token, the dashboard hides itself and shows the login panel instead.
            // Deactivating this object also triggers OnDisable.
            if (string.IsNullOrEmpty(token))
            {
                Debug.LogError("❌ No token found!");
                _loginPage.SetActive(true);
                this.gameObject.SetActive(false);
                _loaddingPage.SetActive(false);
                return;
            }

            // Disposed when the method returns on any path, including the early returns below.
            using var request = UnityWebRequest.Get(url);

            // ⭐ VERY IMPORTANT — yedha login lo vesina token OK!
            request.SetRequestHeader("Authorization", "Bearer " + token);

            await request.SendWebRequest();

            // The component may have been destroyed while the request was pending. In that case
            // the method stops before touching any UI.
            if (destroyCancellationToken.IsCancellationRequested) return;

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("✔ PROFILE SUCCESS → " + request.downloadHandler.text);

                ProfileResponse profile = JsonUtility.FromJson<ProfileResponse>(request.downloadHandler.text);

                // A successful HTTP status whose body has no user is treated as a gone account and
                // logs out.
                if (profile == null || profile.data == null || profile.data.user == null)
                {
                    Debug.LogWarning("User account might be deleted or unavailable. Logging out automatically.");
                    LogOut();
                    _loaddingPage.SetActive(false);
                    return;
                }

                // One specific login email always shows a fixed account number instead of the
                // server's acnumber.
                if (GS.instance.LoginData.email == "player@mail.example")
                {
                    _loggedIDText.text = "AC00000001";
                }
                else
                {
                    _loggedIDText.text = profile.data.user.acnumber;
                }
                // Not awaited, so the coins type out while the method carries on. Each character
                // waits a random 0.03–0.25 s, so a value like "120" finishes in roughly 0.09–0.75
                // s.
                TypeWriter(_coinsText, profile.data.user.coins.ToString(), .03f, .25f);

                // Parse the per-game access flags and apply them to the landing buttons.
                GS.instance.SetGameAccess(GameAccess.FromJson(request.downloadHandler.text, profile.data.user.gameAccess));
                ApplyGameAccess(GS.instance.GameAccess);

                _registrationPage.SetActive(false);
                _loginPage.SetActive(false);
            }
            else if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("❌ LOGIN FAILED → " + request.error);
                Debug.LogError("SERVER RESPONSE → " + request.downloadHandler.text);

                // When CheckSessionExpired returns true, that case is left to GS and only the
                // overlay is hidden here.
                if (GS.instance.CheckSessionExpired(request))
                {
                    _loaddingPage.SetActive(false);
                    return;
                }

                // Both branches show the same timeout popup, whose retry re-runs the profile
                // request.
                if (request.error.Contains("timed out"))
                {
                    ShowTimeoutPopup();
                }
                else
                {
                    ShowTimeoutPopup();
                }
            }
            // Reached after success and after non-session errors. Result values outside the
            // checked ones skip both branches and only hide the overlay.
            _loaddingPage.SetActive(false);

        }

        // --- TYPEWRITER EFFECT (uses Awaitable) ---
        // TMP overload: types the text one character at a time, waiting a random
        // time between minSpeed and maxSpeed after each character.
        async Awaitable TypeWriter(TMP_Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
        {
            // Clears the text, then appends one character per loop. Destroying the component
            // cancels the pending wait through destroyCancellationToken; the resulting
            // OperationCanceledException is swallowed, leaving whatever prefix was already
            // written.
            uiText.text = "";

            try
            {
                foreach (char c in fullText)
                {
                    uiText.text += c;
                    await Awaitable.WaitForSecondsAsync(UnityEngine.Random.Range(minSpeed, maxSpeed), destroyCancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // The component was destroyed — stop safely.
            }
        }

        // uGUI overload: same behaviour as the TMP overload, writing to a legacy Text component.
        async Awaitable TypeWriter(Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
        {
            // Same loop and cancellation handling as the TMP version, applied to a legacy Text
            // component.
            uiText.text = "";

            try
            {
                foreach (char c in fullText)
                {
                    uiText.text += c;
                    await Awaitable.WaitForSecondsAsync(UnityEngine.Random.Range(minSpeed, maxSpeed), destroyCancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // The component was destroyed — stop safely.
            }
        }

        /// <summary>
        /// Opens a confirmation popup flagged for account deletion. The delete request starts only
        /// once the popup raises DeleteAccountConfirmed.
        /// </summary>
        private void OnDelateAccountClicked()
        {
            SoundManager.instance.PlayClick();
            QuitPopup quitPopup = Instantiate(GS.instance.QuitPopupPrefab, transform);
            quitPopup.IsDelateAccount = true;
        }

        /// <summary>
        /// Sends an HTTP DELETE with the bearer token to api/users/me. Unlike GetProfileAPI, it
        /// does not check connectivity first.
        /// </summary>
        async Awaitable DeleteMyAccountAPI(string token)
        {
            string url = GS.instance.URL + "api/users/me";
            Debug.Log("DELETE ACCOUNT URL → " + url);

            _loaddingPage.SetActive(true);

            if (string.IsNullOrEmpty(token))
            {
                Debug.LogError("❌ No token found!");
                _loaddingPage.SetActive(false);
                return;
            }

            using var request = UnityWebRequest.Delete(url);
            request.SetRequestHeader("Authorization", "Bearer " + token);

            await request.SendWebRequest();

            if (destroyCancellationToken.IsCancellationRequested) return;

            if (request.result == UnityWebRequest.Result.Success)
            {
                // On success it clears the session as LogOut does, also deletes the legacy token
                // key from PlayerPrefs, and saves PlayerPrefs to disk.
                GS.instance.DisconnectGlobalSocket();
                GS.instance.ClearLoginData();
                PlayerPrefs.DeleteKey(PrefsKeys.LegacyToken);
                PlayerPrefs.Save();
                _loginPage.SetActive(true);
                Debug.Log("🟢 User account soft-deleted successfully.");
            }
            else
            {
                Debug.LogError("❌ ACCOUNT DELETE FAILED → " + request.error);
                if (GS.instance.CheckSessionExpired(request))
                {
                    _loaddingPage.SetActive(false);
                    return;
                }

                if (request.error.Contains("timed out"))
                {
                    // The timeout popup's retry re-runs the profile request, not this delete.
                    ShowTimeoutPopup();
                }
                else
                {
                    ShowTimeoutPopup();
                }
            }
            _loaddingPage.SetActive(false);
        }

        /// <summary>
        /// Opens the same confirmation popup as delete, but flagged for logout.
        /// </summary>
        private void OnLogoutClicked()
        {
            SoundManager.instance.PlayClick();
            QuitPopup quitPopup = Instantiate(GS.instance.QuitPopupPrefab, transform);
            quitPopup.IsLogout = true;
        }

        private void OnLuckySpinSelected()
        {
            SoundManager.instance.PlayClick();
            SelectGame(0);
        }

        private void OnLuckySpin1Selected()
        {
            SoundManager.instance.PlayClick();
            SelectGame(1);
        }


        // ----- Per-game access control (display/landing only) --------------------------

        // Show only the landing game buttons the account is allowed to play, and keep the
        // remaining tiles centred on the same line.
        private void ApplyGameAccess(GameAccess access)
        {
            // A null access object leaves the tiles, play button and selection unchanged.
            if (access == null)
            {
                return;
            }

            // Measures the tile layout before any tile is moved, so the design positions are what
            // get stored.
            CaptureGameTileLayout();

            // row position = tile index (0 = LuckySpin, 1 = LuckySpin1, 2 = FunRoller)
            var tiles = new (Button button, bool allowed, int row)[]
            {
                (_luckySpinButton,  access.lt,  0),
                (_funRollerButton,  access.ro,  2),
                (_luckySpin1Button, access.lt1, 1),
            };

            // Visible tiles are collected in array order (LuckySpin, FunRoller, LuckySpin1), which
            // sets their left-to-right order in LayoutGameTiles.
            var visible = new List<RectTransform>();
            foreach (var (button, allowed, _) in tiles)
            {
                if (button == null) continue;
                // Disallowed tiles are hidden and left out of the layout. Tiles whose button
                // reference is null are skipped entirely.
                button.gameObject.SetActive(allowed);
                if (allowed) visible.Add(button.transform as RectTransform);
            }

            LayoutGameTiles(visible);

            // With no allowed game, play is disabled and the selection becomes -1. The checkmarks
            // are left as they were.
            if (!access.AnyAllowed)
            {
                Debug.LogWarning("No games are enabled for this account.");
                if (_playButton != null) _playButton.interactable = false;
                selectedGame = -1;
                return;
            }

            if (_playButton != null) _playButton.interactable = true;

            // Keep the current selection, but move to the first allowed game if it's now hidden.
            if (!access.IsAllowed(selectedGame))
            {
                // Only replaces the selection if the current one is now disallowed. A selection of
                // -1 also lands here, since -1 is not an allowed game.
                SelectFirstAllowedGame(access);
            }
        }

        // Capture, once, the row centre (midpoint of the outermost tiles) and gap between adjacent tiles
        // from the scene, so re-layout uses the design spacing regardless of how many are enabled.
        private void CaptureGameTileLayout()
        {
            // Runs once only. LayoutGameTiles moves the tiles, so measuring them again would
            // record the shifted positions rather than the design.
            if (hasCapturedTileLayout) return;

            float minX = float.MaxValue, maxX = float.MinValue;
            int count = 0;
            foreach (var button in new[] { _luckySpinButton, _funRollerButton, _luckySpin1Button })
            {
                if (button == null) continue;
                float x = (button.transform as RectTransform).anchoredPosition.x;
                minX = Mathf.Min(minX, x);
                maxX = Mathf.Max(maxX, x);
                count++;
            }

            if (count == 0) return;

            // For example, tiles at x = -300, 0 and 300 give a centre of 0 and a spacing of (300 -
            // -300) / 2 = 300.
            tileRowCenterX = (minX + maxX) * 0.5f;
            // With a single tile there is no gap to measure, so spacing is 0 and any relayout
            // stacks tiles on the centre.
            tileSpacingX = count > 1 ? (maxX - minX) / (count - 1) : 0f;
            hasCapturedTileLayout = true;
        }

        // Re-centre the visible tiles on the captured row centre, keeping adjacent visible tiles
        // exactly tileSpacingX apart. Y is left untouched.
        private void LayoutGameTiles(List<RectTransform> visible)
        {
            // Does nothing if capture never succeeded, such as when all three button references
            // are null.
            if (!hasCapturedTileLayout || visible.Count == 0) return;

            // Centres the group on the row. With a centre of 0 and spacing of 300, two tiles start
            // at -150 and land at -150 and 150, while one tile sits at 0.
            float startX = tileRowCenterX - tileSpacingX * (visible.Count - 1) * 0.5f;
            for (int i = 0; i < visible.Count; i++)
            {
                Vector2 pos = visible[i].anchoredPosition;
                pos.x = startX + tileSpacingX * i;
                visible[i].anchoredPosition = pos;
            }
        }

        /// <summary>
        /// Checks games in the order 0, 2, 1. If none is allowed, the selection is left unchanged.
        /// </summary>
        private void SelectFirstAllowedGame(GameAccess access)
        {
            if (access.lt) { SelectGame(0); return; }
            if (access.ro) { SelectGame(2); return; }
            if (access.lt1) { SelectGame(1); return; }
        }

        void OnPlayButtonClicked()
        {
            SoundManager.instance.PlayClick();

            // Check if a game is selected
            if (selectedGame == -1)
            {
                // The -1 case only arises from ApplyGameAccess finding no allowed game.
                Debug.LogWarning("No game selected! Please select a game first.");
                return;
            }

            // Guard against a hidden/disabled mode (defensive — the tile is hidden anyway).
            if (!GS.instance.GameAccess.IsAllowed(selectedGame))
            {
                // Checks against the access stored on GS, not the object passed to
                // ApplyGameAccess.
                Debug.LogWarning("Game " + selectedGame + " is not enabled for this account.");
                EasyUI.Toast.Toast.Show("This game is not available for your account.", 2.5f);
                return;
            }

            // Route backend calls by event prefix + URL prefix for the selected game mode,
            // taken from the config when assigned, otherwise from the inline defaults.
            ApplyGameModeRouting(selectedGame);

            // Modes 0 and 1 share the JalveLin scene and differ only in the routing set above.
            if (selectedGame == 2) // FunRoller
            {
                Debug.Log("Playing FunRoller");
                // Routing was written to GS just before this line, so the prefixes are in place
                // before the scene load starts. The load is not awaited.
                SceneManager.LoadSceneAsync(SceneNames.FunRoller);
            }
            else
            {
                Debug.Log(selectedGame == 1 ? "Playing LuckySpin1" : "Playing LuckySpin");
                SceneManager.LoadSceneAsync(SceneNames.JalveLin);
            }
        }

        private void ShowTimeoutPopup()
        {
            // Assumes the prefab carries a TimeoutPopup component.
            GameObject popupObj = Instantiate(GS.instance.TimeoutPopupPrefab, transform);
            TimeoutPopup popup = popupObj.GetComponent<TimeoutPopup>();
            popup.SetMessage("Request Timed Out!\nPlease check your internet and try again.");
            // The retry always refetches the profile, whichever request showed the popup.
            popup.OnRetry = () => CallGetProfileAPI(GS.instance.LoginData.token);
        }


        // Helper method to find child objects recursively
        private Transform FindChildRecursive(Transform parent, string childName)
        {
            // Depth-first search. A match inside an earlier child's subtree is found before a
            // later sibling with the same name. Returns null if nothing matches.
            foreach (Transform child in parent)
            {
                if (child.name == childName)
                    return child;

                Transform found = FindChildRecursive(child, childName);
                if (found != null)
                    return found;
            }
            return null;
        }
        void OnFunRollerSelected()
        {
            SoundManager.instance.PlayClick();
            SelectGame(2);
        }

        /// <summary>
        /// Does not check access. Values 0–2 light exactly one checkmark, and any other value turns
        /// all three off.
        /// </summary>
        void SelectGame(int mode)
        {
            selectedGame = mode;

            if (_luckySpinCheckmark != null)
            {
                _luckySpinCheckmark.SetActive(mode == 0);
            }
            if (_luckySpin1Checkmark != null)
            {
                _luckySpin1Checkmark.SetActive(mode == 1);
            }
            if (_funRollerCheckmark != null)
            {
                _funRollerCheckmark.SetActive(mode == 2);
            }

            Debug.Log("Game " + mode + " selected");
        }
    }
    /// <summary>
    /// JsonUtility needs the Serializable attribute and public fields whose names match the JSON
    /// keys.
    /// </summary>
    [Serializable]
    public class LoginResult
    {
        public int statusCode;
        public int status;
        public string message;
        public LoginResultData data;
    }

    /// <summary>
    /// Carries the access token and user object returned with a login result.
    /// </summary>
    [Serializable]
    public class LoginResultData
    {
        public string accessToken;
        public ProfileUser user;
    }
}
