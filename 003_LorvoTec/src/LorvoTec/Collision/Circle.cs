/*
 * A 2D circle given by a centre and a radius, with the squared radius computed once in the
 * constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Collision
{
	public struct Circle2D
	{
		public Vector2  Origin;
		public float    Radius;
		/// <summary>
		/// Nothing updates this after construction, so assigning Radius directly leaves it stale.
		/// </summary>
		public float    SqrRadius;

		public Circle2D(Vector2 c, float r)
		{
			Origin = c;
			Radius = r;
			SqrRadius = r * r;
		}
	}
}
