/*
 * Title state. On init it loads the start HUD page, resets input, clears GameMain's Loaded flag,
 * begins a new game, marks the logo state done and starts the start music, which Shutdown stops.
 * While it is the top state it updates and draws the page. Once GameMain reports Loaded, it asks
 * the stack to replace all states with a cut scene.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

using LorvoTec;

namespace blindgirl.GameStates
{
	class GameStateStart :  GameStateBase
	{
		//--
		protected override void DoInit()
		{
			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

			
			PropertyDoc apDoc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\StartHudLayout");
			m_Page = LorvoTec.Hud.HudPage.LoadFromDoc(apDoc);

			LorvoTec.InputManager.GetInstance().Reset();
				
			// Loaded is cleared before NewGame, so Update only moves on once this new game reports
			// loaded.
			GameMain.Inst.Loaded = false;
			GameMain.Inst.NewGame();
			GameStateLogo.Done = true;

			AudioManager.GetInstance().StartMusic("bgstart");
			m_IntroTimer = new Timer(1.0f);
		}
	
		//---
		public override void Shutdown()
		{
			if (null != m_Page)
				m_Page.Shutdown();
			AudioManager.GetInstance().StopMusic();
			base.Shutdown();
		}

		//---
        public override void Update(float fDeltaTime)
        {
			m_IntroTimer.Update(fDeltaTime);
			bool isTop = GameStateStack.GetInstance().IsTop(this);
			
			if (isTop)
			{
				m_Page.Update(fDeltaTime);

				if (GameMain.Inst.Loaded)
				{
					GameStateStackRequest pcR;
					pcR = new GameStateStackRequest();
					pcR.State = new GameStateCutScene(false);
					pcR.Action = GameStateAction.PushRemoveAll;
					GameStateStack.GetInstance().AddCommand(pcR);

				}
			}
        }

		//---
		public override void Draw()
        {
			if (GameStateStack.GetInstance().IsTop(this))
			{
				m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
		
				// Passes the one-second intro timer's progress where the how-to page passes 1.0.
				m_Page.Draw(m_SpriteBatch, m_IntroTimer.Progress());
				
				m_SpriteBatch.End();
			}	
		}

		//---
		SpriteBatch m_SpriteBatch;
		LorvoTec.Hud.HudPage m_Page;
		LorvoTec.Timer m_IntroTimer;

	}
}
