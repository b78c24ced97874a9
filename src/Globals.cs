using UnityEngine.UI;

/// <summary>
/// Helpers shared by the stages.
/// </summary>
public static class Globals
{
    /// <summary>
    /// Sets only the alpha of the graphic's colour.
    /// </summary>
    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
