/*
 * Shows a "Loading" label whose dots cycle every 0.4s while the component is enabled, and exposes
 * a static instance for other code. ShowLoading starts one Awaitable dots loop. HideLoading stops
 * it by clearing the loading flag, which the loop checks after each wait.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace ElroDex.UI
{
    public class LoadingManager : MonoBehaviour
    {
        [SerializeField] [FormerlySerializedAs("loadingText")] private TMP_Text _loadingText;

        public static LoadingManager instance;
        private bool loading;
        // Counts the dots loops started, so only the newest one keeps running.
        private int dotsLoops;

        void Awake()
        {
            // The last instance to wake becomes the static instance.
            instance = this;
            _loadingText.gameObject.SetActive(false);
        }

        void OnEnable()
        {
            ShowLoading();
        }

        void OnDisable()
        {
            HideLoading();
        }

        public void ShowLoading()
        {
            // Without this guard, a second call would start a second dots loop while one is
            // already running.
            if (loading)
            {
                return;
            }

            loading = true;
            _loadingText.gameObject.SetActive(true);

            AnimateDots();
        }

        public void HideLoading()
        {
            loading = false;
            _loadingText.gameObject.SetActive(false);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStaticsForDomainReload()
        {
            // Clears the static at startup, so a stale instance does not survive when domain
            // reload is off in the editor.
            instance = null;
        }

        async Awaitable AnimateDots()
        {
            int dots = 0;
            // A hide and show within one wait starts a new loop, which takes over from this one.
            int loop = ++dotsLoops;

            try
            {
                while (loading && loop == dotsLoops)
                {
                    // The dots run 1, 2, 3, 1: with dots at 3, 3 % 3 + 1 gives 1.
                    dots = (dots % 3) + 1;
                    _loadingText.text = "Loading" + new string('.', dots);
                    // Destroying the object cancels this wait, and the catch below ends the loop
                    // quietly.
                    await Awaitable.WaitForSecondsAsync(0.4f, destroyCancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
