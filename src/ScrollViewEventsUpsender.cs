using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Passes drags on an inner scroll view up to the outer parentScrollRect, so dragging over a shop card
/// scrolls the shop.
/// </summary>
public class ScrollViewEventsUpsender : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	public ScrollRect parentScrollRect;

	public void OnBeginDrag(PointerEventData eventData)
	{
		parentScrollRect.OnBeginDrag(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		parentScrollRect.OnDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		parentScrollRect.OnEndDrag(eventData);
	}
}
