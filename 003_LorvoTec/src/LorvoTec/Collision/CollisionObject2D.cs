/*
 * Names the two shapes a dynamic 2D collision object can take.
 */
using Microsoft.Xna.Framework;

namespace LorvoTec.Collision
{
    public enum CollisionDynamic2DType
    {
        Circle,
        SegList
    }
}
