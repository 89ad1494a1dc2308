/*
 * Editor game state that displays a wave room simulation. DoInit creates a sprite batch and an
 * empty room with its runtime, and each Draw steps the simulation once and then draws its texture
 * centred on the screen.
 */
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace blindgirl.GameStates
{
    class GameStateEditor: GameStateBase
    {
        private SpriteBatch m_SpriteBatch;
        private waveroom.WaveRoom m_Map;
        private Game.FieldMapRuntime m_MapRuntime;
        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            DocumentNew();
        }

        /// <summary>
        /// m_Map must be set first, because Init receives it.
        /// </summary>
        private void CreateRunTime()
        {
            m_MapRuntime = new Game.FieldMapRuntime(32);
            m_MapRuntime.Init(m_Graphics.GraphicsDevice, m_Map);
        }

        private void DocumentNew()
        {
            m_Map = new waveroom.WaveRoom();
            CreateRunTime();
        }

        public override void Update(float fDeltaTime)
        {

        }

        public override void Draw()
        {
            Vector2 MapSize = m_MapRuntime.GetSize();
            // Fixed screen size; e.g. a 512x256 map is drawn at ((1280-512)/2, (720-256)/2) =
            // (384,232).
            Vector2 ScreenSize = new Vector2(1280.0f, 720.0f);

            // Steps the simulation before this batch begins, so the texture drawn below is read
            // after the step.
            m_MapRuntime.DrawSim(m_SpriteBatch);
            m_SpriteBatch.Begin();
            m_SpriteBatch.Draw(m_MapRuntime.Texture, (ScreenSize - MapSize) * 0.5f, Color.White);
            m_SpriteBatch.End();
        }
    }
}
