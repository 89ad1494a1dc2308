/*
 * Renders a room's tile grid into an offscreen render target that is sized to the room in pixels.
 * Init copies the room's tiles and loads textures and the draw shader. DrawSim then paints the
 * background, every non-background tile, and thin edge strips, and exposes the result through
 * Texture. SetTile edits only the local copy, so a change shows after the next DrawSim. Init must
 * come before any other call, GroundTypes.Ground must already be filled, and Texture stays null
 * until DrawSim has run once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using waveroom;
using LorvoTec;

namespace blindgirl.Game
{

    class FieldMapRuntime
    {
        private GraphicsDevice m_GraphicsDevice;
        private WaveRoom m_Map;
        private int[] m_Tiles;
        private RenderTarget2D m_Target;
        private Texture2D m_Texture;
        private Texture2D m_White;
        private Texture2D m_WallDefault;
        private Effect m_DrawEffect;
        private int m_TileSize;

        private Color m_BgColour;
        private int m_BgGround;

        public FieldMapRuntime(int TileSize)
        {
            m_TileSize = TileSize;
        }

        public void Init(GraphicsDevice device, WaveRoom map)
        {
            m_GraphicsDevice = device;
            m_Map = map;

            int W = m_Map.Width * m_TileSize;
            int H = m_Map.Height * m_TileSize;

            m_White = TextureManager.GetInstance().Texture("Textures/white");
            m_WallDefault = TextureManager.GetInstance().Texture("Textures/wall_default");
            m_Target = new RenderTarget2D(device, W, H, false, SurfaceFormat.Color, DepthFormat.None);
            m_DrawEffect = ShaderManager.GetInstance().Shader("Shaders\\FieldMapDraw");

            m_BgGround = 0;
            m_BgColour = Color.White;

            m_Tiles = new int[m_Map.Width * m_Map.Height];
            // The room's tiles are copied, so SetTile edits this array and not the room's.
            m_Map.Tiles.CopyTo(m_Tiles, 0);
        }

        /// <summary>
        /// Pixel rectangle of tile (x,y) inside the target. With a tile size of 32, tile (2,1) is
        /// (64,32,32,32).
        /// </summary>
        public Rectangle GetRect(int x, int y)
        {
            return new Rectangle(x * m_TileSize, y * m_TileSize, m_TileSize, m_TileSize);
        }

        public Vector2 GetSize()
        {
            return new Vector2(m_Map.Width * m_TileSize, m_Map.Height * m_TileSize);
        }

        public void DrawSim(SpriteBatch Batch)
        {
            m_GraphicsDevice.SetRenderTarget(m_Target);
            // Clears the target to black. The background fill below is inset by 2 pixels, so a
            // black frame stays under the border strips.
            m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);

            Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            Rectangle Source = new Rectangle(0, 0, 1, 1);
            // Room 10x8 with tile size 32 gives a 320x256 target and a fill rect of (2,2,316,252).
            Rectangle Dest = new Rectangle(2, 2, m_Target.Width - 4, m_Target.Height - 4);
            Batch.Draw(m_White, Dest, Source, m_BgColour);
            Batch.End();

            GroundType[] GroundTypeCol = GroundTypes.Ground.FieldMapCol;
            int FieldW = m_Map.Width;

            Batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            m_DrawEffect.CurrentTechnique.Passes[0].Apply();

            for (int y = 0; y < m_Map.Height; y++)
            {
                for (int x = 0; x < m_Map.Width; x++)
                {
                    int tile = m_Tiles[x + (y * FieldW)];

                    // Tiles equal to the background ID (0) are skipped, so the background colour
                    // shows through.
                    if (tile != m_BgGround)
                    {
                        Dest = new Rectangle(x * m_TileSize, y * m_TileSize, m_TileSize, m_TileSize);
                        Texture2D tex = GroundTypeCol[tile].tex;
                        Source = new Rectangle(0, 0, tex.Width, tex.Height);
                        Batch.Draw(tex, Dest, Source, GroundTypeCol[tile].col);
                    }
                }
            }

            // blend top border
            int BorderTile = 1;
            int WidthInGirlTiles = 2; 
            for (int i = 0; i < m_Map.Width; i++)
            {
                Dest = new Rectangle(i * m_TileSize, 0, m_TileSize, WidthInGirlTiles);

                Texture2D tex = GroundTypeCol[BorderTile].tex;
                // Number of texel rows that map onto a strip 2 pixels high. With a texture 64 high
                // and a tile size of 32, this is 4. Integer division means a texture less than
                // half a tile tall gives 0.
                int heightInTexels = WidthInGirlTiles * tex.Height / m_TileSize;
                // The top strip takes the bottom texel rows of the border texture; the bottom
                // strip takes the top rows.
                Source = new Rectangle(0, tex.Height - heightInTexels, tex.Width, heightInTexels);
                Batch.Draw(tex, Dest, Source, GroundTypeCol[BorderTile].col);

                int y = (m_Map.Height-1) * m_TileSize;
                // The bottom strip covers the last 2 pixel rows of the bottom tile row.
                Dest = new Rectangle(i * m_TileSize, y + m_TileSize-WidthInGirlTiles, m_TileSize, WidthInGirlTiles);
                Source = new Rectangle(0, 0, tex.Width, heightInTexels);
                Batch.Draw(tex, Dest, Source, GroundTypeCol[BorderTile].col);         
            }

            // blend left border
            for (int i = 0; i < m_Map.Height; i++)
            {
                Dest = new Rectangle(0, i * m_TileSize, WidthInGirlTiles, m_TileSize);
                Texture2D tex = GroundTypeCol[BorderTile].tex;
                int widthInTexels = WidthInGirlTiles * tex.Width / m_TileSize;
                // Same slicing as the top and bottom strips, taken along the texture's width.
                Source = new Rectangle(tex.Width - widthInTexels, 0, widthInTexels, tex.Height);
                Batch.Draw(tex, Dest, Source, GroundTypeCol[BorderTile].col);

                int x = (m_Map.Width-1)*m_TileSize;
                Dest = new Rectangle(x + m_TileSize - WidthInGirlTiles, i * m_TileSize, WidthInGirlTiles, m_TileSize);
                Source = new Rectangle(0, 0, widthInTexels, tex.Height);
                Batch.Draw(tex, Dest, Source, GroundTypeCol[BorderTile].col);
            }

            Batch.End();

            // Rendering goes back to the back buffer before the target is read as a texture.
            m_GraphicsDevice.SetRenderTarget(null);
            // Texture refers to the render target itself, so each DrawSim redraws the same
            // surface.
            m_Texture = m_Target;
        }

        public void SetTile(int x, int y, int val)
        {
            // Row-major index into the local copy; it takes effect on the next DrawSim.
            m_Tiles[x + y * m_Map.Width] = val;
        }

        public Texture2D Texture { get { return m_Texture; } }
    }
}
