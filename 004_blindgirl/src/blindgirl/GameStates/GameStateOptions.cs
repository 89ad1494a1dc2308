/*
 * Options menu for four settings: sound effect volume, music volume, colour-blind mode and
 * vibration. Each is bound to a HUD group named option1 to option4 on a page loaded from a
 * property document. Up and down move a clamped selection, left and right change the selected
 * value in GameProfile, and B or Start queues this state's removal. Every Update then rewrites
 * each group's value text from GameProfile and dims unselected rows, even when the state is not on
 * top. Shutdown stops the music, releases the page and batch, and saves the game.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using LorvoTec;
using LorvoTec.Hud;

using blindgirl.Game;


namespace blindgirl.GameStates
{
    class GameStateOptions : GameStateBase
    {   
        SpriteBatch m_SpriteBatch;
        HudPage m_Page;



        /// <summary>
        /// Number of option rows; it sets the selection range 0 to 3 and the number of HUD groups
        /// built.
        /// </summary>
        const int MaxOptions = 4;

        List<HudGroupUtil> m_Options;
        /// <summary>
        /// Starts at 0 by field default, which is the sound effect row.
        /// </summary>
        int                m_Selected;
       
        protected override void DoInit()
        {
            GamerHelper.SetPresence(GamerPresenceMode.ConfiguringSettings);

            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\OptionsHudLayout");
            m_Page = HudPage.LoadFromDoc( doc );

            m_Page.SetInputIndex(InputManager.GetInstance().MasterIndex());

            m_Options = new List<HudGroupUtil>();
            for (int i = 0; i < MaxOptions; i++)
            {
                // Names run "option1" to "option4" because the loop uses i + 1; each group looks
                // up a "value" item.
                HudGroupUtil Option = new HudGroupUtil(m_Page, "option" + (i + 1), "value");
                m_Options.Add(Option);
            }

            AudioManager.GetInstance().StartMusic("bgoptions");
        }

        public override void Shutdown()
        {
            AudioManager.GetInstance().StopMusic();

            if (m_Page != null)
            {
                m_Page.Shutdown();
            }

            m_SpriteBatch.Dispose();

            // Saving on exit stores the settings changed in this menu.
            GameMain.Inst.SaveGame();

            base.Shutdown();
        }

        public override void Update(float fDeltaTime)
        {
            InputPlayer Input = InputManager.GetInstance().DirectPadStateMaster();

            bool top = GameStateStack.GetInstance().IsTop(this);
            if (top == true)
            {
                m_Page.Update(fDeltaTime);


                // The removal is only queued and the rest of this Update still runs, so a
                // direction pressed in the same frame still takes effect.
                if ((Input.JustPressed(Buttons.B)) || (Input.JustPressed(Buttons.Start)))
                {
                    GameStateStackRequest GameStateReq = new GameStateStackRequest { Action = GameStateAction.ACTION_REMOVE };
                    GameStateStack.GetInstance().AddCommand(GameStateReq);
                }

                InputHelperDPad dpad = new InputHelperDPad();
                dpad.Update(Input);

                // menu controls
                int oldSel = m_Selected;

                if (dpad.m_Down == true)
                {
                    m_Selected++;
                }

                if (dpad.m_Up == true)
                {
                    m_Selected--;
                }

                // Clamped, not wrapped: Down on row 3 gives 4, which is clamped back to 3. oldSel
                // then equals m_Selected, so no selection sound plays.
                m_Selected = (int)MathHelper.Clamp((float)m_Selected, 0, MaxOptions - 1);

                if (m_Selected != oldSel)
                {
                    AudioManager.GetInstance().PlayFX("MenuSel");
                }

                // Left lowers a volume by 0.1 or the colour-blind mode by one, or turns vibration
                // off; right does the opposite.
                if (dpad.m_Left == true)
                {
                    AudioManager.GetInstance().PlayFX("MenuActivate");

                    switch (m_Selected)
                    {
                        case 0:
                            GameProfile.ChangeSfxVol(-0.1f);
                            break;
                        case 1:
                            GameProfile.ChangeMusicVol(-0.1f);
                            break;
                        case 2:
                            GameProfile.ChangeColourBlind(-1);
                            break;
                        case 3:
                            GameProfile.SetVibration(false);
                            break;
                    }
                }

                if (dpad.m_Right == true)
                {
                    AudioManager.GetInstance().PlayFX("MenuActivate");

                    switch (m_Selected)
                    {
                        case 0:
                            GameProfile.ChangeSfxVol(0.1f);
                            break;
                        case 1:
                            GameProfile.ChangeMusicVol(0.1f);
                            break;
                        case 2:
                            GameProfile.ChangeColourBlind(1);
                            break;
                        case 3:
                            GameProfile.SetVibration(true);
                            break;
                    }
                }
            }

            // Runs whether or not this state is top, so the text stays current.
            for (int i = 0; i < m_Options.Count; i++)
            {
                if (m_Selected != i)
                {
                    m_Options[i].Alpha = 0.4f;
                }
                else
                {
                    m_Options[i].Alpha = 1.0f;
                }


                switch (i)
                {
                    case 0:
                        {
                            m_Options[i].GetFormat().Reset();
                            // Volume is shown in tenths, rounded half up: 0.7 * 10 + 0.5 = 7.5
                            // truncates to 7, and a drifted 0.6999 gives 7.499, still 7.
                            m_Options[i].GetFormat().AddFormatInt((int)(GameProfile.SfxVol() * 10.0f + 0.5f), -1);
                            break;
                        }

                    case 1:
                        {
                            m_Options[i].GetFormat().Reset();
                            m_Options[i].GetFormat().AddFormatInt((int)(GameProfile.MusicVol() * 10.0f + 0.5f), -1);
                            break;
                        }
                    case 2:
                        {
                            m_Options[i].GetFormat().Reset();
                            // ColourBlind() is used as an index into CBNames, so it must stay
                            // within that array.
                            m_Options[i].GetFormat().AddFormatString(GameProfile.CBNames[GameProfile.ColourBlind()]);
                            break;
                        }

                    case 3:
                        {
                            m_Options[i].GetFormat().Reset();
                            m_Options[i].GetFormat().AddFormatString(GameProfile.Vibration()?"on":"off");
                            break;
                        }

                }


            }
        }

        public override void Draw()
        {
            // Drawn only while this state is top.
            if (GameStateStack.GetInstance().IsTop(this) == true)
            {
                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                    
                m_Page.Draw(m_SpriteBatch, 1.0f); 
                m_SpriteBatch.End();
            }
        }
    }
}
