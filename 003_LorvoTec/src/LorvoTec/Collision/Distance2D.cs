using System.Linq;
using Microsoft.Xna.Framework;

namespace LorvoTec.Collision
{
    // Compute distance from a Line or Point to another object.
    internal class Distance2D
    {
        /// <summary>
        /// The segment is LineSeg.Origin + T * LineSeg.Direction with T from 0 to 1, so T is the
        /// fraction along the segment where the nearest point lies.
        /// </summary>
        public static float SqrDist(Vector2 Position,LineSegment2D LineSeg,out float T)
        {
            Vector2 diff = Position - LineSeg.Origin;

            T = Vector2.Dot(diff, LineSeg.Direction);         // get distance along dir from orign 
            // The segment must have non-zero length; otherwise T becomes NaN and gets through both
            // clamps unchanged.
            T = T / Vector2.Dot(LineSeg.Direction,LineSeg.Direction);  // normalize distance
            T = (T < 0.0f) ? 0.0f : T;            // clamp to start
            T = (T > 1.0f) ? 1.0f : T;            // clamp to end

            Vector2 nearest = LineSeg.Point(T);

            Vector2 diff2 = nearest - Position;
            return Vector2.Dot(diff2,diff2);
        }

        /// <summary>
        /// Squared distance skips a square root, so compare it with squared radii.
        /// </summary>
        public static float SqrDist(Vector2 P1,Vector2 P2)
        {
            Vector2 test = (P2 - P1);
            return Vector2.Dot(test,test);
        }
    }
}
