/*
 * Plays the animated splash. One emitter pulses a GPU wave field three times, at fixed points and
 * in fixed colours. The field's echo over a logo mask is drawn with the logo texture, blurred and
 * composited into RT.ZERO, and the HUD page fades along with it. Update handles timing: a 7-second
 * lead timer gates an ASR timer whose value feeds the fades in Draw. When that timer finishes, the
 * static Done flag is set and the state asks to be replaced by GameStateStart. DoInit also hands a
 * pre-cache command to the thread manager, which Update idles every frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using LorvoTec.Hud;
using LorvoTec.Gpu;

using blindgirl.Game;

namespace blindgirl.GameStates
{
    class GameStateLogo : GameStateBase
    {
        SpriteBatch m_SpriteBatch;
        WaveField m_Field;
        EnvironmentEcho m_Echo;

        Timer m_Timer;
        Random m_Random;

        WaveEmitter m_Emitter;

        Effect m_WaveDisplay;
        Effect m_WaveTextured2D;

        Vector4 [] m_Colors;
        Vector2 [] m_Positions;

        int m_Counter;

        PostProcess m_PostProcess;
        HudPage m_Page;

        TimerASR m_Timers;

        TimerASR m_TimerSign;

        Timer m_LeadTimer;

        Texture2D m_LogoTexture;
        Texture2D m_LogoTextureSim;

        /// <summary>
        /// Static flag set here when the splash ends, and also by GameStateStart.DoInit.
        /// </summary>
        public static bool Done = false;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            m_Field = new WaveField(m_Graphics.GraphicsDevice);

            m_WaveDisplay = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay");
            m_WaveTextured2D = ShaderManager.GetInstance().Shader("Shaders/WaveTextured2D");

            // The wave region's origin is (-32, 32) and it spans (64, -64), so x runs from -32 to
            // 32 and y from 32 down to -32. ChangeEmitter's random points and m_Positions use the
            // same coordinates.
            Vector2 Pos = new Vector2(-32.0f, 32.0f);
            Vector2 Size = new Vector2(64.0f, -64.0f);

            m_LogoTextureSim = TextureManager.GetInstance().Texture("Textures/logo_simulation");
            m_LogoTexture = TextureManager.GetInstance().Texture("Textures/logo_texture");
            WaveSpace ws = new WaveSpace(16, 16, 32, Pos, Size);

            m_Field.Initialise(512, 512, ws);

            m_Emitter = new WaveEmitter();
            // The emitter starts disabled and transparent; ChangeEmitter enables it for each
            // pulse.
            m_Emitter.Enabled = false;
            m_Emitter.Col = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);            
            m_Emitter.Amplitude = 2.0f;
            m_Field.AddEmitter(m_Emitter);

            m_Field.SetWaveMap(TextureManager.GetInstance().Texture("Textures/white"));
            m_Field.SetParameters(new Vector4(1.9999f, 0.9999f, 0.26f, 0.9999f));
            m_Echo = new EnvironmentEcho(m_Graphics.GraphicsDevice);
            m_Echo.Initialise(512, 512);

            m_Colors = new Vector4[3];
            m_Colors[0] = new Vector4(0.0f, 0.0f, 5.0f, 1.0f);
            m_Colors[1] = new Vector4(0.0f, 1.0f, 0.0f, 1.0f);
            m_Colors[2] = new Vector4(1.0f, 0.0f, 0.0f, 1.0f);

            m_Positions = new Vector2[3];
            // Three pulse positions on y = 4, 12 units apart, paired by index with m_Colors.
            m_Positions[0] = new Vector2(-12.0f, 4.0f);
            m_Positions[1] = new Vector2(0.0f, 4.0f);
            m_Positions[2] = new Vector2(12.0f, 4.0f);

            // A 0.01 s first timer makes the first ChangeEmitter call happen almost at once; later
            // timers are 0.9 s.
            m_Timer = new Timer(0.01f);
            m_Random = new Random();

            m_Counter = 0;

            m_Emitter.Enabled = false;

            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\LogoHudLayout");
            m_Page = HudPage.LoadFromDoc( doc );
            m_Page.ResetItems();

            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(m_Content, m_Graphics, Camera.FullViewPort);

            // m_Timers starts advancing only after m_LeadTimer's 7 s. It drives the HUD fade and,
            // past half its progress, the main image fade.
            m_Timers = new TimerASR(1.0f, 1.0f, 1.0f);
            m_TimerSign = new TimerASR(0.5f, 1.0f, 0.5f);

            m_LeadTimer = new Timer(7.0f);

            ThreadCommandPreCache LoadSceneCache = new ThreadCommandPreCache();
            ThreadManager.GetInstance().AddCommand(LoadSceneCache, 1);
        }

        /// <summary>
        /// Called each time m_Timer finishes: it restarts the timer at 0.9 s and places the
        /// emitter. A random point is computed first; for example, NextDouble values 0.25 and 0.5
        /// give (-32 + 16, 32 - 32) = (-16, 0). For the first three calls that point is overwritten
        /// by m_Positions[m_Counter] and the matching colour. Only those three calls enable the
        /// emitter; later calls switch it off.
        /// </summary>
        void ChangeEmitter()
        {
            m_Timer = new Timer(0.9f);
            m_Emitter.Position = new Vector2(-32.0f, 32.0f) + (new Vector2(64.0f, -64.0f) * new Vector2((float)m_Random.NextDouble(), (float)m_Random.NextDouble()));

            if (m_Counter < 3)
            {
                if (m_Counter == 0)
                {
                    // Music starts with the first pulse, not in DoInit.
                    AudioManager.GetInstance().StartMusic("Logo");
                }
                
                m_Emitter.Position = m_Positions[m_Counter];
                m_Emitter.Col = m_Colors[m_Counter];
                m_Emitter.Enabled = true;
                m_Counter++;
            }
            else
            {
                m_Emitter.Enabled = false;
            }
        }

        public override void Update(float fDeltaTime)
        {
            ThreadManager.Idle();

            m_LeadTimer.Update(fDeltaTime);

            m_Timer.Update(fDeltaTime);

            // m_Timers holds still until the lead timer ends, so its fade begins 7 s into the
            // state.
            if( m_LeadTimer.IsFinished() == true )
            {
                m_Timers.Update(fDeltaTime);
            }

            if (m_Timer.IsFinished() == true)
            {
                ChangeEmitter();
            }

            // Each pulse is cut short: once m_Timer's progress passes 0.2, the emitter is switched
            // off and the wave spreads on its own.
            if (m_Timer.Progress() > 0.2f)
            {
                m_Emitter.Enabled = false;
            }

            // When the ASR timer finishes, Done is set and a request to replace this state with
            // GameStateStart is queued.
            if (m_Timers.IsFinished() == true)
            {
                Done = true;
                GameStateStackRequest Req = new GameStateStackRequest { State = new GameStateStart(), Action = GameStateAction.ACTION_REPLACE };
                GameStateStack.GetInstance().AddCommand(Req);
            }

        }

        public override void Draw()
        {
            // Nothing is drawn while another state covers this one.
            if (GameStateStack.GetInstance().IsTop(this) == true)
            {
                // The field and the echo are each stepped twice per frame, with a fixed 0.016
                // passed to the echo.
                m_Field.DrawSim(m_SpriteBatch);
                m_Echo.DrawSim(m_Field.Texture, m_LogoTextureSim, 0.016f, m_SpriteBatch);

                m_Field.DrawSim(m_SpriteBatch);
                m_Echo.DrawSim(m_Field.Texture, m_LogoTextureSim, 0.016f, m_SpriteBatch);

                float fade = m_Timers.Value();

                // ONE holds the logo image plus the HUD, TWO and THREE are used for the blur, and
                // ZERO receives the final composite.
                RenderTarget2D RTZero = RenderTargetManager.GetInstance().Target(RT.ZERO);
                RenderTarget2D RTMain = RenderTargetManager.GetInstance().Target(RT.ONE);
                RenderTarget2D RTPost1 = RenderTargetManager.GetInstance().Target(RT.TWO);
                RenderTarget2D RTPost2 = RenderTargetManager.GetInstance().Target(RT.THREE);
                RenderTarget2D RTCalc = RenderTargetManager.GetInstance().Target(RT.FOUR);

                Rectangle FullRect = new Rectangle(0, 0, 512, 512); 
                // The 512x512 field is drawn unscaled at offset (384, 104); FullRect is the whole
                // source.
                Rectangle DestRect = new Rectangle(384, 104, 512, 512);

                m_PostProcess.m_Blend = SpriteBlendMode.None;                
                m_Graphics.GraphicsDevice.SetRenderTarget(0, RTMain);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
                
                m_PostProcess.m_Blend = SpriteBlendMode.None;

                m_WaveTextured2D.Parameters["SpriteTexture"].SetValue(m_LogoTexture);
                m_WaveTextured2D.Parameters["SpriteCoord"].SetValue(new Vector4(0.0f, 0.0f, 1.0f, 1.0f));

                // Immediate sort mode lets the effect pass, begun after Begin, apply to the sprite
                // drawn next. The additive blend goes over the black clear of RTMain.
                m_SpriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.None);
                m_WaveTextured2D.Begin();
                m_WaveTextured2D.CurrentTechnique.Passes[0].Begin();
                m_SpriteBatch.Draw(m_Echo.GetTexture(), DestRect, FullRect, Color.White);
                
                m_WaveTextured2D.CurrentTechnique.Passes[0].End();
                m_WaveTextured2D.End();
                m_SpriteBatch.End();

                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_Page.Draw(m_SpriteBatch, fade);
                m_SpriteBatch.End();

                // RTMain is copied into RTPost1 and blurred twice, giving the glow layer added
                // back at the end.
                m_PostProcess.ImageCopy(RTMain, RTPost1, Color.White);
                m_PostProcess.Blur2(RTPost1, RTPost2, 2.2f, 1.0f);
                m_PostProcess.Blur2(RTPost1, RTPost2, 2.2f, 1.0f);

                m_Graphics.GraphicsDevice.SetRenderTarget(0, RTZero);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);

                m_Graphics.GraphicsDevice.SetRenderTarget(0, RTZero);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);

                m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

                // fadeMain stays 1 for the first half of m_Timers' progress, then follows its
                // value. The wave image and the composite therefore hold full brightness before
                // fading.
                float fadeMain = 1.0f;
                if (m_Timers.Progress() > 0.5f)
                {
                    fadeMain = m_Timers.Value();
                }

                // ColourFloat scales the wave field's RGB by fadeMain.
                m_WaveDisplay.Parameters["ColourFloat"].SetValue(new Vector4(fadeMain, fadeMain, fadeMain, 1.0f));

                m_WaveDisplay.Begin();
                m_WaveDisplay.CurrentTechnique.Passes[0].Begin();
                m_SpriteBatch.Draw(m_Field.Texture, DestRect, FullRect, Color.White);
                m_SpriteBatch.End();
                m_WaveDisplay.CurrentTechnique.Passes[0].End();
                m_WaveDisplay.End();

                m_SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_Page.Draw(m_SpriteBatch, fade * 1.0f);
                m_SpriteBatch.End();

                // Composites onto RT.ZERO additively: the sharp image at full colour and the
                // blurred glow at half, both with alpha fadeMain. The blend is a PostProcess
                // field, so it is put back to None afterwards.
                m_PostProcess.m_Blend = SpriteBlendMode.Additive;
                m_PostProcess.ImageCopy(RTMain, RTZero, new Color(new Vector4(1.0f, 1.0f, 1.0f, fadeMain)));
                m_PostProcess.ImageCopy(RTPost1, RTZero, new Color(new Vector4(0.5f, 0.5f, 0.5f, fadeMain)));
                m_PostProcess.m_Blend = SpriteBlendMode.None;
            }
        }
    }
}
