/*
 * Runs a roulette betting table built from Unity UI. It finds the table's number cells,
 * outside-bet buttons, chips and action buttons in the scene hierarchy and turns each spot into a
 * bet definition keyed by bet type and sorted numbers. It also generates hotspots on the lines
 * between cells for split, corner, street, six-line and five-number bets. Clicks feed PlaceBet,
 * which checks the per-spot cap, adds to the pending bets and an undo stack, redraws markers and
 * highlights, and rebuilds a JSON payload that can also be written to a file. Bet Ok raises a
 * submission event with that payload, but pending bets stay pending until ConfirmSubmittedBets
 * folds them into the confirmed set and snapshots them for the repeat button. Initialize must run
 * first, and number cells must be registered before hotspots, because all hotspot geometry is
 * measured from those cells.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;
using ElroDex.Core;
using ElroDex.Interfaces;
using ElroDex.Managers;

namespace ElroDex.FunRoller
{
    /// <summary>
    /// One component holds all of the table's state. The definition, view and chip lookups are
    /// filled during Initialize. The three bet dictionaries (pending, confirmed, previous round)
    /// change with every player action and round call, and every visual refresh is rebuilt from
    /// them.
    /// </summary>
    public class FunRollerTableManager : MonoBehaviour
    {
        [Header("Scene References (Auto-detected if null)")]
        [Tooltip("Root transform of the betting table (optional, will auto-find 'Table')")]
        [SerializeField, FormerlySerializedAs("tableRoot")] private Transform _tableRoot;
        [Tooltip("Transform containing number buttons 0-36 (optional, will auto-find 'Number')")]
        [SerializeField, FormerlySerializedAs("numberRoot")] private Transform _numberRoot;
        [Tooltip("Transform containing outside bet buttons (optional, will auto-find 'Bottom')")]
        [SerializeField, FormerlySerializedAs("bottomRoot")] private Transform _bottomRoot;
        [Tooltip("Transform containing dozen buttons (optional, will auto-find 'DozenRow')")]
        [SerializeField, FormerlySerializedAs("dozenRoot")] private Transform _dozenRoot;
        [Tooltip("Transform containing 0/00 buttons (optional, will auto-find 'zeroColumn')")]
        [SerializeField, FormerlySerializedAs("zeroColumnRoot")] private Transform _zeroColumnRoot;
        [Tooltip("Transform containing chip buttons (optional, will auto-find 'Coin')")]
        [SerializeField, FormerlySerializedAs("chipRoot")] private Transform _chipRoot;
        [Tooltip("Root for generated hotspots (auto-created if not assigned)")]
        [SerializeField, FormerlySerializedAs("hotspotRoot")] private Transform _hotspotRoot;
        [Tooltip("Root for generated bet markers (auto-created if not assigned)")]
        [SerializeField, FormerlySerializedAs("betMarkerRoot")] private Transform _betMarkerRoot;

        [Header("Button References (Auto-detected if null)")]
        [Tooltip("Bet Ok button (optional, will auto-find)")]
        [SerializeField, FormerlySerializedAs("betOkButton")] private Button _betOkButton;
        [Tooltip("Cancel All button (optional, will auto-find)")]
        [SerializeField, FormerlySerializedAs("cancelBetButton")] private Button _cancelBetButton;
        [Tooltip("Cancel Last button (optional, will auto-find)")]
        [SerializeField, FormerlySerializedAs("cancelSpecificBetButton")] private Button _cancelSpecificBetButton;
        [Tooltip("Previous button (optional, will auto-find)")]
        [SerializeField, FormerlySerializedAs("previousBetButton")] private Button _previousBetButton;
        [Tooltip("Total bet text (optional, will auto-find)")]
        [SerializeField, FormerlySerializedAs("totalBetText")] private TMP_Text _totalBetText;
        /// <summary>
        /// When empty, the SoundManager's generic click is played instead. When no SoundManager
        /// instance exists, no sound plays.
        /// </summary>
        [SerializeField] private AudioClip betClickSound;
        /// <summary>
        /// Same fallback as the bet click, used for the repeat-previous-bet button.
        /// </summary>
        [SerializeField] private AudioClip previousBetClickSound;
        /// <summary>
        /// Gates only LogDebug messages. The chip, JSON and winner logs are written with Debug.Log
        /// regardless of this flag.
        /// </summary>
        [SerializeField] private bool showDebugLogs;

        [Header("Visuals")]
        [SerializeField] private Color32 selectedColor = new Color32(0, 255, 15, 255);
        /// <summary>
        /// Hotspots are created with this RGB at alpha 0, so they stay invisible until a bet on
        /// them repaints the hotspot with this full colour.
        /// </summary>
        [SerializeField] private Color32 selectedHotspotColor = new Color32(0, 255, 15, 96);
        /// <summary>
        /// Used only while the previous-bet review is showing. It is painted over the normal bet
        /// colours for every bet in the previous-round snapshot.
        /// </summary>
        [SerializeField] private Color32 previousBetHighlightColor = new Color32(0, 255, 15, 255);
        [SerializeField] private Color32 previousBetHotspotHighlightColor = new Color32(0, 255, 15, 128);
        /// <summary>
        /// Marker fill colour, reapplied on every refresh. The text colour below is set once when a
        /// marker is created.
        /// </summary>
        [SerializeField] private Color32 betMarkerColor = new Color32(255, 221, 0, 255);
        [SerializeField] private Color32 betMarkerTextColor = new Color32(32, 24, 0, 255);
        /// <summary>
        /// The winner cell alternates between this colour and the alt colour, one step per blink
        /// interval.
        /// </summary>
        [SerializeField] private Color32 winnerNumberHighlightColor = new Color32(255, 230, 0, 255);
        [SerializeField] private Color32 winnerNumberHighlightAltColor = new Color32(0, 255, 15, 255);
        /// <summary>
        /// Seconds between blink steps. WinnerHighlightLoop raises anything below 0.05 to 0.05.
        /// </summary>
        [SerializeField] private float winnerHighlightBlinkSeconds = 0.35f;
        [SerializeField] private Vector3 selectedChipScale = new Vector3(0.1534307f, 0.2008321f, 0.677937f);
        /// <summary>
        /// Outline and frame colour for the selected chip. The frame is scaled by
        /// selectedChipFrameScale, so at 1.2 it shows a 10% rim on each side.
        /// </summary>
        [SerializeField] private Color32 selectedChipOutlineColor = new Color32(78, 255, 94, 255);
        [SerializeField] private Vector2 selectedChipOutlineDistance = new Vector2(5f, 5f);
        [SerializeField] private float selectedChipFrameScale = 1.2f;
        [SerializeField] private Color32 hoverColor = new Color32(255, 255, 0, 100);

        [Header("Settings")]
        [SerializeField] private int currentChipAmount = 1;
        /// <summary>
        /// When off, no split, corner, street, six-line or five-number hotspots are created, so
        /// only straight-number and outside buttons can be clicked.
        /// </summary>
        [SerializeField] private bool enableGeneratedHotspots = true;
        [SerializeField] private bool enableHoverPreview = true;
        /// <summary>
        /// When off, RefreshVisualState only updates markers and the total text and leaves every
        /// background colour untouched.
        /// </summary>
        [SerializeField] private bool useVisualSelection = true;
        [SerializeField] private float numberPairingWindowSeconds = 1.25f;
        [Tooltip("Optional shared config asset. When assigned it overrides the inline fallback above; when empty, behaviour is unchanged.")]
        [SerializeField] private BettingConfig bettingConfig;

        [Header("JSON Export")]
        [SerializeField] private string jsonFileName = "funroller-bets.json";
        /// <summary>
        /// Only PlaceBet asks for an unforced save, so this flag affects single placements.
        /// Cancels, confirms, resets and submissions always write the file.
        /// </summary>
        [SerializeField] private bool saveJsonOnBetChange = true;

        [Header("Debug")]
        [SerializeField, TextArea(4, 10)] private string lastGeneratedJson = string.Empty;
        [SerializeField] private string lastJsonPath = string.Empty;

        [Header("Bet Limits")]
        [Tooltip("Maximum total amount a player may stake on any one bet spot in a round - applies to every bet type (NUMBER, SPLIT, STREET, CORNER, DOZEN, COLUMN, RED/BLACK, ODD/EVEN, LOW/HIGH).")]
        [SerializeField]
        private int maxBetPerSpot = 5000;

        /// <summary>
        /// Receives GetTotalBetAmount, the pending plus confirmed stake, not the review total shown
        /// on screen.
        /// </summary>
        public event Action<int> OnTotalBetChanged;
        /// <summary>
        /// Raised only from the Bet Ok button, just before OnBetSubmissionRequested.
        /// </summary>
        public event Action OnBetPlaced;
        /// <summary>
        /// Raised after each accepted placement, once the visuals, JSON and sound are done.
        /// </summary>
        public event Action OnBetPlacedOnTable;
        /// <summary>
        /// Receives the JSON payload and a flag that is true when the submission repeats the
        /// previous round.
        /// </summary>
        public event Action<string, bool> OnBetSubmissionRequested;
        /// <summary>
        /// Raised only by CancelAllBets, and only when there were pending bets to clear.
        /// </summary>
        public event Action OnBetsCleared;

        /// <summary>
        /// Maps 00, 0 and 1–36 to their cell views. Every hotspot and marker rect is measured from
        /// these cells, so this map must be filled before hotspots are built.
        /// </summary>
        private readonly Dictionary<string, ButtonView> numberViewsByLabel = new Dictionary<string, ButtonView>();
        /// <summary>
        /// One definition per BuildKey key, for example NUMBER|7, DOZEN|2 or SPLIT|3,6. Clicks,
        /// pending bets and confirmed bets all refer to these shared instances.
        /// </summary>
        private readonly Dictionary<string, BetDefinition> betDefinitions = new Dictionary<string, BetDefinition>();
        /// <summary>
        /// Pending bets for this round. Only these go into the JSON payload and only these can be
        /// undone.
        /// </summary>
        private readonly Dictionary<string, ActiveBet> activeBets = new Dictionary<string, ActiveBet>();
        /// <summary>
        /// Bets already submitted and confirmed this round. They count toward the total and the
        /// per-spot cap but not toward the payload.
        /// </summary>
        private readonly Dictionary<string, ActiveBet> confirmedBets = new Dictionary<string, ActiveBet>();
        /// <summary>
        /// A cloned snapshot of the last confirmed round, keyed like betDefinitions. The repeat
        /// button and the review display read from it.
        /// </summary>
        private readonly Dictionary<string, ActiveBet> previousRoundBets = new Dictionary<string, ActiveBet>();
        /// <summary>
        /// The first chip found for each value wins. A saved chip amount missing from this map
        /// falls back to the smallest key.
        /// </summary>
        private readonly Dictionary<int, ButtonView> chipViewsByAmount = new Dictionary<int, ButtonView>();
        /// <summary>
        /// Cell and outside-button views whose background colour is reset at the start of each
        /// visual refresh.
        /// </summary>
        private readonly List<ButtonView> highlightableViews = new List<ButtonView>();
        private readonly List<HotspotView> hotspotViews = new List<HotspotView>();
        /// <summary>
        /// Pool of marker views reused by index. Markers are hidden rather than destroyed.
        /// </summary>
        private readonly List<BetMarkerView> betMarkerViews = new List<BetMarkerView>();
        /// <summary>
        /// Undo stack with one record per placement, in order. It is cleared whenever pending bets
        /// are cleared or confirmed.
        /// </summary>
        private readonly List<PlacementRecord> placementHistory = new List<PlacementRecord>();
        /// <summary>
        /// Every button bound through BindClick, chips included, so SetBettingInteractable can lock
        /// them together.
        /// </summary>
        private readonly List<Button> bettingButtons = new List<Button>();
        private readonly List<ButtonView> outsideBetViews = new List<ButtonView>();

        /// <summary>
        /// Applied to buttons as they are bound and read again by the previous-bet button refresh,
        /// so a later lock also covers the action buttons.
        /// </summary>
        private bool bettingInteractable = true;
        /// <summary>
        /// Incremented when a key first enters the pending set and never reset. Payload, marker and
        /// display order therefore follow first placement across rounds.
        /// </summary>
        private int nextSequence;
        private BetDefinition currentHoverDefinition;
        private PendingNumberSelection pendingNumberSelection;
        /// <summary>
        /// The marker sprite and its texture are built once on first use and shared by every
        /// marker.
        /// </summary>
        private Sprite cachedBetMarkerSprite;
        private Texture2D cachedBetMarkerTexture;
        private bool isInitialized;
        /// <summary>
        /// Owned by the current winner blink loop. It is replaced on each start and cancelled and
        /// disposed on stop or disable.
        /// </summary>
        private CancellationTokenSource _winnerHighlightCts;
        /// <summary>
        /// Empty means no winner is shown. The blink loop keeps running while this holds a label.
        /// </summary>
        private string highlightedWinningNumber = string.Empty;
        private Color winnerCurrentHighlightColor;
        /// <summary>
        /// Set by MarkRoundCompleteForPreviousBet when a snapshot exists.
        /// ClearPreviousBetReviewForUserAction clears it, and that method runs from every
        /// placement, chip selection, cancel and Bet Ok.
        /// </summary>
        private bool isPreviousBetPromptAvailable;
        private bool isShowingPreviousBetReview;
        private bool HasPreviousRoundBets => previousRoundBets.Count > 0;

        /// <summary>
        /// Rows run top to bottom as laid out on screen: row 0 holds 3, 6 … 36 and is COL_3, row 2
        /// holds 1, 4 … 34 and is COL_1. Each array column is one street of three numbers.
        /// </summary>
        private static readonly string[][] NumberGrid =
        {
            new[] { "3", "6", "9", "12", "15", "18", "21", "24", "27", "30", "33", "36" },
            new[] { "2", "5", "8", "11", "14", "17", "20", "23", "26", "29", "32", "35" },
            new[] { "1", "4", "7", "10", "13", "16", "19", "22", "25", "28", "31", "34" }
        };

        /// <summary>
        /// Eighteen numbers in each list. They serve as both the covered and the highlighted
        /// numbers of the COLOR bets.
        /// </summary>
        private static readonly string[] RedNumbers = { "1", "3", "5", "7", "9", "12", "14", "16", "18", "19", "21", "23", "25", "27", "30", "32", "34", "36" };
        private static readonly string[] BlackNumbers = { "2", "4", "6", "8", "10", "11", "13", "15", "17", "20", "22", "24", "26", "28", "29", "31", "33", "35" };

        /// <summary>
        /// Cumulative stake cap per bet spot this round, taken from the assigned betting config,
        /// else the inline value.
        /// </summary>
        public int MaxBetPerSpot
        {
            // Read on every placement, so a change to the config asset or the field applies from
            // the next chip.
            get
            {
                if (bettingConfig != null)
                {
                    return bettingConfig.MaxBetPerSpot;
                }
                return maxBetPerSpot;
            }
        }

        /// <summary>
        /// Counts only pending bets. Confirmed bets are not included, which is what
        /// HasAnyPlacedBets adds.
        /// </summary>
        public bool HasBets => activeBets.Count > 0;

        public bool HasAnyPlacedBets => activeBets.Count > 0 || confirmedBets.Count > 0;

        public int ActiveBetCount => activeBets.Count;

        #region Unity Lifecycle

        /// <summary>
        /// Initialize can also be called earlier from outside. Once it has succeeded, this call
        /// returns at once.
        /// </summary>
        private void Start()
        {
            Initialize();
        }

        private void OnValidate()
        {
        }

        /// <summary>
        /// Cancelling ends the blink loop, but the winning label stays set, so the next
        /// RefreshVisualState still paints the cell in its last colour.
        /// </summary>
        private void OnDisable()
        {
            CancelAndDispose(ref _winnerHighlightCts);
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Registration order matters: chips, then number cells (zero column before grid), then
        /// outside buttons, then hotspots that measure the cells.
        /// </summary>
        public void Initialize()
        {
            if (isInitialized)
            {
                LogDebug("Already initialized, skipping...");
                return;
            }

            LogDebug("Initializing FunRollerTableManager...");

            // On failure the component disables itself and isInitialized stays false, so a later
            // Initialize call searches again.
            if (!ResolveSceneReferences())
            {
                Debug.LogError("[FunRollerTableManager] Failed to resolve scene references. Please assign the required transforms in the Inspector or ensure your scene has the expected structure.");
                enabled = false;
                return;
            }

            RegisterChipButtons();
            RegisterNumberButtons();
            RegisterOutsideButtons();

            // Hotspot geometry comes from numberViewsByLabel, so this must follow
            // RegisterNumberButtons.
            if (enableGeneratedHotspots)
            {
                CreateInsideBetHotspots();
            }

            WireActionButtons();
            // No snapshot exists yet, so this leaves Bet Ok visible and the previous-bet button
            // hidden.
            RefreshPreviousBetActionButtons();

            // The current field value serves as the default when nothing has been saved.
            int savedChipAmount = PlayerPrefs.GetInt(PrefsKeys.FunRollerChipAmount, currentChipAmount);
            if (!chipViewsByAmount.ContainsKey(savedChipAmount))
            {
                // A saved chip that no longer exists falls back to the smallest registered chip,
                // or to 1 when no chips exist.
                savedChipAmount = chipViewsByAmount.Count > 0 ? chipViewsByAmount.Keys.OrderBy(v => v).First() : 1;
            }

            // SelectChip writes the amount back to PlayerPrefs, so a fallback chip replaces the
            // stale saved value.
            SelectChip(savedChipAmount);
            RefreshVisualState();
            // Writes the file with an empty bets list, so the file on disk never describes an
            // earlier session's bets.
            SyncJsonPreview(true, "Initialized");
            isInitialized = true;
            LogDebug("Initialization complete!");
        }

        /// <summary>
        /// Returns false only when neither number cells nor outside bets could be located. The
        /// inspector fields win over the name search in every case.
        /// </summary>
        private bool ResolveSceneReferences()
        {
            // Names are compared after upper-casing and collapsing whitespace, so "table" or
            // "TABLE" would also match.
            if (_tableRoot == null)
                _tableRoot = FindDescendant(transform, "Table");

            if (_tableRoot != null)
            {
                if (_numberRoot == null)
                    _numberRoot = FindDescendant(_tableRoot, "Number");
                if (_bottomRoot == null)
                    _bottomRoot = FindDescendant(_tableRoot, "Bottom");
                if (_dozenRoot == null)
                    _dozenRoot = FindDescendant(_tableRoot, "DozenRow");
                if (_zeroColumnRoot == null)
                    _zeroColumnRoot = FindDescendant(_tableRoot, "zeroColumn");
            }

            // Chips are searched below this component's own transform, not below the table.
            if (_chipRoot == null)
                _chipRoot = FindDescendant(transform, "Coin");

            // Looked up on every call and never stored. When it is missing, none of the action
            // buttons or the total text can be found automatically.
            Transform buttonsRoot = FindDescendant(transform, "Buttons");
            if (buttonsRoot != null)
            {
                if (_betOkButton == null)
                    _betOkButton = FindButtonOnOrBelow(buttonsRoot, "BetOk");
                if (_cancelBetButton == null)
                    _cancelBetButton = FindButtonOnOrBelow(buttonsRoot, "Cancel");
                if (_cancelSpecificBetButton == null)
                    _cancelSpecificBetButton = FindButtonOnOrBelow(buttonsRoot, "CancelSpecific");
                if (_previousBetButton == null)
                    _previousBetButton = FindPreviousBetButton(buttonsRoot);

                Transform totalBitRoot = FindDescendant(buttonsRoot, "TotalBit");
                // The first TMP_Text found below TotalBit, including inactive ones, is used.
                if (totalBitRoot != null && _totalBetText == null)
                    _totalBetText = totalBitRoot.GetComponentInChildren<TMP_Text>(true);
            }

            bool hasNumberGrid = _numberRoot != null || _zeroColumnRoot != null;
            bool hasOutsideBets = _bottomRoot != null;

            LogDebug(
                $"References resolved: Table={_tableRoot != null}, Numbers={hasNumberGrid}, " +
                $"Bottom={hasOutsideBets}, Dozen={_dozenRoot != null}, Zero={_zeroColumnRoot != null}, " +
                $"Chips={_chipRoot != null}");

            // Setup goes on as long as number cells or outside bets were found; chips and action
            // buttons are optional.
            return hasNumberGrid || hasOutsideBets;
        }

        /// <summary>
        /// Chips get an outline and a selection frame, both hidden until SelectChip turns on the
        /// one that matches the current amount.
        /// </summary>
        private void RegisterChipButtons()
        {
            if (_chipRoot == null)
                return;

            // GetComponentsInChildren walks the whole subtree including inactive objects and
            // returns the root itself first, which the loop skips.
            Transform[] allTransforms = _chipRoot.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < allTransforms.Length; i++)
            {
                Transform child = allTransforms[i];
                if (child == _chipRoot)
                    continue;

                // The chip value is taken from all digits in the object name together. The first
                // object found with a given value is kept.
                string digits = new string(child.name.Where(char.IsDigit).ToArray());
                // A name such as Chip_100 gives 100, but Chip5x10 gives 510, since every digit in
                // the name is used.
                if (string.IsNullOrEmpty(digits))
                    continue;

                // A digit run too long for an int fails to parse, and that object is skipped.
                if (!int.TryParse(digits, out int chipValue))
                    continue;
                if (chipViewsByAmount.ContainsKey(chipValue))
                    continue;

                // Without an Image there is nothing to outline or click, so the object is skipped.
                Image image = child.GetComponent<Image>();
                if (image == null)
                    continue;

                ButtonView view = new ButtonView
                {
                    root = child,
                    backgroundImage = image,
                    defaultColor = image.color,
                    defaultScale = child.localScale
                };

                // An existing Outline is reused and restyled. Otherwise one is added; either way
                // it starts disabled.
                Outline outline = child.GetComponent<Outline>();
                if (outline == null)
                    outline = child.gameObject.AddComponent<Outline>();
                outline.effectColor = selectedChipOutlineColor;
                outline.effectDistance = selectedChipOutlineDistance;
                outline.useGraphicAlpha = true;
                outline.enabled = false;
                view.selectionOutline = outline;

                Image selectionFrame = EnsureChipSelectionFrame(child, image);
                if (selectionFrame != null)
                {
                    selectionFrame.color = selectedChipOutlineColor;
                    selectionFrame.enabled = false;
                }
                view.selectionFrame = selectionFrame;

                chipViewsByAmount.Add(chipValue, view);
                // Runs after the frame is added, so the frame's Image is also in the set that
                // loses raycasting.
                ConfigureChipInteractionSurface(child, image);

                int capturedChipValue = chipValue;
                // BindClick also registers this chip as a betting button, so
                // SetBettingInteractable(false) locks chip selection too.
                BindClick(child, () =>
                {
                    Debug.Log($"[FunRollerTableManager] Coin click received => CoinName={child.name} | CoinAmount={capturedChipValue}");
                    SelectChip(capturedChipValue);
                });

                LogDebug($"Registered chip button: {chipValue}");
            }
        }

        #endregion

        #region Public Actions

        /// <summary>
        /// Clears only pending bets. Confirmed bets and the previous-round snapshot stay, and
        /// OnTotalBetChanged reports what remains.
        /// </summary>
        public void CancelAllBets()
        {
            ClearPreviousBetReviewForUserAction();
            // With nothing pending there is no file write, no event and no toast, but the review
            // state above has already been cleared.
            if (activeBets.Count == 0)
            {
                return;
            }

            activeBets.Clear();
            placementHistory.Clear();
            ClearPendingNumberSelection();
            RefreshVisualState();
            SyncJsonPreview(true, "All bets cancelled");
            OnBetsCleared?.Invoke();
            OnTotalBetChanged?.Invoke(GetTotalBetAmount());
            ShowToast("All bets cancelled", 1.5f);
        }

        /// <summary>
        /// Undoes one placement. For example, two 5 chips on RED give amount 10 and count 2, and
        /// one call leaves amount 5 and count 1.
        /// </summary>
        public void CancelLastBet()
        {
            ClearPreviousBetReviewForUserAction();
            if (placementHistory.Count == 0)
            {
                ShowToast("No bets to cancel", 1f);
                return;
            }

            // The record is removed before the stake is reduced, so repeated calls walk back
            // through placements newest first.
            PlacementRecord lastPlacement = placementHistory[placementHistory.Count - 1];
            placementHistory.RemoveAt(placementHistory.Count - 1);

            if (activeBets.TryGetValue(lastPlacement.key, out ActiveBet activeBet))
            {
                // Clamped to zero; the entry is removed once its amount or its placement count
                // runs out, so an empty bet never shows a marker or reaches the JSON.
                activeBet.amount = Mathf.Max(0, activeBet.amount - lastPlacement.amount);
                activeBet.placementCount = Mathf.Max(0, activeBet.placementCount - 1);

                if (activeBet.amount <= 0 || activeBet.placementCount <= 0)
                {
                    activeBets.Remove(lastPlacement.key);
                }
            }

            ClearPendingNumberSelection();
            RefreshVisualState();
            SyncJsonPreview(true, "Last bet cancelled");
            OnTotalBetChanged?.Invoke(GetTotalBetAmount());
            ShowToast("Last bet cancelled", 1f);
        }

        /// <summary>
        /// Returns without redrawing when neither the prompt nor the review is up, so calling it on
        /// every user action is cheap.
        /// </summary>
        public void ClearPreviousBetReviewForUserAction()
        {
            if (!isPreviousBetPromptAvailable && !isShowingPreviousBetReview)
            {
                return;
            }

            isPreviousBetPromptAvailable = false;
            isShowingPreviousBetReview = false;
            RefreshVisualState();
            RefreshPreviousBetActionButtons();
        }

        /// <summary>
        /// Must run while confirmedBets still holds the round. After ResetTableSilently has emptied
        /// it, the snapshot would be cleared and no prompt shown.
        /// </summary>
        public void MarkRoundCompleteForPreviousBet()
        {
            SavePreviousRoundBets(confirmedBets.Values);
            isShowingPreviousBetReview = false;
            isPreviousBetPromptAvailable = HasPreviousRoundBets;
            ClearPendingNumberSelection();
            RefreshVisualState();
            RefreshPreviousBetActionButtons();
        }

        #endregion

        #region Bet Actions

        /// <summary>
        /// Unknown keys are logged and ignored without changing any state. On success the stake is
        /// added under the definition key, and the payload is rebuilt without forcing a file write.
        /// </summary>
        public void PlaceBet(string definitionKey)
        {
            if (!betDefinitions.TryGetValue(definitionKey, out BetDefinition definition))
            {
                Debug.LogWarning($"[FunRollerTableManager] Unknown bet key: {definitionKey}");
                return;
            }

            ClearPreviousBetReviewForUserAction();

            // A chip amount of zero or below still places a stake of 1, so every placement moves
            // the total.
            int requestedChipAmount = Mathf.Max(1, currentChipAmount);

            // Per-spot cumulative cap: existing stake on this definition's key (active round +
            // any confirmed-but-not-yet-reset bets overlaying the same spot).
            int existingStake = GetStakedOnSpot(definitionKey);
            // A rejected placement leaves the bets, history, JSON and total untouched; only a
            // toast is shown.
            if (!BetCapRule.CanPlace(existingStake, requestedChipAmount, MaxBetPerSpot))
            {
                ShowToast($"Maximum bet on one spot is {MaxBetPerSpot}.", 1.5f);
                LogDebug($"Bet rejected on {definitionKey}: {existingStake} + {requestedChipAmount} exceeds {MaxBetPerSpot}");
                return;
            }

            // A key gets its sequence the first time it becomes pending, so later chips on the
            // same spot keep its place in the order.
            if (!activeBets.TryGetValue(definitionKey, out ActiveBet activeBet))
            {
                activeBet = new ActiveBet
                {
                    definition = definition,
                    amount = 0,
                    placementCount = 0,
                    sequence = nextSequence++
                };
                activeBets.Add(definitionKey, activeBet);
            }

            activeBet.amount += requestedChipAmount;
            activeBet.placementCount += 1;
            // One record per chip, so CancelLastBet removes exactly this chip's stake.
            placementHistory.Add(new PlacementRecord
            {
                key = definitionKey,
                amount = requestedChipAmount
            });

            // Visuals and JSON are updated before the events, so listeners see the new total and
            // payload.
            RefreshVisualState();
            SyncJsonPreview(false, $"Placed {definition.betType}");
            PlayBetClickSound();
            OnTotalBetChanged?.Invoke(GetTotalBetAmount());
            OnBetPlacedOnTable?.Invoke();
        }

        /// <summary>
        /// Any amount is accepted, even one with no chip view, in which case no chip is outlined.
        /// The value is persisted and becomes the stake for the next placement.
        /// </summary>
        public void SelectChip(int amount)
        {
            ClearPreviousBetReviewForUserAction();
            currentChipAmount = amount;
            PlayerPrefs.SetInt(PrefsKeys.FunRollerChipAmount, currentChipAmount);

            ClearPendingNumberSelection();

            // Every registered chip is visited, so exactly one chip, or none, ends up outlined.
            foreach (KeyValuePair<int, ButtonView> chipView in chipViewsByAmount)
            {
                if (chipView.Value.root == null)
                    continue;

                bool isOn = chipView.Key == currentChipAmount;

                if (chipView.Value.selectionOutline != null)
                {
                    chipView.Value.selectionOutline.effectColor = selectedChipOutlineColor;
                    chipView.Value.selectionOutline.effectDistance = selectedChipOutlineDistance;
                    chipView.Value.selectionOutline.enabled = isOn;
                }

                if (chipView.Value.selectionFrame != null)
                {
                    chipView.Value.selectionFrame.color = selectedChipOutlineColor;
                    chipView.Value.selectionFrame.enabled = isOn;
                    if (isOn)
                    {
                        // The shown frame is moved to a fixed (50, 50) offset and rescaled each
                        // time it is turned on.
                        chipView.Value.selectionFrame.rectTransform.anchoredPosition = new Vector2(50f, 50f);
                        chipView.Value.selectionFrame.rectTransform.localScale = Vector3.one * selectedChipFrameScale;
                    }
                }
            }

            LogDebug($"Selected chip: {amount}");
            LogSelectedChipDebug(amount);
            LogBetJsonDebug($"Selected chip amount={amount}");
        }

        /// <summary>
        /// Sums confirmed and pending stakes. For example, a confirmed RED of 10 plus a pending 5
        /// on 7 gives 15.
        /// </summary>
        public int GetTotalBetAmount()
        {
            int total = 0;
            foreach (ActiveBet bet in confirmedBets.Values)
                total += bet.amount;
            foreach (ActiveBet bet in activeBets.Values)
                total += bet.amount;
            return total;
        }

        /// <summary>
        /// Returns the payload cached by the last SyncJsonPreview; it is not rebuilt here.
        /// </summary>
        public string GetCurrentBetJson()
        {
            return lastGeneratedJson;
        }

        public string GetCurrentJsonPath()
        {
            return lastJsonPath;
        }

        /// <summary>
        /// Only shows a message. Moving the bets to confirmed is a separate ConfirmSubmittedBets
        /// call.
        /// </summary>
        public void NotifyBetSubmitSuccess(string message)
        {
            ShowToast(string.IsNullOrWhiteSpace(message) ? "Bets placed successfully" : message, 1.5f);
        }

        #endregion

        #region Hotspots

        /// <summary>
        /// Builds 110 hotspots: 33 horizontal splits, 24 vertical splits, 22 corners, 12 streets,
        /// 11 six-lines and 8 zero-area spots. Sizes scale with the size of cell 1.
        /// </summary>
        private void CreateInsideBetHotspots()
        {
            if (_tableRoot == null)
                return;

            // If cell 1 is missing, GetNumberRect returns a 40x40 rect, giving 40 × 0.24 = 9.6,
            // which the floor raises to 10.
            Rect firstRect = GetNumberRect("1");
            // The line band is 24% of the smaller side of cell 1, with a floor of 10. A 60x80 cell
            // gives 14.4, so corners are 17.28 wide and streets 18 high.
            float lineThickness = Mathf.Max(10f, Mathf.Min(firstRect.width, firstRect.height) * 0.24f);
            float cornerSize = lineThickness * 1.2f;
            float streetHeight = lineThickness * 1.25f;

            // Must come first, since every hotspot view is parented to this root.
            CreateOrResetHotspotRoot();
            CreateSplitHotspotsHorizontal(lineThickness);
            CreateSplitHotspotsVertical(lineThickness);
            CreateCornerHotspots(cornerSize);
            CreateStreetHotspots(streetHeight);
            CreateSixLineHotspots(lineThickness, streetHeight);
            CreateZeroSectionHotspots(lineThickness, streetHeight);

            LogDebug("Created inside bet hotspots");
        }

        /// <summary>
        /// Only shows a message. The pending bets stay pending, so the player can retry or cancel.
        /// </summary>
        public void NotifyBetSubmitFailed(string message)
        {
            ShowToast(string.IsNullOrWhiteSpace(message) ? "Failed to place bet." : message, 1.5f);
        }

        /// <summary>
        /// Same as CancelAllBets, so confirmed bets survive and the cancel toast is shown.
        /// </summary>
        public void ResetTable()
        {
            CancelAllBets();
        }

        /// <summary>
        /// Clears pending and confirmed bets, the undo stack and the winner highlight without a
        /// toast or OnBetsCleared. The previous-round snapshot and the review flags are left as
        /// they are.
        /// </summary>
        public void ResetTableSilently()
        {
            // Does nothing when there is nothing to clear, which avoids writing the JSON file and
            // raising a total-changed event every round.
            if (activeBets.Count == 0 && confirmedBets.Count == 0 && placementHistory.Count == 0 && string.IsNullOrEmpty(highlightedWinningNumber))
            {
                return;
            }

            activeBets.Clear();
            confirmedBets.Clear();
            placementHistory.Clear();
            StopWinningNumberHighlightLoop();
            ClearPendingNumberSelection();
            RefreshVisualState();
            SyncJsonPreview(true, "New round reset");
            OnTotalBetChanged?.Invoke(GetTotalBetAmount());
        }

        /// <summary>
        /// A blank label is ignored. Any other label restarts the blink loop from the primary
        /// colour, replacing a loop already running.
        /// </summary>
        public void HighlightWinningNumber(string winningNumber)
        {
            string normalized = NormalizeWinningNumberLabel(winningNumber);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                return;
            }

            highlightedWinningNumber = normalized;
            winnerCurrentHighlightColor = winnerNumberHighlightColor;
            Debug.Log("[FunRollerTableManager] Highlight winner number on table: " + highlightedWinningNumber);
            // Paints the winner immediately; the loop then alternates the colour after each
            // interval.
            RefreshVisualState();
            StartWinningNumberHighlightLoop();
        }

        /// <summary>
        /// Does nothing when no winner is set. Otherwise the blink stops and the cell returns to
        /// its bet or default colour.
        /// </summary>
        public void ClearWinningNumberHighlight()
        {
            if (string.IsNullOrEmpty(highlightedWinningNumber))
            {
                return;
            }

            StopWinningNumberHighlightLoop();
            RefreshVisualState();
        }

        /// <summary>
        /// Moves pending bets into the confirmed set, adding to any confirmed stake on the same
        /// key. Sequence keeps the smaller of the two, so a spot keeps its original marker order.
        /// </summary>
        public void ConfirmSubmittedBets()
        {
            if (activeBets.Count == 0)
            {
                Debug.Log("[FunRollerTableManager] ConfirmSubmittedBets skipped: no active pending bets.");
                return;
            }

            Debug.Log($"[FunRollerTableManager] ConfirmSubmittedBets pending => {BuildBetDebugSummary(activeBets.Values)}");

            // Pending bets with no definition are skipped and then dropped by the Clear below.
            foreach (ActiveBet pending in activeBets.Values)
            {
                if (pending == null || pending.definition == null)
                    continue;

                if (!confirmedBets.TryGetValue(pending.definition.key, out ActiveBet confirmed))
                {
                    confirmed = new ActiveBet
                    {
                        definition = pending.definition,
                        amount = 0,
                        placementCount = 0,
                        sequence = pending.sequence
                    };
                    confirmedBets.Add(pending.definition.key, confirmed);
                }

                confirmed.amount += pending.amount;
                confirmed.placementCount += pending.placementCount;
                confirmed.sequence = Mathf.Min(confirmed.sequence, pending.sequence);
            }

            // The undo stack is cleared too, so cancel-last can never reach a confirmed stake.
            activeBets.Clear();
            placementHistory.Clear();
            ClearPendingNumberSelection();
            // The previous-round snapshot is taken from confirmed bets right away, so the repeat
            // button works even if the round-complete call never arrives.
            SavePreviousRoundBets(confirmedBets.Values);
            isPreviousBetPromptAvailable = false;
            isShowingPreviousBetReview = false;
            RefreshVisualState();
            RefreshPreviousBetActionButtons();
            // The payload is built only from pending bets, so the file now holds an empty bets
            // list.
            SyncJsonPreview(true, "Submitted bets confirmed");
            OnTotalBetChanged?.Invoke(GetTotalBetAmount());
        }

        /// <summary>
        /// Works only for bets keyed by a single betValue, such as straight numbers and outside
        /// bets.
        /// </summary>
        public string[] GetCoveredNumbers(string betType, string betValue)
        {
            string key = BuildKey(betType, betValue, null);
            if (!betDefinitions.TryGetValue(key, out BetDefinition def))
                return null;
            return def.coveredNumbers;
        }

        /// <summary>
        /// Checks pending bets first and then confirmed bets, and stops at the first bet whose
        /// covered numbers include the winner. Only coverage is checked, not the amounts.
        /// </summary>
        public bool BetCoversNumber(string winningNumber)
        {
            if (string.IsNullOrWhiteSpace(winningNumber))
                return false;

            // Both sides go through the same lower-casing, and "doublezero" and "00" both map to
            // 00.
            string normalizedWinner = NormalizeNumberLabel(winningNumber.Trim());

            Debug.Log($"[FunRollerTableManager] BetCoversNumber check | winningNumber: {winningNumber} | normalized: {normalizedWinner} | activeBets: {activeBets.Count} | confirmedBets: {confirmedBets.Count}");

            // Check active bets
            foreach (ActiveBet activeBet in activeBets.Values)
            {
                if (activeBet?.definition?.coveredNumbers != null)
                {
                    foreach (string coveredNumber in activeBet.definition.coveredNumbers)
                    {
                        if (NormalizeNumberLabel(coveredNumber) == normalizedWinner)
                        {
                            Debug.Log($"[FunRollerTableManager] ✓ Bet covers winning number! BetType: {activeBet.definition.betType} | BetValue: {activeBet.definition.betValue} | Amount: {activeBet.amount}");
                            return true;
                        }
                    }
                }
            }

            // Check confirmed bets
            foreach (ActiveBet confirmedBet in confirmedBets.Values)
            {
                if (confirmedBet?.definition?.coveredNumbers != null)
                {
                    foreach (string coveredNumber in confirmedBet.definition.coveredNumbers)
                    {
                        if (NormalizeNumberLabel(coveredNumber) == normalizedWinner)
                        {
                            Debug.Log($"[FunRollerTableManager] ✓ Confirmed bet covers winning number! BetType: {confirmedBet.definition.betType} | BetValue: {confirmedBet.definition.betValue} | Amount: {confirmedBet.amount}");
                            return true;
                        }
                    }
                }
            }

            Debug.Log($"[FunRollerTableManager] ✗ No bets cover the winning number: {normalizedWinner}");
            return false;
        }

        /// <summary>
        /// Bet Ok follows the flag. Chips, cells, outside buttons and hotspots are all in
        /// bettingButtons and follow it too.
        /// </summary>
        public void SetBettingInteractable(bool interactable)
        {
            bettingInteractable = interactable;
            foreach (Button button in bettingButtons)
            {
                if (button != null)
                    button.interactable = interactable;
            }

            if (_betOkButton != null)
                _betOkButton.interactable = interactable;

            // Cancel buttons stay usable even when betting is locked, so pending bets can still be
            // withdrawn.
            if (_cancelBetButton != null)
                _cancelBetButton.interactable = true;

            if (_cancelSpecificBetButton != null)
                _cancelSpecificBetButton.interactable = true;

            // Re-evaluates Bet Ok against the previous-bet prompt, so while the prompt is up Bet
            // Ok stays locked even when betting is unlocked.
            RefreshPreviousBetActionButtons();
        }

        /// <summary>
        /// Visits every Graphic below the chip, including inactive ones and the selection frame.
        /// </summary>
        private static void ConfigureChipInteractionSurface(Transform chipTransform, Image rootImage)
        {
            if (chipTransform == null)
                return;

            Graphic[] graphics = chipTransform.GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                if (graphic == null)
                    continue;

                // Only the chip's root image takes raycasts, so child graphics cannot swallow taps
                // meant for the chip.
                graphic.raycastTarget = ReferenceEquals(graphic, rootImage);
            }
        }

        /// <summary>
        /// Zeros go first so the grid pass sees their labels as already registered.
        /// </summary>
        private void RegisterNumberButtons()
        {
            RegisterZeroNumbers();
            RegisterGridNumbers();
        }

        /// <summary>
        /// Returns null when either argument is null. Otherwise it reuses a direct child named
        /// SelectionFrame or builds one.
        /// </summary>
        private Image EnsureChipSelectionFrame(Transform chipRootTransform, Image sourceImage)
        {
            if (chipRootTransform == null || sourceImage == null)
                return null;

            Transform existingFrame = chipRootTransform.Find("SelectionFrame");
            Image frameImage = existingFrame != null ? existingFrame.GetComponent<Image>() : null;
            if (frameImage == null)
            {
                // Placed as the first sibling so it renders behind the chip image and shows only
                // as a rim around it.
                GameObject frameObject = new GameObject("SelectionFrame", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                RectTransform frameRect = frameObject.GetComponent<RectTransform>();
                frameRect.SetParent(chipRootTransform, false);
                frameRect.anchorMin = new Vector2(0.5f, 0.5f);
                frameRect.anchorMax = new Vector2(0.5f, 0.5f);
                frameRect.pivot = new Vector2(0.5f, 0.5f);
                frameRect.anchoredPosition = Vector2.zero;
                frameRect.sizeDelta = Vector2.zero;
                frameRect.localScale = Vector3.one * selectedChipFrameScale;
                frameRect.SetAsFirstSibling();

                frameImage = frameObject.GetComponent<Image>();
            }

            // Only a frame created here is fitted to the chip image; a frame already in the scene
            // keeps its layout.
            if (existingFrame == null)
            {
                RectTransform sourceRect = sourceImage.rectTransform;
                RectTransform frameRect = frameImage.rectTransform;
                frameRect.anchorMin = sourceRect.anchorMin;
                frameRect.anchorMax = sourceRect.anchorMax;
                frameRect.pivot = sourceRect.pivot;
                frameRect.anchoredPosition = Vector2.zero;
                frameRect.sizeDelta = sourceRect.sizeDelta;
                frameRect.localScale = Vector3.one * selectedChipFrameScale;
            }

            // The frame takes the chip's sprite, so the rim follows the chip's shape rather than a
            // rectangle.
            frameImage.sprite = sourceImage.sprite;
            frameImage.type = sourceImage.type;
            frameImage.preserveAspect = sourceImage.preserveAspect;
            frameImage.raycastTarget = false;

            return frameImage;
        }

        private void RegisterZeroNumbers()
        {
            if (_zeroColumnRoot == null)
                return;

            // Only direct children are checked, not deeper descendants.
            foreach (Transform child in _zeroColumnRoot)
            {
                // Only the 0 and 00 cells register here; the grid pass skips labels already
                // present, so a zero in both roots is registered once.
                if (!TryGetNumberLabel(child, out string label) || (label != "00" && label != "0"))
                    continue;

                Image image = child.GetComponent<Image>();
                if (image == null)
                    continue;

                ButtonView view = CreateView(child, image);
                numberViewsByLabel[label] = view;

                // The key is NUMBER|0 or NUMBER|00, and the covered list holds just the label.
                BetDefinition def = CreateDefinition("NUMBER", label, null, new[] { label }, view, null);
                BindClick(child, () => HandleNumberButtonClicked(def));
                LogDebug($"Registered zero number: {label}");
            }
        }

        private void RegisterGridNumbers()
        {
            if (_numberRoot == null)
                return;

            // Direct children only. The label comes from the first child text that reads as a
            // number, else from the object's name.
            foreach (Transform child in _numberRoot)
            {
                if (!TryGetNumberLabel(child, out string label))
                    continue;

                if (numberViewsByLabel.ContainsKey(label))
                    continue;

                Image image = child.GetComponent<Image>();
                if (image == null)
                    continue;

                ButtonView view = CreateView(child, image);
                numberViewsByLabel[label] = view;

                BetDefinition def = CreateDefinition("NUMBER", label, null, new[] { label }, view, null);
                BindClick(child, () => HandleNumberButtonClicked(def));
                LogDebug($"Registered number: {label}");
            }
        }

        private void RegisterOutsideButtons()
        {
            RegisterDozenButtons();
            RegisterBottomButtons();
        }

        private void RegisterDozenButtons()
        {
            if (_dozenRoot == null)
                return;

            // GetDisplayLabel joins all child texts, so "1st" and "12" in separate texts still
            // give "1ST 12".
            foreach (Transform child in _dozenRoot)
            {
                switch (GetDisplayLabel(child))
                {
                    case "1ST 12":
                        RegisterOutsideBet(child, "DOZEN", "1", RangeStrings(1, 12));
                        break;
                    case "2ND 12":
                        RegisterOutsideBet(child, "DOZEN", "2", RangeStrings(13, 24));
                        break;
                    case "3RD 12":
                        RegisterOutsideBet(child, "DOZEN", "3", RangeStrings(25, 36));
                        break;
                }
            }
        }

        private void RegisterBottomButtons()
        {
            if (_bottomRoot == null)
                return;

            List<Transform> columnButtons = new List<Transform>();

            // Each child is checked both by its own name and by its joined text for the column
            // label. The other bets match only the joined label.
            foreach (Transform child in _bottomRoot)
            {
                string directName = NormalizeLabel(child.name);
                string label = GetDisplayLabel(child);

                if (directName.Contains("2 TO 1") || label.Contains("2 TO 1"))
                {
                    columnButtons.Add(child);
                    continue;
                }

                switch (label)
                {
                    case "1 TO 18":
                        RegisterOutsideBet(child, "LOW_HIGH", "LOW", RangeStrings(1, 18));
                        break;
                    case "19 TO 36":
                        RegisterOutsideBet(child, "LOW_HIGH", "HIGH", RangeStrings(19, 36));
                        break;
                    case "EVEN":
                        // EVEN and ODD each cover 18 of 1–36, and 0 and 00 are in neither.
                        RegisterOutsideBet(child, "ODD_EVEN", "EVEN", RangeStrings(1, 36).Where(v => int.Parse(v) % 2 == 0));
                        break;
                    case "ODD":
                        RegisterOutsideBet(child, "ODD_EVEN", "ODD", RangeStrings(1, 36).Where(v => int.Parse(v) % 2 != 0));
                        break;
                    case "RED":
                        RegisterOutsideBet(child, "COLOR", "RED", RedNumbers);
                        break;
                    case "BLACK":
                        RegisterOutsideBet(child, "COLOR", "BLACK", BlackNumbers);
                        break;
                }
            }

            // Columns are handled after the loop, since they can only be told apart by comparing
            // all their positions.
            RegisterColumnButtons(columnButtons);
        }

        /// <summary>
        /// RemoveAllListeners drops only listeners added from code. Handlers set up in the
        /// Inspector as persistent listeners still fire alongside these.
        /// </summary>
        private void WireActionButtons()
        {
            if (_betOkButton != null)
            {
                _betOkButton.onClick.RemoveAllListeners();
                _betOkButton.onClick.AddListener(OnBetOkClicked);
            }

            if (_cancelBetButton != null)
            {
                _cancelBetButton.onClick.RemoveAllListeners();
                _cancelBetButton.onClick.AddListener(CancelAllBets);
            }

            if (_cancelSpecificBetButton != null)
            {
                _cancelSpecificBetButton.onClick.RemoveAllListeners();
                _cancelSpecificBetButton.onClick.AddListener(CancelLastBet);
            }

            if (_previousBetButton != null)
            {
                _previousBetButton.onClick.RemoveAllListeners();
                _previousBetButton.onClick.AddListener(OnPreviousButtonClicked);
            }
        }

        /// <summary>
        /// Extra column buttons beyond three are ignored. With two, they become COL_3 and COL_2,
        /// and COL_1 gets no button.
        /// </summary>
        private void RegisterColumnButtons(List<Transform> columnButtons)
        {
            if (columnButtons.Count == 0)
                return;

            // Column buttons are assigned by height on screen: the highest is the 3-6-9 row. This
            // relies on each button being a RectTransform.
            List<Transform> sortedTopToBottom = columnButtons
                .OrderByDescending(t => ((RectTransform)t).anchoredPosition.y)
                .ToList();

            if (sortedTopToBottom.Count > 0)
                RegisterOutsideBet(sortedTopToBottom[0], "COLUMN", "COL_3", NumberGrid[0]);
            if (sortedTopToBottom.Count > 1)
                RegisterOutsideBet(sortedTopToBottom[1], "COLUMN", "COL_2", NumberGrid[1]);
            if (sortedTopToBottom.Count > 2)
                RegisterOutsideBet(sortedTopToBottom[2], "COLUMN", "COL_1", NumberGrid[2]);
        }

        /// <summary>
        /// Children without an Image are skipped silently. The button's view is registered for
        /// colour resets and becomes the definition's origin.
        /// </summary>
        private void RegisterOutsideBet(Transform root, string betType, string betValue, IEnumerable<string> coveredNumbers)
        {
            Image image = root.GetComponent<Image>();
            if (image == null)
                return;

            ButtonView view = CreateView(root, image);
            outsideBetViews.Add(view);

            BetDefinition def = CreateDefinition(betType, betValue, null, coveredNumbers, view, null);
            BindClick(root, () => HandleOutsideBetClicked(def.key));
            LogDebug($"Registered outside bet: {betType}={betValue}");
        }

        /// <summary>
        /// Joins each pair of neighbours in a row, for example 3 and 6. That gives 11 pairs in each
        /// of 3 rows, 33 in all.
        /// </summary>
        private void CreateSplitHotspotsHorizontal(float lineThickness)
        {
            for (int row = 0; row < NumberGrid.Length; row++)
            {
                for (int column = 0; column < NumberGrid[row].Length - 1; column++)
                {
                    string left = NumberGrid[row][column];
                    string right = NumberGrid[row][column + 1];
                    // The hotspot is line-thickness wide and 70% as tall as the span the two cells
                    // share vertically.
                    Rect rect = BuildBetweenColumnsRect(left, right, lineThickness, 0.7f);
                    RegisterInsideBet("SPLIT", new[] { left, right }, rect);
                }
            }
        }

        /// <summary>
        /// Two splits per column, 3/2 and 2/1 in the first one, for 24 in all.
        /// </summary>
        private void CreateSplitHotspotsVertical(float lineThickness)
        {
            for (int column = 0; column < NumberGrid[0].Length; column++)
            {
                Rect upper = BuildBetweenRowsRect(NumberGrid[0][column], NumberGrid[1][column], 0.7f, lineThickness);
                RegisterInsideBet("SPLIT", new[] { NumberGrid[0][column], NumberGrid[1][column] }, upper);

                Rect lower = BuildBetweenRowsRect(NumberGrid[1][column], NumberGrid[2][column], 0.7f, lineThickness);
                RegisterInsideBet("SPLIT", new[] { NumberGrid[1][column], NumberGrid[2][column] }, lower);
            }
        }

        /// <summary>
        /// Corners are taken from each 2x2 block, such as 3, 6, 2 and 5: 2 row pairs times 11
        /// column pairs gives 22.
        /// </summary>
        private void CreateCornerHotspots(float cornerSize)
        {
            for (int row = 0; row < NumberGrid.Length - 1; row++)
            {
                for (int column = 0; column < NumberGrid[row].Length - 1; column++)
                {
                    string a = NumberGrid[row][column];
                    string b = NumberGrid[row][column + 1];
                    string c = NumberGrid[row + 1][column];
                    string d = NumberGrid[row + 1][column + 1];

                    Rect rect = BuildCornerRect(a, b, c, d, cornerSize);
                    RegisterInsideBet("CORNER", new[] { a, b, c, d }, rect);
                }
            }
        }

        /// <summary>
        /// One street per grid column, 12 in all. Values are sorted, so the first column gives 1,
        /// 2, 3.
        /// </summary>
        private void CreateStreetHotspots(float streetHeight)
        {
            for (int column = 0; column < NumberGrid[0].Length; column++)
            {
                string[] values = CanonicalizeNumbers(new[]
                {
                    NumberGrid[0][column],
                    NumberGrid[1][column],
                    NumberGrid[2][column]
                });

                Rect rect = BuildStreetRect(values, streetHeight, 0f);
                RegisterInsideBet("STREET", values, rect);
            }
        }

        /// <summary>
        /// Joins each column with the next, for example 1–3 with 4–6, giving 11 six-lines.
        /// </summary>
        private void CreateSixLineHotspots(float lineThickness, float streetHeight)
        {
            for (int i = 0; i < NumberGrid[0].Length - 1; i++)
            {
                string[] values = CanonicalizeNumbers(new[]
                {
                    NumberGrid[0][i], NumberGrid[1][i], NumberGrid[2][i],
                    NumberGrid[0][i + 1], NumberGrid[1][i + 1], NumberGrid[2][i + 1]
                });

                // Six-line hotspots sit on the grid's lower edge between two columns, 1.2 times
                // the line thickness wide.
                Rect rect = BuildSixLineRect(i, lineThickness * 1.2f, streetHeight);
                RegisterInsideBet("SIX_LINE", values, rect);
            }
        }

        /// <summary>
        /// The five zero-area splits and two streets match the allowed zero pairs, plus one
        /// five-number bet covering 00, 0, 1, 2 and 3.
        /// </summary>
        private void CreateZeroSectionHotspots(float lineThickness, float streetHeight)
        {
            RegisterInsideBet("SPLIT", new[] { "00", "0" }, BuildZeroVerticalSplitRect(lineThickness));
            RegisterInsideBet("SPLIT", new[] { "00", "2" }, BuildZeroSideSplitRect("00", "2", lineThickness));
            RegisterInsideBet("SPLIT", new[] { "00", "3" }, BuildZeroSideSplitRect("00", "3", lineThickness));
            RegisterInsideBet("SPLIT", new[] { "0", "1" }, BuildZeroSideSplitRect("0", "1", lineThickness));
            RegisterInsideBet("SPLIT", new[] { "0", "2" }, BuildZeroSideSplitRect("0", "2", lineThickness));

            RegisterInsideBet("STREET", new[] { "00", "2", "3" }, BuildZeroStreetRect("00", "2", "3", lineThickness));
            RegisterInsideBet("STREET", new[] { "0", "1", "2" }, BuildZeroStreetRect("0", "1", "2", lineThickness));

            RegisterInsideBet("FIVE_NUMBER", new[] { "00", "0", "1", "2", "3" }, BuildFiveNumberRect(lineThickness, streetHeight));
        }

        /// <summary>
        /// A direct tap on a number cell always places a straight bet on it.
        /// </summary>
        private void HandleNumberButtonClicked(BetDefinition definition)
        {
            if (definition == null)
                return;

            ClearPendingNumberSelection();
            PlaceBet(definition.key);
        }

        /// <summary>
        /// A GeneratedHotspots object left from a previous run is reused and emptied. Destroy is
        /// deferred, so the old children stay until the end of the frame.
        /// </summary>
        private void CreateOrResetHotspotRoot()
        {
            if (_hotspotRoot == null)
            {
                // Only the table subtree is searched, and the first match in breadth-first order
                // is taken.
                Transform existing = FindDescendant(_tableRoot, "GeneratedHotspots");
                if (existing != null)
                {
                    for (int i = existing.childCount - 1; i >= 0; i--)
                    {
                        Destroy(existing.GetChild(i).gameObject);
                    }

                    _hotspotRoot = existing;
                    return;
                }
            }

            if (_hotspotRoot == null)
            {
                GameObject rootObject = new GameObject("GeneratedHotspots", typeof(RectTransform));
                _hotspotRoot = rootObject.transform;
                _hotspotRoot.SetParent(_tableRoot, false);

                RectTransform rect = (RectTransform)_hotspotRoot;
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = Vector2.zero;
                rect.sizeDelta = Vector2.zero;
                // Last sibling, so the hotspots sit above the number cells and receive clicks on
                // the lines first.
                _hotspotRoot.SetAsLastSibling();
            }
        }

        /// <summary>
        /// The key is built from sorted numbers, so 6,3 and 3,6 register one hotspot. The hotspot's
        /// view becomes part of the new or shared definition.
        /// </summary>
        private void RegisterInsideBet(string betType, IEnumerable<string> betValues, Rect rect)
        {
            // Duplicate inside spots are skipped before a hotspot is made, so a second call for
            // the same numbers adds no stray clickable object.
            string[] canonical = CanonicalizeNumbers(betValues);
            string key = BuildKey(betType, null, canonical);
            if (betDefinitions.ContainsKey(key))
                return;

            // Names follow the sorted values, for example SPLIT_3_6 or CORNER_2_3_5_6.
            HotspotView hotspotView = CreateHotspotView(betType + "_" + string.Join("_", canonical), rect);
            BetDefinition def = CreateDefinition(betType, null, canonical, canonical, null, hotspotView);

            // The click goes through the definition key, so it lands on the same pending bet as
            // any other path to that key.
            BindClick(hotspotView.rectTransform, () => HandleInsideBetClicked(def.key));
        }

        /// <summary>
        /// The hotspot is anchored at the centre of its root and placed at rect.center, matching
        /// the table-centred coordinates returned by GetRectRelativeToTable.
        /// </summary>
        private HotspotView CreateHotspotView(string name, Rect rect)
        {
            GameObject obj = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform rectTransform = obj.GetComponent<RectTransform>();
            rectTransform.SetParent(_hotspotRoot, false);
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = rect.center;
            rectTransform.sizeDelta = rect.size;

            Image image = obj.GetComponent<Image>();
            // Alpha is 0, but raycastTarget stays on, so the hotspot is invisible yet still
            // catches clicks.
            Color hotspotHighlight = new Color(
                selectedHotspotColor.r / 255f,
                selectedHotspotColor.g / 255f,
                selectedHotspotColor.b / 255f,
                0f);
            image.color = hotspotHighlight;
            image.raycastTarget = true;

            // The transparent colour is stored as the default, so each refresh makes unbet
            // hotspots invisible again.
            HotspotView view = new HotspotView
            {
                rectTransform = rectTransform,
                image = image,
                defaultColor = image.color
            };

            hotspotViews.Add(view);
            return view;
        }

        /// <summary>
        /// Without a table root no marker root is made, and RefreshBetMarkers returns before asking
        /// for markers.
        /// </summary>
        private void EnsureBetMarkerRoot()
        {
            if (_tableRoot == null)
                return;

            if (_betMarkerRoot == null)
            {
                Transform existing = FindDescendant(_tableRoot, "GeneratedBetMarkers");
                if (existing != null)
                {
                    _betMarkerRoot = existing;
                }
            }

            if (_betMarkerRoot == null)
            {
                GameObject rootObject = new GameObject("GeneratedBetMarkers", typeof(RectTransform));
                _betMarkerRoot = rootObject.transform;
                _betMarkerRoot.SetParent(_tableRoot, false);

                RectTransform rect = (RectTransform)_betMarkerRoot;
                rect.anchorMin = new Vector2(0.5f, 0.5f);
                rect.anchorMax = new Vector2(0.5f, 0.5f);
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.anchoredPosition = Vector2.zero;
                rect.sizeDelta = Vector2.zero;
            }

            // Runs on every call, so markers draw above hotspots and cells even after new siblings
            // are added.
            _betMarkerRoot.SetAsLastSibling();
        }

        /// <summary>
        /// Hides every pooled marker. RefreshBetMarkers then reactivates one per visible bet.
        /// </summary>
        private void ResetBetMarkers()
        {
            for (int i = 0; i < betMarkerViews.Count; i++)
            {
                BetMarkerView markerView = betMarkerViews[i];
                if (markerView?.rectTransform != null)
                {
                    markerView.rectTransform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Grows the pool up to the index. For example, asking for index 3 with one marker pooled
        /// creates markers 1, 2 and 3.
        /// </summary>
        private BetMarkerView GetOrCreateBetMarkerView(int index)
        {
            EnsureBetMarkerRoot();

            while (betMarkerViews.Count <= index)
            {
                betMarkerViews.Add(CreateBetMarkerView($"BetMarker_{betMarkerViews.Count}"));
            }

            BetMarkerView markerView = betMarkerViews[index];
            if (markerView?.rectTransform != null)
            {
                markerView.rectTransform.gameObject.SetActive(true);
            }

            return markerView;
        }

        /// <summary>
        /// The marker ignores raycasts, so clicks on it pass through to the hotspot or cell
        /// underneath.
        /// </summary>
        private BetMarkerView CreateBetMarkerView(string name)
        {
            GameObject markerObject = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            RectTransform markerRect = markerObject.GetComponent<RectTransform>();
            markerRect.SetParent(_betMarkerRoot, false);
            markerRect.anchorMin = new Vector2(0.5f, 0.5f);
            markerRect.anchorMax = new Vector2(0.5f, 0.5f);
            markerRect.pivot = new Vector2(0.5f, 0.5f);

            Image markerImage = markerObject.GetComponent<Image>();
            markerImage.sprite = GetBetMarkerSprite();
            markerImage.color = betMarkerColor;
            markerImage.preserveAspect = true;
            markerImage.raycastTarget = false;

            // The amount text fills the marker, with automatic sizing from 8 to 36 points.
            GameObject textObject = new GameObject("Amount", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            RectTransform textRect = textObject.GetComponent<RectTransform>();
            textRect.SetParent(markerRect, false);
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMin = Vector2.zero;
            textRect.offsetMax = Vector2.zero;
            textRect.localScale = Vector3.one;

            TextMeshProUGUI markerText = textObject.GetComponent<TextMeshProUGUI>();
            markerText.raycastTarget = false;
            markerText.alignment = TextAlignmentOptions.Center;
            markerText.enableAutoSizing = true;
            markerText.fontSizeMin = 8f;
            markerText.fontSizeMax = 36f;
            markerText.fontStyle = FontStyles.Bold;
            markerText.color = betMarkerTextColor;
            // Falls back to the TextMesh Pro default font when no total text exists to copy from.
            markerText.font = _totalBetText != null ? _totalBetText.font : TMP_Settings.defaultFontAsset;
            markerText.text = string.Empty;

            return new BetMarkerView
            {
                rectTransform = markerRect,
                backgroundImage = markerImage,
                amountText = markerText
            };
        }

        /// <summary>
        /// Builds a filled circle texture once and keeps it for the object's lifetime. Radius 31 on
        /// a 64 px texture leaves a one-pixel transparent border.
        /// </summary>
        private Sprite GetBetMarkerSprite()
        {
            if (cachedBetMarkerSprite != null)
            {
                return cachedBetMarkerSprite;
            }

            const int textureSize = 64;
            cachedBetMarkerTexture = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false)
            {
                name = "FunRollerBetMarkerTexture",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            Color32 transparent = new Color32(255, 255, 255, 0);
            Color32 white = new Color32(255, 255, 255, 255);
            // Radius 31 with the centre at 31.5: pixel (0, 31) is 31.5 away and stays transparent,
            // while pixel (1, 31) is 30.5 away and turns white.
            float radius = (textureSize - 2) * 0.5f;
            Vector2 center = new Vector2(radius + 0.5f, radius + 0.5f);

            for (int y = 0; y < textureSize; y++)
            {
                for (int x = 0; x < textureSize; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    cachedBetMarkerTexture.SetPixel(x, y, distance <= radius ? white : transparent);
                }
            }

            cachedBetMarkerTexture.Apply(false, false);
            // Pixels per unit equals the texture size, so the sprite is one unit across.
            // HideAndDontSave keeps both assets out of saved scenes.
            cachedBetMarkerSprite = Sprite.Create(
                cachedBetMarkerTexture,
                new Rect(0f, 0f, textureSize, textureSize),
                new Vector2(0.5f, 0.5f),
                textureSize);
            cachedBetMarkerSprite.name = "FunRollerBetMarkerSprite";
            cachedBetMarkerSprite.hideFlags = HideFlags.HideAndDontSave;

            return cachedBetMarkerSprite;
        }

        /// <summary>
        /// Tries the hotspot first, then the origin button, then the union of the covered cells. A
        /// bet with none of these gets no marker.
        /// </summary>
        private bool TryGetMarkerRect(BetDefinition definition, out Rect rect)
        {
            if (definition?.hotspotView?.rectTransform != null)
            {
                rect = GetRectRelativeToTable(definition.hotspotView.rectTransform);
                return true;
            }

            if (definition?.originView?.root is RectTransform originRect)
            {
                rect = GetRectRelativeToTable(originRect);
                return true;
            }

            if (definition?.coveredNumbers != null && definition.coveredNumbers.Length > 0)
            {
                rect = UnionRects(definition.coveredNumbers.Select(GetNumberRect));
                return true;
            }

            rect = default;
            return false;
        }

        /// <summary>
        /// Three quarters of the smaller side, raised to 1.3 times for hotspot bets because their
        /// rects are thin, then clamped to 24–55. A 14x40 split hotspot gives max(10.5, 18.2) =
        /// 18.2, which the clamp raises to 24.
        /// </summary>
        private float GetMarkerSize(Rect rect, BetDefinition definition)
        {
            float size = Mathf.Min(rect.width, rect.height) * 0.75f;

            if (definition?.hotspotView != null)
            {
                size = Mathf.Max(size, Mathf.Min(rect.width, rect.height) * 1.3f);
            }

            // Column markers shrink by 10%. For a button 60 high, 45 becomes 40.5.
            if (definition?.betType == "COLUMN")
            {
                size *= 0.9f;
            }

            return Mathf.Clamp(size, 24f, 55f);
        }

        /// <summary>
        /// Returns the number of markers shown. Markers are pooled by index and hidden at the start
        /// of each refresh; none are destroyed.
        /// </summary>
        private int RefreshBetMarkers()
        {
            ResetBetMarkers();

            // During a review the markers show the previous round's bets instead of the current
            // ones.
            List<ActiveBet> visibleBets = GetVisualDisplayBets();
            if (visibleBets.Count == 0 || _tableRoot == null)
            {
                return 0;
            }

            int markerIndex = 0;
            foreach (ActiveBet activeBet in visibleBets)
            {
                // A bet with no rect is skipped without using up a marker index, so the pool stays
                // packed from index 0.
                if (!TryGetMarkerRect(activeBet.definition, out Rect markerRect))
                {
                    continue;
                }

                BetMarkerView markerView = GetOrCreateBetMarkerView(markerIndex++);
                if (markerView == null)
                {
                    continue;
                }

                markerView.rectTransform.anchoredPosition = markerRect.center;
                float markerSize = GetMarkerSize(markerRect, activeBet.definition);
                markerView.rectTransform.sizeDelta = new Vector2(markerSize, markerSize);

                if (markerView.backgroundImage != null)
                {
                    markerView.backgroundImage.color = betMarkerColor;
                }

                if (markerView.amountText != null)
                {
                    if (markerView.amountText.font == null)
                    {
                        markerView.amountText.font = _totalBetText != null ? _totalBetText.font : TMP_Settings.defaultFontAsset;
                    }

                    // Shows the merged amount, so a spot with confirmed 10 and pending 5 reads 15.
                    markerView.amountText.text = activeBet.amount.ToString();
                }
            }

            return markerIndex;
        }

        /// <summary>
        /// Does not confirm anything. It forces a save of the pending payload and raises
        /// OnBetPlaced and the submission event with the repeat flag false.
        /// </summary>
        private void OnBetOkClicked()
        {
            ClearPreviousBetReviewForUserAction();

            if (activeBets.Count == 0)
            {
                ShowToast("Please place at least one bet!", 1.5f);
                return;
            }

            ClearPendingNumberSelection();
            SyncJsonPreview(true, "Bet confirmed");

            OnBetPlaced?.Invoke();
            OnBetSubmissionRequested?.Invoke(lastGeneratedJson, false);
        }

        private void ShowPreviousBetReview()
        {
            PlayPreviousBetClickSound();

            if (!HasPreviousRoundBets)
            {
                isPreviousBetPromptAvailable = false;
                isShowingPreviousBetReview = false;
                RefreshPreviousBetActionButtons();
                ShowToast("No previous bet to show", 1f);
                return;
            }

            isPreviousBetPromptAvailable = true;
            isShowingPreviousBetReview = true;
            ClearPendingNumberSelection();
            RefreshVisualState();
            RefreshPreviousBetActionButtons();
            ShowToast("Previous bet displayed", 1f);
        }

        /// <summary>
        /// Restores the snapshot as the pending bets and submits them at once, confirming them
        /// locally before the submission event fires.
        /// </summary>
        private void OnPreviousButtonClicked()
        {
            PlayPreviousBetClickSound();

            if (!HasPreviousRoundBets)
            {
                isPreviousBetPromptAvailable = false;
                isShowingPreviousBetReview = false;
                RefreshPreviousBetActionButtons();
                ShowToast("No previous bet to submit", 1f);
                return;
            }

            // Repeating replaces the pending bets instead of adding to them; each restored bet
            // becomes one history record holding its full amount, so cancel-last removes the whole
            // repeated spot.
            activeBets.Clear();
            placementHistory.Clear();

            // Each bet is cloned, so changes to the pending bets cannot alter the snapshot.
            foreach (KeyValuePair<string, ActiveBet> previousBet in previousRoundBets)
            {
                ActiveBet clonedBet = CloneBet(previousBet.Value);
                activeBets[previousBet.Key] = clonedBet;
                placementHistory.Add(new PlacementRecord
                {
                    key = clonedBet.definition.key,
                    amount = clonedBet.amount
                });
            }

            ClearPendingNumberSelection();
            SyncJsonPreview(true, "Previous bet auto-submit");

            string submittedJson = lastGeneratedJson;
            // Confirming runs only when the payload was built. The JSON is captured before
            // confirming, because confirming clears activeBets and rebuilds lastGeneratedJson with
            // no bets in it.
            if (!string.IsNullOrWhiteSpace(submittedJson))
            {
                // Confirming also re-snapshots from confirmedBets, so the next repeat covers
                // everything confirmed this round, the repeated bets included.
                ConfirmSubmittedBets();
                // True marks the submission as a repeat of the previous round.
                OnBetSubmissionRequested?.Invoke(submittedJson, true);
            }
        }

        /// <summary>
        /// Bet Ok stays active at all times; the previous-bet button is shown only while the prompt
        /// or review is up, and it is usable only if a snapshot exists and betting is unlocked.
        /// </summary>
        private void RefreshPreviousBetActionButtons()
        {
            // While the previous-bet prompt or review is up, the repeat button replaces Bet Ok:
            // Bet Ok stays visible but cannot be pressed.
            bool showPreviousBetButton = _previousBetButton != null && (isPreviousBetPromptAvailable || isShowingPreviousBetReview);

            if (_betOkButton != null)
            {
                _betOkButton.gameObject.SetActive(true);
                _betOkButton.interactable = !showPreviousBetButton && bettingInteractable;
            }

            if (_previousBetButton != null)
            {
                _previousBetButton.gameObject.SetActive(showPreviousBetButton);
                _previousBetButton.interactable = showPreviousBetButton && HasPreviousRoundBets && bettingInteractable;
            }
        }

        /// <summary>
        /// Rebuilds all visuals from the current state: markers, colours for cells, buttons and
        /// hotspots, the winner and review overlays, then the total text.
        /// </summary>
        private void RefreshVisualState()
        {
            // Runs before the useVisualSelection check, so markers update even when colour
            // selection is off.
            RefreshBetMarkers();

            if (!useVisualSelection)
            {
                if (_totalBetText != null) _totalBetText.text = GetDisplayedTotalBetAmount().ToString();
                return;
            }

            // Every colour is reset first, so colours from removed bets never linger.
            foreach (ButtonView view in highlightableViews)
            {
                if (view.backgroundImage != null)
                    view.backgroundImage.color = view.defaultColor;
            }

            foreach (HotspotView view in hotspotViews)
            {
                if (view.image != null)
                    view.image.color = view.defaultColor;
            }

            // Both keys come from the undo stack, which holds only pending placements. Once bets
            // are confirmed, their straight-number and outside buttons are no longer lit.
            string latestStraightNumberKey = GetLatestStraightNumberKey();
            string latestOutsideBetKey = GetLatestOutsideBetKey();

            // Pending and confirmed bets are merged per key and visited in first-placement order.
            foreach (ActiveBet activeBet in GetDisplayBets())
            {
                if (activeBet?.definition == null)
                    continue;

                bool isStraightNumberBet = activeBet.definition.betType == "NUMBER";
                bool isExclusiveOutsideBet = IsExclusiveOutsideBet(activeBet.definition);

                // Straight numbers and outside bets only light their button for the latest such
                // placement, so one lit cell marks the last choice. Other bets always light their
                // origin if they have one.
                bool shouldHighlightOrigin =
                    (isStraightNumberBet && activeBet.definition.key == latestStraightNumberKey) ||
                    (isExclusiveOutsideBet && activeBet.definition.key == latestOutsideBetKey) ||
                    (!isStraightNumberBet && !isExclusiveOutsideBet && activeBet.definition.originView?.backgroundImage != null);

                if (shouldHighlightOrigin)
                {
                    activeBet.definition.originView.backgroundImage.color = selectedColor;
                }

                // Any bet with a hotspot lights it, pending or confirmed, with no latest-only
                // rule.
                if (activeBet.definition.hotspotView?.image != null)
                {
                    activeBet.definition.hotspotView.image.color = selectedHotspotColor;
                }

                // Cells covered by an outside bet are lit only for the latest outside bet;
                // straight bets light their own cell through the rule above.
                if (!isStraightNumberBet && (!isExclusiveOutsideBet || activeBet.definition.key == latestOutsideBetKey))
                {
                    foreach (string number in GetNumbersToHighlight(activeBet.definition))
                    {
                        if (numberViewsByLabel.TryGetValue(number, out ButtonView numberView))
                        {
                            if (numberView.backgroundImage != null)
                                numberView.backgroundImage.color = selectedColor;
                        }
                    }
                }
            }

            // The winner and review highlights are applied last so they paint over the bet
            // selection colours.
            ApplyWinningNumberHighlight();
            ApplyPreviousBetReviewHighlight();

            if (_totalBetText != null) _totalBetText.text = GetDisplayedTotalBetAmount().ToString();
        }

        /// <summary>
        /// Outside and inside clicks behave the same: they drop any pending number selection and
        /// place a bet on the key.
        /// </summary>
        private void HandleOutsideBetClicked(string definitionKey)
        {
            ClearPendingNumberSelection();
            PlaceBet(definitionKey);
        }

        private void HandleInsideBetClicked(string definitionKey)
        {
            ClearPendingNumberSelection();
            PlaceBet(definitionKey);
        }

        private bool TryPlaceCombinedNumberBet(BetDefinition nextDefinition)
        {
            if (pendingNumberSelection?.straightDefinition == null)
                return false;

            // A chip change between the two taps voids the pairing, since the undone stake would
            // no longer match the new chip.
            if (pendingNumberSelection.amount != Mathf.Max(1, currentChipAmount))
            {
                ClearPendingNumberSelection();
                return false;
            }

            // Uses unscaled time so pausing or slowing the game does not stretch the pairing
            // window.
            if (Time.unscaledTime - pendingNumberSelection.timestamp > numberPairingWindowSeconds)
            {
                ClearPendingNumberSelection();
                return false;
            }

            if (pendingNumberSelection.straightDefinition.key == nextDefinition.key)
                return false;

            BetDefinition combinedDefinition = GetCombinedNumberDefinition(pendingNumberSelection.straightDefinition.betValue, nextDefinition.betValue);
            if (combinedDefinition == null)
                return false;

            // The pairing only replaces the straight bet if that bet is still the last placement,
            // with the same amount; otherwise the earlier stake would be undone in the wrong
            // place.
            if (placementHistory.Count == 0)
                return false;

            PlacementRecord lastPlacement = placementHistory[placementHistory.Count - 1];
            if (lastPlacement.key != pendingNumberSelection.straightDefinition.key ||
                lastPlacement.amount != pendingNumberSelection.amount)
            {
                ClearPendingNumberSelection();
                return false;
            }

            // Undo the straight bet first, then place the combined bet, so the table total grows
            // by one chip and not two.
            RemoveLastPlacementRecord();
            ClearPendingNumberSelection();
            PlaceBet(combinedDefinition.key);
            return true;
        }

        private void RememberPendingNumberSelection(BetDefinition definition)
        {
            pendingNumberSelection = new PendingNumberSelection
            {
                straightDefinition = definition,
                amount = Mathf.Max(1, currentChipAmount),
                timestamp = Time.unscaledTime
            };
        }

        private void ClearPendingNumberSelection()
        {
            pendingNumberSelection = null;
        }

        /// <summary>
        /// True for the five outside bet types. Straight numbers and inside bets are not exclusive.
        /// </summary>
        private static bool IsExclusiveOutsideBet(BetDefinition definition)
        {
            if (definition == null)
                return false;

            return definition.betType == "DOZEN"
                || definition.betType == "LOW_HIGH"
                || definition.betType == "ODD_EVEN"
                || definition.betType == "COLOR"
                || definition.betType == "COLUMN";
        }

        private void RemoveLastPlacementRecord()
        {
            if (placementHistory.Count == 0)
                return;

            PlacementRecord lastPlacement = placementHistory[placementHistory.Count - 1];
            placementHistory.RemoveAt(placementHistory.Count - 1);

            if (!activeBets.TryGetValue(lastPlacement.key, out ActiveBet activeBet))
                return;

            activeBet.amount = Mathf.Max(0, activeBet.amount - lastPlacement.amount);
            activeBet.placementCount = Mathf.Max(0, activeBet.placementCount - 1);

            if (activeBet.amount <= 0 || activeBet.placementCount <= 0)
            {
                activeBets.Remove(lastPlacement.key);
            }
        }

        /// <summary>
        /// Turns two tapped numbers into the inside bet they define on the grid: next to each other
        /// is a split, same column two rows apart is a street, diagonal neighbours are a corner.
        /// Any other pair gives null.
        /// </summary>
        private BetDefinition GetCombinedNumberDefinition(string firstLabel, string secondLabel)
        {
            if (string.IsNullOrEmpty(firstLabel) || string.IsNullOrEmpty(secondLabel) || firstLabel == secondLabel)
                return null;

            if (TryCreateZeroSplitDefinition(firstLabel, secondLabel, out BetDefinition zeroDefinition))
            {
                return zeroDefinition;
            }

            if (!TryGetGridPosition(firstLabel, out int firstRow, out int firstColumn) ||
                !TryGetGridPosition(secondLabel, out int secondRow, out int secondColumn))
            {
                return null;
            }

            int rowDistance = Mathf.Abs(firstRow - secondRow);
            int columnDistance = Mathf.Abs(firstColumn - secondColumn);

            if ((rowDistance == 1 && columnDistance == 0) || (rowDistance == 0 && columnDistance == 1))
            {
                string[] values = { firstLabel, secondLabel };
                return CreateDefinition("SPLIT", null, values, values, null, null);
            }

            // Rows 0 and 2 of one column are the ends of a street, so the whole column of three is
            // covered.
            if (rowDistance == 2 && columnDistance == 0)
            {
                int column = firstColumn;
                string[] values = { NumberGrid[0][column], NumberGrid[1][column], NumberGrid[2][column] };
                return CreateDefinition("STREET", null, values, values, null, null);
            }

            if (rowDistance == 1 && columnDistance == 1)
            {
                int topRow = Mathf.Min(firstRow, secondRow);
                int bottomRow = Mathf.Max(firstRow, secondRow);
                int leftColumn = Mathf.Min(firstColumn, secondColumn);
                int rightColumn = Mathf.Max(firstColumn, secondColumn);

                string[] values = {
                    NumberGrid[topRow][leftColumn],
                    NumberGrid[topRow][rightColumn],
                    NumberGrid[bottomRow][leftColumn],
                    NumberGrid[bottomRow][rightColumn]
                };

                return CreateDefinition("CORNER", null, values, values, null, null);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the payload on every change. The file is written only when forced or when
        /// saving on change is on, and a write failure is logged, not thrown.
        /// </summary>
        private void SyncJsonPreview(bool forceSave, string reason)
        {
            lastGeneratedJson = BuildJsonPayload();
            // The path is recomputed on every call from persistentDataPath and the current file
            // name.
            lastJsonPath = Path.Combine(Application.persistentDataPath, jsonFileName);

            if (forceSave || saveJsonOnBetChange)
            {
                try
                {
                    string directory = Path.GetDirectoryName(lastJsonPath);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(directory);
                    }

                    // Overwrites the whole file with UTF-8 text, so it always holds only the
                    // latest payload.
                    File.WriteAllText(lastJsonPath, lastGeneratedJson, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[FunRollerTableManager] Failed to save JSON: {ex}");
                }
            }

            // The payload is logged on every sync, whether or not the file was written.
            LogBetJsonDebug(reason);
            LogDebug($"{reason} | Total: {GetTotalBetAmount()} | Bets: {activeBets.Count}");
        }

        private bool TryCreateZeroSplitDefinition(string firstLabel, string secondLabel, out BetDefinition definition)
        {
            definition = null;
            string[] values = CanonicalizeNumbers(new[] { firstLabel, secondLabel });
            if (values.Length != 2)
            {
                return false;
            }

            // Values are sorted with 00 before 0 before the others, so each allowed zero pair has
            // exactly one joined form to test.
            string joined = string.Join(",", values);
            if (joined == "00,0" || joined == "00,2" || joined == "00,3" || joined == "0,1" || joined == "0,2")
            {
                definition = CreateDefinition("SPLIT", null, values, values, null, null);
                return true;
            }

            return false;
        }

        private static bool TryGetGridPosition(string label, out int row, out int column)
        {
            for (int rowIndex = 0; rowIndex < NumberGrid.Length; rowIndex++)
            {
                for (int columnIndex = 0; columnIndex < NumberGrid[rowIndex].Length; columnIndex++)
                {
                    if (NumberGrid[rowIndex][columnIndex] == label)
                    {
                        row = rowIndex;
                        column = columnIndex;
                        return true;
                    }
                }
            }

            row = -1;
            column = -1;
            return false;
        }

        #endregion

        #region Audio

        /// <summary>
        /// With no SoundManager instance nothing plays and no error is raised.
        /// </summary>
        private void PlayBetClickSound()
        {
            if (SoundManager.instance == null)
                return;

            if (betClickSound != null)
            {
                SoundManager.instance.PlaySound(betClickSound);
            }
            else
            {
                SoundManager.instance.PlayClick();
            }
        }

        private void PlayPreviousBetClickSound()
        {
            if (SoundManager.instance == null)
                return;

            if (previousBetClickSound != null)
            {
                SoundManager.instance.PlaySound(previousBetClickSound);
            }
            else
            {
                SoundManager.instance.PlayClick();
            }
        }

        #endregion

        #region Highlights

        /// <summary>
        /// Unlike the normal refresh, every bet in the snapshot lights its origin, its hotspot and
        /// all the cells it covers, not just the latest one.
        /// </summary>
        private void ApplyPreviousBetReviewHighlight()
        {
            if (!isShowingPreviousBetReview)
            {
                return;
            }

            foreach (ActiveBet activeBet in GetPreviousDisplayBets())
            {
                if (activeBet?.definition == null)
                    continue;

                if (activeBet.definition.originView?.backgroundImage != null)
                {
                    activeBet.definition.originView.backgroundImage.color = previousBetHighlightColor;
                }

                if (activeBet.definition.hotspotView?.image != null)
                {
                    activeBet.definition.hotspotView.image.color = previousBetHotspotHighlightColor;
                }

                foreach (string number in GetNumbersToHighlight(activeBet.definition))
                {
                    if (numberViewsByLabel.TryGetValue(number, out ButtonView numberView))
                    {
                        if (numberView?.backgroundImage != null)
                            numberView.backgroundImage.color = previousBetHighlightColor;
                    }
                }
            }
        }

        /// <summary>
        /// Paints only the winner cell. The label is normalised again, so a stored "doublezero"
        /// still finds the 00 cell.
        /// </summary>
        private void ApplyWinningNumberHighlight()
        {
            if (string.IsNullOrWhiteSpace(highlightedWinningNumber))
            {
                return;
            }

            string normalized = NormalizeWinningNumberLabel(highlightedWinningNumber);
            // The warning repeats on every blink while the cell is missing, since each loop pass
            // calls this method.
            if (!numberViewsByLabel.TryGetValue(normalized, out ButtonView numberView) || numberView?.backgroundImage == null)
            {
                Debug.LogWarning("[FunRollerTableManager] Winner highlight skipped. Number cell not found: " + highlightedWinningNumber);
                return;
            }

            numberView.backgroundImage.color = winnerCurrentHighlightColor;
        }

        /// <summary>
        /// Only "doublezero", in any letter case, is rewritten, to 00. Any other label is returned
        /// trimmed and otherwise unchanged.
        /// </summary>
        private static string NormalizeWinningNumberLabel(string winningNumber)
        {
            if (string.IsNullOrWhiteSpace(winningNumber))
            {
                return string.Empty;
            }

            string label = winningNumber.Trim();
            if (string.Equals(label, "doublezero", StringComparison.OrdinalIgnoreCase))
            {
                return "00";
            }

            return label;
        }

        /// <summary>
        /// During the previous-bet review the total shows the previous round's stake, not the
        /// current table.
        /// </summary>
        private int GetDisplayedTotalBetAmount()
        {
            if (!isShowingPreviousBetReview)
            {
                return GetTotalBetAmount();
            }

            int total = 0;
            foreach (ActiveBet previousBet in previousRoundBets.Values)
            {
                total += previousBet.amount;
            }

            return total;
        }

        /// <summary>
        /// Walks the undo stack newest first and skips records whose key is no longer pending. For
        /// example, with RED, 7, 12 placed, it returns NUMBER|12.
        /// </summary>
        private string GetLatestStraightNumberKey()
        {
            for (int i = placementHistory.Count - 1; i >= 0; i--)
            {
                PlacementRecord placement = placementHistory[i];
                if (!activeBets.TryGetValue(placement.key, out ActiveBet activeBet))
                    continue;

                if (activeBet?.definition != null && activeBet.definition.betType == "NUMBER")
                    return placement.key;
            }

            return null;
        }

        /// <summary>
        /// Only one definition exists per key. A later registration fills in a missing origin or
        /// hotspot view but never replaces a view already set, so a number button and a hotspot can
        /// share one definition.
        /// </summary>
        private BetDefinition CreateDefinition(string betType, string betValue, string[] betValues, IEnumerable<string> coveredNumbers, ButtonView originView, HotspotView hotspotView)
        {
            // Inside bets keep sorted betValues; straight and outside bets pass null here and are
            // keyed by betValue instead.
            string[] canonicalValues = betValues != null ? CanonicalizeNumbers(betValues) : null;
            string[] canonicalCovered = CanonicalizeNumbers(coveredNumbers);
            // For example, a SPLIT given 6 and 3 is keyed SPLIT|3,6, and the first dozen is keyed
            // DOZEN|1.
            string key = BuildKey(betType, betValue, canonicalValues);

            if (betDefinitions.TryGetValue(key, out BetDefinition existing))
            {
                if (existing.originView == null)
                    existing.originView = originView;
                if (existing.hotspotView == null)
                    existing.hotspotView = hotspotView;
                return existing;
            }

            BetDefinition definition = new BetDefinition
            {
                key = key,
                betType = betType,
                betValue = betValue,
                betValues = canonicalValues,
                coveredNumbers = canonicalCovered,
                originView = originView,
                hotspotView = hotspotView
            };

            betDefinitions.Add(key, definition);
            return definition;
        }

        /// <summary>
        /// Same walk as the straight-number lookup, but it returns the newest still-pending outside
        /// bet.
        /// </summary>
        private string GetLatestOutsideBetKey()
        {
            for (int i = placementHistory.Count - 1; i >= 0; i--)
            {
                PlacementRecord placement = placementHistory[i];
                if (!activeBets.TryGetValue(placement.key, out ActiveBet activeBet))
                    continue;

                if (activeBet?.definition != null && IsExclusiveOutsideBet(activeBet.definition))
                    return placement.key;
            }

            return null;
        }

        /// <summary>
        /// Columns and colours return the static arrays, and everything else returns its sorted
        /// covered numbers. A null definition gives an empty list.
        /// </summary>
        private IEnumerable<string> GetNumbersToHighlight(BetDefinition definition)
        {
            if (definition == null)
                return Array.Empty<string>();

            if (definition.betType == "COLUMN")
            {
                switch (definition.betValue)
                {
                    case "COL_3":
                        return NumberGrid[0];
                    case "COL_2":
                        return NumberGrid[1];
                    case "COL_1":
                        return NumberGrid[2];
                }
            }

            if (definition.betType == "COLOR")
            {
                if (definition.betValue == "RED")
                    return RedNumbers;
                if (definition.betValue == "BLACK")
                    return BlackNumbers;
            }

            return definition.coveredNumbers ?? Array.Empty<string>();
        }

        #endregion

        #region JSON + Debug

        /// <summary>
        /// Always writes two Debug.Log lines, the second holding the whole payload, regardless of
        /// showDebugLogs.
        /// </summary>
        private void LogBetJsonDebug(string reason)
        {
            Debug.Log($"[FunRollerTableManager] {reason} | SelectedChip={GetSelectedChipName()} | SelectedChipAmount={currentChipAmount} | JsonPath={lastJsonPath}");
            Debug.Log($"[FunRollerTableManager] {reason} | JsonPayload=\n{lastGeneratedJson}");
        }

        private void LogSelectedChipDebug(int amount)
        {
            Debug.Log(
                $"[FunRollerTableManager] Coin selected => CoinName={GetSelectedChipName()} | CoinAmount={amount} | JsonAmountForNextBet={amount}");
        }

        /// <summary>
        /// Falls back to the amount as text when no chip object is registered for it.
        /// </summary>
        private string GetSelectedChipName()
        {
            if (chipViewsByAmount.TryGetValue(currentChipAmount, out ButtonView chipView) && chipView?.root != null)
            {
                return chipView.root.name;
            }

            return currentChipAmount.ToString();
        }

        /// <summary>
        /// Built by hand as indented JSON holding only pending bets. A split of 5 on 3 and 6
        /// becomes one line with betType SPLIT, betValues ["3", "6"] and amount 5.
        /// </summary>
        private string BuildJsonPayload()
        {
            // Bets are emitted in order of first placement, not in dictionary order, so the
            // payload is stable across refreshes.
            List<ActiveBet> orderedBets = activeBets.Values.OrderBy(b => b.sequence).ToList();

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("{");
            sb.AppendLine("  \"gameType\": \"RO\",");
            sb.AppendLine("  \"bets\": [");

            for (int i = 0; i < orderedBets.Count; i++)
            {
                ActiveBet bet = orderedBets[i];
                sb.Append("    { ");
                sb.Append("\"betType\"").Append(": \"").Append(EscapeJson(bet.definition.betType)).Append("\"");

                // Inside bets have no betValue, so the key is left out for them instead of being
                // written empty.
                if (!string.IsNullOrEmpty(bet.definition.betValue))
                {
                    sb.Append(", \"betValue\"").Append(": \"").Append(EscapeJson(bet.definition.betValue)).Append("\"");
                }

                // Inside bets send their number list; outside and straight bets send their single
                // betValue wrapped as a one-element list.
                string[] values = (bet.definition.betValues != null && bet.definition.betValues.Length > 0)
                    ? bet.definition.betValues
                    : (!string.IsNullOrEmpty(bet.definition.betValue) ? new[] { bet.definition.betValue } : Array.Empty<string>());

                sb.Append(", \"betValues\": [");
                for (int v = 0; v < values.Length; v++)
                {
                    if (v > 0)
                        sb.Append(", ");
                    sb.Append('"').Append(EscapeJson(values[v])).Append('"');
                }

                sb.Append("]");
                // Written as a bare JSON number with no quotes.
                sb.Append(", \"amount\": ").Append(bet.amount);
                sb.Append(" }");

                // A comma follows every entry but the last, so the array stays valid JSON.
                if (i < orderedBets.Count - 1)
                    sb.Append(",");

                sb.AppendLine();
            }

            sb.AppendLine("  ]");
            sb.AppendLine("}");
            return sb.ToString();
        }

        /// <summary>
        /// The centre lies midway across the gap between the two cells. The height is a share of
        /// the span the cells have in common; for two cells spanning y 0 to 80 and a factor of 0.7,
        /// the height is 56.
        /// </summary>
        private Rect BuildBetweenColumnsRect(string leftNum, string rightNum, float width, float heightFactor)
        {
            Rect leftRect = GetNumberRect(leftNum);
            Rect rightRect = GetNumberRect(rightNum);

            float centerX = (leftRect.xMax + rightRect.xMin) * 0.5f;
            float minY = Mathf.Max(leftRect.yMin, rightRect.yMin);
            float maxY = Mathf.Min(leftRect.yMax, rightRect.yMax);
            float height = Mathf.Max(10f, (maxY - minY) * heightFactor);

            return CreateCenteredRect(new Vector2(centerX, (minY + maxY) * 0.5f), new Vector2(width, height));
        }

        /// <summary>
        /// Null and empty both come back empty, which the payload writes as "".
        /// </summary>
        private static string EscapeJson(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Only backslashes and quotes are escaped; values here come from fixed bet types and
            // number labels.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Registers the view so the start of each refresh restores its original colour.
        /// </summary>
        private ButtonView CreateView(Transform root, Image bgImage)
        {
            ButtonView view = new ButtonView
            {
                root = root,
                backgroundImage = bgImage,
                defaultColor = bgImage.color,
                defaultScale = root.localScale
            };
            highlightableViews.Add(view);
            return view;
        }

        /// <summary>
        /// Adds a Button if the target has only an Image. Every Button on the target or below it
        /// gets this handler, replacing its earlier listeners, and follows the table's interactable
        /// state.
        /// </summary>
        private void BindClick(Transform target, System.Action onClick)
        {
            // Adds a Button only when an Image exists to act as its target. A target with neither
            // gets no root button.
            Image image = target.GetComponent<Image>();
            Button button = target.GetComponent<Button>();

            if (button == null && image != null)
            {
                button = target.gameObject.AddComponent<Button>();
                button.targetGraphic = image;
            }

            if (image != null)
                image.raycastTarget = true;

            if (button != null)
            {
                // Uses the current lock state, so buttons bound while betting is locked start
                // locked.
                button.interactable = bettingInteractable;
                // Transitions are off, so button colours come only from RefreshVisualState and not
                // from hover or press tints.
                button.transition = Selectable.Transition.None;
                button.onClick.RemoveAllListeners();
                // The handler is wrapped in a lambda so RemoveAllListeners on this button never
                // touches a delegate shared with another button.
                button.onClick.AddListener(() => onClick());
                RegisterBettingButton(button);

                Navigation navigation = button.navigation;
                // Keyboard and gamepad navigation is turned off for table buttons.
                navigation.mode = Navigation.Mode.None;
                button.navigation = navigation;
            }

            // Child buttons, including inactive ones, get the same handler, so a click anywhere on
            // the spot places the same bet.
            foreach (Button childButton in target.GetComponentsInChildren<Button>(true))
            {
                if (childButton == null)
                    continue;

                if (childButton.transform == target)
                    continue;

                childButton.interactable = bettingInteractable;
                childButton.transition = Selectable.Transition.None;
                childButton.onClick.RemoveAllListeners();
                childButton.onClick.AddListener(() => onClick());
                RegisterBettingButton(childButton);

                Navigation childNavigation = childButton.navigation;
                childNavigation.mode = Navigation.Mode.None;
                childButton.navigation = childNavigation;
            }
        }

        /// <summary>
        /// All player messages go through the EasyUI toast with the given duration in seconds.
        /// </summary>
        private void ShowToast(string message, float duration)
        {
            EasyUI.Toast.Toast.Show(message, duration);
        }

        #endregion

        #region Limits

        /// <summary>
        /// Total currently staked on a single bet definition, both active and any
        /// confirmed-but-not-yet-reset bets. Definitions are per-spot/per-betType so this value
        /// is the cumulative stake on one bet spot this round.
        /// </summary>
        private int GetStakedOnSpot(string definitionKey)
        {
            // For example, confirmed 100 plus pending 50 on the same key gives 150 before the next
            // chip is added.
            int staked = 0;
            if (activeBets.TryGetValue(definitionKey, out ActiveBet active) && active != null)
                staked += active.amount;
            if (confirmedBets.TryGetValue(definitionKey, out ActiveBet confirmed) && confirmed != null)
                staked += confirmed.amount;
            return staked;
        }

        #endregion

        private void LogDebug(string message)
        {
            if (showDebugLogs)
            {
                Debug.Log($"[FunRollerTableManager] {message}");
            }
        }

        /// <summary>
        /// UI y grows upward, so the centre lies between the upper cell's bottom edge and the lower
        /// cell's top edge. The width is the given share of the cells' shared horizontal span, at
        /// least 10.
        /// </summary>
        private Rect BuildBetweenRowsRect(string upperNum, string lowerNum, float widthFactor, float height)
        {
            Rect upperRect = GetNumberRect(upperNum);
            Rect lowerRect = GetNumberRect(lowerNum);

            float centerY = (upperRect.yMin + lowerRect.yMax) * 0.5f;
            float minX = Mathf.Max(upperRect.xMin, lowerRect.xMin);
            float maxX = Mathf.Min(upperRect.xMax, lowerRect.xMax);
            float width = Mathf.Max(10f, (maxX - minX) * widthFactor);

            return CreateCenteredRect(new Vector2((minX + maxX) * 0.5f, centerY), new Vector2(width, height));
        }

        /// <summary>
        /// The centre is the crossing of the gap between the two top cells and the gap between the
        /// top and bottom cells, and the rect is a square of the given size.
        /// </summary>
        private Rect BuildCornerRect(string ul, string ur, string ll, string lr, float size)
        {
            Rect ulRect = GetNumberRect(ul);
            Rect urRect = GetNumberRect(ur);
            Rect lowerRect = GetNumberRect(ll);

            float centerX = (ulRect.xMax + urRect.xMin) * 0.5f;
            float centerY = (ulRect.yMin + lowerRect.yMax) * 0.5f;

            return CreateCenteredRect(new Vector2(centerX, centerY), new Vector2(size, size));
        }

        /// <summary>
        /// The width is 62% of the three-cell column, at least 14, and the height comes from the
        /// caller.
        /// </summary>
        private Rect BuildStreetRect(IEnumerable<string> numbers, float height, float verticalOffset)
        {
            Rect union = UnionRects(numbers.Select(GetNumberRect));
            // A verticalOffset of 0 centres the hotspot on the lower edge of the three-cell
            // column, where it straddles the border.
            Vector2 center = new Vector2(union.center.x, union.yMin + verticalOffset);
            Vector2 size = new Vector2(Mathf.Max(14f, union.width * 0.62f), height);
            return CreateCenteredRect(center, size);
        }

        /// <summary>
        /// The hotspot is centred on the gap between two grid columns, at the lowest bottom edge of
        /// the six cells.
        /// </summary>
        private Rect BuildSixLineRect(int leftCol, float width, float height)
        {
            Rect left = UnionRects(new[]
            {
                GetNumberRect(NumberGrid[0][leftCol]),
                GetNumberRect(NumberGrid[1][leftCol]),
                GetNumberRect(NumberGrid[2][leftCol])
            });

            Rect right = UnionRects(new[]
            {
                GetNumberRect(NumberGrid[0][leftCol + 1]),
                GetNumberRect(NumberGrid[1][leftCol + 1]),
                GetNumberRect(NumberGrid[2][leftCol + 1])
            });

            float centerX = (left.xMax + right.xMin) * 0.5f;
            float centerY = Mathf.Min(left.yMin, right.yMin);
            return CreateCenteredRect(new Vector2(centerX, centerY), new Vector2(width, height));
        }

        /// <summary>
        /// Centred in x between 00 and 0 and on the gap between them, 58% as wide as the 00 cell.
        /// </summary>
        private Rect BuildZeroVerticalSplitRect(float thickness)
        {
            Rect doubleZeroRect = GetNumberRect("00");
            Rect zeroRect = GetNumberRect("0");

            float centerX = (doubleZeroRect.center.x + zeroRect.center.x) * 0.5f;
            float centerY = (doubleZeroRect.yMin + zeroRect.yMax) * 0.5f;

            return CreateCenteredRect(new Vector2(centerX, centerY), new Vector2(doubleZeroRect.width * 0.58f, thickness));
        }

        /// <summary>
        /// Sits on the gap to the right of the zero cell, 1.1 times the thickness wide and 56% of
        /// the shared height, never shorter than the thickness.
        /// </summary>
        private Rect BuildZeroSideSplitRect(string zeroLabel, string standardLabel, float thickness)
        {
            Rect zeroRect = GetNumberRect(zeroLabel);
            Rect standardRect = GetNumberRect(standardLabel);

            float centerX = (zeroRect.xMax + standardRect.xMin) * 0.5f;
            float minY = Mathf.Max(zeroRect.yMin, standardRect.yMin);
            float maxY = Mathf.Min(zeroRect.yMax, standardRect.yMax);
            float height = Mathf.Max(thickness, (maxY - minY) * 0.56f);

            return CreateCenteredRect(new Vector2(centerX, (minY + maxY) * 0.5f), new Vector2(thickness * 1.1f, height));
        }

        /// <summary>
        /// Inclusive on both ends: (1, 12) gives 12 strings from "1" to "12".
        /// </summary>
        private static string[] RangeStrings(int start, int end)
        {
            List<string> values = new List<string>(end - start + 1);
            for (int i = start; i <= end; i++)
                values.Add(i.ToString());
            return values.ToArray();
        }

        /// <summary>
        /// Centred on the gap between the zero cell and the pair of grid cells, at the pair's
        /// vertical centre.
        /// </summary>
        private Rect BuildZeroStreetRect(string zeroLabel, string first, string second, float thickness)
        {
            Rect zeroRect = GetNumberRect(zeroLabel);
            Rect union = UnionRects(new[] { GetNumberRect(first), GetNumberRect(second) });

            float centerX = (zeroRect.xMax + union.xMin) * 0.5f;
            float centerY = union.center.y;

            return CreateCenteredRect(new Vector2(centerX, centerY), new Vector2(thickness * 1.25f, Mathf.Max(thickness * 1.4f, union.height * 0.48f)));
        }

        /// <summary>
        /// Centred between the zero column and cells 1 to 3, and 1.35 times the line and street
        /// sizes.
        /// </summary>
        private Rect BuildFiveNumberRect(float thickness, float height)
        {
            Rect zeroRect = UnionRects(new[] { GetNumberRect("00"), GetNumberRect("0") });
            Rect gridRect = UnionRects(new[] { GetNumberRect("1"), GetNumberRect("2"), GetNumberRect("3") });

            float centerX = (zeroRect.xMax + gridRect.xMin) * 0.5f;
            float centerY = (zeroRect.center.y + gridRect.center.y) * 0.5f;

            return CreateCenteredRect(new Vector2(centerX, centerY), new Vector2(thickness * 1.35f, height * 1.35f));
        }

        /// <summary>
        /// A missing cell is logged and gives a 40x40 rect at the origin, so the geometry builders
        /// still get a usable rect.
        /// </summary>
        private Rect GetNumberRect(string label)
        {
            if (!numberViewsByLabel.TryGetValue(label, out ButtonView view))
            {
                Debug.LogError($"[FunRollerTableManager] Number cell not found: {label}");
                return new Rect(0f, 0f, 40f, 40f);
            }

            return GetRectRelativeToTable(view.root as RectTransform);
        }

        /// <summary>
        /// Returns a target's bounds in table-local space, measured from the table's centre instead
        /// of its pivot. This matches the centre anchors used for hotspots and markers. A missing
        /// target gives a 40x40 rect at the origin.
        /// </summary>
        private Rect GetRectRelativeToTable(RectTransform target)
        {
            if (_tableRoot == null || target == null)
                return new Rect(0f, 0f, 40f, 40f);

            Vector3[] corners = new Vector3[4];
            // Unity fills the corners as bottom-left, top-left, top-right and bottom-right, so
            // indices 0 and 2 are the min and max corners.
            target.GetWorldCorners(corners);

            RectTransform tableRect = _tableRoot as RectTransform;

            Vector3 localBL = tableRect.InverseTransformPoint(corners[0]);
            Vector3 localTR = tableRect.InverseTransformPoint(corners[2]);

            // With pivot x = 0 and width 800, the offset is 400, so a point at local x = 400 maps
            // to centred x = 0.
            float centerOffsetX = (0.5f - tableRect.pivot.x) * tableRect.rect.width;
            float centerOffsetY = (0.5f - tableRect.pivot.y) * tableRect.rect.height;

            float centeredMinX = localBL.x - centerOffsetX;
            float centeredMaxX = localTR.x - centerOffsetX;
            float centeredMinY = localBL.y - centerOffsetY;
            float centeredMaxY = localTR.y - centerOffsetY;

            return Rect.MinMaxRect(centeredMinX, centeredMinY, centeredMaxX, centeredMaxY);
        }

        /// <summary>
        /// An empty sequence returns a zero Rect. The flag marks whether the first rect has been
        /// taken yet.
        /// </summary>
        private static Rect UnionRects(IEnumerable<Rect> rects)
        {
            bool hasFirst = false;
            Rect union = new Rect();

            foreach (Rect rect in rects)
            {
                if (!hasFirst)
                {
                    union = rect;
                    hasFirst = true;
                    continue;
                }

                union = Rect.MinMaxRect(
                    Mathf.Min(union.xMin, rect.xMin),
                    Mathf.Min(union.yMin, rect.yMin),
                    Mathf.Max(union.xMax, rect.xMax),
                    Mathf.Max(union.yMax, rect.yMax));
            }

            return union;
        }

        /// <summary>
        /// Turns a centre and size into a Rect. For example, centre (10, 20) and size (4, 6) give x
        /// 8, y 17.
        /// </summary>
        private static Rect CreateCenteredRect(Vector2 center, Vector2 size)
        {
            return new Rect(center - (size * 0.5f), size);
        }

        /// <summary>
        /// Drops blanks, trims, removes duplicates and sorts. For example, " 6", "3" and "6" become
        /// "3" and "6".
        /// </summary>
        private static string[] CanonicalizeNumbers(IEnumerable<string> values)
        {
            return values
                .Where(v => !string.IsNullOrWhiteSpace(v))
                .Select(v => v.Trim())
                .Distinct()
                .OrderBy(GetNumberSortOrder)
                .ToArray();
        }

        /// <summary>
        /// Sort key that puts 00 first, then 0, then the numbers in order; any other text goes
        /// last. Keys are built from this order, so 2,1 and 1,2 map to the same definition.
        /// </summary>
        private static int GetNumberSortOrder(string value)
        {
            if (value == "00") return -2;
            if (value == "0") return -1;
            if (int.TryParse(value, out int number)) return number;
            return int.MaxValue;
        }

        /// <summary>
        /// Keys take the form TYPE|value for outside and straight bets and TYPE|a,b,c for inside
        /// bets. The values must already be sorted, or one spot would get two keys.
        /// </summary>
        private static string BuildKey(string betType, string betValue, string[] betValues)
        {
            string valuePart = !string.IsNullOrEmpty(betValue) ? betValue.Trim() : string.Join(",", betValues ?? Array.Empty<string>());
            return betType + "|" + valuePart;
        }

        /// <summary>
        /// Collapses any whitespace run to one space and upper-cases, so "1st  12" becomes "1ST
        /// 12".
        /// </summary>
        private static string NormalizeLabel(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            return string.Join(" ", value.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).ToUpperInvariant();
        }

        /// <summary>
        /// Places the amount as if it were the selected chip, then gives the selected chip its
        /// amount back; the placement still goes through the per-spot cap.
        /// </summary>
        public void PlaceBetByType(string betType, string betValue, int amount)
        {
            int selectedChipAmount = currentChipAmount;
            currentChipAmount = amount;
            string key = BuildKey(betType, betValue, null);
            if (betDefinitions.ContainsKey(key))
            {
                PlaceBet(key);
            }
            else
            {
                Debug.LogWarning($"Bet type not found: {betType}={betValue}");
            }
            // The chip amount is restored even when the key was not found.
            currentChipAmount = selectedChipAmount;
        }

        /// <summary>
        /// Child texts are checked before the object's name, and the first one that reads as 00, 0
        /// or 1–36 wins.
        /// </summary>
        private bool TryGetNumberLabel(Transform root, out string label)
        {
            TMP_Text[] texts = root.GetComponentsInChildren<TMP_Text>(true);
            foreach (TMP_Text text in texts)
            {
                if (TryNormalizeNumberLabel(text.text, out label))
                    return true;
            }

            return TryNormalizeNumberLabel(root.name, out label);
        }

        /// <summary>
        /// Accepts only 00, 0 and 1–36; leading zeros are stripped, so 07 becomes 7.
        /// </summary>
        private static bool TryNormalizeNumberLabel(string rawValue, out string label)
        {
            label = null;
            if (string.IsNullOrWhiteSpace(rawValue))
                return false;

            string normalized = rawValue.Trim();
            if (normalized == "00" || normalized == "0")
            {
                label = normalized;
                return true;
            }

            if (int.TryParse(normalized, out int numeric) && numeric >= 1 && numeric <= 36)
            {
                // Re-formatting the parsed number is what strips the leading zeros.
                label = numeric.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// All non-empty child texts are joined and normalised; the object's name is used only when
        /// there are none.
        /// </summary>
        private string GetDisplayLabel(Transform root)
        {
            string[] texts = root.GetComponentsInChildren<TMP_Text>(true)
                .Select(t => t.text)
                .Where(t => !string.IsNullOrWhiteSpace(t))
                .Select(t => t.Trim())
                .ToArray();

            if (texts.Length > 0)
            {
                string joined = NormalizeLabel(string.Join(" ", texts));
                if (!string.IsNullOrEmpty(joined))
                    return joined;
            }

            return NormalizeLabel(root.name);
        }

        /// <summary>
        /// Breadth-first search comparing names case-insensitively after squashing spaces, so the
        /// shallowest match wins.
        /// </summary>
        private static Transform FindDescendant(Transform root, string targetName)
        {
            if (root == null)
                return null;

            string normalizedTarget = NormalizeLabel(targetName);
            Queue<Transform> queue = new Queue<Transform>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                Transform current = queue.Dequeue();
                if (NormalizeLabel(current.name) == normalizedTarget)
                    return current;

                foreach (Transform child in current)
                    queue.Enqueue(child);
            }

            return null;
        }

        /// <summary>
        /// Takes the Button on the matched object if there is one, else the first Button below it,
        /// inactive ones included.
        /// </summary>
        private static Button FindButtonOnOrBelow(Transform root, string targetName)
        {
            Transform match = FindDescendant(root, targetName);
            if (match == null)
                return null;

            return match.GetComponent<Button>() ?? match.GetComponentInChildren<Button>(true);
        }

        /// <summary>
        /// Returns the first button in hierarchy order whose name or any of its texts contains
        /// either spelling.
        /// </summary>
        private static Button FindPreviousBetButton(Transform root)
        {
            if (root == null)
                return null;

            Button[] buttons = root.GetComponentsInChildren<Button>(true);
            for (int i = 0; i < buttons.Length; i++)
            {
                Button button = buttons[i];
                if (button == null)
                    continue;

                string normalizedName = NormalizeLabel(button.name);
                // Both spellings are accepted as written in the scene.
                if (normalizedName.Contains("PREVIOUS") || normalizedName.Contains("PREVIUOS"))
                    return button;

                TMP_Text[] texts = button.GetComponentsInChildren<TMP_Text>(true);
                for (int t = 0; t < texts.Length; t++)
                {
                    string normalizedText = NormalizeLabel(texts[t].text);
                    if (normalizedText.Contains("PREVIOUS") || normalizedText.Contains("PREVIUOS"))
                        return button;
                }
            }

            return null;
        }

        /// <summary>
        /// The field is cleared before cancelling, so a cancellation that re-enters this method
        /// finds null and does not dispose the source twice.
        /// </summary>
        private static void CancelAndDispose(ref CancellationTokenSource cts)
        {
            CancellationTokenSource toDispose = cts;
            cts = null;
            if (toDispose == null)
                return;

            try
            {
                // A source that was already disposed throws here; that exception is ignored so the
                // Dispose below still runs.
                toDispose.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            toDispose.Dispose();
        }

        /// <summary>
        /// The old loop's source is cancelled first, so at most one loop owns _winnerHighlightCts
        /// at a time.
        /// </summary>
        private void StartWinningNumberHighlightLoop()
        {
            CancelAndDispose(ref _winnerHighlightCts);
            // Linked to destroyCancellationToken so the loop also ends when the object is
            // destroyed.
            _winnerHighlightCts = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
            // Started without awaiting; the loop runs on its own until it is cancelled or the
            // label is cleared.
            WinnerHighlightLoop(_winnerHighlightCts);
        }

        /// <summary>
        /// Clearing the label makes ApplyWinningNumberHighlight do nothing on the next refresh.
        /// </summary>
        private void StopWinningNumberHighlightLoop()
        {
            CancelAndDispose(ref _winnerHighlightCts);
            highlightedWinningNumber = string.Empty;
            winnerCurrentHighlightColor = winnerNumberHighlightColor;
        }

        /// <summary>
        /// Alternates the winner cell between the two highlight colours until
        /// highlightedWinningNumber is cleared or the token is cancelled. Only the loop that still
        /// owns the current token source disposes it, so a newer loop's source is left alone.
        /// </summary>
        private async Awaitable WinnerHighlightLoop(CancellationTokenSource owner)
        {
            bool useAltColor = false;

            try
            {
                while (!string.IsNullOrWhiteSpace(highlightedWinningNumber))
                {
                    winnerCurrentHighlightColor = useAltColor ? winnerNumberHighlightAltColor : winnerNumberHighlightColor;
                    ApplyWinningNumberHighlight();
                    // Same order as RefreshVisualState, so during a review a covered winner cell
                    // shows the review colour.
                    ApplyPreviousBetReviewHighlight();
                    useAltColor = !useAltColor;

                    // The interval has a floor of 0.05 s so a zero or negative setting cannot make
                    // the loop spin every frame.
                    await Awaitable.WaitForSecondsAsync(Mathf.Max(0.05f, winnerHighlightBlinkSeconds), owner.Token);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }

            if (ReferenceEquals(_winnerHighlightCts, owner))
            {
                CancelAndDispose(ref _winnerHighlightCts);
            }
        }

        /// <summary>
        /// Lower-cases the label and maps "doublezero" to 00; any other label is returned
        /// lower-cased and trimmed.
        /// </summary>
        private string NormalizeNumberLabel(string label)
        {
            if (string.IsNullOrWhiteSpace(label))
                return string.Empty;

            label = label.Trim().ToLowerInvariant();
            if (label == "doublezero" || label == "00")
                return "00";
            if (label == "0")
                return "0";
            return label;
        }

        /// <summary>
        /// Pending and confirmed bets on one key are merged into a single display entry, giving one
        /// marker whose amount is the sum.
        /// </summary>
        private List<ActiveBet> GetDisplayBets()
        {
            Dictionary<string, ActiveBet> displayBets = new Dictionary<string, ActiveBet>();

            // Confirmed bets go in first, so a key that is both confirmed and pending keeps the
            // confirmed entry and adds the pending amount to it.
            foreach (ActiveBet bet in confirmedBets.Values)
            {
                AddDisplayBet(displayBets, bet);
            }

            foreach (ActiveBet bet in activeBets.Values)
            {
                AddDisplayBet(displayBets, bet);
            }

            // Sorting by the smallest sequence keeps each spot's marker in its first-placement
            // position.
            return displayBets.Values.OrderBy(b => b.sequence).ToList();
        }

        private List<ActiveBet> GetVisualDisplayBets()
        {
            // The review swaps in the snapshot for markers; otherwise the current pending and
            // confirmed bets are shown.
            return isShowingPreviousBetReview ? GetPreviousDisplayBets() : GetDisplayBets();
        }

        private List<ActiveBet> GetPreviousDisplayBets()
        {
            return previousRoundBets.Values.OrderBy(b => b.sequence).ToList();
        }

        /// <summary>
        /// Always clears the old snapshot first, so a null or empty source leaves no previous bet.
        /// </summary>
        private void SavePreviousRoundBets(IEnumerable<ActiveBet> sourceBets)
        {
            previousRoundBets.Clear();
            if (sourceBets == null)
            {
                return;
            }

            Dictionary<string, ActiveBet> displayBets = new Dictionary<string, ActiveBet>();
            foreach (ActiveBet bet in sourceBets)
            {
                AddDisplayBet(displayBets, bet);
            }

            foreach (ActiveBet bet in displayBets.Values)
            {
                // Entries with no definition or a zero amount are left out of the snapshot.
                if (bet?.definition == null || bet.amount <= 0)
                {
                    continue;
                }

                // Snapshots are cloned so that later changes to confirmed bets leave the previous
                // round untouched.
                previousRoundBets[bet.definition.key] = CloneBet(bet);
            }
        }

        /// <summary>
        /// The copy shares the definition instance, so it still links to the same views and key.
        /// </summary>
        private static ActiveBet CloneBet(ActiveBet source)
        {
            if (source == null)
            {
                return null;
            }

            return new ActiveBet
            {
                definition = source.definition,
                amount = source.amount,
                placementCount = source.placementCount,
                sequence = source.sequence
            };
        }

        /// <summary>
        /// Copies the first entry for a key instead of storing it, so later merges never change the
        /// amounts of the source bets.
        /// </summary>
        private static void AddDisplayBet(Dictionary<string, ActiveBet> displayBets, ActiveBet source)
        {
            if (source == null || source.definition == null)
                return;

            string key = source.definition.key;
            if (!displayBets.TryGetValue(key, out ActiveBet existing))
            {
                displayBets[key] = new ActiveBet
                {
                    definition = source.definition,
                    amount = source.amount,
                    placementCount = source.placementCount,
                    sequence = source.sequence
                };
                return;
            }

            existing.amount += source.amount;
            existing.placementCount += source.placementCount;
            existing.sequence = Mathf.Min(existing.sequence, source.sequence);
        }

        /// <summary>
        /// Duplicates are skipped, so rebinding the same button does not add it twice.
        /// </summary>
        private void RegisterBettingButton(Button button)
        {
            if (button == null)
                return;

            if (!bettingButtons.Contains(button))
            {
                bettingButtons.Add(button);
            }
        }

        /// <summary>
        /// Returns "none" when there are no bets or none with a definition.
        /// </summary>
        private static string BuildBetDebugSummary(IEnumerable<ActiveBet> bets)
        {
            if (bets == null)
            {
                return "none";
            }

            StringBuilder summary = new StringBuilder();
            foreach (ActiveBet bet in bets.OrderBy(b => b.sequence))
            {
                if (bet?.definition == null)
                    continue;

                if (summary.Length > 0)
                    summary.Append(" | ");

                string valueText = !string.IsNullOrWhiteSpace(bet.definition.betValue)
                    ? bet.definition.betValue
                    : string.Join(",", bet.definition.betValues ?? Array.Empty<string>());
                summary.Append(bet.definition.betType).Append(":").Append(valueText).Append(" amount=").Append(bet.amount);
            }

            return summary.Length > 0 ? summary.ToString() : "none";
        }

        /// <summary>
        /// Describes one bet spot. Straight and outside bets use betValue; inside bets use sorted
        /// betValues; coveredNumbers lists the winning numbers; and the views are the button or
        /// hotspot that shows it.
        /// </summary>
        [Serializable]
        private sealed class BetDefinition
        {
            public string key;
            public string betType;
            public string betValue;
            public string[] betValues;
            public string[] coveredNumbers;
            public ButtonView originView;
            public HotspotView hotspotView;
        }

        /// <summary>
        /// Used for pending, confirmed, snapshot and merged display entries. It holds the summed
        /// stake, the number of chips placed and the order key.
        /// </summary>
        [Serializable]
        private sealed class ActiveBet
        {
            public BetDefinition definition;
            public int amount;
            public int placementCount;
            public int sequence;
        }

        /// <summary>
        /// One chip placement on the undo stack: the definition key and the stake added.
        /// </summary>
        private sealed class PlacementRecord
        {
            public string key;
            public int amount;
        }

        private sealed class PendingNumberSelection
        {
            public BetDefinition straightDefinition;
            public int amount;
            public float timestamp;
        }

        /// <summary>
        /// Shared by number cells, outside buttons and chips. The outline and frame are set only
        /// for chips.
        /// </summary>
        private sealed class ButtonView
        {
            public Transform root;
            public Image backgroundImage;
            public Color defaultColor;
            public Vector3 defaultScale;
            public Outline selectionOutline;
            public Image selectionFrame;
        }

        /// <summary>
        /// A generated hotspot whose default colour is fully transparent.
        /// </summary>
        private sealed class HotspotView
        {
            public RectTransform rectTransform;
            public Image image;
            public Color defaultColor;
        }

        /// <summary>
        /// A pooled marker made of a circle image and the amount text shown on top of it.
        /// </summary>
        private sealed class BetMarkerView
        {
            public RectTransform rectTransform;
            public Image backgroundImage;
            public TMP_Text amountText;
        }
    }
}
