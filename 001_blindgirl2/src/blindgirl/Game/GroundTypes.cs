/*
 * Keeps one shared 256-entry table of ground types indexed by tile ID. Init fills each entry with
 * its texture, colour and passability from the tile list. IDs absent from the list keep defaults
 * of a null texture and pass false. The map renderer and collision builder both read the table, so
 * Init must run first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using waveroom;
using LorvoTec;

namespace blindgirl.Game
{
    struct GroundType
    {
        public bool pass;
        public Texture2D tex;
        public Color col;
    }

    class GroundTypes
    {
        static public GroundTypes Ground = new GroundTypes();
        private GroundType[] m_FieldMapCol;

        public GroundTypes()
        {
            // Tile IDs must be below 256 to index this table.
            m_FieldMapCol = new GroundType[256];
        }

        public void Init()
        {
        	WaveRoomTile.Construct();

        	foreach( WaveRoomTile r in WaveRoomTile.List )
        	{
        		Texture2D T = TextureManager.GetInstance().Texture("Textures\\" + r.TextureName);
                m_FieldMapCol[r.ID].tex = T;
				m_FieldMapCol[r.ID].col = new Color(r.Colour);
				m_FieldMapCol[r.ID].pass = r.PassThrough;
        	}
        }

        public GroundType[] FieldMapCol { get { return m_FieldMapCol; } }
    }
}
