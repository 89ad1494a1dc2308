/*
 * Runs either the hub main menu or the pause menu as a HUD page on the game state stack, picked by
 * the constructor flag. DoInit loads the page, binds its input to the master pad and fills an
 * optional Time item with the saved play time. Update and Draw act only while this state is on top
 * of the stack.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Hud;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace blindgirl.GameStates
{
	class GameStateMenu : GameStateBase
	{
		SpriteBatch m_SpriteBatch = null;
		String m_MenuFile = null;
		bool m_TrialMode = false;
		
		bool m_bTopState = false;

		HudPage m_Page;

		public GameStateMenu( bool Hub )
		{
			if( Hub )
			{
				m_MenuFile = "Data\\HudPages\\MainMenuHudLayout";
			}
			else
			{
				m_MenuFile = "Data\\HudPages\\PauseMenuHudLayout";
			}
			m_TrialMode = GameProgress.GetInstance().IsTrial();
			m_bTopState = true;
		}

		protected override void DoInit()
		{
            GamerHelper.SetPresence((GamerPresenceMode)46);

			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

			PropertyDoc Doc = PropertyDocCache.GetInstance().PropertyDoc(m_MenuFile);
			m_Page = HudPage.LoadFromDoc(Doc);

			m_Page.SetInputIndex(InputManager.GetInstance().MasterIndex());

			HudItem TimeItem = m_Page.FindItemByName("Time");
			if( TimeItem != null )
			{
				HudText Time = (HudText)TimeItem;

				Time.GetFormat().Reset();
				Time.GetFormat().AddFormatTime(GameMain.Inst.SaveData.PlayTime, true);
			}
		}

		public override void Shutdown()
		{
			if( m_Page != null )
			{
				m_Page.Shutdown();
			}

			m_SpriteBatch.Dispose();

			base.Shutdown();
		}

		public override void Update( float fDeltaTime )
		{
			InputPlayer State = InputManager.GetInstance().DirectPadStateMaster();
	
			// Resets the page items each time the demo flag flips; the first frame compares
			// against the trial flag read in the constructor.
			if( m_TrialMode != GameProgress.GetInstance().IsDemo() )
			{
				m_TrialMode = GameProgress.GetInstance().IsDemo();
				m_Page.ResetItems();
			}
			
			bool bTopState = GameStateStack.GetInstance().IsTop(this);
			if( bTopState )
			{
				m_Page.Update(fDeltaTime);

				// B or Start on the master pad queues a Remove request with the stack.
				if( State.JustPressed(Buttons.B) || State.JustPressed(Buttons.Start) )
				{
					GameStateStackRequest Request = new GameStateStackRequest();
					Request.Action = GameStateAction.Remove;
					GameStateStack.GetInstance().AddCommand(Request);
				}
			}
		}

		public override void Draw()
		{
			if( GameStateStack.GetInstance().IsTop(this) )
			{
				m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
				m_Page.Draw(m_SpriteBatch,1.0f);
				m_SpriteBatch.End();
			}
		}
	}
}
