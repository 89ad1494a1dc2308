/*
 * Shows the how-to-play HUD page from a property document until B is pressed on the master pad
 * while this state is on top of the stack, then queues a request to remove it.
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
    class GameStateHowTo : GameStateBase
    {
        SpriteBatch m_SpriteBatch;
        HudPage m_Page;
        Timer m_Timer;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\HowToPlayLayout");
            m_Page = HudPage.LoadFromDoc( doc );

            // Clears the global loaded flag on entry; GameStateStart also clears it, then waits
            // for it to become true before moving on.
            GameMain.Inst.Loaded = false;

            m_Timer = new Timer(1.0f);
        }

        public override void Shutdown()
        {
            if (m_Page != null)
            {
                m_Page.Shutdown();
            }

            m_SpriteBatch.Dispose();

            base.Shutdown();
        }

        public override void Update(float fDeltaTime)
        {
            m_Timer.Update(fDeltaTime);
            bool top = GameStateStack.GetInstance().IsTop(this);
            // Input is handled only while this state is top, so a press meant for a state pushed
            // above it is ignored here.
            if (top == true)
            {
                if (InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.B) == true)
                {
                    // The request carries only an Action, and AddCommand queues it on the stack
                    // instead of removing the state inside Update.
                    GameStateStackRequest GameStateReq = new GameStateStackRequest { Action = GameStateAction.ACTION_REMOVE };
                    GameStateStack.GetInstance().AddCommand(GameStateReq);
                }
            }

        }

        public override void Draw()
        {
            m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            
            m_Page.Draw(m_SpriteBatch, 1.0f); 
            m_SpriteBatch.End();
        }
    }
}
