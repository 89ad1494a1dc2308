/*
 * A 2D segment stored in parametric form, as a start point plus the offset to the end point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Collision
{
	public struct LineSegment2D
	{
		public Vector2 Origin;
		public Vector2 Direction;

		public LineSegment2D(Vector2 P1, Vector2 P2)
		{
			Origin = P1;
			Direction = P2 - P1;
		}

		/// <summary>
		/// T = 0 gives the start point, T = 1 the end point and T = 0.5 the midpoint; T outside
		/// 0..1 lies beyond the segment.
		/// </summary>
		public Vector2 Point(float T)
		{
			return Origin + (Direction * T);
		}


	}
}
