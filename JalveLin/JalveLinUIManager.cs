/*
 * Drives the JalveLin game's on-screen state: the timer, balance, pending winnings, last-winner
 * strip, loading overlay, Take button and exit popup. Awake stores this component in a static
 * instance so other managers can push updates into it, and they null-check that instance. The
 * shown balance is the server balance minus the bet manager's current unsubmitted total, and it is
 * recomputed in RefreshDisplayedCoins. The Take button's visibility and interactivity come from
 * the shared TakeButtonRule, which reads this class through ITakeButtonState.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using System.Collections.Generic;
using ElroDex.Core;
using ElroDex.Managers;
using ElroDex.Interfaces;

namespace ElroDex.JalveLin
{
    public class JalveLinUIManager : MonoBehaviour, ITakeButtonState
    {
        [Header("Top Bar UI")]
        [SerializeField, FormerlySerializedAs("timerValueText")] private TMP_Text _timerValueText;
        /// <summary>
        /// The balance as last received from the server, before bets are subtracted.
        /// </summary>
        public long ServerTotalCoins => _serverTotalCoins;
        /// <summary>
        /// The balance as displayed, which is the server balance minus the current bet total.
        /// </summary>
        public long CurrentTotalCoins => _currentTotalCoins;
        [SerializeField, FormerlySerializedAs("scoreValueText")] private TMP_Text _scoreValueText;
        [SerializeField, FormerlySerializedAs("winningCoinsText")] private TMP_Text _winningCoinsText;

        [Header("Last Win Rounds")]
        [SerializeField, FormerlySerializedAs("lastWinRounds")] private List<TMP_Text> _lastWinRounds = new List<TMP_Text>();

        [Header("Action Buttons")]
        [SerializeField, FormerlySerializedAs("takeButton")] private Button _takeButton;
        [SerializeField, FormerlySerializedAs("betOkButton")] private Button _betOkButton;
        [SerializeField, FormerlySerializedAs("cancelBetButton")] private Button _cancelBetButton;
        [SerializeField, FormerlySerializedAs("previousBidButton")] private Button _previousBidButton;
        [SerializeField, FormerlySerializedAs("exitButton")] private Button _exitButton;

        [Header("Overlays & Messages")]
        [SerializeField, FormerlySerializedAs("loadingPage")] private GameObject _loadingPage;
        [SerializeField, FormerlySerializedAs("bottomMessageText")] private Text _bottomMessageText;

        [Header("Timer Settings")]
        [SerializeField, FormerlySerializedAs("timerBackgroundImage")] private Image _timerBackgroundImage;
        [SerializeField, FormerlySerializedAs("timerNormalSprite")] private Sprite _timerNormalSprite;
        [SerializeField, FormerlySerializedAs("timerWarningSprite")] private Sprite _timerWarningSprite;
        /// <summary>
        /// Flipped on each ToggleTimerBackground call so the sprites alternate.
        /// </summary>
        private bool _isTimerBlinkOn = false;
        /// <summary>
        /// Seconds between sprite swaps while the timer blinks.
        /// </summary>
        [SerializeField, FormerlySerializedAs("timerBlinkSpeed")] private float _timerBlinkSpeed = 0.3f;

        [SerializeField, HideInInspector, FormerlySerializedAs("serverTotalCoins")] private long _serverTotalCoins;
        [SerializeField, HideInInspector, FormerlySerializedAs("currentTotalCoins")] private long _currentTotalCoins;
        [SerializeField, HideInInspector, FormerlySerializedAs("currentPendingWinningCoins")] private long _currentPendingWinningCoins;

        /// <summary>
        /// Holds the most recent instance to run Awake. It is null before that and after a
        /// domain-reset, so callers check it first.
        /// </summary>
        public static JalveLinUIManager instance;

        public Button TakeButton => _takeButton;
        public Button BetOkButton => _betOkButton;
        public Button CancelBetButton => _cancelBetButton;
        public Button PreviousBidButton => _previousBidButton;
        public long PendingWinningCoins => _currentPendingWinningCoins;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            // _exitButton is used without a null check, so it must be assigned in the Inspector.
            _exitButton.onClick.AddListener(OnExitClicked);
            
            // The previous-bid and Take buttons start hidden until later state updates show them.
            if (_previousBidButton != null)
            {
                _previousBidButton.gameObject.SetActive(false);
            }

            if (_takeButton != null)
            {
                _takeButton.gameObject.SetActive(false);
            }
            
            if (_lastWinRounds != null)
            {
                // The winner slots start blank until UpdateLastWinRounds fills them.
                foreach (var txt in _lastWinRounds)
                {
                    if (txt != null)
                    {
                        txt.text = "";
                    }
                }
            }
        }

        public void OnExitClicked()
        {
            SoundManager.instance.PlayClick();
            // The popup is parented to the exit button's nearest Canvas, or to this object when
            // there is none. It is then moved to last sibling so it draws above the canvas's other
            // children.
            var parentCanvas = transform;
            if (_exitButton != null)
            {
                var canvas = _exitButton.GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    parentCanvas = canvas.transform;
                }
            }

            QuitPopup popup = Instantiate(GS.instance.QuitPopupPrefab, parentCanvas);
            popup.IsExit = true;
            popup.transform.SetAsLastSibling();
        }

        public void UpdateTotalCoins(long coins)
        {
            // Only the server figure is stored here; the value on screen is derived in
            // RefreshDisplayedCoins.
            _serverTotalCoins = coins;
            RefreshDisplayedCoins();
        }

        public void RefreshDisplayedCoins()
        {
            long currentBetTotal = 0;
            if (JalveLinBetManager.instance != null)
            {
                currentBetTotal = JalveLinBetManager.instance.GetTotalBetAmount();
            }

            // Display balance AFTER deducting the current, un-submitted total bet
            _currentTotalCoins = _serverTotalCoins - currentBetTotal;

            if (_scoreValueText != null)
            {
                _scoreValueText.text = _currentTotalCoins.ToString();
            }
        }

        public void UpdateWinningCoins(long coins)
        {
            _currentPendingWinningCoins = coins;
            if (_winningCoinsText != null)
            {
                // The label is abbreviated through FormatNumber, while the stored value stays
                // exact.
                _winningCoinsText.text = FormatNumber(coins);
            }
            RefreshTakeButtonState();
        }

        private bool _isClaimInProgress = false;

        public bool IsClaimInProgress => _isClaimInProgress;

        /// <summary>
        /// Marks whether a win claim is running and refreshes the Take button.
        /// </summary>
        public void SetClaimInProgress(bool inProgress)
        {
            _isClaimInProgress = inProgress;
            RefreshTakeButtonState();
        }

        /// <summary>
        /// This manager reports that layout never hides its Take button.
        /// </summary>
        public bool IsHiddenByLayout => false;

        /// <summary>
        /// Apply the shared Take-button rule from <see cref="TakeButtonRule"/> using this
        /// manager's <see cref="ITakeButtonState"/>.
        /// </summary>
        public void RefreshTakeButtonState()
        {
            if (_takeButton == null) return;

            var decision = TakeButtonRule.Evaluate(this);
            _takeButton.gameObject.SetActive(decision.IsVisible);
            _takeButton.interactable = decision.IsInteractable;
        }

        /// <summary>
        /// Splits the seconds into an mm:ss label, for example 75 gives 01:15. Above 10 seconds the
        /// minimum-bet message shows, from 1 to 10 seconds the bet-over message shows, and at 0 or
        /// below the message is hidden. From 11 to 15 seconds the timer background blinks; any
        /// other value stops the blinking and restores the normal sprite.
        /// </summary>
        public void UpdateServerTimer(int serverTimeLeft)
        {
             int min = serverTimeLeft / 60;
             int sec = serverTimeLeft % 60;

             _timerValueText.text = $"{min:00}:{sec:00}";

             if (serverTimeLeft > 10)
             {
                 _bottomMessageText.gameObject.SetActive(true);
                 _bottomMessageText.text = "Your minimum bet is 1";
                 _bottomMessageText.color = Color.black;
             }
             else if (serverTimeLeft > 0 && serverTimeLeft <= 10)
             {
                 _bottomMessageText.gameObject.SetActive(true);
                 _bottomMessageText.text = "Bet Time is Over";
                 _bottomMessageText.color = Color.black;
             }
             else
             {
                _bottomMessageText.text = "";
                _bottomMessageText.gameObject.SetActive(false);
             }

             if (serverTimeLeft <= 15 && serverTimeLeft > 10)
             {
                 // The repeat is cancelled before being started on every tick, so each update
                 // restarts the blink instead of stacking another repeat.
                 CancelInvoke(nameof(ToggleTimerBackground));
                 InvokeRepeating(nameof(ToggleTimerBackground), 0f, _timerBlinkSpeed);
             }
             else
             {
                 CancelInvoke(nameof(ToggleTimerBackground));
                 if (_timerBackgroundImage != null && _timerNormalSprite != null)
                 {
                     _timerBackgroundImage.sprite = _timerNormalSprite;
                 }
             }
         }


        public void ShowLoading(bool show)
        {
            if (_loadingPage != null)
            {
                _loadingPage.SetActive(show);
            }
        }

        /// <summary>
        /// Leading zeros are skipped until the first nonzero entry. After that, only values inside
        /// WheelNumberMap's range are kept, in their original order. For example, {0, 0, 5, 99, 7}
        /// with 99 out of range yields 5 and 7.
        /// </summary>
        public void UpdateLastWinRounds(int[] winners)
        {
            List<int> displayWinners = new List<int>();
            if (winners != null)
            {
                bool foundNonZero = false;
                for (int i = 0; i < winners.Length; i++)
                {
                    if (foundNonZero || winners[i] != 0)
                    {
                        foundNonZero = true;
                        if (winners[i] >= WheelNumberMap.Min && winners[i] <= WheelNumberMap.Max)
                        {
                            displayWinners.Add(winners[i]);
                        }
                    }
                }
            }

            // Slots beyond the kept winners are blanked, and winners beyond the slot count are
            // dropped.
            for (int i = 0; i < _lastWinRounds.Count; i++)
            {
                if (_lastWinRounds[i] == null) continue;

                if (i < displayWinners.Count)
                {
                    _lastWinRounds[i].text = displayWinners[i].ToString();
                }
                else
                {
                    _lastWinRounds[i].text = "";
                }
            }
        }

        /// <summary>
        /// Values from 10,000 up become K, from a million M, and from a billion B, each with at
        /// most one decimal: 15,230 gives 15.2K and 2,000,000 gives 2M. Smaller and negative values
        /// print in full. The division is done in float, so very large values lose precision before
        /// rounding.
        /// </summary>
        public static string FormatNumber(long num)
        {
            if (num >= 1000000000) return (num / 1000000000f).ToString("0.#") + "B";
            if (num >= 1000000) return (num / 1000000f).ToString("0.#") + "M";
            if (num >= 10000) return (num / 1000f).ToString("0.#") + "K";
            return num.ToString();
        }

        /// <summary>
        /// Clears the static instance at subsystem registration, so a play session started with
        /// domain reload disabled doesn't keep a reference from the previous session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        /// <summary>
        /// Called repeatedly by InvokeRepeating, switching between the normal and warning sprites
        /// on each call.
        /// </summary>
        private void ToggleTimerBackground()
        {
            if (_timerBackgroundImage == null) return;

            _timerBackgroundImage.sprite = _isTimerBlinkOn ? _timerWarningSprite : _timerNormalSprite;
            _isTimerBlinkOn = !_isTimerBlinkOn;
        }
    }
}
