using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Reuse
{
	/// <summary>
	/// Batches sprite quads into typed buckets. All buckets share one dynamic vertex buffer and one
	/// fixed index buffer, sized at Initialise from the buckets present then. Buckets added later
	/// are not counted.
	/// </summary>
	public class EntityDraw2DBase
	{
		#region Members

		// Holds the max amount of vertices and indices the buffers can contain - which is 4 times and 6 times as many as sprites we want to contain
		private int m_VertexCountMax;
		private int m_IndexCountMax;


		// The vertex buffer and declaration and the vertices which will be uploaded
		private DynamicVertexBuffer m_VertexBuffer = null;
		private VertexDeclaration m_VertexDecl = null;


		// The indices which will be uploaded
		private short[] m_Indices = null;
		private IndexBuffer m_IndexBuffer;

		// Index of the first entity bucket in the bucket list
		private int m_EntityBucketStartIndex;

		// Flags that commit has already been done for this update
		private bool m_CommitDone;

		// Position of last index in the buffer - used to track how much space is left
		private int m_LastVertexInBufer;

		// Colour tint for everything in the Get-Tint bucket
		private Vector4 m_ColorTint;

		// All of our buckets
		private List<EntityDraw2DBucket> m_Buckets;

		// Physical X, Y, Z of the current sprite - used for easier use inside the class since this is Z, not X, Y
		public float TheY;

		// Sprites wholly behind this plane (x,y,z normal, w offset) are not added: the other half of a split screen
		private Vector4 m_CullPlane;

		// One/One blend for the additive buckets
		private BlendState m_BlendAdditive = new BlendState { ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One, AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One };

		#endregion

		/// <summary>
		/// Call once per frame so the next Draw uploads again. Otherwise Draw reuses the previous
		/// upload.
		/// </summary>
		public void Reset()
		{
			m_CommitDone = false;
		}

		public EntityDraw2DBase()
		{
			TheY = 0;
			m_CommitDone = false;

			m_Buckets = new List<EntityDraw2DBucket>(8);
			m_ColorTint = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
			m_CullPlane = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
		}

		public void SetCullPlane(Vector4 Plane)
		{
			m_CullPlane = Plane;
		}

		public virtual void InitBuckets(GraphicsDevice device)
		{

		}

		public void AddBucket(EntityDraw2DBucket bucket)
		{
			m_Buckets.Add(bucket);
		}

		public EntityDraw2DBucket GetBucket(int Type)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.Type == Type)
				{
					return b;
				}
			}
			return null;
		}

		/// <summary>
		/// Buckets added after this call are entity buckets, and AddEntity's Type counts from here,
		/// so their order must match the entity types.
		/// </summary>
		protected void StartEntityBuckets()
		{
			m_EntityBucketStartIndex = m_Buckets.Count;
		}

		public void Initialise(GraphicsDevice device)
		{
			InitBuckets(device);

			int SheetCount = 0;
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				SheetCount += b.BucketSize;
			}

			// Four vertices and six indices per sprite. Buckets of 256 and 512 give 3072 vertices
			// and 4608 indices. Indices are 16-bit, so the total must stay at or below 8192
			// sprites for the short casts to stay in range.
			m_VertexCountMax = SheetCount * 4;
			m_IndexCountMax = SheetCount * 6;
			m_Indices = new short[m_IndexCountMax];

			m_VertexDecl = VertexPositionColorTexture.VertexDeclaration;

			// Create and lock the vertex buffer for the whole sheet - we then just copy the sprites into it as needed
			m_VertexBuffer = new DynamicVertexBuffer(device, m_VertexDecl, m_VertexCountMax, BufferUsage.WriteOnly);
			m_IndexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, m_IndexCountMax, BufferUsage.None);

			// Calculate the indices that won't change throughout the whole pass
			int _Index = 0;
			// Quad k takes indices from 6k and vertices from 4k, as triangles 0-1-2 and 1-3-2.
			for (int i = 0; i < m_IndexCountMax; i += 6)
			{
				// 1st
				m_Indices[i] = (short)(_Index);
				m_Indices[i + 1] = (short)(_Index + 1);
				m_Indices[i + 2] = (short)(_Index + 2);

				// 2nd
				m_Indices[i + 3] = (short)(_Index + 1);
				m_Indices[i + 4] = (short)(_Index + 3);
				m_Indices[i + 5] = (short)(_Index + 2);

				// Increase
				_Index += 4;
			}

			m_IndexBuffer.SetData<short>(m_Indices);
		}

		public void AddEntity(int Type, int Subtype, Vector2 Position, Vector2 Direction, float sz, Color col)
		{
			// Type 0 is the first bucket added after StartEntityBuckets.
			EntityDraw2DBucket addTo = m_Buckets[m_EntityBucketStartIndex + Type];
			AddBucketQuad(Position, Direction, sz, addTo, col, Subtype);
		}

		/// <summary>
		/// Adds to every bucket with this Type, so duplicate Types each receive the quad.
		/// </summary>
		public void AddBucketQuad(Vector2 Position, Vector2 Direction, float sz, int Type, Color col)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.Type == Type)
				{
					AddBucketQuad(Position, Direction, sz, b, col, 0);
				}
			}
		}
		public void AddBucketQuad(Vector2 Position, Vector2 Direction, float sz, int Type, Color col, int TileIndex)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.Type == Type)
				{
					AddBucketQuad(Position, Direction, sz, b, col, TileIndex);
				}
			}
		}
		public void AddBucketQuad(Vector3 Position, Vector2 Direction, float sz, int Type, Color col)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.Type == Type)
				{
					AddBucketQuad(Position, Direction, sz, b, col,0);
				}
			}
		}

		private void AddBucketQuad(Vector3 Position, Vector2 Direction, float sz, EntityDraw2DBucket bucket, Color col, int TileIndex)
		{
			// Height travels through TheY and is restored to 0, so the 2D overloads stay on the
			// ground plane.
			TheY = Position.Y;
			AddBucketQuad(new Vector2(Position.X, Position.Z), Direction, sz, bucket, col, TileIndex);
			TheY = 0;
		}

		/// <summary>
		/// Quads lie in the X/Z plane with Direction as forward. sz is the half-extent, and
		/// Direction is not normalised, so its length also scales the quad.
		/// </summary>
		private void AddBucketQuad(Vector2 Position, Vector2 Direction, float sz, EntityDraw2DBucket bucket, Color col,int TileIndex)
		{
			Vector2 Right = MatrixHelp.Right2D(Direction);

			// First make 3D axii out of our directions
			Vector3 EntityFwd = new Vector3(Direction.X, 0, Direction.Y);
			Vector3 EntityRight = new Vector3(Right.X, 0, Right.Y);

			// Transform if need be
			if (bucket.UseLocalMatrix == true)
			{
				EntityFwd = Vector3.TransformNormal(EntityFwd, bucket.LocalMatrix);
				EntityRight = Vector3.TransformNormal(EntityRight, bucket.LocalMatrix);
			}

			// Calculate extents of the sprite's plane
			Vector3 Center = new Vector3(Position.X, TheY, Position.Y);
			// Skipped only when the centre is more than 1.5*sz behind the plane, so quads
			// straddling it still draw. The default plane (0,0,0,1) never culls for sz of zero or
			// more.
			if (Vector3.Dot(new Vector3(m_CullPlane.X, m_CullPlane.Y, m_CullPlane.Z), Center) + m_CullPlane.W < -sz * 1.5f)
				return;
			Vector3 P0 = Center + (EntityFwd * sz) - (EntityRight * sz);
			Vector3 P1 = Center + (EntityFwd * sz) + (EntityRight * sz);
			Vector3 P2 = Center - (EntityFwd * sz) - (EntityRight * sz);
			Vector3 P3 = Center - (EntityFwd * sz) + (EntityRight * sz);

			//uv calcs
			if (TileIndex >= bucket.AtlasTileMapSize)
				TileIndex = bucket.AtlasTileMapSize - 1;
			Vector2 uv_min = bucket.AtlasTileMap[TileIndex];
			Vector2 uv_max = uv_min + bucket.AtlasTileSize;

			VertexPositionColorTexture VertA = new VertexPositionColorTexture(P0, col, new Vector2(uv_min.X,uv_min.Y));
			VertexPositionColorTexture VertB = new VertexPositionColorTexture(P1, col, new Vector2(uv_max.X, uv_min.Y));
			VertexPositionColorTexture VertC = new VertexPositionColorTexture(P2, col, new Vector2(uv_min.X, uv_max.Y));
			VertexPositionColorTexture VertD = new VertexPositionColorTexture(P3, col, new Vector2(uv_max.X, uv_max.Y));


			// Pass to addquad
			bucket.AddQuad(VertA, VertB, VertC, VertD);
		}

		public void DrawImmediate(GraphicsDevice graphics, Matrix ViewProjection, int Type, Vector4 Tint)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.Type == Type)
				{
					DrawImmediate(graphics, ViewProjection, b, Tint);
				}
			}
		}

		public void DrawImmediate(GraphicsDevice graphics, Matrix ViewProjection, EntityDraw2DBucket bucket, Vector4 Tint)
		{
			// Draws from the bucket's own vertex array, bypassing the shared buffer and leaving
			// the blend state unchanged. Four vertices make two triangles. The bucket is emptied
			// even when it has nothing to draw.
			if (bucket.VertexCount > 0)
			{
				// Apply tint colour, submit view x projection transform
				bucket.ShaderViewProj.SetValue(ViewProjection);
				bucket.ShaderTint.SetValue(Tint);

				// Begin
				bucket.Shader.CurrentTechnique = bucket.Shader.Techniques[0];
				EffectPass pass = bucket.Shader.CurrentTechnique.Passes[0];
				pass.Apply();

				// Draw current sheet
				graphics.DrawUserIndexedPrimitives<VertexPositionColorTexture>(
						PrimitiveType.TriangleList,
						bucket.Vertices,
						0,
						bucket.VertexCount,
						m_Indices,
						0,
						bucket.VertexCount / 2);
			}

			bucket.Reset();
		}

		/// <summary>
		/// Uploads every non-empty bucket once per Reset. The sum is taken first so the overflow
		/// test covers the whole commit.
		/// </summary>
		void CommitBuckets()
		{
			if (m_CommitDone == true)
			{
				return;
			}

			m_CommitDone = true;
			int stride = VertexPositionColorTexture.VertexDeclaration.VertexStride;
			// Vertices of this commit yet to upload
			int CommitVertexCount = 0;
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				CommitVertexCount += b.VertexCount;
			}
			SetDataOptions Options = SetDataOptions.NoOverwrite;
			// Coommit all used entity buckets
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				// Check if bucket is occupied
				if (b.VertexCount > 0)
				{
					// Check for overflow: the whole commit goes to the buffer's start, as its buckets draw after it
					if (m_LastVertexInBufer + CommitVertexCount > m_VertexCountMax)
					{
						m_LastVertexInBufer = 0;
						// Discard lets the driver supply fresh memory instead of waiting on draws
						// still reading the old contents.
						Options = SetDataOptions.Discard;
					}

					// Upload primitives
					m_VertexBuffer.SetData(m_LastVertexInBufer * stride, b.Vertices, 0, b.VertexCount, stride, Options);
					// Only the first write after a wrap discards. Later writes promise not to
					// touch data already in use.
					Options = SetDataOptions.NoOverwrite;
					b.PrimCount = b.VertexCount / 2;
					// The vertex offset times 6/4 gives the index offset, so vertex 400 maps to
					// index 600. Offsets stay multiples of 4.
					b.StartIndex = (m_LastVertexInBufer * 6) / 4;

					// Advance and reset
					m_LastVertexInBufer += b.VertexCount;
					CommitVertexCount -= b.VertexCount;
					b.Reset();
				}
				else
				{
					b.PrimCount = 0;
				}
			}
		}

		// As Draw, with the pixels behind ClipPlane clipped by the bucket shaders that take one
		public void Draw(GraphicsDevice graphics, Matrix ViewProjection, Vector4 Tint, Vector4 ClipPlane)
		{
			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				// Buckets whose shader has no ClipPlane parameter are skipped. The plane stays set
				// for later Draw calls without one.
				EffectParameter clip = b.Shader.Parameters["ClipPlane"];
				if (clip != null)
					clip.SetValue(ClipPlane);
			}

			Draw(graphics, ViewProjection, Tint);
		}

		/// <summary>
		/// List order is draw order. Culling is off because quads can face either way.
		/// </summary>
		public void Draw(GraphicsDevice graphics, Matrix ViewProjection, Vector4 Tint)
		{
			CommitBuckets();

			graphics.SetVertexBuffer(m_VertexBuffer);
			graphics.Indices = m_IndexBuffer;

			graphics.RasterizerState = RasterizerState.CullNone;

			foreach (EntityDraw2DBucket b in m_Buckets)
			{
				if (b.PrimCount > 0)
				{
					switch (b.Blend)
					{						
						case BucketBlend.None:
							graphics.BlendState = BlendState.Opaque;
							break;
						case BucketBlend.Normal:
							graphics.BlendState = BlendState.NonPremultiplied;
							break;
						case BucketBlend.Additive:
							graphics.BlendState = m_BlendAdditive;
							break;

					}
					// Apply tint colour, submit view x projection transform
					b.ShaderViewProj.SetValue(ViewProjection);
					b.ShaderTint.SetValue(Tint);

					// Begin
					b.Shader.CurrentTechnique = b.Shader.Techniques[0];
					EffectPass pass = b.Shader.CurrentTechnique.Passes[0];
					pass.Apply();

					// Draw current sheet
					graphics.DrawIndexedPrimitives(
							PrimitiveType.TriangleList,
							0,
							b.StartIndex,
							b.PrimCount);
				}
			}
		}
	}
}
