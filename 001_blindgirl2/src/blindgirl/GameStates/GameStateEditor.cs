/*
 * Editor state that starts with an empty WaveRoom, wraps it in a FieldMapRuntime built with 32,
 * and draws its simulation texture centred on the 1280x720 render buffer; Update does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;

using waveroom;

namespace blindgirl.GameStates
{
    class GameStateEditor:GameStateBase
    {
        SpriteBatch m_SpriteBatch;

        WaveRoom m_Map;
        Game.FieldMapRuntime m_MapRuntime;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            DocumentNew();
        }
        void CreateRunTime()
        {
            m_MapRuntime = new Game.FieldMapRuntime(32);
            m_MapRuntime.Init(m_Graphics.GraphicsDevice, m_Map);
        }

        void DocumentNew()
        {
            m_Map = new WaveRoom();
            CreateRunTime();

        }
        public override void Update(float fDeltaTime)
        {
        }
        public override void Draw()
        {
            // Centring: a 640x360 map is drawn at ((1280-640)/2, (720-360)/2) = (320,180).
            Vector2 mapSize = m_MapRuntime.GetSize();
            

            Vector2 resolution = new Vector2(1280,720);

            // The simulation draws first, and the render buffer is bound again before the sprite
            // pass.
            m_MapRuntime.DrawSim(m_SpriteBatch);
            m_Graphics.GraphicsDevice.SetRenderTarget(RenderTargetManager.GetInstance().Target(RT.RenderBuffer));

            m_SpriteBatch.Begin();
            m_SpriteBatch.Draw(m_MapRuntime.Texture, (resolution - mapSize) * 0.5f, Color.White);
            m_SpriteBatch.End();
            return;
        }

    }
}
