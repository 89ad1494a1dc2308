/*
 * Batches world-space line segments into a CPU array and draws them through a dynamic vertex
 * buffer used as a ring, with the untextured effect taken from the shader manager. Init must run
 * first to create the buffer and fetch the effect. AddLine calls queue segments, DrawPrims uploads
 * and draws them, and Reset empties the queue for the next batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public class HistogramGraphDraw
    {
        /// <summary>
        /// 4096 lines times 2 gives 8192 vertices, so the GPU buffer matches the array size.
        /// </summary>
        private const int MaxLines = 4096;
        private const int MaxVerts = 8192;

        public HistogramGraphDraw()
        {
            m_LineVertices = new VertexPositionColor[MaxVerts];
            m_LastVert = 0;
            m_VertCount = 0;
        }

        public void Init(GraphicsDevice device)
        {
            m_VertexDecl = VertexPositionColor.VertexDeclaration;

            int NumVerts = MaxLines * 2;
            m_VertexBuffer = 
               new DynamicVertexBuffer(device, m_VertexDecl, NumVerts, 
                                       BufferUsage.WriteOnly);

            m_Effect = ShaderManager.GetInstance().Shader("UntexturedRaw");

            m_ShaderViewProj = m_Effect.Parameters["ViewProj"];
            m_Effect.Parameters["ColorTint"].SetValue(new Vector4(1, 1, 1, 1));
        }

        /// <summary>
        /// The array holds MaxVerts (8192) entries, so at most 4096 segments fit between Reset
        /// calls.
        /// </summary>
        public void AddLine(Vector3 From, Vector3 To, Color col)
        {
            m_LineVertices[m_VertCount].Position = From;
            m_LineVertices[m_VertCount].Color = col;
            m_VertCount++;

            m_LineVertices[m_VertCount].Position = To;
            m_LineVertices[m_VertCount].Color = col;
            m_VertCount++;
        }

        public void DrawPrims(GraphicsDevice device, Matrix ViewProjection)
        {
            if (m_VertCount == 0)
            {
                return;
            }

            SetDataOptions Options = SetDataOptions.NoOverwrite;
            // When the batch won't fit after the previous upload, writing wraps to offset 0 with
            // Discard; for example, 8000 + 400 > 8192 restarts at 0. Otherwise NoOverwrite appends
            // after the previous upload.
            if (m_LastVert + m_VertCount > MaxVerts)
            {
                m_LastVert = 0;
                Options = SetDataOptions.Discard;
            }

            int NumBytes = VertexPositionColor.VertexDeclaration.VertexStride;

            m_VertexBuffer.SetData<VertexPositionColor>(m_LastVert * NumBytes, m_LineVertices, 0, m_VertCount, NumBytes, Options);
            device.SetVertexBuffer(m_VertexBuffer);

            m_ShaderViewProj.SetValue(ViewProjection);
            m_Effect.CurrentTechnique = m_Effect.Techniques[0];
            EffectPass pass = m_Effect.CurrentTechnique.Passes[0];

            pass.Apply();
            // Each line uses two vertices, so the primitive count is half the vertex count.
            device.DrawPrimitives(PrimitiveType.LineList, m_LastVert, m_VertCount/2);

            m_LastVert += m_VertCount;
        }

        public void Reset()
        {
            m_VertCount = 0;
        }

        private VertexPositionColor[] m_LineVertices;
        private int m_LastVert;
        private int m_VertCount;
        DynamicVertexBuffer m_VertexBuffer;
        VertexDeclaration m_VertexDecl;
        Effect m_Effect;
        public EffectParameter m_ShaderViewProj;
    }
}
