/*
 * Base class for placed game objects. It holds a position, the owning world and an optional level
 * definition, and offers virtual hooks that subclasses override for save data, setup, per-frame
 * update, sampling, drawing and teardown. SetDef and Init must both run before Reset, because
 * Reset reads the definition and the world.
 */
using Microsoft.Xna.Framework;

namespace blindgirl.Game
{
    class Entity
    {
        public Vector2 Position { get
            {
                return m_Position;
            } set
            {
                m_Position = value;
            }
        }

        protected Vector2 m_Position;
        protected GameWorld m_World;
        protected waveroom.WaveEntityDef m_Def;

        public void SetDef(waveroom.WaveEntityDef def)
        {
            m_Def = def;
        }


        /// <summary>
        /// With no definition the position is left unchanged. Otherwise it is rebuilt from the
        /// definition's tile position through the world's tile-to-world mapping.
        /// </summary>
        public virtual void Reset()
        {
            if (m_Def != null)
            {
                m_Position = m_World.Space.TileToWorld(m_Def.TilePosition);
            }
        }

        public virtual void ReadData(SaveData Data)
        {
        }

        public virtual void Init(GameWorld World)
        {
            m_World = World;
        }

        public virtual void Shutdown(GameWorld World)
        {
        }

        public virtual void Update(float fTime)
        { 
        }

        public virtual void UpdateSample(Microsoft.Xna.Framework.Graphics.Texture2D tex) 
        {
        }

        public virtual void Draw(EntityDraw sink)
        { 
        }

        public virtual void Debug_Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch batch)
        {
        }
    }
}
