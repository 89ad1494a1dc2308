/*
 * Bundles the device and matrices passed to drawing, plus a base type whose render and update
 * hooks do nothing unless overridden.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace LorvoTec.Renderable
{
	public class RenderableSink
	{
		public GraphicsDevice device;
		public Matrix viewproj;
		public Matrix view;
		public Matrix viewInv;
	}
	public class Renderable
	{
		public virtual void Render(RenderableSink sink)
		{
		}
		public virtual void Update(float fDeltaTime)
		{
		}
	}
}
