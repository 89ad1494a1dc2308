/*
 * Holds one lazily created set of render targets in an array indexed by the RT enumeration.
 * Initialise fills six slots: a 4× multisampled full-size buffer, a non-multisampled full-size
 * copy and four half-size buffers. Every one of these uses colour format, 24-bit depth with
 * stencil, and preserved contents. Target looks a slot up by its RT value.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace LorvoTec
{
	public class RenderTargetManager
	{

		private static RenderTargetManager Inst;
		public static RenderTargetManager GetInstance()
		{
			if (Inst == null)
			{
				Inst = new RenderTargetManager();
			}
			return Inst;
		}
		RenderTarget2D[] m_Targets;
		private RenderTargetManager()
		{
			// The array length is RT.MaxRenderTarget, so each RT value used as an index must be
			// smaller than it.
			m_Targets = new RenderTarget2D[(int)RT.MaxRenderTarget];

		}
		public void Initialise(GraphicsDeviceManager gfx,int Widht, int Height)
		{
			//Main render target for composite
			m_Targets[(int)RT.RenderBuffer] = new RenderTarget2D(gfx.GraphicsDevice, Widht, Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 4, RenderTargetUsage.PreserveContents);

			//full square - mask uvs to to real resolution in shaders
			m_Targets[(int)RT.RenderBufferCopy] = new RenderTarget2D(gfx.GraphicsDevice, Widht, Height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);

			// Half-size uses integer division, e.g. 1279 × 721 gives 639 × 360.
			m_Targets[(int)RT.HalfResBuffer1] = new RenderTarget2D(gfx.GraphicsDevice, Widht / 2, Height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			m_Targets[(int)RT.HalfResBuffer2] = new RenderTarget2D(gfx.GraphicsDevice, Widht / 2, Height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			m_Targets[(int)RT.HalfResBuffer3] = new RenderTarget2D(gfx.GraphicsDevice, Widht / 2, Height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
			m_Targets[(int)RT.HalfResBuffer4] = new RenderTarget2D(gfx.GraphicsDevice, Widht / 2, Height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
		}

		public RenderTarget2D Target(RT TargetID)
		{
			// Returns null for a slot that Initialise has not filled.
			return m_Targets[(int)TargetID];
		}
	}
}
