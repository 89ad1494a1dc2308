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
			graphics.GraphicsDevice.Vertices[0].SetSource(vbuff, 0, vsize);
			graphics.GraphicsDevice.Indices = ibuff;
			graphics.GraphicsDevice.VertexDeclaration = vdecl;

			RenderShader r = Material.Apply();

			r.ParamWorld.SetValue(ToWorld);
			r.ParamWorldNrm.SetValue(ToWorldNormal);
			r.ParamViewProj.SetValue(ViewProjection);
			r.ParamEyePosition.SetValue(eye);

			r.ShaderEffect.CurrentTechnique = light.Apply(r);

			r.ShaderEffect.Begin();
			EffectPass pass = r.ShaderEffect.CurrentTechnique.Passes[0];
			pass.Begin();
			graphics.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, BaseVertex, 0, vcount, StartIndex, NumPrimitives);
			pass.End();
			r.ShaderEffect.End();
		}
	}
}
