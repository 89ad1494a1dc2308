/*
 * Renders every registered WaveMonitor into one off-screen render target, one horizontal row per
 * monitor. Initalise must run before anything else, because it creates the monitor list, the
 * target, the buffers and a fixed quad index pattern. On each Draw, DrawMonitor appends waveform
 * line vertices and level-bar quad vertices into CPU arrays. Both arrays are then uploaded to
 * dynamic vertex buffers that are used as ring buffers, and drawn. The result is read through
 * Texture.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LorvoTec;

namespace blindgirl.Game
{
	class MonitorDraw
	{
		//---------------------------------------
		public MonitorDraw()
		{
			// Capacity shared by both vertex arrays and buffers. DrawMonitor adds 128 line
			// vertices and 128 box vertices per monitor, so 1024 covers eight monitors in a frame.
			m_MaxVertexCount = 1024;

		}

		//---------------------------------------
		public void Initalise(GraphicsDevice Device, int Width, int Height)
		{
			m_GraphicsDevice = Device;

			m_MonitorList = new List<WaveMonitor>();

			
			
			// Positions are later divided by these sizes, so the drawable area is two tiles wide
			// (waveform tile, then bar tile) and four tiles high, with one row per monitor index.
			m_Width = Width * 2;
			m_Height = Height * 4;

			m_TileWidth = Width;
			m_TileHeight = Height;
			m_Target = new RenderTarget2D(Device, Width * 2, Height * 8, false, SurfaceFormat.Color, DepthFormat.None, 4, RenderTargetUsage.DiscardContents);

	
			m_VertexBufferLines2D = new DynamicVertexBuffer(Device, typeof(VertexPositionColor), m_MaxVertexCount, BufferUsage.WriteOnly);
			m_VertexBufferBoxes2D = new DynamicVertexBuffer(Device, typeof(VertexPositionColor), m_MaxVertexCount, BufferUsage.WriteOnly);


			

			// Six indices per four-vertex quad: 1024 vertices give 256 quads and 1536 indices.
			m_MaxIndexCount = 6 * m_MaxVertexCount / 4;
			m_IndexBufferBoxes = new IndexBuffer(Device, IndexElementSize.SixteenBits, m_MaxIndexCount, BufferUsage.None);
			
			short[] tempIndices = new short[m_MaxIndexCount];
			int Offset = 0;
			// Quad k uses vertices 4k..4k+3 as triangles (0,1,2) and (0,2,3); the second quad, for
			// example, gets 4,5,6,4,6,7. The pattern never changes, so it is filled once here.
			for (int i = 0; i < m_MaxIndexCount; i += 6)
			{
				tempIndices[i] = (short)(Offset);
				tempIndices[i + 1] = (short)(Offset + 1);
				tempIndices[i + 2] = (short)(Offset + 2);
				tempIndices[i + 3] = (short)(Offset + 0);
				tempIndices[i + 4] = (short)(Offset + 2);
				tempIndices[i + 5] = (short)(Offset + 3);
				Offset += 4;
			}
			m_IndexBufferBoxes.SetData(tempIndices);

		
			m_Lines2D = new VertexPositionColor[m_MaxVertexCount];
			m_Boxes2D = new VertexPositionColor[m_MaxVertexCount];

			m_LastVertBoxes = 0;
			m_LastVertLines = 0;

			m_VertBoxes = 0;
			m_VertLines = 0;

			// Scales coordinates into 0..1 of the drawable area; with m_Width 200, an X of 150
			// becomes 0.75.
			m_OneOverRes = new Vector2(1.0f / m_Width, 1.0f / m_Height);
			m_Effect2D = ShaderManager.GetInstance().Shader("UntexturedRaw2D");
		}

		//---------------------------------------
		public void RegisterMonitor(WaveMonitor mon)
		{
			m_MonitorList.Add(mon);
		}

		//---------------------------------------
		public void UnregisterMonitor(WaveMonitor mon)
		{
			m_MonitorList.Remove(mon);
		}

	
		//---------------------------------------
		public RenderTarget2D Texture
		{
			get
			{
				return m_Target;
			}
		}

		//---------------------------------------
		public void Draw()
		{
			// With no monitors the target is neither bound nor cleared, so it keeps whatever it
			// last held.
			if (m_MonitorList.Count == 0)
			{
				return;
			}

			m_GraphicsDevice.SetRenderTarget(m_Target);
			// Cleared to transparent black so areas without lines or bars stay see-through.
			m_GraphicsDevice.Clear(new Color(0, 0, 0, 0));

			int Index = 0;
			foreach (var mon in m_MonitorList)
			{
				DrawMonitor(mon, Index);
				++Index;
			}

			
			//draw lines filled up by DrawMonitor
			int Stride = VertexPositionColor.VertexDeclaration.VertexStride;
						
			// The vertex buffer works as a ring: each frame's vertices are appended after the
			// previous frame's with NoOverwrite. When they would run past the end (896 already
			// used + 256 new > 1024), writing restarts at 0 with Discard.
			SetDataOptions Options = SetDataOptions.NoOverwrite;
			if (m_LastVertLines + m_VertLines > m_MaxVertexCount)
			{
				m_LastVertLines = 0;
				Options = SetDataOptions.Discard;
			}
			m_VertexBufferLines2D.SetData<VertexPositionColor>(m_LastVertLines * Stride, m_Lines2D, 0, m_VertLines, Stride, Options);
			m_GraphicsDevice.SetVertexBuffer(m_VertexBufferLines2D);

			m_Effect2D.CurrentTechnique = m_Effect2D.Techniques[0];
			EffectPass pass = m_Effect2D.CurrentTechnique.Passes[0];
			pass.Apply();

			// Two vertices per line segment, drawn from where this frame's data was written.
			m_GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, m_LastVertLines, m_VertLines / 2);
			// Moves the ring position past this frame's data and empties the CPU array for the
			// next frame.
			m_LastVertLines += m_VertLines;
			m_VertLines = 0;
		

			//draw boxes filled up by DrawMonitor
			Options = SetDataOptions.NoOverwrite;
			if (m_LastVertBoxes + m_VertBoxes > m_MaxVertexCount)
			{
				m_LastVertBoxes = 0;
				Options = SetDataOptions.Discard;
			}

			m_VertexBufferBoxes2D.SetData<VertexPositionColor>(m_LastVertBoxes * Stride, m_Boxes2D, 0, m_VertBoxes, Stride, Options);
			m_GraphicsDevice.SetVertexBuffer(m_VertexBufferBoxes2D);
			m_GraphicsDevice.Indices = m_IndexBufferBoxes;

			m_Effect2D.CurrentTechnique = m_Effect2D.Techniques[0];

			pass = m_Effect2D.CurrentTechnique.Passes[0];
			pass.Apply();

			// Indices are addressed by quad: a vertex start of 128 is quad 32, whose first index
			// is 128*6/4 = 192. Four vertices make two triangles, hence m_VertBoxes / 2.
			m_GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, m_MaxVertexCount, m_LastVertBoxes * 6 / 4, m_VertBoxes / 2);


			m_LastVertBoxes += m_VertBoxes;
			m_VertBoxes = 0;

		}

		//---------------------------------------
		private void DrawMonitor(WaveMonitor mon, int MonIndex)
		{
			// The waveform fills the left tile of row MonIndex, with samples of -1..1 mapped to
			// 0..TileHeight around the tile's middle. With TileHeight 100, a value of 0.5 at
			// MonIndex 1 gives Y 175.
			float Height = m_TileHeight * 0.5f;
			// Spreads the 64 samples evenly across one tile width.
			float Ofs = m_TileWidth / (float)(WaveMonitor.BufferSize);

			bool First = true;
			float XEnd = 0.0f;

			int Count = 0;
						
			Vector2 LastPos = new Vector2(0.0f, 0.0f);
			for (Count = 0; Count < WaveMonitor.BufferSize; ++Count)
			{
				float YPos = (mon.Buffer[Count] * Height) + Height;
				
				
				int Index = m_VertLines;

				Vector2 Pos = new Vector2(XEnd, YPos + (MonIndex*m_TileHeight));

				// The first sample has no previous point; after it, each segment joins a sample to
				// the one before.
				if (!First)
				{
					m_Lines2D[Index].Position = new Vector3(LastPos.X * m_OneOverRes.X, LastPos.Y * m_OneOverRes.Y, 0.0f);
					m_Lines2D[Index + 1].Position = new Vector3(Pos.X * m_OneOverRes.X, Pos.Y * m_OneOverRes.Y, 0.0f);
					m_Lines2D[Index].Color = Color.White;
					m_Lines2D[Index + 1].Color = Color.White;
				}

				First = false;
				LastPos = Pos;
				m_VertLines += 2;

				XEnd += Ofs;
			}


			// Bars fill the second tile of the row: 32 bars, each 2*TileWidth/64 wide, span
			// exactly one tile width. Only the first half of m_AccWeights is used.
			XEnd = m_TileWidth;
			Ofs = ((m_TileWidth * 2) / (float)(WaveMonitor.BufferSize));

			for (Count = 0; Count < WaveMonitor.BufferSize/2; ++Count)
			{
				int Index = m_VertBoxes;

				// Bars rest on the row's edge at (MonIndex+1)*TileHeight and extend by weight ×
				// TileHeight, so a weight of 1 spans the whole tile height.
				float YEnd =  (float)(m_TileHeight) * (float)(MonIndex+1);
				float YSrt = YEnd - ( mon.m_AccWeights[Count] * m_TileHeight);
				float XSrt = XEnd + Ofs;

				m_Boxes2D[Index + 0].Position = new Vector3(XEnd * m_OneOverRes.X, YEnd * m_OneOverRes.Y, 0.0f);
				m_Boxes2D[Index + 1].Position = new Vector3(XEnd * m_OneOverRes.X, YSrt * m_OneOverRes.Y, 0.0f);
				m_Boxes2D[Index + 2].Position = new Vector3(XSrt * m_OneOverRes.X, YSrt * m_OneOverRes.Y, 0.0f);
				m_Boxes2D[Index + 3].Position = new Vector3(XSrt * m_OneOverRes.X, YEnd * m_OneOverRes.Y, 0.0f);

				// Alpha 64 makes the bars translucent white.
				Color boxC = new Color(255, 255, 255, 64);
				m_Boxes2D[Index + 0].Color = boxC;
				m_Boxes2D[Index + 1].Color = boxC;
				m_Boxes2D[Index + 2].Color = boxC;
				m_Boxes2D[Index + 3].Color = boxC;

				m_VertBoxes += 4;

				XEnd += Ofs;
			}
		}

		//---------------------------------------
		private GraphicsDevice m_GraphicsDevice;
		private RenderTarget2D m_Target;

		private int m_Width;
		private int m_Height;
		private int m_TileWidth;
		private int m_TileHeight;

		private Vector2 m_OneOverRes;

		private int m_MaxVertexCount;
		private int m_MaxIndexCount;

		//---
		private int m_LastVertLines;
		/// <summary>
		/// Vertex offsets where the current frame's data starts in the line and box ring buffers;
		/// they persist across frames.
		/// </summary>
		private int m_LastVertBoxes;

		private Effect m_Effect2D;

		//---
		private int m_VertLines;
		/// <summary>
		/// Vertices written into m_Lines2D and m_Boxes2D so far this frame; Draw resets them after
		/// upload.
		/// </summary>
		private int m_VertBoxes;


		List<WaveMonitor> m_MonitorList;
		VertexPositionColor[] m_Lines2D;
		VertexPositionColor[] m_Boxes2D;
		DynamicVertexBuffer m_VertexBufferLines2D;
		DynamicVertexBuffer m_VertexBufferBoxes2D;
		IndexBuffer m_IndexBufferBoxes;
		

	};
}
