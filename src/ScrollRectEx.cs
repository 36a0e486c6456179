/*
 * Replaces drag scrolling with item dragging: the base drag handlers are never called, so dragging
 * does not scroll, and a selected slot is told when a drag starts and ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ScrollRectEx : ScrollRect {

	private InventorySlotController dragController;

	public override void OnBeginDrag (PointerEventData eventData)
	{
		if (eventData.selectedObject != null)
		{
			var isc = eventData.selectedObject.GetComponent<InventorySlotController>();
			dragController = isc;
			if (isc != null)
			{
				isc.StartDrag();
			}
		}
	}

	public override void OnDrag(PointerEventData eventData)
	{
	}

	public override void OnEndDrag (PointerEventData eventData)
	{
		if (dragController != null)
		{
			dragController.StopDrag();
		}		
	}
}
