/*
 * Renders a room's tile grid into an off-screen render target, one square of m_TileSize pixels per
 * tile, and exposes the result as a texture. Init must run before DrawSim. Init stores the device
 * and map, sizes the target to the map, loads the white texture and draw effect, and fills its own
 * tile array from the map. SetTile edits that array only, so a change shows in Texture after the
 * next DrawSim. DrawSim paints a background, then draws each non-background tile with the texture
 * and tint held for its ID in GroundTypes.Ground.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
    class FieldMapRuntime
    {
        /// <summary>
        /// TileSize is pixels per tile side; with 16 and a 40x30 map the target becomes 640x480.
        /// </summary>
        public FieldMapRuntime(int TileSize)
        {
            m_TileSize = TileSize;
        }

        public void Init(GraphicsDevice device, WaveRoom map)
        {
            m_GraphicsDevice = device;

            m_Map = map;

            int Width = m_Map.Width * m_TileSize;
            int Height = m_Map.Height * m_TileSize;

            m_White = TextureManager.GetInstance().Texture("Textures/white");
            m_WallDefault = TextureManager.GetInstance().Texture("Textures/wall_default");

            m_Target = new RenderTarget2D(device, Width, Height, 1, SurfaceFormat.Color);

            m_DrawEffect = ShaderManager.GetInstance().Shader("Shaders\\FieldMapDraw");

            m_BgGround = 0;
            m_BgColour = Microsoft.Xna.Framework.Graphics.Color.White;
            
            // A fresh array, so SetTile never writes into the map's own Tiles.
            m_Tiles = new int[m_Map.Width * m_Map.Height];
            m_Map.Tiles.CopyTo(m_Tiles, 0);
        }

        /// <summary>
        /// Pixel rectangle of tile (x, y); with tile size 16, tile (3, 2) gives (48, 32, 16, 16).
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
            m_GraphicsDevice.SetRenderTarget(0, m_Target);

            // Black here survives as the 2-pixel frame left around the background fill below.
            m_GraphicsDevice.Clear(ClearOptions.Target, Microsoft.Xna.Framework.Graphics.Color.Black, 0, 0);

            Batch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

            Rectangle Source = new Rectangle(0, 0, 1, 1);
            // Inset by 2 pixels on each side; the 1x1 source takes a single texel of the white
            // texture, tinted by m_BgColour.
            Rectangle r = new Rectangle(2, 2, m_Target.Width - 4, m_Target.Height - 4);
            Batch.Draw(m_White, r, Source, m_BgColour);

            Batch.End();
            
            GroundType[] Ground = GroundTypes.Ground.FieldMapCol;
            
            int mWidth = m_Map.Width;

            // Immediate sorting makes each Draw go out at once, while the effect pass begun next
            // is active.
            Batch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

            m_DrawEffect.Begin();
            m_DrawEffect.CurrentTechnique.Passes[0].Begin();

            for (int y = 0; y < m_Map.Height; y++)
            {
                for (int x = 0; x < m_Map.Width; x++)
                {
                    // Tiles are stored row by row, so index = x + y * width.
                    int type = m_Tiles[x + y * mWidth];
                    // Tiles equal to m_BgGround (0) are skipped and show the background fill.
                    if (type != m_BgGround)
                    {
                        r = new Rectangle(x * m_TileSize, y * m_TileSize, m_TileSize, m_TileSize);
                        
                        Texture2D tex = Ground[type].tex;
                        // The whole ground texture is stretched over the tile square.
                        Rectangle sc = new Rectangle(0, 0, tex.Width, tex.Height);

                        Batch.Draw(tex, r, sc, Ground[type].col);
                    }
                }
            }

            m_DrawEffect.CurrentTechnique.Passes[0].End();
            m_DrawEffect.End();

            Batch.End();

            // The back buffer is restored before the target's texture is fetched.
            m_GraphicsDevice.SetRenderTarget(0, null);

            // Texture returns this result until the next DrawSim.
            m_Texture = m_Target.GetTexture();

        }

        public void SetTile(int x, int y, int val)
        {
            m_Tiles[x + y * m_Map.Width] = val;
        }

        public Texture2D Texture
        {
            get {return m_Texture;}
        }

        GraphicsDevice m_GraphicsDevice;
        WaveRoom m_Map;
        int[] m_Tiles;

        RenderTarget2D m_Target;

        Texture2D m_Texture;

        Texture2D m_White;
        Texture2D m_WallDefault;

        Effect m_DrawEffect;

        int m_TileSize;

        Microsoft.Xna.Framework.Graphics.Color m_BgColour;
        int m_BgGround;
    }
}
