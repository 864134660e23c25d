/*
 * Keeps an on/off pair of objects and a FunRollerManager's wheel zoom in step with one flag that a
 * button flips. Start seeds the flag from startOn, applies it once, then subscribes the button,
 * and each click inverts the flag and reapplies it.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.FunRoller
{
    public class WheelONOFF_TOOGLE : MonoBehaviour
    {
        [SerializeField]
        private bool startOn = true;

        [SerializeField]
        [FormerlySerializedAs("OFF")]
        private GameObject _offObject;
        [SerializeField]
        [FormerlySerializedAs("ON")]
        private GameObject _onObject;
        [SerializeField]
        [FormerlySerializedAs("toggleButton")]
        private Button _toggleButton;
        [SerializeField]
        [FormerlySerializedAs("funRollerManager")]
        private FunRollerManager _funRollerManager;

        private bool isONActive;

        private void Start()
        {
            if (_funRollerManager == null)
            {
                // When none is assigned, the first manager found in the scene is used; if there is
                // none, zoom is left alone.
                _funRollerManager = FindAnyObjectByType<FunRollerManager>();
            }

            isONActive = startOn;

            // Applied before any click, so visuals and zoom match startOn from the start.
            ApplyState();

            if (_toggleButton != null)
            {
                _toggleButton.onClick.AddListener(ToggleObjects);
            }
        }

        private void ToggleObjects()
        {
            isONActive = !isONActive;
            ApplyState();
        }

        private void ApplyState()
        {
            if (_offObject != null)
            {
                // The off object takes the inverse, so only one of the pair is shown when both are
                // set.
                _offObject.SetActive(!isONActive);
            }

            if (_onObject != null)
            {
                _onObject.SetActive(isONActive);
            }

            if (_funRollerManager != null)
            {
                _funRollerManager.SetWheelZoomEnabled(isONActive);
            }
        }
    }
}
