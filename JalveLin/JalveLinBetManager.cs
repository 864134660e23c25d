/*
 * Stages wagers on a 0-9 number board and can refill it with the previous round's bet. A chip
 * amount, picked from a fixed list and saved in PlayerPrefs, is added to a slot on each button tap
 * or digit key, after a per-number cap check and a check against the balance held by
 * JalveLinUIManager. Each staged bet is stored in _betData under its UI slot index, and the same
 * total is written to that slot's Text, which SelectBetNum later parses back as the existing
 * amount, so the two must stay in step. Previous-bet requests are counted per round, and the count
 * is given back when a request fails. The balance is never deducted here: the UI manager is only
 * asked to refresh its display, and the winning slot blinks through InvokeRepeating.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ElroDex.Core;
using ElroDex.Interfaces;
using ElroDex.Managers;
using Serialization = UnityEngine.Serialization;

namespace ElroDex.JalveLin
{
    /// <summary>
    /// Awake writes this component into the static instance, so if more than one exists, the last
    /// one to wake wins; other classes reach the manager through that field.
    /// </summary>
    public class JalveLinBetManager : MonoBehaviour
    {
        [Header("Bet System States")]
        [SerializeField, Serialization.FormerlySerializedAs("isCanBet")] private bool _isCanBet = false;
        /// <summary>
        /// The chip added per tap; Start loads it from PlayerPrefs and checks it against
        /// _betAmounts.
        /// </summary>
        [SerializeField, Serialization.FormerlySerializedAs("currentBetAmount")] private int _currentBetAmount = 0;

        /// <summary>
        /// With domain reload turned off, statics survive between play sessions, so the stale
        /// instance is cleared before any scene loads.
        /// </summary>
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        /// <summary>
        /// Index-aligned with _betAmountButtons: button i selects _betAmounts[i], and the first
        /// entry is the default chip. Buttons beyond the array length are ignored on click and
        /// never shown as selected.
        /// </summary>
        [SerializeField, Serialization.FormerlySerializedAs("betAmounts")] int[] _betAmounts = { 1, 10, 50, 100, 500, 1000, 5000 };

        [Header("Bet Limits")]
        // Fallback only. If a Betting Config asset is assigned below, its value wins and
        // this field is ignored.
        [Tooltip("Fallback cap, used only when no Betting Config asset is assigned below.")]
        [SerializeField, Serialization.FormerlySerializedAs("maxBetPerNumber")] private int _maxBetPerNumber = 5000;

        // Shared config. Leave this empty and the inline _maxBetPerNumber
        // above is used; assign a BettingConfig asset to make its value the source of truth.
        [Tooltip("Optional shared config asset. When assigned it overrides the inline fallback above; when empty, behaviour is unchanged.")]
        [SerializeField] private BettingConfig bettingConfig;

        [Header("Bet Buttons (1, 10, 50...)")]
        [SerializeField, Serialization.FormerlySerializedAs("betAmountButtons")] private List<Button> _betAmountButtons = new();

        [Header("Bet Slot Buttons (0-9)")]
        [SerializeField, Serialization.FormerlySerializedAs("betValueButtons")] private List<Button> _betValueButtons = new();
        [SerializeField, Serialization.FormerlySerializedAs("betAmountText")] private List<Text> _betAmountText = new();

        [Header("Bet Data")]
        [SerializeField, Serialization.FormerlySerializedAs("betData")] private List<BetData> _betData = new();
        [SerializeField, Serialization.FormerlySerializedAs("submittedBetData")] private List<BetData> _submittedBetData = new();

        [SerializeField, Serialization.FormerlySerializedAs("SelectedBetAmountSprite")] private Sprite _selectedBetAmountSprite;
        [SerializeField, Serialization.FormerlySerializedAs("nonSelectedBetAmountSprite")] private Sprite _nonSelectedBetAmountSprite;
        [SerializeField, Serialization.FormerlySerializedAs("totalBetAmountText")] private Text _totalBetAmountText;

        /// <summary>
        /// -1 means no slot is blinking; ClearStagedBets leaves this slot's sprite alone so the
        /// blink is not broken.
        /// </summary>
        int winningBlinkIndex = -1;

        [Header("Previous Bet")]
        [SerializeField, HideInInspector, Serialization.FormerlySerializedAs("previousBetClickCount")] private int _previousBetClickCount = 0;
        [SerializeField, HideInInspector, Serialization.FormerlySerializedAs("isPreviousBetAvailable")] private bool _isPreviousBetAvailable = false;

        public static JalveLinBetManager instance;
        public bool IsCanBet { get => _isCanBet; set => _isCanBet = value; }

        // Single resolution point for the per-number cap. The config asset,
        // when present, is authoritative; otherwise the inline serialized fallback is used.
        public int MaxBetPerNumber => bettingConfig != null ? bettingConfig.MaxBetPerNumber : _maxBetPerNumber;
        public List<BetData> BetData => _betData;

        /// <summary>Read-only bet slot buttons (0-9).</summary>
        public IReadOnlyList<Button> BetValueButtons => _betValueButtons;

        public List<BetData> SubmittedBetData
        {
            get => _submittedBetData;
            set => _submittedBetData = value;
        }

        public bool IsPreviousBetAvailable { get => _isPreviousBetAvailable; set => _isPreviousBetAvailable = value; }

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            InitializeBetButtons();
        }

        private void OnEnable()
        {
            // Needs InputManager.Instance to exist at enable time; the matching unsubscribe in
            // OnDisable stops digit keys from reaching a disabled manager.
            InputManager.Instance.DigitPressed += OnDigitPressed;
        }

        private void OnDisable()
        {
            InputManager.Instance.DigitPressed -= OnDigitPressed;
        }

        /// <summary>
        /// i is a UI slot index. Example: chip 50, slot text "100", cap 5000: existingAmount 100,
        /// newTotalForNum 150, which goes to both the Text and the BetData entry, and the total
        /// text is then recomputed.
        /// </summary>
        public void SelectBetNum(int i)
        {
            // This runs before the _isCanBet gate, so any tap ends the winning blink even while
            // betting is closed.
            StopWinningButtonBlink();
            if (!_isCanBet) return;

            if (SoundManager.instance != null) SoundManager.instance.PlayBetClick();

            // Single source of truth for the balance: the server-confirmed figure.
            long totalCoins = 0;
            // With no UI manager the balance stays 0, so every positive chip is refused. The test
            // compares one chip amount with that balance.
            if (JalveLinUIManager.instance != null) totalCoins = JalveLinUIManager.instance.CurrentTotalCoins;

            if (_currentBetAmount > totalCoins)
            {
                EasyUI.Toast.Toast.Show("Insufficient Balance!", 1.5f);
                return;
            }

            // Only the Text list is bounds-checked here; _betValueButtons[i] is indexed further
            // down on the assumption that both lists have the same length.
            if (i >= _betAmountText.Count || _betAmountText[i] == null)
            {
                Debug.LogError($"[JalveLinBetManager] Missing reference for index {i}! Please make sure you have dragged all 10 'bet Amount [x]' Text components into the 'Bet Amount Text' list on the JalveLinBetManager in the Inspector.");
                return;
            }

            int existingAmount = 0;
            // Empty or non-numeric text leaves existingAmount at 0, since TryParse sets its out
            // value to 0 on failure.
            int.TryParse(_betAmountText[i].text, out existingAmount);
            int newTotalForNum = existingAmount + _currentBetAmount;

            // Per-number cap, from the pure rule
            if (!BetCapRule.CanPlace(existingAmount, _currentBetAmount, MaxBetPerNumber))
            {
                EasyUI.Toast.Toast.Show($"Maximum bet on one number is {MaxBetPerNumber}.", 1.5f);
                return;
            }

            _betAmountText[i].text = newTotalForNum.ToString();

            BetData data = _betData.Find(x => x.bidNumber == i);
            _betValueButtons[i].image.sprite = _selectedBetAmountSprite;
            if (data != null)
            {
                data.amount = newTotalForNum;
                Debug.Log($"Updated BetData for index: {i}");
            }
            else
            {
                _betData.Add(new BetData { bidNumber = i, amount = newTotalForNum });
                Debug.Log($"Added new BetData for index: {i}");
            }

            UpdateTotalBetText();

            // Balance is never deducted locally; the displayed figure is refreshed instead.
            if (JalveLinUIManager.instance != null)
            {
                JalveLinUIManager.instance.RefreshDisplayedCoins();
                // Bet OK becomes visible once anything is staged; placing the bet still needs that
                // button.
                JalveLinUIManager.instance.BetOkButton.gameObject.SetActive(true);
            }
            // After a manual stake with no request made this round, this disables the previous-bid
            // button.
            ApplyPreviousBetButtonState();
        }

        public void UpdateTotalBetText()
        {
            if (_totalBetAmountText != null)
            {
                _totalBetAmountText.text = GetTotalBetAmount().ToString();
            }
        }

        /// <summary>
        /// Sums the staged slots as int; an empty _betData gives 0.
        /// </summary>
        public int GetTotalBetAmount()
        {
            int total = 0;
            foreach(var bet in _betData)
            {
                total += bet.amount;
            }
            return total;
        }

        /// <summary>
        /// Switches the slot buttons together with Bet OK and Cancel; the chip buttons are left as
        /// they are.
        /// </summary>
        public void ManageBetButtons(bool interactable)
        {
            for (int i = 0; i < _betValueButtons.Count; i++)
            {
                _betValueButtons[i].interactable = interactable;
            }
            if (JalveLinUIManager.instance != null)
            {
                JalveLinUIManager.instance.BetOkButton.interactable = interactable;
                JalveLinUIManager.instance.CancelBetButton.interactable = interactable;
            }
        }

        /// <summary>
        /// Resets the staged bet and restores the displayed balance from the server
        /// value. Nothing to refund locally -- balance is never deducted
        /// client-side, so this is purely a display reset.
        /// </summary>
        public void ResetAllBetButtons()
        {
            // Clears the slot sprites, the texts, the total and _betData, but leaves the
            // previous-bet counter unchanged.
            ClearStagedBets();

            if (JalveLinUIManager.instance != null)
                JalveLinUIManager.instance.RefreshDisplayedCoins();

            ApplyPreviousBetButtonState();
        }

        /// <summary>
        /// The wheel result goes through the same map as digit keys. Any running blink is cancelled
        /// first so repeated calls don't stack, and toggling starts at once and repeats every 0.4
        /// s.
        /// </summary>
        public void StartWinningButtonBlink(int wheelResult)
        {
            winningBlinkIndex = WheelNumberMap.ToUiIndex(wheelResult);
            CancelInvoke(nameof(ToggleWinningButtonBlink));
            InvokeRepeating(nameof(ToggleWinningButtonBlink), 0f, 0.4f);
        }

        public void StopWinningButtonBlink()
        {
            // After the repeats are cancelled, the slot's sprite is settled by whether it holds a
            // staged bet, so a blink that ends on the wrong frame does not leave a misleading
            // sprite.
            CancelInvoke(nameof(ToggleWinningButtonBlink));
            if (winningBlinkIndex != -1 && winningBlinkIndex < _betValueButtons.Count)
            {
                if (_betData.Find(x => x.bidNumber == winningBlinkIndex) != null)
                {
                    _betValueButtons[winningBlinkIndex].image.sprite = _selectedBetAmountSprite;
                }
                else
                {
                    _betValueButtons[winningBlinkIndex].image.sprite = _nonSelectedBetAmountSprite;
                }
            }
            winningBlinkIndex = -1;
        }

        // ===================================================================================
        // PREVIOUS BET
        // The button only REQUESTS the recorded round. Nothing is deducted locally.
        // ===================================================================================

        /// <summary>Called with the snapshot at the start of every round.</summary>
        public void ResetPreviousBetForNewRound(bool available)
        {
            // Starting the count at zero means a hand-staged board will block the button until the
            // next round.
            _previousBetClickCount = 0;
            _isPreviousBetAvailable = available;
            ApplyPreviousBetButtonState();
        }

        /// <summary>
        /// Shows the previous-bid button only while a previous bet is available, and
        /// disables it when bets were staged by hand before any request this round.
        /// </summary>
        public void ApplyPreviousBetButtonState()
        {
            JalveLinUIManager ui = JalveLinUIManager.instance;
            if (ui == null || ui.PreviousBidButton == null) return;

            ui.PreviousBidButton.gameObject.SetActive(_isPreviousBetAvailable);
            // Example: no request yet and one slot staged gives stagedManually true, so the button
            // is shown but disabled; after one request the count is 1 and it stays interactable.
            bool stagedManually = _previousBetClickCount == 0 && _betData.Count > 0;
            ui.PreviousBidButton.interactable = _isPreviousBetAvailable && !stagedManually;
        }

        /// <summary>
        /// Called when the tap is accepted locally. Returns the attempt number.
        /// </summary>
        public int BeginPreviousBetRequest()
        {
            // Nothing here caps the number of attempts; the returned value is the count after the
            // increment, 1 for the first request of a round.
            _previousBetClickCount++;
            return _previousBetClickCount;
        }

        /// <summary>
        /// The request could not be completed, so it cost nothing: give the attempt back
        /// so the operator is not locked out for the round.
        /// </summary>
        public void RollbackPreviousBetClick()
        {
            // Floors at zero, so extra rollbacks cannot push the count negative and wrongly unlock
            // manual-stake detection.
            if (_previousBetClickCount > 0) _previousBetClickCount--;
            ApplyPreviousBetButtonState();
        }

        /// <summary>Gives the attempt back and marks the previous bet as unavailable.</summary>
        public void OnPreviousBetHistoryExhausted()
        {
            RollbackPreviousBetClick();
            // The rollback has already refreshed the button with the old flag; the second refresh
            // below hides it.
            _isPreviousBetAvailable = false;
            ApplyPreviousBetButtonState();
        }

        /// <summary>
        /// Stages the server-recorded previous bet: notation value -> wheel bid number,
        /// then UI slot.
        /// </summary>
        public void ApplyPreviousBet(List<PreviousBetEntry> bets)
        {
            // ui may be null; it is then read as zero balance and the UI refresh is skipped.
            JalveLinUIManager ui = JalveLinUIManager.instance;

            List<BetData> previousBets = new List<BetData>();
            // Summed as long, so many int amounts added together cannot overflow before the
            // balance test.
            long total = 0;
            bool clampedAny = false;

            if (bets != null)
            {
                foreach (PreviousBetEntry entry in bets)
                {
                    if (entry == null) continue;

                    // JALVELIN ONLY: only NUMBER wagers apply to this board.
                    if (!entry.IsNumberBet())
                    {
                        Debug.LogWarning($"[JalveLinBetManager] Ignoring unsupported previous bet type '{entry.betType}'.");
                        continue;
                    }

                    int number = entry.ResolveNumber();
                    int uiIndex = BetValueToUiIndex(number);
                    // Covers both an invalid mapping result and a slot past the end of the button
                    // list, so the later indexing of _betValueButtons stays in range.
                    if (uiIndex < 0 || uiIndex >= _betValueButtons.Count)
                    {
                        Debug.LogWarning($"[JalveLinBetManager] Previous bet value {number} is outside this game's 0-9 board. Skipped.");
                        continue;
                    }

                    int amount = entry.ResolveAmount();
                    // Zero and negative amounts are dropped without any message.
                    if (amount <= 0) continue;

                    // Entries that map to the same slot are merged: 200 and 300 on one number
                    // become a single 500 entry before the cap is applied.
                    BetData existing = previousBets.Find(x => x.bidNumber == uiIndex);
                    if (existing != null) existing.amount += amount;
                    else previousBets.Add(new BetData { bidNumber = uiIndex, amount = amount });
                }
            }

            // Every entry was null, of another type, off the board or non-positive; the board is
            // left untouched.
            if (previousBets.Count == 0)
            {
                EasyUI.Toast.Toast.Show("Previous bet could not be applied.", 1.5f);
                GameLog.Log("PrevBet REJECTED: no usable NUMBER entries in the response.");
                // A failed attempt: give the click back so the operator can retry
                // within the same round.
                RollbackPreviousBetClick();
                return;
            }

            // Client-side clamp to the per-number cap.
            foreach (BetData data in previousBets)
            {
                // When Clamp returns a different amount it replaces the stored one, and a single
                // toast covers all clamped slots after the loop.
                int capped = BetCapRule.Clamp(data.amount, MaxBetPerNumber);
                if (capped != data.amount)
                {
                    Debug.LogWarning($"[JalveLinBetManager] Previous bet on index {data.bidNumber} was {data.amount}, clamped to {capped}.");
                    data.amount = capped;
                    clampedAny = true;
                }
                total += data.amount;
            }
            if (clampedAny)
            {
                EasyUI.Toast.Toast.Show($"Previous bet reduced to the {MaxBetPerNumber} per-number limit.", 2f);
            }

            // Reject when the server-confirmed balance cannot cover the total.
            long serverTotal = ui != null ? ui.ServerTotalCoins : 0;
            if (total > serverTotal)
            {
                EasyUI.Toast.Toast.Show("Insufficient Balance for Previous Bid!", 1.5f);
                GameLog.Log($"PrevBet REJECTED: needs {total} but server balance is {serverTotal}.");
                // A failed attempt costs nothing -- give it back so the player can retry.
                RollbackPreviousBetClick();
                return;
            }

            // Start from a clean staged state, then show the previous bet.
            ClearStagedBets();

            foreach (BetData data in previousBets)
            {
                // Entries already hold UI slot indices.
                _betData.Add(data);
                _betValueButtons[data.bidNumber].image.sprite = _selectedBetAmountSprite;
                if (data.bidNumber < _betAmountText.Count && _betAmountText[data.bidNumber] != null)
                    _betAmountText[data.bidNumber].text = data.amount.ToString();
            }

            UpdateTotalBetText();

            if (ui != null)
            {
                ui.RefreshDisplayedCoins();
                ui.BetOkButton.gameObject.SetActive(true);
                // Fill != placed: Bet OK must still be pressed.
                ui.BetOkButton.interactable = true;
            }

            // The count is now at least 1, so the button stays enabled while a previous bet is
            // available.
            ApplyPreviousBetButtonState();
            GameLog.Log($"PrevBet APPLIED #{_previousBetClickCount}: {previousBets.Count} number(s), total {total}");
        }

        int BetValueToUiIndex(int betValue)
        {
            return WheelNumberMap.ToUiIndex(betValue);
        }

        private void OnDigitPressed(int digit)
        {
            // Digits only select a bet while betting is open.
            if (!_isCanBet)
            {
                return;
            }
            // Keys outside the wheel range, or ones that map to Invalid, are ignored; a valid one
            // follows the same path as a tap on the slot.
            if (digit < WheelNumberMap.Min || digit > WheelNumberMap.Max)
            {
                return;
            }
            int uiIndex = WheelNumberMap.ToUiIndex(digit);
            if (uiIndex == WheelNumberMap.Invalid)
            {
                return;
            }
            SelectBetNum(uiIndex);
        }

        private void InitializeBetButtons()
        {
            // A saved chip that is no longer in _betAmounts, for example after the list was
            // edited, falls back to the first entry.
            _currentBetAmount = PlayerPrefs.GetInt(PrefsKeys.JalveLinChipAmount, _betAmounts[0]);

            bool found = false;
            for (int i = 0; i < _betAmounts.Length; i++)
            {
                if (_betAmounts[i] == _currentBetAmount)
                {
                    found = true;
                    break;
                }
            }
            if (!found && _betAmounts.Length > 0)
            {
                _currentBetAmount = _betAmounts[0];
            }

            for (int i = 0; i < _betAmountButtons.Count; i++)
            {
                // A per-iteration copy, so each listener keeps its own index instead of sharing
                // the loop variable's final value.
                int index = i;
                _betAmountButtons[i].onClick.AddListener(() => OnBetAmountClicked(index));
            }

            for (int i = 0; i < _betValueButtons.Count; i++)
            {
                int index = i;
                _betValueButtons[i].onClick.AddListener(() => SelectBetNum(index));
            }

            UpdateBetUI();
        }

        private void OnBetAmountClicked(int index)
        {
            if (index < 0 || index >= _betAmounts.Length) return;
            if (SoundManager.instance != null) SoundManager.instance.PlayClick();

            _currentBetAmount = _betAmounts[index];
            // Persisted at once, so the next Start restores this chip.
            PlayerPrefs.SetInt(PrefsKeys.JalveLinChipAmount, _currentBetAmount);

            UpdateBetUI();
        }

        /// <summary>
        /// The selected chip button is drawn at 1.2 scale and every other one at normal size; if no
        /// entry matches, all stay at normal size.
        /// </summary>
        private void UpdateBetUI()
        {
            for (int i = 0; i < _betAmountButtons.Count; i++)
            {
                if (i < _betAmounts.Length && _betAmounts[i] == _currentBetAmount)
                {
                    _betAmountButtons[i].transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                }
                else
                {
                    _betAmountButtons[i].transform.localScale = Vector3.one;
                }
            }
        }

        private void ClearStagedBets()
        {
            for (int i = 0; i < _betValueButtons.Count; i++)
            {
                // Skipping the blinking slot lets the blink continue across a reset;
                // StopWinningButtonBlink sets that sprite afterwards.
                if (i != winningBlinkIndex)
                    _betValueButtons[i].image.sprite = _nonSelectedBetAmountSprite;
                if (i < _betAmountText.Count && _betAmountText[i] != null)
                    _betAmountText[i].text = "0";
            }
            if (_totalBetAmountText != null)
                _totalBetAmountText.text = "0";
            _betData.Clear();
        }

        private void ToggleWinningButtonBlink()
        {
            if (winningBlinkIndex == -1 || winningBlinkIndex >= _betValueButtons.Count)
                return;

            // Any sprite other than the non-selected one, including one never assigned, turns into
            // the non-selected sprite on the next tick.
            if (_betValueButtons[winningBlinkIndex].image.sprite == _nonSelectedBetAmountSprite)
            {
                _betValueButtons[winningBlinkIndex].image.sprite = _selectedBetAmountSprite;
            }
            else
            {
                _betValueButtons[winningBlinkIndex].image.sprite = _nonSelectedBetAmountSprite;
            }
        }
    }
}
