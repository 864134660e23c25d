// Stand-in for Unity's uGUI package (UnityEngine.UI): the components keep what is set on them; a Button takes
// the left click the host delivers (OnPointerClick) and invokes onClick when it is active and interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Text : Graphic
    {
        private string _text = "";

        public string text { get { return _text; } set { _text = value ?? ""; } }
    }

    public struct Navigation
    {
        public enum Mode { None, Automatic }

        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition { None, ColorTint }

        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
        public Image image => targetGraphic as Image;

        /// <summary>
        /// Only the interactable flag counts in this stub, whereas uGUI also honours parent
        /// CanvasGroups that block interaction.
        /// </summary>
        public bool IsInteractable() { return interactable; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A left click invokes onClick when the button is active, enabled and interactable.
        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!isActiveAndEnabled || !IsInteractable()) return;
            onClick.Invoke();
        }
    }

    public class InputField : Selectable
    {
        public enum ContentType { Standard, Password }

        private string _text = "";

        public string text { get { return _text; } set { _text = value ?? ""; } }
        public ContentType contentType { get; set; }

        /// <summary>
        /// This does nothing in this stub, while uGUI refreshes the field's displayed label text.
        /// </summary>
        public void ForceLabelUpdate() { }
    }

    public class Slider : Selectable
    {
        private float _value;

        /// <summary>
        /// The range is fixed at 0 to 1 in this stub, whereas uGUI lets minValue and maxValue be
        /// set.
        /// </summary>
        public float minValue { get; }
        public float maxValue { get; } = 1f;
        public float value { get { return _value; } set { _value = Mathf.Clamp(value, minValue, maxValue); } }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }
}
