/*
 * Game state that shows the how-to-play HUD page loaded from its layout document. It pops itself
 * off the state stack when B is pressed while it is the top state. DoInit also clears GameMain's
 * Loaded flag. Draw renders the page at 1.0 every frame, whether or not this state is on top.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using LorvoTec;

namespace blindgirl.GameStates
{
	class GameStateHowTo :  GameStateBase
	{
		//--
		protected override void DoInit()
		{
			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

			
			PropertyDoc apDoc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\HowToPlayLayout");
			m_Page = LorvoTec.Hud.HudPage.LoadFromDoc(apDoc);

				
			GameMain.Inst.Loaded = false;
			
			m_Timer = new Timer(1.0f);
		}
	
		//---
		public override void Shutdown()
		{
			if (null != m_Page)
				m_Page.Shutdown();
			base.Shutdown();
		}

		//---
        public override void Update(float fDeltaTime)
        {
			m_Timer.Update(fDeltaTime);
			bool isTop = GameStateStack.GetInstance().IsTop(this);
			
			if (isTop)
			{
				// The pop is sent to the stack as a command rather than performed here.
				if (LorvoTec.InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.B))
				{
					GameStateStackRequest pcR;
					pcR = new GameStateStackRequest();
					pcR.Action = GameStateAction.Pop;
					GameStateStack.GetInstance().AddCommand(pcR);
					
				}
			}
        }

		//---
		public override void Draw()
        {
			m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
		
			m_Page.Draw(m_SpriteBatch, 1.0f);
			m_SpriteBatch.End();
			
		}

		//---
		SpriteBatch m_SpriteBatch;
		LorvoTec.Hud.HudPage m_Page;
		LorvoTec.Timer m_Timer;

	}
}
