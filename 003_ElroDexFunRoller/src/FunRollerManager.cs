using System;
using System.Collections.Generic;
using System.Threading;
using ElroDex.Core;
using ElroDex.Interfaces;
using ElroDex.JalveLin;
using ElroDex.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ElroDex.FunRoller
{
    /// <summary>
    /// Central coordinator for the FunRoller screen: joins the table, the REST manager and the
    /// socket manager, and shows the round (timer, balance, winnings, last winners, wheel). It
    /// also provides the state the shared Take-button rule reads.
    /// </summary>
    public class FunRollerManager : MonoBehaviour, ITakeButtonState
    {
        [Header("Managers (Auto-detected if null)")]
        [SerializeField] private FunRollerTableManager _tableManager;
        [SerializeField] private FunRollerApiManager _apiManager;

        [Header("Top Bar UI")]
        [SerializeField] private TMP_Text _timerValueText;
        [SerializeField] private TMP_Text _scoreValueText;
        [SerializeField] private TMP_Text _winningCoinsText;

        [Header("Last Win Rounds")]
        [SerializeField] private List<TMP_Text> _lastWinRounds = new List<TMP_Text>();

        [Header("Action Buttons")]
        [SerializeField] private Button _takeButton;
        [SerializeField] private Button _exitButton;

        [Header("Overlays")]
        [SerializeField] private GameObject _loadingPage;

        [Header("Wheel")]
        [SerializeField] private List<FunRollerDiamondPixelSpin> _wheelSpinEffects = new List<FunRollerDiamondPixelSpin>();
        [SerializeField] private GameObject _wheelZoomView;
        [SerializeField] private TMP_Text _wheelResultText;

        public static FunRollerManager instance;

        private long _serverTotalCoins;
        private long _currentTotalCoins;
        private long _currentPendingWinningCoins;
        private bool _isClaimInProgress;
        private bool _isSubmittingBet;

        // Stake the server has already taken this round. The table's total also holds it, so only
        // the rest is still to come off the server balance.
        private int _submittedStake;
        private string _currentPhase = string.Empty;
        private bool _isRoundResultShown;
        private bool _isWheelSpinning;
        private string _deferredWinningNumber;
        private bool _isWheelZoomEnabled = true;
        private bool _isWheelShowing;
        private CancellationTokenSource _spinCts;

        public long PendingWinningCoins => _currentPendingWinningCoins;
        public bool IsClaimInProgress => _isClaimInProgress;

        /// <summary>
        /// This screen's layout never hides the Take button, so only TakeButtonRule decides it.
        /// </summary>
        public bool IsHiddenByLayout => false;

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            if (_tableManager == null)
                _tableManager = FindAnyObjectByType<FunRollerTableManager>();
            if (_apiManager == null)
                _apiManager = FindAnyObjectByType<FunRollerApiManager>();

            // Nobody else listens to these two table events: submissions go to the REST manager
            // and every total change redraws the balance.
            if (_tableManager != null)
            {
                _tableManager.OnBetSubmissionRequested += OnBetSubmissionRequested;
                _tableManager.OnTotalBetChanged += OnTotalBetChanged;
            }

            if (_takeButton != null)
            {
                _takeButton.onClick.AddListener(OnTakeClicked);
                // Take starts hidden. Later balance refreshes decide whether it appears.
                _takeButton.gameObject.SetActive(false);
            }

            if (_exitButton != null)
                _exitButton.onClick.AddListener(OnExitClicked);

            UpdateLastWinners(null);

            GetProfileFromServer();
            if (_apiManager != null)
                _apiManager.CallWinningBalanceAPI();
        }

        private void OnDestroy()
        {
            if (_tableManager != null)
            {
                _tableManager.OnBetSubmissionRequested -= OnBetSubmissionRequested;
                _tableManager.OnTotalBetChanged -= OnTotalBetChanged;
            }

            CancelSpin();
        }

        /// <summary>
        /// Clears the static instance when play mode starts without a domain reload, so a destroyed
        /// object from the last session is not reused.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        // -----------------------------------------------------------------------
        // Timer and phases
        // -----------------------------------------------------------------------

        public void UpdateServerTimer(int timeLeft, string phase)
        {
            if (_timerValueText == null) return;

            // Example: 75 seconds shows as 01:15.
            int seconds = Mathf.Max(0, timeLeft);
            _timerValueText.text = $"{seconds / 60:00}:{seconds % 60:00}";
        }

        /// <summary>
        /// Betting is open only in the bidding phase. Bets still pending when autosubmit starts are
        /// sent once, on entering that phase, so a repeated autosubmit (after a reconnect) does not
        /// send them again.
        /// </summary>
        public void ApplyPhase(string phase, int duration)
        {
            string previousPhase = _currentPhase;
            _currentPhase = phase ?? string.Empty;

            if (_tableManager == null) return;

            _tableManager.SetBettingInteractable(IsPhase(_currentPhase, "bidding"));

            if (IsPhase(_currentPhase, "autosubmit") && !IsPhase(previousPhase, "autosubmit"))
                AutoSubmitPendingBets();
        }

        private void AutoSubmitPendingBets()
        {
            if (_tableManager == null || _apiManager == null || !_tableManager.HasBets) return;

            Debug.Log("[FunRollerManager] Autosubmit: sending pending table bets.");
            _apiManager.SubmitBetJson(_tableManager.GetCurrentBetJson(), true);
        }

        private static bool IsPhase(string phase, string name)
        {
            return string.Equals(phase, name, StringComparison.OrdinalIgnoreCase);
        }

        // -----------------------------------------------------------------------
        // Bet submission
        // -----------------------------------------------------------------------

        /// <summary>
        /// A repeat of the previous round arrives already confirmed by the table; it is sent like a
        /// manual submit.
        /// </summary>
        private void OnBetSubmissionRequested(string betJson, bool isPrevious)
        {
            if (_apiManager != null)
                _apiManager.SubmitBetJson(betJson);
        }

        private void OnTotalBetChanged(int totalBet)
        {
            RefreshDisplayedCoins();
        }

        /// <summary>
        /// Manual submits show the loading overlay until the server answers.
        /// </summary>
        public void SetSubmittingBet(bool submitting)
        {
            if (_isSubmittingBet == submitting) return;

            _isSubmittingBet = submitting;
            if (submitting)
                ShowLoading();
            else
                HideLoading();
        }

        /// <summary>
        /// The message is the REST reply body or the socket's plain text; the toast shows its
        /// "message" field when there is one.
        /// </summary>
        public void OnBetSubmitSucceeded(string message, bool isAutoSubmit = false)
        {
            SetSubmittingBet(false);

            if (_tableManager != null)
            {
                // The server has taken the stake still pending here: it comes off the server
                // balance now, and the profile refresh below brings the server's own figure.
                _serverTotalCoins -= GetPendingStake();
                _tableManager.ConfirmSubmittedBets();
                _submittedStake = _tableManager.GetTotalBetAmount();
                _tableManager.NotifyBetSubmitSuccess(ReadServerMessage(message));
            }

            RefreshDisplayedCoins();
            GetProfileFromServer();
        }

        /// <summary>
        /// An autosubmit failure (e.g. a locked round) is not shown; its bets are cleared with the
        /// table at the next round.
        /// </summary>
        public void OnBetSubmitFailed(string message, bool isAutoSubmit = false)
        {
            SetSubmittingBet(false);

            if (!isAutoSubmit && _tableManager != null)
                _tableManager.NotifyBetSubmitFailed(ReadServerMessage(message));
        }

        private static string ReadServerMessage(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (!text.TrimStart().StartsWith("{")) return text;

            // A JSON body without a message gives null, so the table shows its own default text.
            try
            {
                ServerMessage reply = JsonUtility.FromJson<ServerMessage>(text);
                if (!string.IsNullOrWhiteSpace(reply?.message)) return reply.message;
            }
            catch { /* fall back to the table's default text */ }
            return null;
        }

        [Serializable]
        private class ServerMessage
        {
            public string message;
        }

        // -----------------------------------------------------------------------
        // Round: spin, result, new round, last winners
        // -----------------------------------------------------------------------

        public void HandleSocketPlaySpin(string winningNumber, int duration)
        {
            CancelSpin();
            _spinCts = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            _ = SpinWheel(winningNumber, duration, _spinCts.Token);
        }

        /// <summary>
        /// Spins for the server's duration, then shows the winning number. The zoomed view stays up
        /// with the result until the next round.
        /// </summary>
        private async Awaitable SpinWheel(string winningNumber, int duration, CancellationToken token)
        {
            _isWheelShowing = true;
            ApplyWheelZoomView();
            if (_wheelResultText != null)
                _wheelResultText.text = string.Empty;

            _isWheelSpinning = true;
            SetWheelSpinning(true);
            if (SoundManager.instance != null)
                SoundManager.instance.PlaySpinner();

            try
            {
                if (duration > 0)
                    await Awaitable.WaitForSecondsAsync(duration, token);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            StopWheel();
            if (_wheelResultText != null)
                _wheelResultText.text = winningNumber;

            // A result that came in while the wheel was turning is shown now.
            if (_deferredWinningNumber != null)
            {
                string deferred = _deferredWinningNumber;
                _deferredWinningNumber = null;
                ShowRoundResult(deferred);
            }
        }

        private void CancelSpin()
        {
            CancellationTokenSource current = _spinCts;
            _spinCts = null;
            if (current == null) return;

            try { current.Cancel(); }
            catch (ObjectDisposedException) { }
            current.Dispose();
            StopWheel();
        }

        private void StopWheel()
        {
            _isWheelSpinning = false;
            SetWheelSpinning(false);
            if (SoundManager.instance != null)
                SoundManager.instance.StopSpinner();
        }

        private void SetWheelSpinning(bool spinning)
        {
            foreach (FunRollerDiamondPixelSpin effect in _wheelSpinEffects)
            {
                if (effect != null)
                    effect.SetSpinning(spinning);
            }
        }

        /// <summary>
        /// roundResult and roundCompleted both land here for one round; the sound and the
        /// previous-bet snapshot are taken once. The server may send the result as the spin
        /// starts, so while the wheel turns it waits for the spin's end.
        /// </summary>
        public void HandleRoundResult(string winningNumber, string winningColor)
        {
            if (string.IsNullOrWhiteSpace(winningNumber) || _isRoundResultShown) return;
            _isRoundResultShown = true;

            if (_isWheelSpinning)
            {
                _deferredWinningNumber = winningNumber;
                return;
            }

            ShowRoundResult(winningNumber);
        }

        private void ShowRoundResult(string winningNumber)
        {
            if (_wheelResultText != null)
                _wheelResultText.text = winningNumber;

            if (_tableManager == null) return;

            _tableManager.HighlightWinningNumber(winningNumber);
            bool isWin = _tableManager.BetCoversNumber(winningNumber);
            _tableManager.MarkRoundCompleteForPreviousBet();

            if (SoundManager.instance != null)
            {
                if (isWin)
                    SoundManager.instance.PlayRoundOverWithWin();
                else
                    SoundManager.instance.PlayRoundOverWithoutWin();
            }
        }

        public void HandleNewRound(FunRollerSocketManager.RoNewRoundData data)
        {
            CancelSpin();
            _isWheelShowing = false;
            ApplyWheelZoomView();
            if (_wheelResultText != null)
                _wheelResultText.text = string.Empty;
            _isRoundResultShown = false;
            _deferredWinningNumber = null;

            if (SoundManager.instance != null)
                SoundManager.instance.PlayNewRound();

            // Last round's bets were settled by the server, so the table starts empty.
            _submittedStake = 0;
            _currentPhase = "bidding";
            if (_tableManager != null)
            {
                _tableManager.ClearWinningNumberHighlight();
                _tableManager.ResetTableSilently();
                _tableManager.SetBettingInteractable(true);
            }

            RefreshDisplayedCoins();

            if (data == null) return;

            if (data.lastTenWinners != null)
                UpdateLastWinners(data.lastTenWinners);
            if (data.duration > 0)
                UpdateServerTimer(data.duration, data.phase);
        }

        /// <summary>
        /// The reply to a (re)connect: last winners, then the phase and timer the round is in.
        /// </summary>
        public void HandleLastTenWinners(FunRollerSocketManager.RoLastTenWinnersData payload)
        {
            if (payload == null) return;

            if (payload.lastTenWinners != null)
                UpdateLastWinners(payload.lastTenWinners);

            ApplyPhase(payload.currentPhase, payload.duration);
            UpdateServerTimer(payload.timeLeft, payload.currentPhase);
        }

        /// <summary>
        /// Slots beyond the number of winners are blanked; extra winners are not shown.
        /// </summary>
        private void UpdateLastWinners(string[] winners)
        {
            for (int i = 0; i < _lastWinRounds.Count; i++)
            {
                if (_lastWinRounds[i] == null) continue;

                _lastWinRounds[i].text = winners != null && i < winners.Length ? winners[i] : string.Empty;
            }
        }

        // -----------------------------------------------------------------------
        // Balance and Take
        // -----------------------------------------------------------------------

        public void GetProfileFromServer()
        {
            _ = GetProfileAsync();
        }

        /// <summary>
        /// Updates the total coin count from data.user.coins.
        /// </summary>
        private async Awaitable GetProfileAsync()
        {
            if (!GS.instance.IsInternetAvailable()) return;

            string token = GS.instance.LoginData != null ? GS.instance.LoginData.token : string.Empty;
            if (string.IsNullOrWhiteSpace(token)) return;

            string url = (GS.instance.URL ?? string.Empty).TrimEnd('/') + "/api/users/profile";
            using UnityWebRequest request = UnityWebRequest.Get(url);
            request.SetRequestHeader("Authorization", "Bearer " + token);

            await request.SendWebRequest();
            if (destroyCancellationToken.IsCancellationRequested) return;

            if (request.result == UnityWebRequest.Result.Success)
            {
                ProfileResponse rep = JsonUtility.FromJson<ProfileResponse>(request.downloadHandler.text);
                if (rep?.data?.user != null)
                    UpdateTotalCoins(rep.data.user.coins);
            }
            else
            {
                Debug.LogError($"[FunRollerManager] Profile failed: {request.error}");
                GS.instance.CheckSessionExpired(request);
            }
        }

        public void HandleBalanceUpdate(FunRollerSocketManager.RoBalanceUpdateData data)
        {
            if (data?.data == null) return;

            UpdateTotalCoins(data.data.coins);
            UpdateWinningCoins(data.data.pendingWinningCoins);
        }

        public void HandleWinningBalance(long coins, long pendingWinningCoins, long totalBalance)
        {
            UpdateTotalCoins(coins);
            UpdateWinningCoins(pendingWinningCoins);
        }

        private void UpdateTotalCoins(long coins)
        {
            // The server balance is stored as is. The shown value is always worked out again from
            // it.
            _serverTotalCoins = coins;
            RefreshDisplayedCoins();
        }

        /// <summary>
        /// Display balance AFTER deducting the stake on the table that the server has not taken
        /// yet.
        /// </summary>
        private void RefreshDisplayedCoins()
        {
            _currentTotalCoins = _serverTotalCoins - GetPendingStake();

            if (_scoreValueText != null)
                _scoreValueText.text = _currentTotalCoins.ToString();
        }

        private int GetPendingStake()
        {
            if (_tableManager == null) return 0;
            return Mathf.Max(0, _tableManager.GetTotalBetAmount() - _submittedStake);
        }

        private void UpdateWinningCoins(long coins)
        {
            _currentPendingWinningCoins = coins;
            if (_winningCoinsText != null)
                _winningCoinsText.text = JalveLinUIManager.FormatNumber(coins);
            RefreshTakeButtonState();
        }

        /// <summary>
        /// Marks whether a win claim is running and refreshes the Take button.
        /// </summary>
        public void SetClaimInProgress(bool inProgress)
        {
            _isClaimInProgress = inProgress;
            RefreshTakeButtonState();
        }

        private void RefreshTakeButtonState()
        {
            if (_takeButton == null) return;

            var decision = TakeButtonRule.Evaluate(this);
            _takeButton.gameObject.SetActive(decision.IsVisible);
            _takeButton.interactable = decision.IsInteractable;
        }

        private void OnTakeClicked()
        {
            if (_currentPendingWinningCoins <= 0 || _isClaimInProgress || _apiManager == null)
            {
                Debug.Log("[FunRollerManager] Take ignored - no pending winnings to claim.");
                return;
            }

            if (SoundManager.instance != null)
                SoundManager.instance.PlayTake();

            SetClaimInProgress(true);
            _apiManager.CallClaimWinnings();
        }

        // -----------------------------------------------------------------------
        // Loading, connection, wheel zoom, exit
        // -----------------------------------------------------------------------

        public void ShowLoading()
        {
            if (_loadingPage != null)
                _loadingPage.SetActive(true);
        }

        public void HideLoading()
        {
            if (_loadingPage != null)
                _loadingPage.SetActive(false);
        }

        /// <summary>
        /// The phase comes back with the lastTenWinners reply the socket manager requests on every
        /// connect.
        /// </summary>
        public void HandleSocketConnected()
        {
            Debug.Log("[FunRollerManager] Socket connected.");
        }

        /// <summary>
        /// No bets can reach the round while the socket is down.
        /// </summary>
        public void HandleSocketDisconnected()
        {
            if (_tableManager != null)
                _tableManager.SetBettingInteractable(false);
        }

        /// <summary>
        /// The zoomed wheel view shows during the spin and result only when enabled.
        /// </summary>
        public void SetWheelZoomEnabled(bool enabled)
        {
            _isWheelZoomEnabled = enabled;
            ApplyWheelZoomView();
        }

        private void ApplyWheelZoomView()
        {
            if (_wheelZoomView != null)
                _wheelZoomView.SetActive(_isWheelZoomEnabled && _isWheelShowing);
        }

        private void OnExitClicked()
        {
            if (SoundManager.instance != null)
                SoundManager.instance.PlayClick();

            var parentCanvas = transform;
            if (_exitButton != null)
            {
                // The quit popup goes under the exit button's canvas when one exists, so it
                // renders on the same canvas. Otherwise it uses this transform.
                var canvas = _exitButton.GetComponentInParent<Canvas>();
                if (canvas != null)
                    parentCanvas = canvas.transform;
            }

            QuitPopup popup = Instantiate(GS.instance.QuitPopupPrefab, parentCanvas);
            popup.IsExit = true;
            // Moved to the last sibling so it draws above the other children of that parent.
            popup.transform.SetAsLastSibling();
        }
    }
}
