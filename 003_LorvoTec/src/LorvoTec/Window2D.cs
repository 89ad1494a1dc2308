/*
 * Draws sprites through a SpriteBatch into a rectangular region given in screen coordinates, which
 * defaults to 1280 by 720 at the origin. Init must run before Begin, and AddSprite calls belong
 * between Begin and End. Sprites not wholly inside the region are skipped. The rest are drawn
 * shifted so that the region's top-left corner maps to (0,0).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public class Window2D
    {
        public Window2D()
        {
            SetSize(new Vector2(0, 0), new Vector2(1280, 720));
        }

        /// <summary>
        /// Caches the bottom-right corner used by the clip test in AddSprite.
        /// </summary>
        public void SetSize(Vector2 Pos, Vector2 Size)
        {
            m_Position = Pos;
            m_Size = Size;
            m_WindowBR = m_Position + Size;
        }

        public void Init(GraphicsDevice Graphics)
        {
            m_SpriteBatch = new SpriteBatch(Graphics);
        }

        public void Begin()
        {
            m_SpriteBatch.Begin();
        }

        public void End()
        {
            m_SpriteBatch.End();
        }

        public void AddSprite(Texture2D Sprite, Vector2 Pos, Vector2 Size, Rectangle? SrcRect, Color Col)
        {
            // Converts to region-local coordinates: with the region at (100,50), a sprite at
            // (120,60) is drawn at (20,10).
            Vector2 LocalPos = Pos - m_Position;

            Vector2 PosBR = Pos + Size;
            if (PosBR.X > m_WindowBR.X) { return; }
            if (PosBR.Y > m_WindowBR.Y) { return; }
            if (Pos.X < m_Position.X) { return; }
            if (Pos.Y < m_Position.Y) { return; }
            // Position and size are truncated to whole pixels.
            Rectangle R = new Rectangle((int)LocalPos.X, (int)LocalPos.Y, (int)Size.X, (int)Size.Y);
            m_SpriteBatch.Draw(Sprite, R, SrcRect, Col);
        }

        private Vector2 m_Position;
        private Vector2 m_Size;
        private Vector2 m_WindowBR;
        private SpriteBatch m_SpriteBatch;
    }
}
