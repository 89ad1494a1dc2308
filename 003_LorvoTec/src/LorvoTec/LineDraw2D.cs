/*
 * Collects coloured 2D line segments in a fixed vertex array, scaling 1280x720 screen coordinates
 * down to 0..1, and draws them all as one line list with the first pass of the "UntexturedRaw2D"
 * shader. Draw does nothing until Init has fetched that shader; Reset empties the batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    // Screen-space (1280x720) coloured lines, drawn in one go, as Debug.AddLine2D
    public class LineDraw2D
    {
        private VertexPositionColor[] m_LineVertices;
        private int m_VertCount;
        private Effect m_Effect;

        public LineDraw2D(int MaxLines)
        {
            // Two vertices per line.
            m_LineVertices = new VertexPositionColor[MaxLines * 2];
            m_VertCount = 0;
        }

        public void Init(GraphicsDevice device)
        {
            m_Effect = ShaderManager.GetInstance().Shader("UntexturedRaw2D");
        }

        public void AddLine2D(Vector2 From, Vector2 To, Color col0, Color col1)
        {
            // The length is even and the count grows by two, so both writes fit; once full,
            // further lines are dropped until Reset.
            if (m_VertCount >= m_LineVertices.Length)
                return;

            // For example, (640, 360) becomes (0.5, 0.5).
            m_LineVertices[m_VertCount].Position = new Vector3(From.X / 1280f, From.Y / 720.0f, 0.0f);
            m_LineVertices[m_VertCount].Color = col0;
            m_VertCount++;

            m_LineVertices[m_VertCount].Position = new Vector3(To.X / 1280f, To.Y / 720.0f, 0.0f);
            m_LineVertices[m_VertCount].Color = col1;
            m_VertCount++;
        }

        public void Draw(GraphicsDevice device)
        {
            if (m_VertCount != 0 && m_Effect != null)
            {
                m_Effect.CurrentTechnique = m_Effect.Techniques[0];
                m_Effect.CurrentTechnique.Passes[0].Apply();
                // The primitive count is vertex pairs: six vertices draw three lines.
                device.DrawUserPrimitives(PrimitiveType.LineList, m_LineVertices, 0, m_VertCount / 2);
            }
        }

        public void Reset()
        {
            m_VertCount = 0;
        }
    }
}
