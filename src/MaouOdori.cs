using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Dances its object while enabled, swaying and hopping once a second around its rest pose;
/// Modoru stops the dance and brings the object back to that pose.
/// </summary>
public class MaouOdori : MonoBehaviour
{
    Vector3 restPosition;
    Vector3 restAngles;
    bool odoru;
    float odoruTime;

    void Awake()
    {
        restPosition = transform.localPosition;
        restAngles = transform.eulerAngles;
    }

    void OnEnable()
    {
        odoru = true;
    }

    void Update()
    {
        if (!odoru) return;
        odoruTime += Time.deltaTime;
        var beat = MathF.Sin(odoruTime * MathF.PI * 2);
        transform.eulerAngles = restAngles + new Vector3(0, 0, beat * 10f);
        transform.localPosition = restPosition + new Vector3(0, MathF.Abs(beat) * 10f);
    }

    /// <summary>
    /// Stops the dance; the returned sequence brings the object back to its rest pose.
    /// </summary>
    public Sequence Modoru()
    {
        odoru = false;
        return DOTween.Sequence()
            .Append(transform.DORotate(restAngles, 0.2f))
            .Join(transform.DOLocalMove(restPosition, 0.2f));
    }
}
