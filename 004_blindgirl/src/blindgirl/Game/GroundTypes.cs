/*
 * Holds a 256-slot table, indexed by tile ID, of each tile type's texture, colour tint and
 * pass-through flag, shared through the static Ground instance. Init fills it from
 * WaveRoomTile.List and must run before the renderer or collision builder read it.
 */
using Microsoft.Xna.Framework.Graphics;
using waveroom;
using LorvoTec;

namespace blindgirl.Game
{
    class GroundTypes
    {
        public GroundTypes()
        {
            m_FieldMapCol = new GroundType[256];
        }

        public void Init()
        {
            WaveRoomTile.Construct();

            foreach(WaveRoomTile Tile in WaveRoomTile.List)
            {
                Texture2D t = TextureManager.GetInstance().Texture("Textures\\" + Tile.TextureName);
                m_FieldMapCol[Tile.ID].tex = t;
                m_FieldMapCol[Tile.ID].col = new Microsoft.Xna.Framework.Graphics.Color(Tile.Colour);
                m_FieldMapCol[Tile.ID].pass = Tile.PassThrough;
            }
        }

        public GroundType[] FieldMapCol
        {
            get { return m_FieldMapCol; }
        }

        static public GroundTypes Ground = new GroundTypes();

        GroundType[] m_FieldMapCol;
    }
}
