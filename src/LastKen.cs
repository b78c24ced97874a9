using UnityEngine;

/// <summary>
/// One of the swords of Stage12, got in stage stageNumber; the player drags it onto the demon king.
/// </summary>
public class LastKen : MonoBehaviour
{
    public int stageNumber;

    /// <summary>
    /// True while its Draggable is dragged.
    /// </summary>
    public bool isDragging
    {
        get { return GetComponent<Draggable>().isDragging; }
    }
}
