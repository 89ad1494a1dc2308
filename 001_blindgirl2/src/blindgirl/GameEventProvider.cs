/*
 * Turns named custom events into game-state stack changes. Confirmation and notice dialogs are
 * pushed on top, while new-game commits, profile sign-outs and trial-mode changes replace the
 * whole stack with a cut scene or the start screen. Dialog buttons raise event names such as
 * NewGameCommit through GameStateStack.TriggerCustomEvent, which is how the confirmation flow
 * comes back here. Other events set a static flag or start storage binding and loading.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using LorvoTec;
using LorvoTec;

using blindgirl.GameStates;
using blindgirl.Game;

namespace blindgirl
{
    class GameEventProvider : CustomEventProvider
    {
        /// <summary>
        /// Each name is tested in turn with separate if blocks, and unknown names do nothing. All
        /// stack changes are queued as commands rather than applied at once.
        /// </summary>
        public override void Trigger(string EventName)
        {
            if (EventName == "NewGame")
            {
                // Confirmation dialog bound to the master controller; in this mode X raises
                // NewGameCommit and B raises pop.
                GameStateDialog d = new GameStateDialog();
                d.ErrorType = GameStateDialogType.Dialog;
                d.m_PlayerIndex = InputManager.GetInstance().MasterIndex();
                d.m_Title = "NewGame?";
                d.m_Desc = "Abandon all progress and start a new game?";
                d.m_YesEvent = "NewGameCommit";
                d.m_NoEvent = "pop";
                GameStateStackRequest command = new GameStateStackRequest();
                command.State = d;
                command.Action = GameStateAction.Push;
                GameStateStack.GetInstance().AddCommand(command);
            }
            if (EventName == "NewGameCommit")
            {
                // Progress is reset and saved before the next level is cleared and the hub poem is
                // pointed at first, so the cut scene starts a fresh run.
                GameMain.Inst.NewGame();
                GameMain.Inst.SaveGame();

                GameStateRoom.NextLevel = null;
                GameStateRoom.NextHubPoem = "first";

                // send to the beginning!
                GameStateStackRequest command = new GameStateStackRequest();
                command.State = new GameStateCutScene(false);
                // PushRemoveAll clears every state, including the confirmation dialog, before
                // pushing the cut scene.
                command.Action = GameStateAction.PushRemoveAll;
                GameStateStack.GetInstance().AddCommand(command);
            }
            if (EventName == "InputActivated")
            {
                // Ignored until the logo screen has finished; after that, storage is bound to the
                // master controller before the game loads.
                if (GameStateLogo.Done == true)
                {
                    StorageManager.GetInstance().SetDefaultUnit(InputManager.GetInstance().MasterIndex());
                    AudioManager.GetInstance().PlayFX("breakstart");
                    GameMain.Inst.LoadGame();
                }
            }
            if (EventName == "CantShowMarket")
            {
                GameStateDialog d = new GameStateDialog();
                // A DialogOK is answered with A, which raises m_YesEvent, so both events are set
                // to pop.
                d.ErrorType = GameStateDialogType.DialogOK;
                d.m_PlayerIndex = InputManager.GetInstance().MasterIndex(); ;
                d.m_Title = "Cannot purchase content!";
                d.m_Desc = "Please use an XBOX Live account that can purchase content in order to unlock the full version of BlindGiRl.";
                d.m_YesEvent = "pop";
                d.m_NoEvent = "pop";
                GameStateStackRequest command = new GameStateStackRequest();
                command.State = d;
                command.Action = GameStateAction.Push;
                GameStateStack.GetInstance().AddCommand(command);
            }
            if (EventName == "ProfileLogout")
            {
                // Only acts when a controller is active and the master controller's profile is no
                // longer signed in.
                if (InputManager.GetInstance().ActiveCount() > 0)
                {
                    PlayerProfile profile = PlayerProfileManager.GetInstance().Profile(InputManager.GetInstance().MasterIndex());

                    if (profile.SignedIn == false)
                    {
                        // send to the beginning on profile signout
                        GameStateStackRequest command = new GameStateStackRequest();
                        command.State = new GameStateStart();
                        command.Action = GameStateAction.PushRemoveAll;
                        GameStateStack.GetInstance().AddCommand(command);
                    }
                }
            }
            if (EventName == "TrialModeChange" && InputManager.GetInstance().ActiveCount() > 0)
            {
                // send to the beginning
                GameStateStackRequest command = new GameStateStackRequest();
                command.State = new GameStateStart();
                command.Action = GameStateAction.PushRemoveAll;
                GameStateStack.GetInstance().AddCommand(command);
            }
            if (EventName == "TriggerRoomExit")
            {
                // EntityBeast also sets this flag when it catches the player, and checks it so
                // that the catch effects and the restart request happen only once.
                Game.EntityPlayerBG.TriggerExitExternal = true;
            }

        }

    }
}
