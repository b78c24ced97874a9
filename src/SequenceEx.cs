using DG.Tweening;
using UnityEngine;

/// <summary>
/// Moves that the stages append to their sequences.
/// </summary>
public static class SequenceEx
{
    /// <summary>
    /// Two short hops up and back down, ending where the object stood.
    /// </summary>
    public static Sequence JumpTwice(this Sequence seq, RectTransform t)
    {
        for (var i = 0; i < 2; i++)
        {
            seq.Append(t.DOLocalMoveY(20f, 0.1f).SetRelative());
            seq.Append(t.DOLocalMoveY(-20f, 0.1f).SetRelative());
        }
        return seq;
    }

    /// <summary>
    /// Scales x and y by delta from the scale at the time this step starts.
    /// </summary>
    public static Sequence ScaleXY(this Sequence seq, RectTransform t, float delta)
    {
        return seq.Append(t.DOScale(new Vector3(delta, delta, 0), 0.2f).SetRelative());
    }
}
