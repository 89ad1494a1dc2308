/*
 * Provides min and max helpers for ints, floats and XNA vectors, plus a 2D axis-aligned box built
 * on them. Bounds2D is reset with Invalidate and then grown with Accumulate. It then answers point
 * containment, overlap and box containment tests, and every test treats edges as inside.
 */
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    public class MathsHelp
    {
        public static int Max(int Lhs, int Rhs)
        {
            return (Lhs > Rhs) ? Lhs : Rhs;
        }

        public static int Min(int Lhs, int Rhs)
        {
            return (Lhs < Rhs) ? Lhs : Rhs;
        }

        /// <summary>
        /// If the comparison is false the result is Rhs, so Max(NaN, 1) gives 1 but Max(1, NaN)
        /// gives NaN.
        /// </summary>
        public static float Max(float Lhs, float Rhs)
        {
            return (Lhs > Rhs) ? Lhs : Rhs;
        }

        public static float Min(float Lhs, float Rhs)
        {
            return (Lhs < Rhs) ? Lhs : Rhs;
        }

        /// <summary>
        /// Works per component, so the result can mix both inputs: Max((1,5),(3,2)) gives (3,5).
        /// </summary>
        public static Vector2 Max(Vector2 Lhs, Vector2 Rhs)
        {
            return new Vector2(MathsHelp.Max(Lhs.X, Rhs.X), MathsHelp.Max(Lhs.Y, Rhs.Y));
        }

        public static Vector4 Max(Vector4 Lhs, Vector4 Rhs)
        {
            return new Vector4(MathsHelp.Max(Lhs.X, Rhs.X), MathsHelp.Max(Lhs.Y, Rhs.Y), MathsHelp.Max(Lhs.Z, Rhs.Z), MathsHelp.Max(Lhs.W, Rhs.W)); ;
        }

        public static Vector2 Min(Vector2 Lhs, Vector2 Rhs)
        {
            return new Vector2(MathsHelp.Min(Lhs.X, Rhs.X), MathsHelp.Min(Lhs.Y, Rhs.Y));
        }

        public static Vector4 Min(Vector4 Lhs, Vector4 Rhs)
        {
            return new Vector4(MathsHelp.Min(Lhs.X, Rhs.X), MathsHelp.Min(Lhs.Y, Rhs.Y), MathsHelp.Min(Lhs.Z, Rhs.Z), MathsHelp.Min(Lhs.W, Rhs.W)); ;
        }
    }

    public struct Bounds2D
    {
        public Vector2 Min;
        public Vector2 Max;

        public Bounds2D(Vector2 min, Vector2 max)
        {
            this.Min = min;
            this.Max = max;
        }

        public Vector2 Centre()
        {
            return (Min + Max) * 0.5f;
        }

        /// <summary>
        /// Makes the box inverted (Min above Max), so the first Accumulate sets both corners to
        /// that point. For example, Accumulate((3,4)) gives Min = Max = (3,4).
        /// </summary>
        public void Invalidate()
        {
            Min = new Vector2(10000.0f, 10000.0f);
            Max = new Vector2(-10000.0f, -10000.0f);
        }

        /// <summary>
        /// Grows the box just enough to include pt; each call can only widen it.
        /// </summary>
        public void Accumulate(Vector2 pt)
        {
            Min = MathsHelp.Min(Min, pt);
            Max = MathsHelp.Max(Max, pt);
        }

        /// <summary>
        /// Edges count as inside, so a point lying exactly on Max is accepted.
        /// </summary>
        public bool IsInside(Vector2 pt)
        {
            if (pt.X < Min.X) { return false; }
            if (pt.X > Max.X) { return false; }
            if (pt.Y < Min.Y) { return false; }
            if (pt.Y > Max.Y) { return false; }
            return true;
        }

        /// <summary>
        /// Returns false only when the boxes are separated along one axis; boxes that merely touch
        /// at an edge count as intersecting.
        /// </summary>
        public bool Intersects(Bounds2D Rhs)
        {
            if (Rhs.Min.X > Max.X) { return false; }
            if (Rhs.Min.Y > Max.Y) { return false; }
            if (Min.X > Rhs.Max.X) { return false; }
            if (Min.Y > Rhs.Max.Y) { return false; }

            return true;
        }

        /// <summary>
        /// True when Rhs lies wholly within this box; shared edges are allowed.
        /// </summary>
        public bool IsInside(Bounds2D Rhs)
        {
            if (Rhs.Min.X < Min.X) { return false; }
            if (Rhs.Max.X > Max.X) { return false; }
            if (Rhs.Min.Y < Min.Y) { return false; }
            if (Rhs.Max.Y > Max.Y) { return false; }
            return true;
        }

        /// <summary>
        /// Width times height of the box, taken from Max - Min.
        /// </summary>
        private float CalculateArea()
        {
            Vector2 Diff = Max - Min;
            return Diff.X * Diff.Y;
        }
    }
}
