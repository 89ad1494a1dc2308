/*
 * Plays the logo intro. It sets up a 512×512 wave field with one emitter that splashes three
 * coloured pulses at fixed spots, an environment echo fed by a logo simulation texture, a HUD page
 * and post-processing, and it queues a precache thread command. Update runs an 8 s lead timer
 * before starting the fade timer m_Timers. A short repeating timer moves and re-enables the
 * emitter and switches it off again early in each period. When m_Timers finishes, Update sets the
 * static Done flag and queues GameStateStart with PushRemoveAll. Draw, only while this state is on
 * top, steps the wave and echo simulations and composes the distorted logo, the HUD and a
 * half-resolution glow into the render buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using LorvoTec;
using LorvoTec.Hud;
using blindgirl.Game;


namespace blindgirl.GameStates
{
    class GameStateLogo : GameStateBase
    {
        SpriteBatch m_SpriteBatch;
        WaveField m_Field;
        EnvironmentEcho m_Echo;
        LorvoTec.Timer m_Timer;
        Random m_Random;
        WaveEmitter m_Emitter;

        // display of the wave contents
        Effect m_WaveDisplay;
        Effect m_WaveTextured2D;

        Vector4[] m_Colors;
        Vector2[] m_Positions;
        int     m_Counter;

        PostProcess m_PostProcess;
        HudPage m_Page;
        LorvoTec.TimerASR m_Timers;
        LorvoTec.TimerASR m_TimerSign;

        // ensure this doesn't advance too quick
        LorvoTec.Timer m_LeadTimer;

        Texture2D m_LogoTexture;
        Texture2D m_LogoTextureSim;

        /// <summary>
        /// Static, so once the logo sequence has finished the flag stays set for the rest of the
        /// run, across instances.
        /// </summary>
        public static bool Done = false;

        #region 'gamestate over-ridess'

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            m_Field = new WaveField(m_Graphics.GraphicsDevice);
            m_WaveDisplay = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/WaveDisplay");
            m_WaveTextured2D = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/WaveTextured2D");

            // create the wave space to cover the correct area. The texture is square
            Vector2 org = new Vector2(-32.0f, 32.0f);
            // The negative Y size makes the space run from y=32 down to y=-32 while X runs from
            // -32 to 32, the same 64-unit square that ChangeEmitter picks random points in.
            Vector2 size = new Vector2(64.0f, -64.0f);
            m_LogoTextureSim = LorvoTec.TextureManager.GetInstance().Texture("Textures/logo_simulation");
            m_LogoTexture = LorvoTec.TextureManager.GetInstance().Texture("Textures/logo_texture");
            WaveSpace space = new WaveSpace(16, 16, 32, org, size );
            
            // initalise the field
            m_Field.Initialise(512, 512, space);

            // create an emitter to splash around
            m_Emitter = new WaveEmitter();
            m_Emitter.Enabled = false;
            m_Emitter.Col = new Vector4(0, 0, 0, 0);
            m_Emitter.Amplitude = 2.0f;
            m_Field.AddEmitter(m_Emitter);

            // give the field the fixed area
            m_Field.SetWaveMap(LorvoTec.TextureManager.GetInstance().Texture("Textures/glplogo_field"));
            m_Field.SetParameters(new Vector4(1.9999f, 0.9999f, 0.02f * 13.0f, 0.9999f));
            // The Z components of the first four upload entries are set to the same four values
            // just passed to SetParameters, in the same order.
            m_Field.m_WaveParamsUpload[0].Z = 1.9999f;
            m_Field.m_WaveParamsUpload[1].Z = 0.9999f;
            m_Field.m_WaveParamsUpload[2].Z = 0.02f * 13.0f;
            m_Field.m_WaveParamsUpload[3].Z = 0.9999f;

            // construct the distortion elements
            m_Echo = new EnvironmentEcho(m_Graphics.GraphicsDevice);
            m_Echo.Initialise(512, 512);

            // create the colours we will be using
            m_Colors = new Vector4[3];
            // Blue, green and red, with components above 1; the counter in ChangeEmitter pairs
            // each colour with the position at the same index.
            m_Colors[0] = new Vector4(0.0f, 0.0f, 3.0f, 1.0f);
            m_Colors[1] = new Vector4(0.0f, 1.5f, 0.0f, 1.0f);
            m_Colors[2] = new Vector4(2.0f, 0.0f, 0.0f, 1.0f);

            m_Positions = new Vector2[3];
            m_Positions[0] = new Vector2(-10.0f, -19.0f);
            // Index 2 is the centre and index 1 the right, so the splashes go left (-10) in blue,
            // right (10) in green, then centre (0) in red.
            m_Positions[2] = new Vector2(0.0f, -19.0f);
            m_Positions[1] = new Vector2( 10.0f, -19.0f);


            // set up the timer
            m_Timer = new LorvoTec.Timer(0.01f);
            m_Random = new Random();
            m_Counter = 0;

            // we're off
            m_Emitter.Enabled = false;

            // our main gui
            PropertyDoc doc = LorvoTec.PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\LogoHudLayout");
            m_Page = HudPage.LoadFromDoc(doc);
            m_Page.ResetItems();

            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(m_Content, m_Graphics, LorvoTec.Camera.FullViewPort);

            // Begins updating only after the 8 s lead timer finishes; its finishing ends the
            // state, and its value drives the HUD alpha and the late fade in Draw.
            m_Timers = new LorvoTec.TimerASR(1.0f, 1.0f, 1.0f);
            m_TimerSign = new LorvoTec.TimerASR(0.5f, 2.0f, 0.5f);
            m_LeadTimer = new LorvoTec.Timer(8.0f);


            ThreadCommandPreCache c = new ThreadCommandPreCache();
            // The precache command is queued during init, and Update calls ThreadManager.Idle
            // every frame while the logo plays.
            ThreadManager.GetInstance().AddCommand(c, 1);
        }

        // called each time the timer result is completed
        void ChangeEmitter()
        {
            m_Timer = new LorvoTec.Timer(0.9f);
            m_Emitter.Position = new Vector2( -32.0f, 32.0f) + new Vector2(64.0f, -64.0f) * new Vector2((float)m_Random.NextDouble(), (float)m_Random.NextDouble());

            if(m_Counter < 3)
            {
                if(m_Counter == 0) AudioManager.GetInstance().StartMusic("Logo");
                m_Emitter.Position = m_Positions[m_Counter];
                m_Emitter.Col = m_Colors[m_Counter];
                m_Emitter.Enabled = true;
                ++m_Counter;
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
            if (m_LeadTimer.IsFinished())
            {
                m_Timers.Update(fDeltaTime);
            }

            if (m_Timer.IsFinished())
            {
                ChangeEmitter();
            }

            // Switches the emitter off once the timer has passed a fifth of its progress, so each
            // splash is only active briefly at the start of its 0.9 s period.
            if (m_Timer.Progress() > 0.2f)
            {
                m_Emitter.Enabled = false;
            }

            if (m_Timers.IsFinished())
            {
                Done = true;
                GameStateStackRequest r = new GameStateStackRequest();
                r.State = new GameStateStart();
                r.Action = GameStateAction.PushRemoveAll;
                GameStateStack.GetInstance().AddCommand(r);
            }
        }

        public override void Draw()
        {
            if (GameStateStack.GetInstance().IsTop(this))
            {
                // simulate
                m_Field.DrawSim(m_SpriteBatch);
                m_Echo.DrawSim(m_Field.Texture, m_LogoTextureSim, 0.016f, m_SpriteBatch);
                m_Field.DrawSim(m_SpriteBatch);
                m_Echo.DrawSim(m_Field.Texture, m_LogoTextureSim, 0.016f, m_SpriteBatch);
                // Alpha follows the fade timer throughout, while brightness stays at 1 until the
                // timer passes half its progress and then follows the same value, so the later
                // part of the fade also darkens the wave colour and the final additive layers.
                float alpha = m_Timers.Value();
                float bright = 1.0f;
                if (m_Timers.Progress() > 0.5f)
                {
                    bright = m_Timers.Value();
                }
            
                m_WaveDisplay.Parameters["ColourFloat"].SetValue(new Vector4(bright, bright, bright, 1.0f));

                RenderTarget2D RT0 = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
                RenderTarget2D RT1 = RenderTargetManager.GetInstance().Target(RT.RenderBufferCopy);
                RenderTarget2D RT2 = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer1);
                RenderTarget2D RT3 = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer2);
                RenderTarget2D RT4 = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer3);          

                // compose the logo and distortion
                Rectangle echoRegion = new Rectangle(0, 0, 512, 512);
                // The 512×512 top-left region of the echo and field textures is drawn at (384,104)
                // on the target, keeping the logo and the wave display aligned.
                Rectangle logoRegion = new Rectangle(384, 104, 512, 512);

                m_PostProcess.m_Blend = BlendState.Opaque;

                m_Graphics.GraphicsDevice.SetRenderTarget(RT1);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0 );
                m_PostProcess.m_Blend = BlendState.Opaque;

                // build the logo itself
                m_WaveTextured2D.Parameters["SpriteTexture"].SetValue(m_LogoTexture);
                m_WaveTextured2D.Parameters["SpriteCoord"].SetValue(new Vector4(0.0f, 0.0f, 1.0f, 1.0f));

                // distort the logo
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                m_WaveTextured2D.CurrentTechnique.Passes[0].Apply();
                m_SpriteBatch.Draw(m_Echo.GetTexture(), logoRegion, echoRegion, Color.White);
                m_SpriteBatch.End();

                // produce the edge glow
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                m_Page.Draw(m_SpriteBatch, alpha);
                m_SpriteBatch.End();

                // RT1 is copied into the half-resolution RT2, which is then blurred with RT3 as
                // the other buffer; RT2 supplies the glow added at the end.
                m_PostProcess.ImageCopy(RT1, RT2, Color.White);
                m_PostProcess.Blur2(RT2, RT3, 2.2f, 1.0f);
                m_PostProcess.Blur2(RT2, RT3, 2.2f, 1.0f);

                // compose final image, screen color, logo color, and gui
                m_Graphics.GraphicsDevice.SetRenderTarget(RT0);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0 );

                m_Graphics.GraphicsDevice.SetRenderTarget(RT0);
                m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0 );
                
                // c-sim
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
 
                // The wave field texture goes through the display effect, whose ColourFloat is the
                // current brightness, into the same screen region as the logo layer.
                m_WaveDisplay.CurrentTechnique.Passes[0].Apply();
                m_SpriteBatch.Draw(m_Field.Texture, logoRegion, echoRegion, Color.White);

                m_SpriteBatch.End();

                m_SpriteBatch.Begin();
                m_Page.Draw(m_SpriteBatch, 1.0f * alpha);
                m_SpriteBatch.End();

                // Additive blending lays the logo layer at full colour and the glow at half colour
                // over the base image in RT0, both with alpha set to the brightness. The blend
                // mode is then reset to Opaque, the setting this state uses for its other
                // PostProcess copies.
                m_PostProcess.m_Blend = BlendState.Additive;
                m_PostProcess.ImageCopy(RT1, RT0, new Color(new Vector4(1.0f, 1.0f, 1.0f, bright)));
                m_PostProcess.ImageCopy(RT2, RT0, new Color(new Vector4(0.5f, 0.5f, 0.5f, bright)));
                m_PostProcess.m_Blend = BlendState.Opaque;
            }
        }

        #endregion
    }
}
