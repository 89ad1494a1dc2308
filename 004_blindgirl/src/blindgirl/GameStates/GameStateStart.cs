/*
 * Title screen. DoInit resets input, clears the loaded flag, starts a new game and the start
 * music, and marks the logo as done. While this state is top, Update waits for
 * GameMain.Inst.Loaded to become true, then queues replacing itself with GameStateCutScene(false).
 * Draw fades the HUD page in using the progress of a 1-second intro timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using LorvoTec.Hud;


namespace blindgirl.GameStates
{
    class GameStateStart : GameStateBase
    {
        SpriteBatch m_SpriteBatch;
        HudPage m_Page;

        Timer m_IntroTimer;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\StartHudLayout");
            m_Page = HudPage.LoadFromDoc( doc );

            InputManager.GetInstance().Reset();

            // Cleared before NewGame, so Update's check sees true only once the flag is set again
            // after this point.
            GameMain.Inst.Loaded = false;
            GameMain.Inst.NewGame();

            // Marks the splash as finished even when this state is entered without GameStateLogo
            // having ended.
            GameStateLogo.Done = true;

            AudioManager.GetInstance().StartMusic("bgstart");

            m_IntroTimer = new Timer(1.0f);
        }

        public override void Shutdown()
        {
            if (m_Page != null)
            {
                m_Page.Shutdown();
            }

            m_SpriteBatch.Dispose();

            AudioManager.GetInstance().StopMusic();
            base.Shutdown();
        }

        public override void Update(float fDeltaTime)
        {
            m_IntroTimer.Update(fDeltaTime);

            bool top = GameStateStack.GetInstance().IsTop(this);
            if (top == true)
            {
                m_Page.Update(fDeltaTime);

                if ( GameMain.Inst.Loaded == true)
                {
                    // Update queues this replace request on every frame that Loaded is true while
                    // the state is top.
                    GameStateStackRequest GameStateReq = new GameStateStackRequest { State = new GameStateCutScene( false ), Action = GameStateAction.ACTION_REPLACE };
                    GameStateStack.GetInstance().AddCommand(GameStateReq);
                }
            }

        }

        public override void Draw()
        {
            if (GameStateStack.GetInstance().IsTop(this) == true)
            {
                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                // The intro timer's progress is passed as the page's fade value.
                m_Page.Draw(m_SpriteBatch, m_IntroTimer.Progress());
                m_SpriteBatch.End();
            }
        }
    }
}
