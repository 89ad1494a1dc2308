/*
 * A modal hud dialog with four modes: controller disconnected, missing storage, yes/no and
 * OK-only. Callers fill the public fields and then push the state. DoInit loads the shared error
 * layout, enables only the button group for its mode and sets the texts, and Update polls the pads
 * each frame. The error modes act directly on the input and storage managers and pop themselves.
 * The two plain dialog modes only raise the configured event names and leave closing to whatever
 * handles those events.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using LorvoTec;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class GameStateDialog : GameStateBase
    {
        SpriteBatch m_SpriteBatch;
        HudPage m_HudPage;

        /// <summary>
        /// DoInit and Update read these fields, so they must be set before the state is pushed.
        /// With None, no group or text is changed and Update reacts to nothing.
        /// </summary>
        public GameStateDialogType ErrorType = GameStateDialogType.None;
        public string m_Title = "";
        public string m_Desc = "";

        public string m_YesEvent;
        public string m_NoEvent;

        /// <summary>
        /// -1 accepts any controller through the total pressed checks; any other value reads that
        /// player's pad.
        /// </summary>
        public int m_PlayerIndex = -1;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            PropertyDoc tDoc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\ErrorHudLayout");
            m_HudPage = HudPage.LoadFromDoc(tDoc);

            // The hud input is bound to m_PlayerIndex, including -1.
            m_HudPage.ResetItems();
            m_HudPage.SetInputIndex(m_PlayerIndex);
            HudText tDesc = (HudText)m_HudPage.FindItemByName("Desc");
            HudText tTitle = (HudText)m_HudPage.FindItemByName("Title");

            // Each mode below disables the three button groups it does not use.
            HudGroupUtil GroupInput = new HudGroupUtil(m_HudPage, "Input", "");
            HudGroupUtil GroupStorage = new HudGroupUtil(m_HudPage, "Storage", "");
            HudGroupUtil GroupYesNo = new HudGroupUtil(m_HudPage, "YesNo", "");
            HudGroupUtil GroupOK = new HudGroupUtil(m_HudPage, "OK", "");
            switch (ErrorType)
            {
                case GameStateDialogType.InputManagerError:
                    GroupStorage.Enabled = false;
                    GroupYesNo.Enabled = false;
                    GroupOK.Enabled = false;

                    tTitle.Text = "controller disconnected!";
                    // During setup the Input group stays visible with a press-start prompt.
                    // Otherwise that group is hidden as well, and the dialog closes by itself once
                    // the controller returns.
                    if (InputManager.GetInstance().State == InputManagerState.SetupError)
                    {
                        tDesc.Text = "Xbox 360 controller has been disconnected.\n \nPlease re-connect the controller and press start.";
                    }
                    else
                    {
                        tDesc.Text = "Xbox 360 controller has been disconnected.\n \nPlease re-connect the controller.";
                        GroupInput.Enabled = false;
                    }
                    
                    break;
                case GameStateDialogType.NoStorageError:
                    GroupInput.Enabled = false;
                    GroupYesNo.Enabled = false;
                    GroupOK.Enabled = false;

                    tTitle.Text = "no storage device!";
                    tDesc.Text = "There is no storage device to save game progress.\n \nPlease attach and/or select a storage device. \n \nIf you choose to continue without a storage device, your progress will not be saved.";
                    break;
                case GameStateDialogType.Dialog:
                    GroupInput.Enabled = false;
                    GroupStorage.Enabled = false;
                    GroupOK.Enabled = false;

                    tTitle.Text = m_Title;
                    // Only Desc is null-checked; Title must exist in the layout.
                    if (tDesc != null) { tDesc.Text = m_Desc; }
                    break;
                case GameStateDialogType.DialogOK:
                    GroupInput.Enabled = false;
                    GroupStorage.Enabled = false;
                    GroupYesNo.Enabled = false;

                    tTitle.Text = m_Title;
                    if (tDesc != null) { tDesc.Text = m_Desc; }
                    break;
            }
        }

        /// <summary>
        /// Queues a pop of this instance rather than removing it immediately, so the rest of the
        /// current Update still runs.
        /// </summary>
        void PopMe()
        {
            GameStateStackRequest command = new GameStateStackRequest();
            command.State = this;
            command.Action = GameStateAction.Pop;
            GameStateStack.GetInstance().AddCommand(command);
        }

        public override void Update(float fDeltaTime)
        {
            // The hud page is updated before any input is read.
            m_HudPage.Update(fDeltaTime);

            switch (ErrorType)
            {
                case GameStateDialogType.InputManagerError:
                    // Closes once the input manager is in neither error state.
                    if (InputManager.GetInstance().State != InputManagerState.SetupError &&
                        InputManager.GetInstance().State != InputManagerState.InSessionError)
                    {
                        AudioManager.GetInstance().PlayFX("TickYes");
                        // prev state should deal with
                        PopMe();
                    }
                    break;
                case GameStateDialogType.NoStorageError:
                    bool A = false, X = false;
                    // With a player index set, both buttons are read from the master pad rather
                    // than from m_PlayerIndex.
                    if (m_PlayerIndex == -1)
                    {
                        if (InputManager.GetInstance().TotalJustPressed(Buttons.A))
                        {
                            A = true;
                        }

                        if (InputManager.GetInstance().TotalJustPressed(Buttons.X))
                        {
                            X = true;
                        }
                    }
                    else
                    {
                        InputPlayer p = InputManager.GetInstance().DirectPadStateMaster();

                        if (p.JustPressed(Buttons.A))
                        {
                            A = true;
                        }

                        if (InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.X))
                        {
                            X = true;
                        }
                    }
                    // A opens device selection and X continues without saving. If both are pressed
                    // in one frame, both run and two pops are queued.
                    if (A)
                    {
                        // choose storage device
                        StorageManager.GetInstance().SelectStorage();
                        PopMe();
                    }

                    if (X)
                    {
                        AudioManager.GetInstance().PlayFX("TickNo");
                        // continue without saving
                        StorageManager.GetInstance().CommitNoStorage();
                        PopMe();
                    }

                    break;
                case GameStateDialogType.Dialog:

                    // X answers yes and B answers no. If both are pressed in one frame, both
                    // events fire, yes first.
                    bool yestest = false;
                    bool notest = false;

                    if (m_PlayerIndex == -1)
                    {
                        yestest = InputManager.GetInstance().TotalJustPressed(Buttons.X);
                        notest = InputManager.GetInstance().TotalJustPressed(Buttons.B);
                    }
                    else
                    {
                        InputPlayer p = InputManager.GetInstance().DirectPadState(m_PlayerIndex);
                        yestest = p.JustPressed(Buttons.X);
                            notest = p.JustPressed(Buttons.B);
                    }

                    // The dialog does not pop itself in this mode; the event handlers decide
                    // whether it closes.
                    if (yestest)
                    {
                        GameStateStack.GetInstance().TriggerCustomEvent(m_YesEvent);
                    }

                    if (notest)
                    {
                        GameStateStack.GetInstance().TriggerCustomEvent(m_NoEvent);
                    }

                    break;
                case GameStateDialogType.DialogOK:

                    // A is the only button read; it raises m_YesEvent, and m_NoEvent is never used
                    // in this mode.
                    bool oktest = false;
                    if (m_PlayerIndex == -1)
                    {
                        oktest = InputManager.GetInstance().TotalJustPressed(Buttons.A);
                    }
                    else
                    {
                        InputPlayer p = InputManager.GetInstance().DirectPadState(m_PlayerIndex);
                        oktest = p.JustPressed(Buttons.A);
                    }

                    if (oktest)
                    {
                        GameStateStack.GetInstance().TriggerCustomEvent(m_YesEvent);
                    }

                    break;
            }

        }

        public override void Draw()
        {
            // Draws the hud page with the sprite batch created in DoInit.
            m_SpriteBatch.Begin();
            m_HudPage.Draw(m_SpriteBatch, 1f);
            m_SpriteBatch.End();
        }
    }
}
