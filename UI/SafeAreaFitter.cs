using UnityEngine;
using ElroDex.Interfaces;

namespace ElroDex.UI
{
    /// <summary>
    /// Applies Screen.safeArea to a RectTransform by setting anchorMin/anchorMax,
    /// and re-applies on resize/orientation change.
    /// The anchors themselves are computed by SafeAreaCalculator.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class SafeAreaFitter : MonoBehaviour
    {
        [Tooltip("Apply the horizontal inset. Turn off for content that should stay full-bleed left-to-right, e.g. a background image.")]
        [SerializeField] private bool _applyHorizontal = true;

        [Tooltip("Apply the vertical inset. This is the one that matters for notches and gesture bars.")]
        [SerializeField] private bool _applyVertical = true;

        private RectTransform _rectTransform;
        /// <summary>
        /// These cached values start at their defaults, so the first Update compares against zeros
        /// unless Apply has already run.
        /// </summary>
        private Rect _lastSafeArea;
        private ScreenOrientation _lastOrientation;
        private Vector2Int _lastScreenSize;

        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Applied in both Awake and OnEnable so the anchors are right before the first frame,
            // even when enabled later.
            Apply();
        }

        private void OnEnable()
        {
            Apply();
        }

        /// <summary>
        /// Polls every frame because there is no resize callback. The cheap comparisons avoid
        /// rewriting anchors when nothing changed.
        /// </summary>
        private void Update()
        {
            // Only re-apply when the safe area, orientation or screen size changed.
            if (Screen.safeArea == _lastSafeArea
                && Screen.orientation == _lastOrientation
                && Screen.width == _lastScreenSize.x
                && Screen.height == _lastScreenSize.y)
            {
                return;
            }

            Apply();
        }

        /// <summary>
        /// Recompute and apply the anchors from the current safe area.
        /// </summary>
        public void Apply()
        {
            if (_rectTransform == null)
            {
                // Apply is public and can run before Awake, so the component is fetched lazily.
                _rectTransform = GetComponent<RectTransform>();
            }

            if (_rectTransform == null)
            {
                return;
            }

            // The cache is updated before the calculation, even when it fails. A degenerate area
            // is therefore not retried every frame until something changes.
            _lastSafeArea = Screen.safeArea;
            _lastOrientation = Screen.orientation;
            _lastScreenSize = new Vector2Int(Screen.width, Screen.height);

            if (!SafeAreaCalculator.TryGetAnchors(
                    Screen.safeArea,
                    Screen.width,
                    Screen.height,
                    out Vector2 anchorMin,
                    out Vector2 anchorMax))
            {
                // Degenerate safe area — fall back to filling the whole canvas so
                // content is at least visible, even if not inset correctly.
                _rectTransform.anchorMin = Vector2.zero;
                _rectTransform.anchorMax = Vector2.one;
                return;
            }

            // Each axis can be opted out on its own. For example, with _applyHorizontal off,
            // anchors (0.05,0.03)-(0.95,0.96) become (0,0.03)-(1,0.96).
            if (!_applyHorizontal)
            {
                anchorMin.x = 0f;
                anchorMax.x = 1f;
            }

            if (!_applyVertical)
            {
                anchorMin.y = 0f;
                anchorMax.y = 1f;
            }

            _rectTransform.anchorMin = anchorMin;
            _rectTransform.anchorMax = anchorMax;

            // Zero offsets make the rect match its anchors exactly, so the safe-area fraction
            // alone sets the size.
            _rectTransform.offsetMin = Vector2.zero;
            _rectTransform.offsetMax = Vector2.zero;
        }
    }
}
