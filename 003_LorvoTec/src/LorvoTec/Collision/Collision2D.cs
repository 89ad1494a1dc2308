/*
 * Overlap tests for circle against segment and circle against circle. On a hit each returns true
 * and fills a contact point, a unit normal and a penetration depth; otherwise it returns false
 * with a default Collision2D.
 */
using System;
using Microsoft.Xna.Framework;

namespace LorvoTec.Collision
{
	public struct Collision2D
	{
		#region Members
		public Vector2 Position;
		public Vector2 Normal;
		public float Depth;

		// If Collision object is available, its stored here
		public object Body;
		#endregion

		#region Constructors and Cloning
		public Collision2D(Vector2 P, Vector2 N, float d)
		{
			Position = P;
			Normal = N;
			Depth = d;
			Body = null;
		}
		#endregion

		#region Collisions
		public static bool Collide(Circle2D S, LineSegment2D L, out Collision2D col)
		{
			float T;
			float Dist2Line = Distance2D.SqrDist(S.Origin, L, out T);

			// Squared distances are compared so the square root is taken only on a hit; exact
			// touching counts as no hit.
			if (Dist2Line < S.SqrRadius)
			{
				Vector2 PointOnLine = L.Point(T);

				Vector2 Normal = S.Origin - PointOnLine;
				Normal.Normalize();

				col = new Collision2D(PointOnLine, Normal, S.Radius - (float)Math.Sqrt(Dist2Line));
				return true;
			}

			col = new Collision2D();
			return false;
		}

		public static bool Collide(Circle2D S1, Circle2D S2, out Collision2D col)
		{
			float Dist2 = Distance2D.SqrDist(S1.Origin, S2.Origin);
			float r_sum = S1.Radius + S2.Radius;
			r_sum *= r_sum;

			if ( Dist2 < r_sum)
			{
				Vector2 PointOnLine = S1.Origin - S2.Origin;
				PointOnLine.Normalize();

				// The normal points from S2 to S1, the contact lies on S2's surface, and the depth
				// is half the overlap, e.g. radii 2 and 3 at distance 4 give (5 − 4) × 0.5 = 0.5.
				col = new Collision2D(S2.Origin + PointOnLine * S2.Radius, PointOnLine, ((S1.Radius + S2.Radius) - (float)Math.Sqrt(Dist2)) * 0.5f);
				return true;
			}

			col = new Collision2D();
			return false;
		}
		#endregion
	}
}
