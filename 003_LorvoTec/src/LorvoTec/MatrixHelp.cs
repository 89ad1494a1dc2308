/*
 * Small static helpers that build an orientation matrix from a direction and rotate 2D vectors.
 */
using System;
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    public class MatrixHelp
    {
        /// <summary>
        /// At is treated as a direction, not a target point. Forward is At normalized, Right is
        /// Forward crossed with -Up, Up is Forward crossed with Right, and Position becomes the
        /// translation.
        /// </summary>
        public static Matrix LookAt(Vector3 Position, Vector3 At, Vector3 Up)
        {
            Matrix ViewMat = Matrix.Identity;
            At.Normalize();
            ViewMat.Forward = At;

            ViewMat.Right = Vector3.Cross(ViewMat.Forward, -Up);
            Vector3 Normal = ViewMat.Right;
            Normal.Normalize();
            ViewMat.Right = Normal;
            ViewMat.Up = Vector3.Cross(ViewMat.Forward, ViewMat.Right);
            ViewMat.Up.Normalize();

            ViewMat.Translation = Position;
            return ViewMat;
        }

        //Rotate 90 degrees accross
        public static Vector2 Right2D(Vector2 At)
        {
            // For example, (1, 0) becomes (0, -1), while Left2D turns it into (0, 1).
            return new Vector2(At.Y, -At.X);
        }

        public static Vector2 Left2D(Vector2 At)
        {
            return new Vector2(-At.Y, At.X);
        }

        public static Vector2 Rotate2D(Vector2 At, float Ang)
        {
            // Ang is in radians and positive angles turn X toward Y; for example, (1, 0) rotated
            // by π/2 gives about (0, 1).
            float S = (float)Math.Sin(Ang);
            float C = (float)Math.Cos(Ang);
            return new Vector2(At.X * C - At.Y * S, At.X * S + At.Y * C);
        }
    }
}
