using System;
using System.Collections.Generic;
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
        [Header("Managers")]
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
        private long _currentPendingWinningCoins;
        private bool _isClaimInProgress;

        // Stake the server has already taken this round. The table's total also holds it, so only
        // the rest is still to come off the server balance.
        private int _submittedStake;

        // The round's result (roundResult and roundCompleted both bring it); null until it comes.
        private string _roundResult;
        private bool _isWheelSpinning;
        private bool _isWheelShowing;
        private bool _isWheelZoomEnabled;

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
            // Nobody else listens to these two table events: submissions go to the REST manager
            // and every total change redraws the balance.
            _tableManager.OnBetSubmissionRequested += (betJson, isPrevious) => _apiManager.SubmitBetJson(betJson);
            _tableManager.OnTotalBetChanged += totalBet => RefreshDisplayedCoins();

            _takeButton.onClick.AddListener(OnTakeClicked);
            // Take starts hidden. Later balance refreshes decide whether it appears.
            _takeButton.gameObject.SetActive(false);
            _exitButton.onClick.AddListener(OnExitClicked);

            GetProfileFromServer();
            _apiManager.CallWinningBalanceAPI();
        }

        private void OnDestroy()
        {
            // The spinner loops on the persistent SoundManager, so leaving mid-spin stops it here.
            SoundManager.instance.StopSpinner();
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
            // Example: 75 seconds shows as 01:15.
            _timerValueText.text = $"{timeLeft / 60:00}:{timeLeft % 60:00}";
        }

        /// <summary>
        /// Betting is open only in the bidding phase; bets still pending when autosubmit starts
        /// are sent for the player.
        /// </summary>
        public void ApplyPhase(string phase, int duration)
        {
            _tableManager.SetBettingInteractable(phase == "bidding");

            if (phase == "autosubmit" && _tableManager.HasBets)
                _apiManager.SubmitBetJson(_tableManager.GetCurrentBetJson(), true);
        }

        // -----------------------------------------------------------------------
        // Bet submission
        // -----------------------------------------------------------------------

        /// <summary>
        /// Manual submits show the loading overlay until the server answers.
        /// </summary>
        public void SetSubmittingBet(bool submitting)
        {
            _loadingPage.SetActive(submitting);
        }

        public void OnBetSubmitSucceeded(string message, bool isAutoSubmit = false)
        {
            if (!isAutoSubmit)
                SetSubmittingBet(false);

            // The server has taken the stake still pending here: it comes off the server balance
            // now, and the profile refresh below brings the server's own figure.
            _serverTotalCoins -= GetPendingStake();
            _submittedStake = _tableManager.GetTotalBetAmount();
            _tableManager.ConfirmSubmittedBets();
            _tableManager.NotifyBetSubmitSuccess(ReadServerMessage(message));

            GetProfileFromServer();
        }

        /// <summary>
        /// An autosubmit failure (e.g. a locked round) is not shown; its bets are cleared with the
        /// table at the next round.
        /// </summary>
        public void OnBetSubmitFailed(string message, bool isAutoSubmit = false)
        {
            if (isAutoSubmit) return;

            SetSubmittingBet(false);
            _tableManager.NotifyBetSubmitFailed(ReadServerMessage(message));
        }

        /// <summary>
        /// The message is a REST reply body (JSON) or plain text. A body without a message gives
        /// null, so the table shows its own default text.
        /// </summary>
        private static string ReadServerMessage(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '{') return text;
            return JsonUtility.FromJson<ServerMessage>(text).message;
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
            _ = SpinWheel(winningNumber, duration);
        }

        /// <summary>
        /// Spins for the server's duration, then shows the winning number and a result that came in
        /// meanwhile. The zoomed view stays up with the result until the next round.
        /// </summary>
        private async Awaitable SpinWheel(string winningNumber, int duration)
        {
            _isWheelShowing = true;
            ApplyWheelZoomView();
            SetWheelSpinning(true);

            try
            {
                await Awaitable.WaitForSecondsAsync(duration, destroyCancellationToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }

            // A new round has stopped the wheel already.
            if (!_isWheelSpinning) return;

            SetWheelSpinning(false);
            _wheelResultText.text = winningNumber;
            if (_roundResult != null)
                ShowRoundResult();
        }

        private void SetWheelSpinning(bool spinning)
        {
            _isWheelSpinning = spinning;
            foreach (FunRollerDiamondPixelSpin effect in _wheelSpinEffects)
                effect.SetSpinning(spinning);

            if (spinning)
                SoundManager.instance.PlaySpinner();
            else
                SoundManager.instance.StopSpinner();
        }

        /// <summary>
        /// roundResult and roundCompleted both land here for one round; only the first counts.
        /// While the wheel turns, the result waits for the spin's end.
        /// </summary>
        public void HandleRoundResult(string winningNumber, string winningColor)
        {
            if (_roundResult != null) return;

            _roundResult = winningNumber;
            if (!_isWheelSpinning)
                ShowRoundResult();
        }

        private void ShowRoundResult()
        {
            _tableManager.HighlightWinningNumber(_roundResult);
            bool isWin = _tableManager.BetCoversNumber(_roundResult);
            _tableManager.MarkRoundCompleteForPreviousBet();

            if (isWin)
                SoundManager.instance.PlayRoundOverWithWin();
            else
                SoundManager.instance.PlayRoundOverWithoutWin();
        }

        public void HandleNewRound(FunRollerSocketManager.RoNewRoundData data)
        {
            SetWheelSpinning(false);
            _isWheelShowing = false;
            ApplyWheelZoomView();
            _wheelResultText.text = string.Empty;
            _roundResult = null;
            SoundManager.instance.PlayNewRound();

            // Last round's bets were settled by the server, so the table starts empty.
            _submittedStake = 0;
            _tableManager.ClearWinningNumberHighlight();
            _tableManager.ResetTableSilently();
            _tableManager.SetBettingInteractable(true);

            UpdateLastWinners(data.lastTenWinners);
        }

        /// <summary>
        /// The reply to a (re)connect: last winners, then the phase and timer the round is in.
        /// </summary>
        public void HandleLastTenWinners(FunRollerSocketManager.RoLastTenWinnersData payload)
        {
            UpdateLastWinners(payload.lastTenWinners);
            ApplyPhase(payload.currentPhase, payload.duration);
            UpdateServerTimer(payload.timeLeft, payload.currentPhase);
        }

        /// <summary>
        /// A missing list leaves the slots as they are. Slots beyond the number of winners are
        /// blanked; extra winners are not shown.
        /// </summary>
        private void UpdateLastWinners(string[] winners)
        {
            if (winners == null) return;

            for (int i = 0; i < _lastWinRounds.Count; i++)
                _lastWinRounds[i].text = i < winners.Length ? winners[i] : string.Empty;
        }

        // -----------------------------------------------------------------------
        // Balance and Take
        // -----------------------------------------------------------------------

        public void GetProfileFromServer()
        {
            _ = GetProfileAPI(GS.instance.LoginData.token);
        }

        /// <summary>
        /// Updates the total coin count from data.user.coins.
        /// </summary>
        private async Awaitable GetProfileAPI(string token)
        {
            using UnityWebRequest request = UnityWebRequest.Get(GS.instance.URL + "api/users/profile");
            request.SetRequestHeader("Authorization", "Bearer " + token);

            await request.SendWebRequest();
            if (destroyCancellationToken.IsCancellationRequested) return;

            if (request.result == UnityWebRequest.Result.Success)
            {
                UpdateTotalCoins(JsonUtility.FromJson<ProfileResponse>(request.downloadHandler.text).data.user.coins);
            }
            else
            {
                Debug.LogError($"[FunRollerManager] Profile failed: {request.error}");
                GS.instance.CheckSessionExpired(request);
            }
        }

        public void HandleBalanceUpdate(FunRollerSocketManager.RoBalanceUpdateData data)
        {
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
            _scoreValueText.text = (_serverTotalCoins - GetPendingStake()).ToString();
        }

        private int GetPendingStake()
        {
            return _tableManager.GetTotalBetAmount() - _submittedStake;
        }

        private void UpdateWinningCoins(long coins)
        {
            _currentPendingWinningCoins = coins;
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
            var decision = TakeButtonRule.Evaluate(this);
            _takeButton.gameObject.SetActive(decision.IsVisible);
            _takeButton.interactable = decision.IsInteractable;
        }

        private void OnTakeClicked()
        {
            SoundManager.instance.PlayTake();
            // The claim returns at its internet or token check without clearing the flag, so the
            // flag is set only when the claim will be sent.
            SetClaimInProgress(GS.instance.IsInternetAvailable() && !string.IsNullOrWhiteSpace(GS.instance.LoginData?.token));
            _apiManager.CallClaimWinnings();
        }

        // -----------------------------------------------------------------------
        // Loading, connection, wheel zoom, exit
        // -----------------------------------------------------------------------

        public void ShowLoading()
        {
            _loadingPage.SetActive(true);
        }

        public void HideLoading()
        {
            _loadingPage.SetActive(false);
        }

        /// <summary>
        /// Nothing to do here: the socket manager shows and hides the loading overlay, and the
        /// phase comes back with the lastTenWinners reply it requests on every connect.
        /// </summary>
        public void HandleSocketConnected()
        {
        }

        public void HandleSocketDisconnected()
        {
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
            _wheelZoomView.SetActive(_isWheelZoomEnabled && _isWheelShowing);
        }

        /// <summary>
        /// The quit popup opens on this screen's canvas; its exit flag takes the player back to
        /// the dashboard.
        /// </summary>
        private void OnExitClicked()
        {
            SoundManager.instance.PlayClick();
            QuitPopup popup = Instantiate(GS.instance.QuitPopupPrefab, transform);
            popup.IsExit = true;
        }
    }
}
