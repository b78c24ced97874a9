// Stand-in for the engine's UI components (UnityEngine.UI), not the engine: the colour, sprite and
// text that the game's scripts set and read. Nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Component
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Image : Graphic
    {
        public Sprite sprite;

        /// <summary>The placeholder sprites have no pixel size, so the size stays as it is.</summary>
        public void SetNativeSize()
        {
        }
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}
