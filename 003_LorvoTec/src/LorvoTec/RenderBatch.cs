/*
 * One chunk of indexed triangle geometry with its buffers, material, world matrices and bounds.
 * Draw binds the buffers and lets the material choose the shader. It then sets the object and
 * camera parameters, asks the light for a technique, and applies that technique's first pass
 * before drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	public class RenderBatch
	{
		public BoundingSphere Bounds;
		public VertexBuffer vbuff;
		public IndexBuffer ibuff;
		public int vsize;
		public int vcount;
		public VertexDeclaration vdecl;

		public int BaseVertex;
		public int StartIndex;
		public int NumPrimitives;

		public RenderMaterial Material;

		public Matrix ToWorld;
		public Matrix ToWorldNormal;

		public void Draw(GraphicsDeviceManager graphics, Matrix ViewProjection, Vector3 eye, Light light)
		{
			graphics.GraphicsDevice.SetVertexBuffer(vbuff);
			graphics.GraphicsDevice.Indices = ibuff;

			RenderShader r = Material.Apply();

			r.ParamWorld.SetValue(ToWorld);
			r.ParamWorldNrm.SetValue(ToWorldNormal);
			r.ParamViewProj.SetValue(ViewProjection);
			r.ParamEyePosition.SetValue(eye);

			// The light chooses the technique after the parameters are set. Only pass 0 is
			// applied, so a technique with several passes is drawn once.
			r.ShaderEffect.CurrentTechnique = light.Apply(r);

			// BaseVertex, StartIndex and NumPrimitives select this batch's slice of the shared
			// buffers.
			EffectPass pass = r.ShaderEffect.CurrentTechnique.Passes[0];
			pass.Apply();
			graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, BaseVertex, StartIndex, NumPrimitives);
		}
	}
}
