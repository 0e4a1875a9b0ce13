// Stand-in of the game: the one engine type that the mod uses.
namespace UnityEngine {
    public struct Color {
        public float r, g, b;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }

        public static Color white => new Color(1f, 1f, 1f);

        public override string ToString() => $"RGB({r:0.00}, {g:0.00}, {b:0.00})";
    }
}
