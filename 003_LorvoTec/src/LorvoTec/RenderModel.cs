/*
 * Pairs drawable geometry with a material and submits it to a RenderSink as RenderBatch records. A
 * RenderModel either wraps an XNA Model, whose absolute bone transforms are copied once at
 * construction, or owns vertex and index buffers that CreateCube or CreateTetra fill. In that
 * second mode, one of those must run before Draw. Draw keeps only the rotation part of the given
 * matrix for the batch transforms and sends one batch per mesh part, or one batch for the owned
 * buffers.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content; 

namespace LorvoTec
{
	// Give a primative a material, and its a render model
	public class RenderModel
	{
		bool m_XnaModel;

		Model		m_Model;
		Matrix[]	m_ModelTransforms;
		RenderMaterial	m_Material;

		int		m_VertexCount;
		int		m_Primitives;
		IndexBuffer	m_IndexBuffer;
		VertexBuffer	m_VertexBuffer;
		VertexDeclaration	m_VertexDeclaration;

		//----------------------------------------------------
		public RenderModel( Model m, RenderMaterial mat )
		{
			m_Model = m;
			m_Material = mat;
			m_XnaModel = true;

			// Bone transforms are copied once here, so later changes to the model's bones do not
			// reach Draw.
			m_ModelTransforms = new Matrix[m.Bones.Count];
			m.CopyAbsoluteBoneTransformsTo(m_ModelTransforms);

		}

		//----------------------------------------------------
		public RenderModel( RenderMaterial mat )
		{
			m_XnaModel = false;
			m_Material = mat;
		}

		//----------------------------------------------------
		// Create the RenderModel by loading it from an XNA model
		public static RenderModel Load( ContentManager Content, string Name, RenderMaterial mat)
		{
			Model	tm = Content.Load<Model>(Name);
			return (new RenderModel(tm,mat));
		}

		//----------------------------------------------------
		// Create a cube object in lcoal memory and store it in the VBuff/IBuff
		// of this object. Can then be draw at a later date if desired
		public void CreateCube(GraphicsDeviceManager graphics, float Side)
		{
			m_VertexBuffer = HelpStart.CreateCube(graphics, Side);
			// The indices count 0 to 35, one per vertex, so each of the 12 triangles reads three
			// consecutive vertices.
			short[] indices = new short[36];

			for (int i = 0; i < 36; i++)
				indices[i] = (short)i;

			m_IndexBuffer = new IndexBuffer(graphics.GraphicsDevice, IndexElementSize.SixteenBits, 36, BufferUsage.None);
			m_IndexBuffer.SetData(indices);

			m_VertexDeclaration = m_VertexBuffer.VertexDeclaration;

			m_Primitives = 12;
			m_VertexCount = 36;
		}

		//----------------------------------------------------
		// Alternative primative, draw a tetrahedron instead of a cube
		public void CreateTetra(GraphicsDeviceManager graphics)
		{
			Vector3 A = new Vector3(-0.2f, 0, -0.3f);
			Vector3 B = new Vector3(0.2f, 0, -0.3f);
			Vector3 C = new Vector3(0, 0, 0.3f);
			Vector3 D = new Vector3(0, 0.3f, -0.2f);
			Vector2 UVC = new Vector2(0, 0);

			// does the calculations of the normals
			Plane p1, p2, p3, p4;
			p1 = new Plane(A, B, C);
			p2 = new Plane(A, C, D);
			p3 = new Plane(B, D, C);
			p4 = new Plane(A, D, B);

			// Each face gets its own three vertices carrying its plane's normal, which gives flat
			// shading: 12 vertices for 4 triangles.
			VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[12]
				{
					new VertexPositionNormalTexture(A, p1.Normal, UVC),
					new VertexPositionNormalTexture(B, p1.Normal, UVC),
					new VertexPositionNormalTexture(C, p1.Normal, UVC),

					new VertexPositionNormalTexture(A, p2.Normal, UVC),
					new VertexPositionNormalTexture(C, p2.Normal, UVC),
					new VertexPositionNormalTexture(D, p2.Normal, UVC),

					new VertexPositionNormalTexture(B, p3.Normal, UVC),
					new VertexPositionNormalTexture(C, p3.Normal, UVC),
					new VertexPositionNormalTexture(D, p3.Normal, UVC),

					new VertexPositionNormalTexture(A, p4.Normal, UVC),
					new VertexPositionNormalTexture(B, p4.Normal, UVC),
					new VertexPositionNormalTexture(D, p4.Normal, UVC)
				};

			m_VertexBuffer = new VertexBuffer(graphics.GraphicsDevice, VertexPositionNormalTexture.VertexDeclaration, 12, BufferUsage.None);
			m_VertexBuffer.SetData(vertices);

			// The second face is indexed 3, 5, 4, which reverses the order of its vertices as
			// listed in the array.
			short[] indices = new short[] { 0, 1, 2, 3, 5, 4, 6, 7, 8, 9, 10, 11 };

			m_IndexBuffer = new IndexBuffer(graphics.GraphicsDevice, IndexElementSize.SixteenBits, 12, BufferUsage.None);
			m_IndexBuffer.SetData(indices);

			m_VertexDeclaration = m_VertexBuffer.VertexDeclaration;

			m_Primitives = 4;
			m_VertexCount = 12;
		}

		//----------------------------------------------------
		public void Draw(RenderSink sink, Matrix mat)
		{
			// Remove all translation component from render matrix, so all
			// models are at the same position. Need this to be the case so
			// we can build material lists without regards to position in paritions
			Matrix mt = Matrix.Identity;
			// Starting from identity and copying the three basis vectors keeps the rotation and
			// any scale in them while the translation stays zero.
			mt.Forward = mat.Forward;
			mt.Right = mat.Right;
			mt.Up = mat.Up;

			if (m_XnaModel)
			{
				// The model is scaled uniformly after its bone transform and before the
				// translation held in mf.
				Matrix mscale = Matrix.CreateScale(new Vector3(0.0005f, 0.0005f, 0.0005f));

				Matrix mf = Matrix.Identity;

				mf.Translation = mat.Translation;

				foreach (ModelMesh mesh in m_Model.Meshes)
				{
					foreach (ModelMeshPart part in mesh.MeshParts)
					{
						RenderBatch renderBatch = sink.AllocateBatch();

						// Bounds are a fixed 0.3-radius sphere around the position and are not
						// derived from the mesh.
						renderBatch.Bounds = new BoundingSphere(mf.Translation, 0.3f);
						// With XNA row vectors, this order applies the rotation, then the bone
						// transform, then the scale, then the position.
						renderBatch.ToWorld = mt * m_ModelTransforms[mesh.ParentBone.Index] * mscale * mf;
						// The normal matrix uses only the rotation and bone transform, leaving out
						// the scale and position.
						renderBatch.ToWorldNormal = mt * m_ModelTransforms[mesh.ParentBone.Index];

						renderBatch.Material = m_Material;

						renderBatch.ibuff = part.IndexBuffer;
						renderBatch.vbuff = part.VertexBuffer;
						renderBatch.vdecl = part.VertexBuffer.VertexDeclaration;
						renderBatch.vsize = part.VertexBuffer.VertexDeclaration.VertexStride;
						renderBatch.vcount = part.NumVertices;
						renderBatch.BaseVertex = part.VertexOffset;
						renderBatch.StartIndex = part.StartIndex;
						renderBatch.NumPrimitives = part.PrimitiveCount;

						sink.AcceptBatch(renderBatch);
					}
				}
			}
			else
			{
				RenderBatch renderBatch = sink.AllocateBatch();

				// Owned geometry gets a fixed bounding radius of 0.5 and uses the full matrix,
				// translation included, as its world transform.
				renderBatch.Bounds = new BoundingSphere(mat.Translation, 0.5f);
				renderBatch.ToWorld = mat;
				renderBatch.ToWorldNormal = mt;

				renderBatch.Material = m_Material;

				renderBatch.ibuff = m_IndexBuffer;
				renderBatch.vbuff = m_VertexBuffer;
				renderBatch.vdecl = m_VertexDeclaration;
				renderBatch.vsize = VertexPositionNormalTexture.VertexDeclaration.VertexStride;
				renderBatch.vcount = m_VertexCount;
				renderBatch.BaseVertex = 0;
				renderBatch.StartIndex = 0;
				renderBatch.NumPrimitives = m_Primitives;

				sink.AcceptBatch(renderBatch);
			}
		}
	}
	
}
