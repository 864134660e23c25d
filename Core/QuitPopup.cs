/*
 * A confirmation dialog that animates in when it starts and shows a message chosen by the first
 * set flag: exit, close, logout or delete account. Yes then acts on the same flag. Exit loads the
 * Dash scene. Close plays a punch on the Yes button and quits when the punch ends. Logout and
 * delete account raise static events and then hide, but only when something has subscribed. No
 * plays a punch and then hides; hiding fades and shrinks everything and destroys the object.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Serialization;

namespace ElroDex.Core
{
public class QuitPopup : MonoBehaviour
{
    /// <summary>
    /// Static, so listeners subscribe without needing a reference to the popup instance that fires
    /// them.
    /// </summary>
    public static event Action LogoutConfirmed;
    public static event Action DeleteAccountConfirmed;

    [Header("UI References")]
    [FormerlySerializedAs("backgroundDimmer")] [SerializeField] CanvasGroup _backgroundDimmer;
    [FormerlySerializedAs("popupPanel")] [SerializeField] RectTransform _popupPanel;
    [FormerlySerializedAs("yesButtonTransform")] [SerializeField] RectTransform _yesButtonTransform;
    [FormerlySerializedAs("yesButton")] [SerializeField] Button _yesButton;
    [FormerlySerializedAs("noButtonTransform")] [SerializeField] RectTransform _noButtonTransform;
    [FormerlySerializedAs("noButton")] [SerializeField] Button _noButton;
    [FormerlySerializedAs("messageText")] [SerializeField] Text _messageText;

    [Header("Animation Settings")]
    [FormerlySerializedAs("fadeDuration")] [SerializeField] float _fadeDuration = 0.35f;
    [FormerlySerializedAs("popupBounce")] [SerializeField] float _popupBounce = 1.2f;
    [FormerlySerializedAs("popupBounceDuration")] [SerializeField] float _popupBounceDuration = 0.35f;
    [FormerlySerializedAs("buttonAppearDelay")] [SerializeField] float _buttonAppearDelay = 0.15f;
    [FormerlySerializedAs("buttonAppearDuration")] [SerializeField] float _buttonAppearDuration = 0.25f;
    [FormerlySerializedAs("punchScale")] [SerializeField] float _punchScale = 0.25f;

    /// <summary>
    /// Flags are tested in this order: exit, close, logout, delete. If several are true the first
    /// wins. If none is, the message is left unchanged and Yes does nothing. Set them before Start
    /// runs, because Start reads them only once.
    /// </summary>
    [FormerlySerializedAs("isExit")] [SerializeField] bool _isExit = false;
    [FormerlySerializedAs("isClose")] [SerializeField] bool _isClose = false;
    [FormerlySerializedAs("isLogout")] [SerializeField] bool _isLogout = false;
    [FormerlySerializedAs("isDelateAccount")] [SerializeField] bool _isDelateAccount = false;

    public bool IsExit
    {
        get { return _isExit; }
        set { _isExit = value; }
    }

    public bool IsClose
    {
        get { return _isClose; }
        set { _isClose = value; }
    }

    public bool IsLogout
    {
        get { return _isLogout; }
        set { _isLogout = value; }
    }

    public bool IsDelateAccount
    {
        get { return _isDelateAccount; }
        set { _isDelateAccount = value; }
    }

    void Start()
    {
        // ShowPopup resets the scales itself but fades the dimmer from its current alpha, so
        // zeroing it here makes the first fade start from clear.
        _backgroundDimmer.alpha = 0f;

        _popupPanel.localScale = Vector3.zero;
        _yesButtonTransform.localScale = Vector3.zero;
        _noButtonTransform.localScale = Vector3.zero;

        _yesButton.onClick.AddListener(OnYesClicked);
        _noButton.onClick.AddListener(OnNoClicked);

        ShowPopup();

        if (_isExit)
        {
            _messageText.text = "Are you sure you want to exit the game?";
        }
        else if (_isClose)
        {
            _messageText.text = "Are you sure you want to close the app?";
        }
        else if (_isLogout)
        {
            _messageText.text = "Are you sure you want to logout?";
        }
        else if (_isDelateAccount)
        {
            _messageText.text = "Are you sure you want to delete this account?";
        }
    }

    public void ShowPopup()
    {
        // Kills only tweens whose target is this popup, meaning the sequence below, so a repeat
        // call restarts the entrance instead of stacking a second one.
        DOTween.Kill(this);

        _backgroundDimmer.DOFade(1f, _fadeDuration);

        _popupPanel.localScale = Vector3.zero;
        _yesButtonTransform.localScale = Vector3.zero;
        _noButtonTransform.localScale = Vector3.zero;

        // With the defaults the panel overshoots to 1.2 over 0.35 s, then settles to 1 over 0.15
        // s. The two button tweens are joined so both buttons grow together.
        Sequence seq = DOTween.Sequence().SetTarget(this);

        seq.Append(_popupPanel.DOScale(_popupBounce, _popupBounceDuration)
            .SetEase(Ease.OutBack));

        seq.Append(_popupPanel.DOScale(1f, 0.15f)
            .SetEase(Ease.OutQuart));

        seq.AppendInterval(_buttonAppearDelay);

        seq.Join(_yesButtonTransform.DOScale(1f, _buttonAppearDuration)
            .SetEase(Ease.OutBack));

        seq.Join(_noButtonTransform.DOScale(1f, _buttonAppearDuration)
            .SetEase(Ease.OutBack));
    }

    public void HidePopup()
    {
        // Stops the entrance sequence so it cannot keep scaling up while the shrink tweens below
        // run.
        DOTween.Kill(this);
        // A second Yes during the hide would confirm twice.
        _yesButton.interactable = false;

        _backgroundDimmer.DOFade(0f, _fadeDuration);

        _popupPanel.DOScale(0f, 0.22f).SetEase(Ease.InBack);
        _yesButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);
        _noButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);

        // 0.25 s falls just after the longest shrink here, the panel's 0.22 s.
        Destroy(gameObject, 0.25f);
    }

    // Reset static event subscribers between Play-mode runs.
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetStatics()
    {
        // SubsystemRegistration runs before the first scene loads, so handlers left from an
        // earlier Play session are dropped.
        LogoutConfirmed = null;
        DeleteAccountConfirmed = null;
    }

    void OnYesClicked()
    {
        // Same flag order as in Start, so the action always matches the message shown.
        if (_isExit)
        {
            SceneManager.LoadSceneAsync(SceneNames.Dash);
        }
        else if (_isClose)
        {
            _yesButton.interactable = false;
            // Completes any running tween on the button, then resets it to full size, so the punch
            // starts from scale 1 and not from partway through the entrance.
            _yesButtonTransform.DOKill(true);
            _yesButtonTransform.localScale = Vector3.one;
            _yesButtonTransform
                .DOPunchScale(new Vector3(_punchScale, _punchScale, 0f), 0.25f, 8, 0.8f)
                .OnComplete(() => {
                    // Quitting waits for the punch to finish, so the tap feedback is seen first.
                    Application.Quit();
                });
        }
        else if (_isLogout)
        {
            // With no subscriber Yes does nothing and the popup stays open, because HidePopup is
            // called only inside this check.
            if (LogoutConfirmed != null)
            {
                // Handlers run before HidePopup starts, while the popup is still fully shown.
                LogoutConfirmed();
                HidePopup();
            }
        }
        else if (_isDelateAccount)
        {
            Debug.Log("Delete Account confirmed.");
            if (DeleteAccountConfirmed != null)
            {
                Debug.Log("Calling DelateAccount from DashManager.");
                DeleteAccountConfirmed();
                HidePopup();
            }
        }
    }

    void OnNoClicked()
    {
        // Disabled at once, so repeated taps during the 0.25 s punch cannot queue more hides.
        _noButton.interactable = false;
        _noButtonTransform.DOKill(true);
        _noButtonTransform.localScale = Vector3.one;
        _noButtonTransform.DOPunchScale(new Vector3(_punchScale, _punchScale, 0f), 0.25f, 8, 0.8f)
            .OnComplete(() => {
                HidePopup();
            });
    }
}
}
