/*
 * Declares three camera states, Normal, ZoomIn and ZoomOut, as a plain enum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace blindgirl.Game
{
    enum CameraState
    {
        Normal,
        ZoomIn,
        ZoomOut
    }
}
