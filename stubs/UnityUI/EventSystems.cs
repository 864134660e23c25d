// Stand-in for Unity's event system (UnityEngine.EventSystems): the pointer-click handler interface and
// the click's data (the host delivers clicks).
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; }
    }

    public class PointerEventData
    {
        public enum InputButton { Left }

        public PointerEventData(EventSystem eventSystem) { }

        public InputButton button { get; set; }
    }
}
