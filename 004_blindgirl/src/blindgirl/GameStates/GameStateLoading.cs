/*
 * A loading state that polls a load command each frame and, once the command reports finished,
 * asks the state stack to replace it with a room state that has no level queued.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using blindgirl.Game;

namespace blindgirl.GameStates
{
	class GameStateLoading : GameStateBase
	{
		public GameStateLoading()
		{
		}

		SpriteBatch							m_SpriteBatch;


		public ThreadCommandLoadData		m_LoadData;



		// UPDATE THIS STATE
		public override void Update( float fDeltaTime )
		{
			// m_LoadData must be assigned before the first Update.
			if( m_LoadData.IsFinished() )
			{
				// Start the room with no level queued
				GameStateRoom.NextLevel = null;

				GameStateStackRequest NewRequest = new GameStateStackRequest();
				NewRequest.State = new GameStateRoom();
				NewRequest.Action = GameStateAction.Replace;

				GameStateStack.GetInstance().AddCommand( NewRequest );
			}


			base.Update( fDeltaTime );
		}
	}
}
