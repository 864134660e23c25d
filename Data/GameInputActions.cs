/*
 * Builds twelve keyboard actions in the constructor: Submit, ClaimWinnings and ten digits. All of
 * them also go into one array, so enabling, disabling and disposing always treat the whole set
 * together. Gameplay hands out a small struct view that reads the fields of this same instance, so
 * every view shares one set of actions.
 */
using System;
using UnityEngine.InputSystem;

namespace ElroDex.Data
{
    /// <summary>
    /// Gameplay input actions, shaped like the C# wrapper Unity generates from an .inputactions
    /// asset: one "Gameplay" map reached through <see cref="Gameplay"/>.
    ///
    ///   Submit        = Enter
    ///   ClaimWinnings = C
    ///   Digit0..9     = the 0-9 keys of the top row
    ///
    /// Driven by InputManager, which enables, disables and disposes it.
    /// </summary>
    public class GameInputActions : IDisposable
    {
        // Gameplay
        private readonly InputAction m_Gameplay_Submit;
        private readonly InputAction m_Gameplay_ClaimWinnings;
        private readonly InputAction[] m_Gameplay_Digits;
        private readonly InputAction[] m_Gameplay_All;

        public GameInputActions()
        {
            m_Gameplay_Submit = new InputAction("Submit", binding: "<Keyboard>/enter");
            m_Gameplay_ClaimWinnings = new InputAction("ClaimWinnings", binding: "<Keyboard>/c");

            m_Gameplay_Digits = new InputAction[10];
            for (int i = 0; i < m_Gameplay_Digits.Length; i++)
            {
                // For i = 3 the binding path is "<Keyboard>/3", so each action's name and key both
                // carry its index.
                m_Gameplay_Digits[i] = new InputAction("Digit" + i, binding: "<Keyboard>/" + i);
            }

            // Two named actions plus ten digits gives a size of 12: Submit at 0, ClaimWinnings at
            // 1, digits at 2 to 11.
            m_Gameplay_All = new InputAction[2 + m_Gameplay_Digits.Length];
            m_Gameplay_All[0] = m_Gameplay_Submit;
            m_Gameplay_All[1] = m_Gameplay_ClaimWinnings;
            // Digit i lands at index i + 2, so Digit0 sits at 2 and Digit9 at 11.
            Array.Copy(m_Gameplay_Digits, 0, m_Gameplay_All, 2, m_Gameplay_Digits.Length);
        }

        /// <summary>
        /// All twelve actions are disposed through the combined array, including every digit.
        /// </summary>
        public void Dispose()
        {
            foreach (InputAction action in m_Gameplay_All)
            {
                action.Dispose();
            }
        }

        /// <summary>
        /// Each read builds a new struct that holds only a reference to this wrapper, so every copy
        /// returns the same action objects.
        /// </summary>
        public GameplayActions Gameplay => new GameplayActions(this);

        public struct GameplayActions
        {
            private GameInputActions m_Wrapper;

            public GameplayActions(GameInputActions wrapper) { m_Wrapper = wrapper; }

            public InputAction Submit => m_Wrapper.m_Gameplay_Submit;
            public InputAction ClaimWinnings => m_Wrapper.m_Gameplay_ClaimWinnings;
            /// <summary>
            /// The number in each property name equals its index in the digit array.
            /// </summary>
            public InputAction Digit0 => m_Wrapper.m_Gameplay_Digits[0];
            public InputAction Digit1 => m_Wrapper.m_Gameplay_Digits[1];
            public InputAction Digit2 => m_Wrapper.m_Gameplay_Digits[2];
            public InputAction Digit3 => m_Wrapper.m_Gameplay_Digits[3];
            public InputAction Digit4 => m_Wrapper.m_Gameplay_Digits[4];
            public InputAction Digit5 => m_Wrapper.m_Gameplay_Digits[5];
            public InputAction Digit6 => m_Wrapper.m_Gameplay_Digits[6];
            public InputAction Digit7 => m_Wrapper.m_Gameplay_Digits[7];
            public InputAction Digit8 => m_Wrapper.m_Gameplay_Digits[8];
            public InputAction Digit9 => m_Wrapper.m_Gameplay_Digits[9];

            /// <summary>
            /// There is no per-action switch, so Enable turns on all twelve actions at once and
            /// Disable turns them all off.
            /// </summary>
            public void Enable()
            {
                foreach (InputAction action in m_Wrapper.m_Gameplay_All)
                {
                    action.Enable();
                }
            }

            public void Disable()
            {
                foreach (InputAction action in m_Wrapper.m_Gameplay_All)
                {
                    action.Disable();
                }
            }
        }
    }
}
