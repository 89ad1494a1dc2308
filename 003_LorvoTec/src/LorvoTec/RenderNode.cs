/*
 * Indexes the render targets; MaxRenderTarget, value 6, counts the six entries before it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public enum RT
    {
        RenderBuffer,
        RenderBufferCopy,
        HalfResBuffer1,
        HalfResBuffer2,
        HalfResBuffer3,
        HalfResBuffer4,
        MaxRenderTarget
    }
}
