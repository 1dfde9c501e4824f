// Stand-in for Unity's UnityEngine.EventSystems: the UIBehaviour base of UI components, EventTrigger (only switched
// on and off here) and the drag handler interfaces with the pointer data they receive. No input is routed here.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }

	public class EventTrigger : MonoBehaviour { }

	public abstract class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public Vector2 delta;
	}

	public interface IEventSystemHandler { }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
