/*
 * Plays the SoundManager click sound on a left click, or when the event data is null, unless a
 * Selectable on this object reports itself non-interactable; with no SoundManager instance, the
 * click is silent.
 */
using ElroDex.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ElroDex.UI
{
    [DisallowMultipleComponent]
    public class UIClickSound : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Selectable selectable = GetComponent<Selectable>();
            if (selectable != null && !selectable.IsInteractable())
            {
                return;
            }

            if (SoundManager.instance != null)
            {
                SoundManager.instance.PlayClick();
            }
        }
    }
}
