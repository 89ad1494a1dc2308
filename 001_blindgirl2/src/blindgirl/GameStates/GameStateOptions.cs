using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
#if !XBOX
using Microsoft.Xna.Framework.Storage;
#endif

using LorvoTec;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class GameStateOptions:GameStateBase
    {
        
        const int MaxOptions = 4;

        SpriteBatch m_SpriteBatch;

        HudPage m_Page;

        List<HudGroupUtil> m_Options;

        int m_Selected;

        protected override void DoInit()
        {

            GamerHelper.SetPresence(GamerPresenceMode.ConfiguringSettings);
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(@"Data\HudPages\OptionsHudLayout");

            m_Page = HudPage.LoadFromDoc(doc);
            m_Page.SetInputIndex(InputManager.GetInstance().MasterIndex());
            m_Options = new List<HudGroupUtil>();

            for (int i = 0; i < MaxOptions; ++i)
            {
                HudGroupUtil opt = new HudGroupUtil(m_Page, "option"+(i+1).ToString(), "value");

                m_Options.Add(opt);
            }

            LorvoTec.AudioManager.GetInstance().StartMusic("bgoptions");
            GameMain.RenderColourBlind = true;
            return;
           
        }
        public override void Shutdown()
        {
            GameMain.RenderColourBlind = false;
            LorvoTec.AudioManager.GetInstance().StopMusic();
            if (m_Page != null)
            {
                m_Page.Shutdown();
            }
            GameMain.Inst.SaveGame();
            base.Shutdown();

        }
        public override void Update(float fDeltaTime)
        {


            InputPlayer DPad = InputManager.GetInstance().DirectPadStateMaster();
            bool IsTop = (LorvoTec.GameStateStack.GetInstance().IsTop(this));

            if (IsTop == true)
            {

                m_Page.Update(fDeltaTime);

                if (DPad.JustPressed(Buttons.B) || DPad.JustPressed(Buttons.Start))
                {
                    LorvoTec.GameStateStackRequest opt = new LorvoTec.GameStateStackRequest();
                    opt.Action = LorvoTec.GameStateAction.Pop;

                    LorvoTec.GameStateStack.GetInstance().AddCommand(opt);
                }

                InputHelperDPad Opts = new InputHelperDPad();
                Opts.Update(DPad);
                int OldSelection = m_Selected;
                if(Opts.m_Down)
                {
                    ++m_Selected;
                }
                if(Opts.m_Up)
                {
                    --m_Selected;
                }
                m_Selected = MathHelper.Clamp(m_Selected,0,3);

                if (OldSelection != m_Selected)
                {
                    LorvoTec.AudioManager.GetInstance().PlayFX("MenuSel");
                }

                if (Opts.m_Left == true)
                {
                    AudioManager.GetInstance().PlayFX("MenuActivate");
                    switch (m_Selected)
                    {
                        case 0:// SpVol
                            Game.GameProfile.ChangeSfxVol(-0.1f);
                            break;

                        case 1:// Mus Vol
                            Game.GameProfile.ChangeMusicVol(-0.1f);
                            break;


                        case 2:
                            Game.GameProfile.ChangeColourBlind(-1);
                            break;

                        case 3:    // vib
                            Game.GameProfile.SetVibration(false);
                            break;


                    }
                }
                if (Opts.m_Right == true)
                {
                    AudioManager.GetInstance().PlayFX("MenuActivate");
                    switch (m_Selected)
                    {
                        case 0:// SpVol
                            Game.GameProfile.ChangeSfxVol(0.1f);
                            break;

                        case 1:// Mus Vol
                            Game.GameProfile.ChangeMusicVol(0.1f);
                            break;

                        case 2:
                            Game.GameProfile.ChangeColourBlind(1);
                            break;


                        case 3:    // vib
                            Game.GameProfile.SetVibration(true);
                            break;

                    }
                }
            }

            for (int i = 0; i < m_Options.Count; ++i)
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
                        m_Options[i].GetFormat().Reset();
                        m_Options[i].GetFormat().AddFormatInt((int)(Game.GameProfile.SfxVol() * 10.0f + 0.5f),-1);
                        break;

                    case 1:
                        m_Options[i].GetFormat().Reset();
                        m_Options[i].GetFormat().AddFormatInt((int)(Game.GameProfile.MusicVol() * 10.0f + 0.5f),-1);
                        break;


                    case 2:
                        m_Options[i].GetFormat().Reset();
                        m_Options[i].GetFormat().AddFormatString(Game.GameProfile.CBNames[Game.GameProfile.ColourBlind()]);
                        break;

                    case 3:    // vib
                        m_Options[i].GetFormat().Reset();
                        m_Options[i].GetFormat().AddFormatString(Game.GameProfile.Vibration()== true ? "on" : "off");
                        break;
                }
            }
            
        }
        public override void Draw()
        {
            
            bool IsTop = (LorvoTec.GameStateStack.GetInstance().IsTop(this));

            if (IsTop == true)
            {
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                m_Page.Draw(m_SpriteBatch,1.0f);
                
                m_SpriteBatch.End();
            }
            
        }
    }
}
