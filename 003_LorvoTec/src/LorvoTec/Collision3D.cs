using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace LorvoTec
{
    // Structure to return detected collisions.
    public struct Collision3D
    {
        public Vector3 Position;

        public Vector3 Normal;

        public float Depth;

        public object Body;

        public Collision3D(Vector3 P,Vector3 N,float d)
        {
            Position = P;
            Normal = N;
            Depth = d;
            Body = null;
        }

        //Detect 3d collisions between two 3D primitive objects with some
        //good comments about getting normals, penetration etc.
        public static bool Collide(Sphere S,LineSegment L,out Collision3D col)
        {
            float T;

            float SqrDist = Distance.SqrDist(S.Origin,L,out T);

            // The strict test means a sphere that exactly touches the segment does not count as a
            // hit. Comparing squared values keeps the square root off the no-hit path.
            if(SqrDist < S.SqrRadius)
            {
                Vector3 P = L.Point(T);    // collision point

                // The normal points from the contact point toward the sphere centre. If the centre
                // lies on the segment, N has zero length and gives no direction.
                Vector3 N = S.Origin-P;       // Surface normal
                N.Normalize();

                // Depth is radius minus distance. For example, radius 2 and SqrDist 1 give depth
                // 1.
                col = new Collision3D(P,N,S.Radius-(float)Math.Sqrt(SqrDist));   // colision point,normal and penetration depth

                return true;
            }

            // This default has zero vectors, depth 0 and a null Body.
            col = new Collision3D();  // blank object (ignored if collision not found)

            return false;
        }

        public static bool Collide(Sphere S,Vector3 P,out Collision3D col)
        {
            float SqrDist = Distance.SqrDist(S.Origin,P);

            if(SqrDist<S.SqrRadius)
            {
                Vector3 N = S.Origin-P;       // Surface normal
                N.Normalize();

                col = new Collision3D(P,N,S.Radius-(float)Math.Sqrt(SqrDist));   // colision point,normal and penetration depth;

                return true;
            }

            col = new Collision3D();  // blank object (ignored if collision not found)

            return false;

        }

        public static bool Collide(Sphere S1,Sphere S2,out Collision3D col)
        {
            float SqrDist = Distance.SqrDist(S1.Origin,S2.Origin);

            // This holds the sum of the radii until the next line squares it.
            float SqrRad = S1.Radius + S2.Radius;
                  SqrRad*= SqrRad;

            if(SqrDist<SqrRad)
            {
                // The normal points from S2 toward S1.
                Vector3 N = S1.Origin-S2.Origin;       // Surface normal
                        N.Normalize();

                // The contact point is on S2's surface, facing S1. Depth is half the overlap, one
                // share per sphere. For example, radii 1 and 1 with centres 1.5 apart overlap by
                // 0.5, so depth is 0.25.
                col = new Collision3D(S2.Origin + N * S2.Radius,N,(S1.Radius + S2.Radius - (float)Math.Sqrt(SqrDist)) * 0.5f);  // colision point,normal and penetration depth
                    
                return true;
            }

            col = new Collision3D();  // blank object (ignored if collision not found)

            return false;
        }
    }
}
