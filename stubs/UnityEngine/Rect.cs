// Stand-in for Unity's UnityEngine.Rect (a 2D rectangle by position and size) and RectOffset (layout padding).
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public Vector2 size => new Vector2(width, height);
	}

	[System.Serializable]
	public class RectOffset
	{
		public int right, top, bottom;

		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.right = right; this.top = top; this.bottom = bottom; }
	}
}
