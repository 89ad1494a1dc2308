/*
 * Shows the game-complete HUD page, passing the progress of a 0.5-second timer to the page's draw
 * call. When this state is on top and X is pressed on the master pad, it clears the room's next
 * level and note, then queues a RemoveAddMain request carrying a new start state.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Hud;
using waveroom;
using Microsoft.Xna.Framework.Input;


namespace blindgirl.GameStates
{
	class GameStateTheEnd : GameStateBase
	{
		SpriteBatch m_SpriteBatch = null;
		HudPage m_Page = null;

		Timer m_Timer = null;

		protected override void DoInit()
		{
			m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
			PropertyDoc Doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\GameCompleteHudLayout");
			m_Page = HudPage.LoadFromDoc(Doc);
			// Marks the game as not loaded once the end screen is set up.
			GameMain.Inst.Loaded = false;
			
			m_Timer = new Timer(0.5f);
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
			m_Timer.Update(fDeltaTime);
			
			bool bTopState = GameStateStack.GetInstance().IsTop(this);
			if( bTopState )
			{
				// The timer keeps advancing even while another state covers this one.
				bool indicate = InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.X);

				if( indicate )
				{
					GameStateRoom.NextLevel = null;
					GameStateRoom.NoteID = 0;

					GameStateStackRequest Request = new GameStateStackRequest();
					Request.State = new GameStateStart();
					Request.Action = GameStateAction.RemoveAddMain;
					GameStateStack.GetInstance().AddCommand(Request);
				}
			}
		}

		public override void Draw()
		{
			m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			m_Page.Draw(m_SpriteBatch, m_Timer.Progress());
			m_SpriteBatch.End();
		}
	}
}
