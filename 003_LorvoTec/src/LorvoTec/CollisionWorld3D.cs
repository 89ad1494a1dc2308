/*
 * Declares an internal class with no fields or methods.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace LorvoTec
{
    class CollisionWorld3D
    {
    }
}
