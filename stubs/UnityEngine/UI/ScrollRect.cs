// Stand-in for Unity's UnityEngine.UI.ScrollRect: keeps the scroll position it is given and follows drags
// it is handed; nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		Vector2 m_Position = new Vector2(0f, 1f);

		public RectTransform content;
		public RectTransform viewport;
		public Scrollbar verticalScrollbar;
		public bool horizontal = true;
		public bool vertical = true;

		public Vector2 normalizedPosition { get => m_Position; set => m_Position = value; }
		public float verticalNormalizedPosition { get => m_Position.y; set => normalizedPosition = new Vector2(m_Position.x, value); }

		public void StopMovement() { }

		public void OnBeginDrag(PointerEventData eventData) => StopMovement();
		public void OnEndDrag(PointerEventData eventData) { }

		// A drag moves the content with the pointer, over the part of it that does not fit the viewport.
		public void OnDrag(PointerEventData eventData)
		{
			if (content == null)
				return;
			Vector2 free = content.rect.size - (viewport != null ? viewport : (RectTransform)transform).rect.size, p = m_Position;
			if (horizontal && free.x > 0f)
				p.x = Mathf.Clamp01(p.x - eventData.delta.x / free.x);
			if (vertical && free.y > 0f)
				p.y = Mathf.Clamp01(p.y - eventData.delta.y / free.y);
			normalizedPosition = p;
		}
	}
}
