/*
 * Controls the JalveLin game screen. On Start it picks up the UI, bet, wheel and API managers,
 * wires the Take, bet-confirm, cancel and previous-bid buttons to handlers that forward to those
 * managers, and requests the profile and winning balance. A background loop adds a click sound to
 * each scene Button except the bet slots. An F11 toggle hides the Windows taskbar through user32
 * calls in fullscreen and restores it on focus loss, destroy and quit.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using ElroDex.Core;
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using EasyUI.Toast;

namespace ElroDex.JalveLin
{
    public class JalveLinManager : MonoBehaviour
    {
        [SerializeField, HideInInspector, FormerlySerializedAs("uiManager")]
        private JalveLinUIManager _uiManager;

        [SerializeField, HideInInspector, FormerlySerializedAs("JalveLinBetManager")]
        private JalveLinBetManager _betManager;

        [SerializeField, HideInInspector, FormerlySerializedAs("JalveLinWheelManager")]
        private JalveLinWheelManager _wheelManager;

        [SerializeField, HideInInspector, FormerlySerializedAs("apiManager")]
        private JalveLinApiManager _apiManager;

        /// <summary>
        /// This is the only manager reference not reassigned in Start, so it must be set in the
        /// Inspector; CheckPreviousBid does nothing while it is null.
        /// </summary>
        [SerializeField, FormerlySerializedAs("JalveLinSocketManager")]
        private JalveLinSocketManager _socketManager;

        [Header("Audio Settings")]
        [SerializeField]
        private AudioClip newButtonClickSound;

        public static JalveLinManager instance;
        internal bool isWheelSpinning;

        /// <summary>
        /// Tracks the fullscreen state this class last requested. It is seeded from
        /// Screen.fullScreen in Start, flipped by ToggleWindowsFullscreen, and decides whether
        /// regaining focus hides the taskbar again.
        /// </summary>
        private bool isWindowsFullscreen;
        /// <summary>
        /// Holds every Button the watcher has seen, bet slots included, so each gets at most one
        /// sound listener however many polling passes find it.
        /// </summary>
        private HashSet<Button> registeredButtons = new HashSet<Button>();
        private CancellationTokenSource _buttonWatchCts;

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern System.IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        void Start()
        {
            // Singleton references replace whatever the hidden serialized fields held; the wheel
            // manager has no singleton here and is found by a scene search.
            _uiManager = JalveLinUIManager.instance;
            _betManager = JalveLinBetManager.instance;
            _wheelManager = FindAnyObjectByType<JalveLinWheelManager>();
            _apiManager = JalveLinApiManager.instance;

            if (_uiManager != null)
            {
                if (_uiManager.TakeButton != null)
                    _uiManager.TakeButton.onClick.AddListener(OnTakeClicked);

                if (_uiManager.BetOkButton != null)
                    _uiManager.BetOkButton.onClick.AddListener(BetOk);

                if (_uiManager.CancelBetButton != null)
                    _uiManager.CancelBetButton.onClick.AddListener(CancelBet);

                if (_uiManager.PreviousBidButton != null)
                {
                    _uiManager.PreviousBidButton.onClick.AddListener(CheckPreviousBid);
                    Debug.Log("✓ Previous Bid Button listener added successfully");
                }
                else
                {
                    Debug.LogWarning("⚠ previousBidButton is NOT assigned in JalveLinUIManager Inspector!");
                }
            }

            if (_apiManager != null)
            {
                _apiManager.CallGetProfile();
                _apiManager.CallWinningBalanceAPI();
            }

            isWindowsFullscreen = Screen.fullScreen;

            if (SoundManager.instance != null && newButtonClickSound != null)
                SoundManager.instance.JalveLinClick = newButtonClickSound;

            // Linking to destroyCancellationToken stops the watcher when the object is destroyed,
            // while the separate source lets OnDisable stop it earlier.
            _buttonWatchCts = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            _ = WatchAndRegisterButtonClicks(_buttonWatchCts.Token);
        }

        private async Awaitable WatchAndRegisterButtonClicks(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // Waits until the bet manager singleton exists because IsBetSlotButton needs
                    // its slot list; registering earlier would give slot buttons the generic
                    // sound.
                    if (JalveLinBetManager.instance == null)
                    {
                        await Awaitable.WaitForSecondsAsync(0.2f, token);
                        continue;
                    }

                    // Includes inactive objects so buttons in hidden panels are covered before
                    // they appear, and the scan repeats every 0.2 seconds to catch buttons created
                    // later.
                    Button[] allButtons = FindObjectsByType<Button>(FindObjectsInactive.Include);
                    foreach (Button btn in allButtons)
                    {
                        if (btn != null && !registeredButtons.Contains(btn))
                        {
                            registeredButtons.Add(btn);
                            if (!IsBetSlotButton(btn))
                                btn.onClick.AddListener(PlayNewButtonClickSound);
                        }
                    }

                    await Awaitable.WaitForSecondsAsync(0.2f, token);
                }
            }
            catch (System.OperationCanceledException) { }
        }

        private static bool IsBetSlotButton(Button button)
        {
            var betManager = JalveLinBetManager.instance;
            if (betManager == null)
                return false;

            IReadOnlyList<Button> slots = betManager.BetValueButtons;
            for (int i = 0; i < slots.Count; i++)
            {
                if (slots[i] == button)
                    return true;
            }

            return false;
        }

        private void PlayNewButtonClickSound()
        {
            if (SoundManager.instance != null)
            {
                SoundManager.instance.PlayClick();
            }
        }
        void Awake()
        {
            instance = this;
        }

        void OnEnable()
        {
            InputManager.Instance.ClaimWinningsPressed += OnClaimWinningsShortcut;
        }

        void OnDisable()
        {
            InputManager.Instance.ClaimWinningsPressed -= OnClaimWinningsShortcut;
            CancelAndDispose(ref _buttonWatchCts);
        }

        /// <summary>
        /// Runs before scene load on each play start and clears the static, so a reference from an
        /// earlier session does not survive when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        /// <summary>
        /// Nulls the caller's field before cancelling, so a second call, such as OnDestroy after
        /// OnDisable, finds null and returns. An ObjectDisposedException from Cancel is swallowed.
        /// </summary>
        private static void CancelAndDispose(ref CancellationTokenSource cts)
        {
            var current = cts;
            cts = null;
            if (current == null)
                return;

            try { current.Cancel(); }
            catch (System.ObjectDisposedException) { }

            current.Dispose();
        }

        /// <summary>
        /// This keyboard path fires only when the Take button is active in the hierarchy and
        /// interactable, so the shortcut cannot claim when a click could not.
        /// </summary>
        private void OnClaimWinningsShortcut()
        {
            if (_uiManager != null && _uiManager.TakeButton != null &&
                _uiManager.TakeButton.gameObject.activeInHierarchy && _uiManager.TakeButton.interactable)
            {
                OnTakeClicked();
            }
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F11))
            {
                ToggleWindowsFullscreen();
            }
        }

        /// <summary>
        /// Shows the taskbar whenever the app loses focus. On regaining focus it hides the taskbar
        /// again only while in the tracked fullscreen mode.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                HideWindowsTaskbar(false);
            }
            else if (isWindowsFullscreen)
            {
                HideWindowsTaskbar(true);
            }
        }

        /// <summary>
        /// Falls back to the display's system size when currentResolution reports zero. Entering
        /// fullscreen hides the taskbar before switching to exclusive mode. Leaving switches to
        /// windowed first, restores the taskbar, then applies GS's startup window mode, or a 1280
        /// by 720 window when GS is absent.
        /// </summary>
        private void ToggleWindowsFullscreen()
        {
            isWindowsFullscreen = !isWindowsFullscreen;
            Resolution currentRes = Screen.currentResolution;
            int width = currentRes.width > 0 ? currentRes.width : Display.main.systemWidth;
            int height = currentRes.height > 0 ? currentRes.height : Display.main.systemHeight;

            if (isWindowsFullscreen)
            {
                HideWindowsTaskbar(true);
                Screen.SetResolution(width, height, FullScreenMode.ExclusiveFullScreen);
                Screen.fullScreen = true;
            }
            else
            {
                Screen.fullScreen = false;
                HideWindowsTaskbar(false);
                if (GS.instance != null)
                    GS.instance.ApplyWindowsStartupWindowMode();
                else
                    Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            }
        }

        /// <summary>
        /// Looks up windows by the primary and secondary tray class names and hides or shows each
        /// one found; a window that is not found is skipped.
        /// </summary>
        private void HideWindowsTaskbar(bool hide)
        {
            System.IntPtr primaryTaskbar = FindWindow("Shell_TrayWnd", null);
            if (primaryTaskbar != System.IntPtr.Zero)
                ShowWindow(primaryTaskbar, hide ? SW_HIDE : SW_SHOW);
            System.IntPtr secondaryTaskbar = FindWindow("Shell_SecondaryTrayWnd", null);
            if (secondaryTaskbar != System.IntPtr.Zero)
                ShowWindow(secondaryTaskbar, hide ? SW_HIDE : SW_SHOW);
        }

        void OnDestroy()
        {
            HideWindowsTaskbar(false);
            CancelAndDispose(ref _buttonWatchCts);
        }

        void OnApplicationQuit()
        {
            HideWindowsTaskbar(false);
        }

        public void SpinCompleted()
        {
            isWheelSpinning = false;
        }

        public void CancelBet()
        {
            if (SoundManager.instance != null)
                SoundManager.instance.PlayClick();

            if (_betManager != null)
                _betManager.ResetAllBetButtons();
        }

        /// <summary>
        /// Sends the bet data to the API only when it has at least one entry, and resets the
        /// previous-bet state before the bid call.
        /// </summary>
        public void BetOk()
        {
            if (SoundManager.instance != null)
                SoundManager.instance.PlayClick();

            if (_betManager == null) return;
            if (_betManager.BetData.Count <= 0)
            {
                Toast.Show("Please select at least one bet!", 1.5f);
                Debug.LogWarning("? Bet Amount should be greater than 0");
                return;
            }

            _betManager.ResetPreviousBetForNewRound(false);

            if (_apiManager != null)
                _apiManager.CallPlaceBid(_betManager.BetData);
        }

        /// <summary>
        /// When betting is closed, a toast is shown and nothing is sent. Otherwise the bet manager
        /// returns a click count for this request, which is passed to the socket's last-bid query.
        /// </summary>
        public void CheckPreviousBid()
        {
            if (SoundManager.instance != null)
                SoundManager.instance.PlayClick();

            if (_betManager == null || _socketManager == null) return;

            if (!_betManager.IsCanBet)
            {
                Toast.Show("Betting is closed for this round.", 1.5f);
                return;
            }

            int clickCount = _betManager.BeginPreviousBetRequest();
            Debug.Log($"Check Previous Bid Clicked (clickCount = {clickCount})");
            _socketManager.GetUserLastBid(clickCount);
        }

        /// <summary>
        /// Updates the UI before the server answers: with ServerTotalCoins 500 and
        /// PendingWinningCoins 120, the total shows 620 and winnings drop to 0, then the claim is
        /// sent. Pending winnings of zero or less make it return early.
        /// </summary>
        public void OnTakeClicked()
        {
            if (_uiManager == null || _uiManager.PendingWinningCoins <= 0)
            {
                Debug.Log("Take ignored - no pending winnings to claim.");
                return;
            }

            if (SoundManager.instance != null)
                SoundManager.instance.PlayTake();

            _uiManager.UpdateTotalCoins(_uiManager.ServerTotalCoins + _uiManager.PendingWinningCoins);
            _uiManager.UpdateWinningCoins(0);

            if (_apiManager != null)
                _apiManager.CallClaimWinnings();
        }
    }
}
