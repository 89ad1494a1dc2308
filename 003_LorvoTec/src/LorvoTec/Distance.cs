using System;
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    // Compute squared distance from a Point or Line to another 3D object.
    // The 3D twin of Collision.Distance2D. Triangle parameters (S,T) are such that
    // the closest point is Triangle.GetPoint(S,T) = Origin + Edge0*S + Edge1*T.
    public class Distance
    {
        /// <summary>
        /// T is the clamped fraction along the segment. For example, segment (0,0,0) to (4,0,0) and
        /// point (1,2,0) give T = 4 / 16 = 0.25, nearest (1,0,0), result 4. A zero-length segment
        /// gives T = 0 and the distance to Origin.
        /// </summary>
        public static float SqrDist(Vector3 Position, LineSegment LineSeg, out float T)
        {
            Vector3 diff = Position - LineSeg.Origin;

            float len = Vector3.Dot(LineSeg.Direction, LineSeg.Direction);

            T = (len > 0.0f) ? Vector3.Dot(diff, LineSeg.Direction) / len : 0.0f;    // normalized distance along dir from origin
            T = (T < 0.0f) ? 0.0f : T;            // clamp to start
            T = (T > 1.0f) ? 1.0f : T;            // clamp to end

            Vector3 nearest = LineSeg.Point(T);

            Vector3 diff2 = nearest - Position;
            return Vector3.Dot(diff2, diff2);
        }

        public static float SqrDist(Vector3 P1, Vector3 P2)
        {
            Vector3 test = (P2 - P1);
            return Vector3.Dot(test, test);
        }

        // Point to triangle (Eberly, "Distance Between Point and Triangle in 3D").
        // The (S,T) plane is split into regions by the triangle edges:
        //
        //        T
        //    \ 2 |
        //     \  |
        //      \ |
        //       \|
        //        |\
        //      3 | \  1
        //        | 0\
        //    ----+---\----- S
        //      4 | 5  \  6
        //
        // The unconstrained minimum of |B + S*E0 + T*E1 - P|^2 says which region,
        // and from there which edge or vertex the closest point lies on.
        public static float SqrDistance(Vector3 Point, Triangle Tri, out float S, out float T)
        {
            Vector3 diff = Tri.Origin - Point;
            float a00 = Vector3.Dot(Tri.Edge0, Tri.Edge0);
            float a01 = Vector3.Dot(Tri.Edge0, Tri.Edge1);
            float a11 = Vector3.Dot(Tri.Edge1, Tri.Edge1);
            float b0 = Vector3.Dot(diff, Tri.Edge0);
            float b1 = Vector3.Dot(diff, Tri.Edge1);
            // Equals a00 * a11 * sin^2 of the angle between the two edges.
            float det = Math.Abs(a00 * a11 - a01 * a01);

            // The relative test does not depend on scale. It treats edges whose angle has a sine
            // below 0.001 as parallel, whatever their lengths. A zero-length edge also lands here.
            if (det <= 1e-6f * a00 * a11 || a00 <= 0.0f || a11 <= 0.0f)
            {
                // Degenerate (flat) triangle: nearest of its three edges.
                return SqrDistanceDegenerate(Point, Tri, out S, out T);
            }

            // S and T are still scaled by det, which is why S + T is compared with det. Only
            // region 0 divides it out.
            S = a01 * b1 - a11 * b0;
            T = a01 * b0 - a00 * b1;

            if (S + T <= det)
            {
                if (S < 0.0f)
                {
                    if (T < 0.0f)
                    {
                        // region 4
                        if (b0 < 0.0f)
                        {
                            T = 0.0f;
                            S = (-b0 >= a00) ? 1.0f : -b0 / a00;
                        }
                        else
                        {
                            S = 0.0f;
                            T = EdgeParam(b1, a11);
                        }
                    }
                    else
                    {
                        // region 3
                        S = 0.0f;
                        T = EdgeParam(b1, a11);
                    }
                }
                else if (T < 0.0f)
                {
                    // region 5
                    T = 0.0f;
                    S = EdgeParam(b0, a00);
                }
                else
                {
                    // region 0, inside
                    float invDet = 1.0f / det;
                    S *= invDet;
                    T *= invDet;
                }
            }
            else
            {
                if (S < 0.0f)
                {
                    // region 2
                    float tmp0 = a01 + b0;
                    float tmp1 = a11 + b1;
                    if (tmp1 > tmp0)
                    {
                        float numer = tmp1 - tmp0;
                        // The squared length of the third edge, Edge1 - Edge0. It is nonzero once
                        // flat triangles are excluded.
                        float denom = a00 - 2.0f * a01 + a11;
                        S = (numer >= denom) ? 1.0f : numer / denom;
                        // S + T = 1 puts the point on the third edge.
                        T = 1.0f - S;
                    }
                    else
                    {
                        S = 0.0f;
                        T = (tmp1 <= 0.0f) ? 1.0f : EdgeParam(b1, a11);
                    }
                }
                else if (T < 0.0f)
                {
                    // region 6
                    float tmp0 = a01 + b1;
                    float tmp1 = a00 + b0;
                    if (tmp1 > tmp0)
                    {
                        float numer = tmp1 - tmp0;
                        float denom = a00 - 2.0f * a01 + a11;
                        T = (numer >= denom) ? 1.0f : numer / denom;
                        S = 1.0f - T;
                    }
                    else
                    {
                        T = 0.0f;
                        S = (tmp1 <= 0.0f) ? 1.0f : EdgeParam(b0, a00);
                    }
                }
                else
                {
                    // region 1
                    float numer = a11 + b1 - a01 - b0;
                    if (numer <= 0.0f)
                    {
                        S = 0.0f;
                    }
                    else
                    {
                        float denom = a00 - 2.0f * a01 + a11;
                        S = (numer >= denom) ? 1.0f : numer / denom;
                    }
                    T = 1.0f - S;
                }
            }

            // measure from the point itself rather than expanding the quadratic: no cancellation
            return SqrDist(Point, Tri.GetPoint(S, T));
        }

        // Segment to triangle: zero where the segment passes through the triangle
        // (SegT is then the crossing), otherwise the nearest of segment-vs-each-edge
        // and each-endpoint-vs-triangle.
        public static float SqrDistance(LineSegment Seg, Triangle Tri, out float SegT, out float S, out float T)
        {
            if (Crosses(Seg, Tri, out SegT, out S, out T))
                return 0.0f;

            float Best, Dist, t0, t1, s, t;

            // start point
            Best = SqrDistance(Seg.Origin, Tri, out S, out T);
            SegT = 0.0f;

            // end point
            Dist = SqrDistance(Seg.Origin + Seg.Direction, Tri, out s, out t);
            // Only a strictly smaller distance replaces Best, so ties keep the earlier candidate.
            if (Dist < Best)
            {
                Best = Dist; SegT = 1.0f; S = s; T = t;
            }

            // edge 0: Origin -> Origin+Edge0, (u,0)
            Dist = SqrDist(Seg, new LineSegment(Tri.Origin, Tri.Origin + Tri.Edge0), out t0, out t1);
            if (Dist < Best)
            {
                Best = Dist; SegT = t0; S = t1; T = 0.0f;
            }

            // edge 1: Origin -> Origin+Edge1, (0,u)
            Dist = SqrDist(Seg, new LineSegment(Tri.Origin, Tri.Origin + Tri.Edge1), out t0, out t1);
            if (Dist < Best)
            {
                Best = Dist; SegT = t0; S = 0.0f; T = t1;
            }

            // edge 2: Origin+Edge0 -> Origin+Edge1, (1-u,u)
            Dist = SqrDist(Seg, new LineSegment(Tri.Origin + Tri.Edge0, Tri.Origin + Tri.Edge1), out t0, out t1);
            if (Dist < Best)
            {
                // A point u along the third edge is Origin + Edge0*(1-u) + Edge1*u, which gives S
                // = 1-u and T = u.
                Best = Dist; SegT = t0; S = 1.0f - t1; T = t1;
            }

            return Best;
        }

        // Segment to segment (closest points of two segments, clamped to both).
        static float SqrDist(LineSegment L0, LineSegment L1, out float T0, out float T1)
        {
            Vector3 d0 = L0.Direction;
            Vector3 d1 = L1.Direction;
            Vector3 r = L0.Origin - L1.Origin;

            float a = Vector3.Dot(d0, d0);
            float e = Vector3.Dot(d1, d1);
            float f = Vector3.Dot(d1, r);

            if (a <= 0.0f && e <= 0.0f)
            {
                T0 = 0.0f;
                T1 = 0.0f;
            }
            else if (a <= 0.0f)
            {
                T0 = 0.0f;
                T1 = Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d0, r);
                if (e <= 0.0f)
                {
                    T1 = 0.0f;
                    T0 = Clamp01(-c / a);
                }
                else
                {
                    float b = Vector3.Dot(d0, d1);
                    // Never negative in exact arithmetic (Cauchy-Schwarz). Rounding down to zero
                    // or below is treated as parallel.
                    float denom = a * e - b * b;

                    // parallel: any T0 will do, take the start
                    T0 = (denom > 0.0f) ? Clamp01((b * f - c * e) / denom) : 0.0f;
                    // T1 follows from T0. When it falls outside 0..1 it is clamped, and T0 is
                    // recomputed against that end of L1.
                    T1 = (b * T0 + f) / e;

                    if (T1 < 0.0f)
                    {
                        T1 = 0.0f;
                        T0 = Clamp01(-c / a);
                    }
                    else if (T1 > 1.0f)
                    {
                        T1 = 1.0f;
                        T0 = Clamp01((b - c) / a);
                    }
                }
            }

            return SqrDist(L0.Point(T0), L1.Point(T1));
        }

        // Does the segment pass through the triangle's face? If so where.
        static bool Crosses(LineSegment Seg, Triangle Tri, out float SegT, out float S, out float T)
        {
            SegT = 0.0f;
            S = 0.0f;
            T = 0.0f;

            Vector3 N = Vector3.Cross(Tri.Edge0, Tri.Edge1);
            float denom = Vector3.Dot(N, Seg.Direction);
            // Tests exact zero only. Nearly parallel segments give a huge u, which fails the range
            // test below.
            if (denom == 0.0f)
                return false;   // parallel to the plane; edges and endpoints cover it

            float u = Vector3.Dot(N, Tri.Origin - Seg.Origin) / denom;
            if (u < 0.0f || u > 1.0f)
                return false;

            Vector3 w = Seg.Point(u) - Tri.Origin;
            float a00 = Vector3.Dot(Tri.Edge0, Tri.Edge0);
            float a01 = Vector3.Dot(Tri.Edge0, Tri.Edge1);
            float a11 = Vector3.Dot(Tri.Edge1, Tri.Edge1);
            float d0 = Vector3.Dot(w, Tri.Edge0);
            float d1 = Vector3.Dot(w, Tri.Edge1);
            float det = a00 * a11 - a01 * a01;
            if (det <= 0.0f)
                return false;

            // s and t solve the 2x2 system expressing w in the edge basis. Points on edges and
            // corners count as inside.
            float s = (a11 * d0 - a01 * d1) / det;
            float t = (a00 * d1 - a01 * d0) / det;
            if (s < 0.0f || t < 0.0f || s + t > 1.0f)
                return false;

            SegT = u;
            S = s;
            T = t;
            return true;
        }

        /// <summary>
        /// Ties keep the earlier edge.
        /// </summary>
        static float SqrDistanceDegenerate(Vector3 Point, Triangle Tri, out float S, out float T)
        {
            float u, Dist, Best;

            Best = SqrDist(Point, new LineSegment(Tri.Origin, Tri.Origin + Tri.Edge0), out u);
            S = u; T = 0.0f;

            Dist = SqrDist(Point, new LineSegment(Tri.Origin, Tri.Origin + Tri.Edge1), out u);
            if (Dist < Best)
            {
                Best = Dist; S = 0.0f; T = u;
            }

            Dist = SqrDist(Point, new LineSegment(Tri.Origin + Tri.Edge0, Tri.Origin + Tri.Edge1), out u);
            if (Dist < Best)
            {
                Best = Dist; S = 1.0f - u; T = u;
            }

            return Best;
        }

        // Minimise along an edge from the triangle origin: b is diff.Edge, a is Edge.Edge.
        static float EdgeParam(float b, float a)
        {
            // Minimises a*u^2 + 2*b*u over 0..1, which is u = -b/a clamped. For example, b -3 and
            // a 4 give 0.75. A b of zero or more means the edge runs away from the point, so its
            // start is nearest.
            if (b >= 0.0f)
                return 0.0f;
            if (-b >= a)
                return 1.0f;
            return -b / a;
        }

        static float Clamp01(float v)
        {
            return (v < 0.0f) ? 0.0f : ((v > 1.0f) ? 1.0f : v);
        }
    }
}
