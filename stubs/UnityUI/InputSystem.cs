// Stand-in for Unity's Input System package (UnityEngine.InputSystem): InputAction with one keyboard
// binding ("<Keyboard>/enter"); an enabled action raises performed at the start of
// the frame (before Update) in which the host presses its key.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction : IDisposable
    {
        private static readonly List<InputAction> enabledActions = new List<InputAction>();
        private static bool hooked;

        private readonly string key;

        /// <summary>
        /// The name is ignored in this stub, and only the binding's last path segment is kept,
        /// lowercased; the Input System keeps both.
        /// </summary>
        public InputAction(string name = null, string binding = null)
        {
            // "<Keyboard>/enter" -> "enter"
            key = binding == null ? null : binding.Substring(binding.LastIndexOf('/') + 1).ToLowerInvariant();
        }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            if (enabledActions.Contains(this)) return;
            if (!hooked)
            {
                hooked = true;
                EngineHost.EarlyUpdate += Poll;
                EngineHost.ResetHandlers += () => enabledActions.Clear();
            }
            enabledActions.Add(this);
        }

        public void Disable()
        {
            enabledActions.Remove(this);
        }

        public void Dispose()
        {
            Disable();
            performed = null;
        }

        private static void Poll()
        {
            foreach (InputAction action in enabledActions.ToArray())
            {
                if (enabledActions.Contains(action) && action.key != null && EngineHost.IsKeyDown(action.key))
                {
                    try
                    {
                        action.performed?.Invoke(new CallbackContext());
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public struct CallbackContext
        {
        }
    }
}
