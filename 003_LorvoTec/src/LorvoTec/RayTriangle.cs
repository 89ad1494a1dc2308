/*
 * Defines small geometry types for intersection work. A sphere caches its squared radius, a
 * segment is stored as a start point plus an offset, and a triangle is stored as one corner plus
 * two edge vectors. Points on segments and triangles are found from parameters.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public struct Sphere
    {
        public Vector3 Origin;
        public float Radius;
        /// <summary>
        /// Computed once in the constructor; assigning Radius later leaves it stale.
        /// </summary>
        public float SqrRadius;

        public Sphere(Vector3 c, float r)
        {
            Origin = c;
            Radius = r;
            SqrRadius = r*r;
        }
    }

    public struct LineSegment
    {
        public Vector3 Origin;
        public Vector3 Direction;

        public LineSegment(Vector3 P1, Vector3 P2)
        {
            Origin = P1;
            Direction = P2 - P1;
        }

        /// <summary>
        /// T of 0 gives P1 and T of 1 gives P2; values outside 0 to 1 extend past the ends.
        /// </summary>
        public Vector3 Point(float T)
        {
            return (Origin + (Direction * T));
        }
    }

    public class Triangle
    {
        public Vector3 Origin;
        public Vector3 Edge0;
        public Vector3 Edge1;

        public Triangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Origin = v1;
            Edge0 = v2 - v1;
            Edge1 = v3 - v1;
        }

        /// <summary>
        /// (0,0) gives v1, (1,0) gives v2 and (0,1) gives v3; the point lies in the triangle when T
        /// and S are non-negative and T + S is at most 1.
        /// </summary>
        public Vector3 GetPoint(float T, float S)
        {
            return Origin + (Edge0 * T) + (Edge1 * S);
        }
    }
}
