/*
 * An axis-aligned 2D box kept as minimum and maximum corners. It is built from two corners or as
 * the bounding square of a circle, and it tests whether a point lies inside.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Collision
{
	/// <summary>
	/// Axial Aligned Box
	/// </summary>
	public struct Box2D
	{
		public Vector2 Min;
		public Vector2 Max;

		public Vector2 Extents {  get { return Max - Min; } }

		public Box2D(Vector2 mn, Vector2 mx)
		{
			Min = mn;
			Max = mx;
		}

		public Box2D(Circle2D c)
		{
			Min = new Vector2(c.Origin.X - c.Radius, c.Origin.Y - c.Radius);
			Max = new Vector2(c.Origin.X + c.Radius, c.Origin.Y + c.Radius);
		}

		public bool    IsInside(Vector2 p)
		{
			// Points exactly on an edge count as inside, because each test uses strict
			// comparisons.
			if (p.X < Min.X) return false;
			if (p.X > Max.X) return false;
			if (p.Y < Min.Y) return false;
			if (p.Y > Max.Y) return false;
			return true;
		}


	}

}
