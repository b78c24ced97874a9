using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something the player drags onto the stage's objects: it follows the pointer while dragged and
/// goes back to its place when the drag ends.
/// </summary>
public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public bool isDragging;

    Vector3 startPosition;

    public void OnBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
        startPosition = transform.localPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.localPosition = eventData.position;
    }

    /// <summary>
    /// Also called with null by Stage12, which ends the drag itself before it hides the sword.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        transform.localPosition = startPosition;
    }
}
