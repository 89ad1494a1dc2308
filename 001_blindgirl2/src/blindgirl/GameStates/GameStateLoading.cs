/*
 * Waits for a data-loading thread command. Once the command reports finished, it clears
 * GameStateRoom.NextLevel and queues a GameStateRoom with PushRemoveAll. m_LoadData has to be
 * assigned before the first Update, which reads it without a null check.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using LorvoTec;
using blindgirl.Game;
using blindgirl.GameStates;

namespace blindgirl.GameStates
{
    class GameStateLoading : GameStateBase
    {
        SpriteBatch m_SpriteBatch;

        public ThreadCommandLoadData m_LoadData;

        // loads the current level
        public override void Update(float fDeltaTime)
        {
            if (m_LoadData.IsFinished())
            {
                GameStateRoom.NextLevel = null;
                GameStateStackRequest r = new GameStateStackRequest();
                r.State = new GameStateRoom();
                r.Action = GameStateAction.PushRemoveAll;
                GameStateStack.GetInstance().AddCommand(r);
            }

            base.Update(fDeltaTime);
        }

   }
 }
