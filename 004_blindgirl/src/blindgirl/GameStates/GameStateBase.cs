/*
 * Reacts to input or storage manager errors by building an error dialog state for the master
 * player and submitting it to the game state stack as an Add request.
 */
using System;

using LorvoTec;

namespace blindgirl.GameStates
{
    class GameStateBase : GameState
    {
        public override void OnInputManagerError()
        {
            GameStateDialog d = new GameStateDialog();

            d.ErrorType = GameStateDialogType.InputManagerError;
            // The dialog is bound to the player index that the input manager reports as master.
            d.m_PlayerIndex = InputManager.GetInstance().MasterIndex();

            GameStateStackRequest req = new GameStateStackRequest();
            req.State = d;
            req.Action = GameStateAction.Add;
            GameStateStack.GetInstance().AddCommand(req);

            // After the dialog request is submitted, the base handler also runs.
            base.OnInputManagerError();
        }

        public override void OnStorageManagerError()
        {
            GameStateDialog d = new GameStateDialog();

            d.ErrorType = GameStateDialogType.NoStorageError;
            d.m_PlayerIndex = InputManager.GetInstance().MasterIndex();

            GameStateStackRequest req = new GameStateStackRequest();
            req.State = d;
            req.Action = GameStateAction.Add;
            GameStateStack.GetInstance().AddCommand(req);
        }
    }
}
