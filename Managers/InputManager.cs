/*
 * Turns Input System gameplay actions into plain C# events: a submit, a claim, and ten digit
 * presses reported as 0 to 9. One instance is kept in a static field, created on demand by
 * Instance and kept across scene loads. A second copy destroys its own GameObject in Awake.
 * OnEnable enables the action map and attaches handlers, OnDisable detaches them and disables the
 * map, and OnDestroy disposes the generated actions object. As a result, the component's enabled
 * state decides whether any event fires.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ElroDex.Managers
{
    /// <summary>
    /// Centralized entry point for player gameplay input.
    ///
    /// Reads from the shared <see cref="ElroDex.Data.GameInputActions"/> asset
    /// (Input System) and fans out as simple C# events so consumers never touch the
    /// Input System API directly. Lifetime is owned by this MonoBehaviour so the
    /// underlying input actions are enabled/disabled together with the gameplay
    /// session - mirrors the structure of <see cref="SoundManager"/> and
    /// <see cref="UpdateManager"/> in this project.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class InputManager : MonoBehaviour
    {
        public event System.Action SubmitPressed;
        public event System.Action ClaimWinningsPressed;
        /// <summary>
        /// Carries the digit as an int from 0 through 9, one value per Digit action, matching
        /// DigitCount.
        /// </summary>
        public event System.Action<int> DigitPressed;

        public const int DigitCount = 10;

        private static InputManager s_instance;
        private ElroDex.Data.GameInputActions _actions;

        public static InputManager Instance
        {
            get
            {
                if (s_instance != null)
                {
                    return s_instance;
                }

                // AddComponent runs Awake at once, which already sets s_instance and creates the
                // actions before the assignment below.
                GameObject host = new GameObject("InputManager");
                s_instance = host.AddComponent<InputManager>();
                DontDestroyOnLoad(host);
                return s_instance;
            }
        }

        private void Awake()
        {
            // A second InputManager removes its whole GameObject, not just the component, and
            // leaves the existing instance untouched.
            if (s_instance != null && s_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            s_instance = this;
            _actions = new ElroDex.Data.GameInputActions();
        }

        private void OnEnable()
        {
            // Covers the case where Awake returned before creating the actions object.
            if (_actions == null)
            {
                _actions = new ElroDex.Data.GameInputActions();
            }

            _actions.Gameplay.Enable();
            // Every += here is matched by a -= in OnDisable; without that pairing, each disable
            // and re-enable would add another handler and events would fire once per extra
            // subscription.
            _actions.Gameplay.Submit.performed += OnSubmit;
            _actions.Gameplay.ClaimWinnings.performed += OnClaimWinnings;
            _actions.Gameplay.Digit0.performed += OnDigit0;
            _actions.Gameplay.Digit1.performed += OnDigit1;
            _actions.Gameplay.Digit2.performed += OnDigit2;
            _actions.Gameplay.Digit3.performed += OnDigit3;
            _actions.Gameplay.Digit4.performed += OnDigit4;
            _actions.Gameplay.Digit5.performed += OnDigit5;
            _actions.Gameplay.Digit6.performed += OnDigit6;
            _actions.Gameplay.Digit7.performed += OnDigit7;
            _actions.Gameplay.Digit8.performed += OnDigit8;
            _actions.Gameplay.Digit9.performed += OnDigit9;
        }

        private void OnDisable()
        {
            if (_actions == null)
            {
                return;
            }

            _actions.Gameplay.Submit.performed -= OnSubmit;
            _actions.Gameplay.ClaimWinnings.performed -= OnClaimWinnings;
            _actions.Gameplay.Digit0.performed -= OnDigit0;
            _actions.Gameplay.Digit1.performed -= OnDigit1;
            _actions.Gameplay.Digit2.performed -= OnDigit2;
            _actions.Gameplay.Digit3.performed -= OnDigit3;
            _actions.Gameplay.Digit4.performed -= OnDigit4;
            _actions.Gameplay.Digit5.performed -= OnDigit5;
            _actions.Gameplay.Digit6.performed -= OnDigit6;
            _actions.Gameplay.Digit7.performed -= OnDigit7;
            _actions.Gameplay.Digit8.performed -= OnDigit8;
            _actions.Gameplay.Digit9.performed -= OnDigit9;
            _actions.Gameplay.Disable();
        }

        private void OnDestroy()
        {
            // OnDisable has already detached the handlers by this point, so only the actions
            // object is left to release.
            _actions?.Dispose();
            _actions = null;

            // Only the live singleton clears the static, so destroying a duplicate leaves the real
            // instance reachable.
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Runs on entering play mode before the first scene loads, clearing a reference left over
        /// when the editor skips domain reload.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStaticsForDomainReload()
        {
            s_instance = null;
        }

        /// <summary>
        /// The callback context is discarded, so subscribers learn only that the action was
        /// performed, not which device or value triggered it.
        /// </summary>
        private void OnSubmit(InputAction.CallbackContext _)             => SubmitPressed?.Invoke();
        private void OnClaimWinnings(InputAction.CallbackContext _)     => ClaimWinningsPressed?.Invoke();
        private void OnDigit0(InputAction.CallbackContext _)            => DigitPressed?.Invoke(0);
        private void OnDigit1(InputAction.CallbackContext _)            => DigitPressed?.Invoke(1);
        private void OnDigit2(InputAction.CallbackContext _)            => DigitPressed?.Invoke(2);
        private void OnDigit3(InputAction.CallbackContext _)            => DigitPressed?.Invoke(3);
        private void OnDigit4(InputAction.CallbackContext _)            => DigitPressed?.Invoke(4);
        private void OnDigit5(InputAction.CallbackContext _)            => DigitPressed?.Invoke(5);
        private void OnDigit6(InputAction.CallbackContext _)            => DigitPressed?.Invoke(6);
        private void OnDigit7(InputAction.CallbackContext _)            => DigitPressed?.Invoke(7);
        private void OnDigit8(InputAction.CallbackContext _)            => DigitPressed?.Invoke(8);
        private void OnDigit9(InputAction.CallbackContext _)            => DigitPressed?.Invoke(9);
    }
}
