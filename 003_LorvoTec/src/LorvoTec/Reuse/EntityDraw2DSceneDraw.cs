/*
 * Subclasses EntityDraw2DBase with an empty constructor and an InitBuckets override that does
 * nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Reuse
{
	public class EntityDraw2DSceneDraw:EntityDraw2DBase
	{
		public EntityDraw2DSceneDraw()
		{
		}

		public override void InitBuckets(GraphicsDevice device)
		{
		}
	}
}
