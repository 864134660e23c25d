/*
 * A single-use timeout popup. Start hides the dimmer, panel and retry button, wires the retry
 * button and plays a bounce-in. A retry tap locks the button, invokes OnRetry, then animates the
 * popup out and destroys its GameObject, so each retry needs a new popup instance. SetMessage
 * replaces the message text and can be called at any point.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.UI
{
    public class TimeoutPopup : MonoBehaviour
    {
        [Header("UI")]
        [SerializeField] [FormerlySerializedAs("backgroundDimmer")] private CanvasGroup _backgroundDimmer;
        [SerializeField] [FormerlySerializedAs("panel")] private RectTransform _panel;
        [SerializeField] [FormerlySerializedAs("retryButtonTransform")] private RectTransform _retryButtonTransform;
        [SerializeField] [FormerlySerializedAs("retryButton")] private Button _retryButton;
        [SerializeField] [FormerlySerializedAs("messageText")] private Text _messageText;

        [Header("Animation Settings")]
        [SerializeField] [FormerlySerializedAs("fadeDuration")] private float _fadeDuration = 0.35f;
        [SerializeField] [FormerlySerializedAs("popupBounce")] private float _popupBounce = 1.2f;
        [SerializeField] [FormerlySerializedAs("popupBounceDuration")] private float _popupBounceDuration = 0.35f;
        [SerializeField] [FormerlySerializedAs("buttonAppearDelay")] private float _buttonAppearDelay = 0.15f;
        [SerializeField] [FormerlySerializedAs("buttonAppearDuration")] private float _buttonAppearDuration = 0.25f;
        [SerializeField] [FormerlySerializedAs("punchScale")] private float _punchScale = 0.25f;

        public System.Action OnRetry { get; set; }

        void Start()
        {
            _backgroundDimmer.alpha = 0f;
            _panel.localScale = Vector3.zero;
            _retryButtonTransform.localScale = Vector3.zero;

            _retryButton.onClick.AddListener(() =>
            {
                // Disabled so a second tap during the hide cannot retry twice.
                _retryButton.interactable = false;
                _retryButtonTransform.DOPunchScale(new Vector3(_punchScale, _punchScale, 0f), 0.25f, 8, 0.8f);
                // OnRetry is invoked before the hide starts; a null OnRetry just skips the
                // callback, and the popup still closes.
                OnRetry?.Invoke();
                HidePopup();
            });

            ShowPopup();
        }

        public void SetMessage(string msg) => _messageText.text = msg;

        void ShowPopup()
        {
            // Stops any sequence targeted at this component; the dimmer fade targets the
            // CanvasGroup and is not affected.
            DOTween.Kill(this);

            _backgroundDimmer.DOFade(1f, _fadeDuration);

            // The scales are not reset here; they start from the zero set in Start. With the
            // defaults, the button finishes at 0.90s: a 0.35s bounce, a 0.15s settle, a 0.15s
            // wait, then a 0.25s grow.
            var seq = DOTween.Sequence().SetTarget(this);

            seq.Append(
                _panel.DOScale(_popupBounce, _popupBounceDuration)
                    .SetEase(Ease.OutBack)
            );

            seq.Append(
                _panel.DOScale(1f, 0.15f)
                    .SetEase(Ease.OutQuart)
            );

            seq.AppendInterval(_buttonAppearDelay);

            // Append waits for the _buttonAppearDelay interval, so the button appears only after
            // the panel settles.
            seq.Append(
                _retryButtonTransform.DOScale(1f, _buttonAppearDuration)
                    .SetEase(Ease.OutBack)
            );
        }

        void HidePopup()
        {
            DOTween.Kill(this);

            _backgroundDimmer.DOFade(0f, _fadeDuration);

            _panel.DOScale(0f, 0.22f)
                  .SetEase(Ease.InBack);

            _retryButtonTransform.DOScale(0f, 0.18f)
                                 .SetEase(Ease.InBack);

            // The destroy comes 0.25s after the hide starts, once the 0.22s panel and 0.18s button
            // scale-outs have finished.
            Destroy(gameObject, 0.25f);
        }
    }
}
