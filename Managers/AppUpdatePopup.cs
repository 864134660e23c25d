/*
 * Drives a one-time update prompt made of a button, percentage labels and a fill bar that an
 * outside updater advances. Awake writes a PlayerPrefs flag the first time the popup appears, and
 * when showOnlyFirstAppOpen is set it hides the popup on later launches. Start then wires the
 * button. A click disables the button, resets progress to zero and hands off to the callback given
 * through Init or, failing that, to the UpdateManager singleton. The updater reports back through
 * SetProgress and SetButtonInteractable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.Managers
{
    public class AppUpdatePopup : MonoBehaviour
    {
        /// <summary>
        /// Shared with UpdateManager, whose Start checks this key to decide whether to instantiate
        /// the popup at all.
        /// </summary>
        public const string UpdateShownKey = "APP_UPDATE_SHOWN_ONCE";

        [Header("UI References")]
        [SerializeField] [FormerlySerializedAs("updateButton")] private Button _updateButton;
        [SerializeField] [FormerlySerializedAs("updateButtonTextTMP")] private TMP_Text _updateButtonTextTMP;
        [SerializeField] [FormerlySerializedAs("updateButtonTextLegacy")] private Text _updateButtonTextLegacy;
        [SerializeField] [FormerlySerializedAs("progressBar")] private Image _progressBar;
        [SerializeField] [FormerlySerializedAs("progressText")] private Text _progressText;

        [Header("Show Rules")]
        [SerializeField] private bool showOnlyFirstAppOpen = true;

        private System.Action updateAction;
        /// <summary>
        /// Set only when Awake hides the popup, so Start skips wiring a button that will never be
        /// shown.
        /// </summary>
        private bool popupSuppressed;

        private void Awake()
        {
            if (showOnlyFirstAppOpen)
            {
                if (PlayerPrefs.HasKey(UpdateShownKey))
                {
                    popupSuppressed = true;
                    gameObject.SetActive(false);
                    return;
                }

                // The key is written as soon as the popup first appears, so later launches hide it
                // even if no update was ever run.
                PlayerPrefs.SetInt(UpdateShownKey, 1);
                PlayerPrefs.Save();
            }
        }

        private void Start()
        {
            if (popupSuppressed)
            {
                return;
            }

            if (_updateButton != null)
            {
                _updateButton.onClick.AddListener(OnUpdateClicked);
            }

            SetProgress(0f);
        }

        private void OnDestroy()
        {
            if (_updateButton != null)
            {
                _updateButton.onClick.RemoveListener(OnUpdateClicked);
            }
        }

        public void Init(System.Action onUpdate)
        {
            updateAction = onUpdate;
        }

        public void SetButtonInteractable(bool interactable)
        {
            if (_updateButton != null)
            {
                _updateButton.interactable = interactable;
            }
        }

        public void SetProgress(float progress)
        {
            // Clamping keeps the bar and labels in range: 0.456 becomes "46%", while 1.3 becomes 1
            // and shows "100%".
            progress = Mathf.Clamp01(progress);

            string percentText = Mathf.RoundToInt(progress * 100f) + "%";

            if (_updateButtonTextTMP != null)
            {
                _updateButtonTextTMP.text = percentText;
            }

            if (_updateButtonTextLegacy != null)
            {
                _updateButtonTextLegacy.text = percentText;
            }

            if (_progressBar != null)
            {
                _progressBar.fillAmount = progress;
            }

            if (_progressText != null)
            {
                _progressText.text = percentText;
            }

            // At full progress the completion label replaces the percentage and the popup
            // deactivates itself, so any input of 1 or more closes it.
            if (progress >= 1f)
            {
                if (_progressText != null)
                {
                    _progressText.text = "Update Complete!";
                }

                gameObject.SetActive(false);
            }
        }

        private void OnUpdateClicked()
        {
            if (_updateButton != null)
            {
                _updateButton.interactable = false;
            }

            SetProgress(0f);

            // An Init callback takes priority over the singleton; if neither exists the button is
            // re-enabled so the user can try again.
            if (updateAction != null)
            {
                updateAction();
                return;
            }

            if (UpdateManager.instance != null)
            {
                UpdateManager.instance.StartUpdate(this);
                return;
            }

            Debug.LogWarning("UpdateManager is missing, so the in-app update cannot start.");
            SetButtonInteractable(true);
        }
    }
}
