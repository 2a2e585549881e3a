// A plain stand-in of Unity's types that the mod uses (see the README); nothing is drawn.
namespace UnityEngine
{
    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Read-only in this stub, unlike Unity's Rect, whose xMax setter also changes width.
        /// </summary>
        public float xMax => x + width;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color red => new Color(1f, 0f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class GUI
    {
        public static Color color = Color.white;
    }
}
