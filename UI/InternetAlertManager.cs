/*
 * Shows a modal offline alert animated with DOTween. Start hides the dimmer, panel and reconnect
 * button, wires the button, then plays the show animation. A reconnect tap rechecks
 * Application.internetReachability: if a network is reported, the popup animates out and
 * OnReconnectSuccess fires; otherwise the button shakes and stays locked until the shake ends.
 * ShowPopup and HidePopup both first stop the tweens targeted at this component, so a half-played
 * show sequence does not keep scaling the panel against the new tweens.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.UI
{
    public class InternetAlertManager : MonoBehaviour
    {
        [Header("UI References")]
        [SerializeField] [FormerlySerializedAs("backgroundDimmer")] private CanvasGroup _backgroundDimmer;
        [SerializeField] [FormerlySerializedAs("popupPanel")] private RectTransform _popupPanel;
        [SerializeField] [FormerlySerializedAs("reconnectButtonTransform")] private RectTransform _reconnectButtonTransform;
        [SerializeField] [FormerlySerializedAs("reconnectButton")] private Button _reconnectButton;

        [Header("Animation Settings")]
        [SerializeField] [FormerlySerializedAs("fadeDuration")] private float _fadeDuration = 0.35f;
        [SerializeField] [FormerlySerializedAs("popupBounce")] private float _popupBounce = 1.2f;
        [SerializeField] [FormerlySerializedAs("popupBounceDuration")] private float _popupBounceDuration = 0.35f;
        [SerializeField] [FormerlySerializedAs("buttonAppearDelay")] private float _buttonAppearDelay = 0.15f;
        [SerializeField] [FormerlySerializedAs("buttonAppearDuration")] private float _buttonAppearDuration = 0.25f;
        [SerializeField] [FormerlySerializedAs("punchScale")] private float _punchScale = 0.25f;

        public System.Action OnReconnectSuccess { get; set; }

        void Start()
        {
            _backgroundDimmer.alpha = 0f;
            _popupPanel.localScale = Vector3.zero;
            _reconnectButtonTransform.localScale = Vector3.zero;

            _reconnectButton.onClick.AddListener(() =>
            {
                // Punches by 0.25 on x and y for 0.25s, with vibrato 8 and elasticity 0.8; z stays
                // 0 so the flat UI's depth scale is untouched.
                _reconnectButtonTransform.DOPunchScale(
                    new Vector3(_punchScale, _punchScale, 0f),
                    0.25f,
                    8,
                    0.8f
                );

                if (IsInternetAvailable())
                {
                    HidePopup();
                    OnReconnectSuccess?.Invoke();   // ← only call on success
                }
                else
                {
                    // The button stays locked while it shakes, so repeated taps cannot stack
                    // shakes; the OnComplete below unlocks it.
                    _reconnectButton.interactable = false;
                    _reconnectButtonTransform.localScale = Vector3.one;
                    _reconnectButtonTransform
                        .DOShakePosition(0.3f, 10f, 20, 90f, false, true)
                        .OnComplete(() => _reconnectButton.interactable = true);
                }
            });

            ShowPopup();
        }

        public bool IsInternetAvailable()
        {
            // Any reachability other than NotReachable counts as online, whether carrier data or
            // local area network.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public void ShowPopup()
        {
            // Kill(this) stops tweens whose target is this component, which is the sequence built
            // below; the dimmer fade targets the CanvasGroup instead.
            DOTween.Kill(this);

            _backgroundDimmer.DOFade(1f, _fadeDuration);

            _popupPanel.localScale = Vector3.zero;
            _reconnectButtonTransform.localScale = Vector3.zero;

            // With the defaults, the panel overshoots to 1.2 by 0.35s and settles to 1 by 0.50s.
            // After the 0.15s wait, the button starts growing at 0.65s and is full size at 0.90s.
            var seq = DOTween.Sequence().SetTarget(this);

            seq.Append(
                _popupPanel
                    .DOScale(_popupBounce, _popupBounceDuration)
                    .SetEase(Ease.OutBack)
            );

            seq.Append(
                _popupPanel
                    .DOScale(1f, 0.15f)
                    .SetEase(Ease.OutQuart)
            );

            seq.AppendInterval(_buttonAppearDelay);

            // Append starts the button after the _buttonAppearDelay interval, once the panel has
            // settled.
            seq.Append(
                _reconnectButtonTransform
                    .DOScale(1f, _buttonAppearDuration)
                    .SetEase(Ease.OutBack)
            );
        }

        public void HidePopup()
        {
            DOTween.Kill(this);

            _backgroundDimmer.DOFade(0f, _fadeDuration);

            // These hide tweens run side by side rather than in a sequence; InBack briefly
            // overshoots away from zero before shrinking.
            _popupPanel
                .DOScale(0f, 0.22f)
                .SetEase(Ease.InBack);

            _reconnectButtonTransform
                .DOScale(0f, 0.18f)
                .SetEase(Ease.InBack);
        }
    }
}
