/*
 * Runs the update flow as a persistent singleton. On first launch it instantiates the popup prefab
 * and routes the popup's button back to StartUpdate. StartUpdate runs a coroutine that logs a
 * warning, drives the popup's progress over editorProgressDuration seconds and then re-enables the
 * button, while updateInProgress rejects overlapping starts.
 */
using System.Collections;
using UnityEngine;

namespace ElroDex.Managers
{
    public class UpdateManager : MonoBehaviour
    {
        public static UpdateManager instance;

        [Header("UI Prefab")]
        [SerializeField] private AppUpdatePopup appUpdatePopupPrefab;

        [Header("Editor Testing")]
        [SerializeField] private float editorProgressDuration = 3f;

        private AppUpdatePopup currentUpdatePopup;
        private bool updateInProgress;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void Start()
        {
            // The popup's Awake writes this key when it is created, so once a popup exists, no
            // further popup is instantiated here.
            if (!PlayerPrefs.HasKey(AppUpdatePopup.UpdateShownKey))
            {
                ShowUpdatePopup();
            }
        }

        public void StartUpdate(AppUpdatePopup popup)
        {
            if (updateInProgress)
            {
                return;
            }

            currentUpdatePopup = popup;
            // The coroutine runs synchronously up to its first yield, so updateInProgress is
            // already true when this returns and a repeated click is ignored.
            StartCoroutine(StartInAppUpdate());
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            instance = null;
        }

        private void ShowUpdatePopup()
        {
            if (appUpdatePopupPrefab != null)
            {
                currentUpdatePopup = Instantiate(appUpdatePopupPrefab);
                // The lambda reads the field at click time, so it passes whichever popup is
                // current then.
                currentUpdatePopup.Init(() => StartUpdate(currentUpdatePopup));
            }
        }

        private IEnumerator StartInAppUpdate()
        {
            updateInProgress = true;

            if (currentUpdatePopup != null)
            {
                currentUpdatePopup.SetProgress(0f);
            }

            Debug.LogWarning("Google Play in-app updates only run on an Android device build installed from Google Play. Showing editor progress simulation.");
            yield return SimulateProgress();
            ResetUpdateButton();
        }

        private IEnumerator SimulateProgress()
        {
            float elapsed = 0f;
            // The floor of 0.1 seconds means a zero or negative setting still gives a short run.
            float duration = Mathf.Max(0.1f, editorProgressDuration);

            while (elapsed < duration)
            {
                // Unscaled time keeps the bar moving when timeScale is 0. With 3 seconds, 1.5
                // elapsed shows 50%, and an overshoot past 1 is clamped by SetProgress, which also
                // hides the popup.
                elapsed += Time.unscaledDeltaTime;

                if (currentUpdatePopup != null)
                {
                    currentUpdatePopup.SetProgress(elapsed / duration);
                }

                yield return null;
            }

            if (currentUpdatePopup != null)
            {
                currentUpdatePopup.SetProgress(1f);
            }
        }

        private void ResetUpdateButton()
        {
            updateInProgress = false;

            if (currentUpdatePopup != null)
            {
                currentUpdatePopup.SetButtonInteractable(true);
            }
        }
    }
}
