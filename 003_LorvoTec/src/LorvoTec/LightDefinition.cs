/*
 * Names the light kinds, with None as the default value 0.
 */
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    public enum LightType
    {
        None,
        DirectionalHemi,
        Point
    }
}
