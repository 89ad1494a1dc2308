/*
 * Provides the shared base for this game's states, which handles input and storage errors by
 * requesting a push of an error dialog, and a menu state built on that base. GameStateMenu loads
 * either the main or the pause hud layout in DoInit. It updates and draws the page only while it
 * is the top state, and requests a pop when Start or B is pressed. All state changes are requested
 * through GameStateStack.AddCommand.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class GameStateBase : GameState
    {
        /// <summary>
        /// Requests a dialog bound to the master input index, then runs the base handler; the
        /// storage handler below does not call its base.
        /// </summary>
        public override void OnInputManagerError()
        {
            GameStateDialog dialog = new GameStateDialog();
            dialog.ErrorType = GameStateDialogType.InputManagerError;
            dialog.m_PlayerIndex = LorvoTec.InputManager.GetInstance().MasterIndex();
            GameStateStackRequest request = new GameStateStackRequest();
            request.State = dialog;
            request.Action = GameStateAction.Push;
            LorvoTec.GameStateStack.GetInstance().AddCommand(request);
            
            
            base.OnInputManagerError();
        }
        
        public override void OnStorageManagerError()
        {
            GameStateDialog dialog = new GameStateDialog();
            dialog.ErrorType = GameStateDialogType.NoStorageError;
            dialog.m_PlayerIndex = LorvoTec.InputManager.GetInstance().MasterIndex();
            GameStateStackRequest request = new GameStateStackRequest();
            request.State = dialog;
            request.Action = GameStateAction.Push;
            LorvoTec.GameStateStack.GetInstance().AddCommand(request);
        }
    }
    
    
    class GameStateMenu : GameStateBase
    {
        /// <summary>
        /// Hub selects the main menu layout, otherwise the pause layout; the trial flag is sampled
        /// here for the change check in Update.
        /// </summary>
        public GameStateMenu(bool Hub)
        {
            if(Hub)
                m_MenuFile = "Data\\HudPages\\MainMenuHudLayout";
            else
                m_MenuFile = "Data\\HudPages\\PauseMenuHudLayout";  
            
            m_TrialMode = GameProgress.GetInstance().IsTrial();
            m_bTopState = true;
        }
        
        protected override void DoInit()
        {
            LorvoTec.GamerHelper.SetPresence(GamerPresenceMode.PlayingTheGame);
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(m_MenuFile);
            m_Page = HudPage.LoadFromDoc(doc);
            m_Page.SetInputIndex(LorvoTec.InputManager.GetInstance().MasterIndex());
            
            //HACK! Although could be done in the layout file
            //refresh time so it would be correct when an unpaused
            HudItem time = m_Page.FindItemByName("Time");
            // The item named Time must be a HudText or the cast throws; its format is reset before
            // the current play time is added.
            if (time != null)
            {
                HudText timetext = (HudText)time;
                timetext.GetFormat().Reset();
                timetext.GetFormat().AddFormatTime(GameMain.Inst.SaveData.PlayTime, true);
            }
        }
        
        
        public override void Shutdown()
        {
            // m_Page is checked for null before its shutdown; base.Shutdown runs last.
            if(m_Page != null)
                m_Page.Shutdown();
            m_SpriteBatch.Dispose();
            
            base.Shutdown();
        }
        
        public override void Update(float fDeltaTime)
        {
            LorvoTec.InputPlayer input = LorvoTec.InputManager.GetInstance().DirectPadStateMaster();
            
            // Compares the stored flag with IsDemo and resets the page items whenever the two
            // differ, then stores the new value so the reset happens once per change.
            if(m_TrialMode != GameProgress.GetInstance().IsDemo())
            {
                //trail mode change, update text
                m_TrialMode = GameProgress.GetInstance().IsDemo();
                m_Page.ResetItems();
            }

            bool top = GameStateStack.GetInstance().IsTop(this);

            // Page updates and input run only while this state is on top; Start or B queues a Pop
            // request while it is.
            if(top)
            {
                m_Page.Update(fDeltaTime);
                
                if(input.JustPressed(Buttons.Start) || input.JustPressed(Buttons.B))
                {
                    GameStateStackRequest state = new GameStateStackRequest();
                    state.Action = GameStateAction.Pop;
                    GameStateStack.GetInstance().AddCommand(state);
                }
            
            }

        }

        public override void Draw()
        {
            // Nothing of the menu is drawn while another state, such as a pushed error dialog, is
            // above it; NonPremultiplied blending treats the hud textures as straight alpha.
            if(GameStateStack.GetInstance().IsTop(this))
            { 
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                
                m_Page.Draw(m_SpriteBatch, 1.0f);
                
                m_SpriteBatch.End();
            }
        }
        
        SpriteBatch m_SpriteBatch;
        String m_MenuFile;
        bool m_TrialMode;
        bool m_bTopState;
        HudPage m_Page;
    }
}
