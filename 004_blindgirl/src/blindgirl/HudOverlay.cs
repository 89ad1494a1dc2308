/*
 * Plays full-screen transition scenes over the game and delays state-stack requests so they land
 * while a transition covers the screen. ScheduleState accepts one request at a time, starts the
 * matching scene, and Update hands the request to the stack 0.3 s later. Update also drifts a zoom
 * value fed to a zoom shader, drives the shared scene player from the trigger timer, and clears
 * the active scene when that timer ends. Draw works only while a scene is active: it draws the
 * scene into the game-shape target and blends the captured game image back over it with inverse
 * alpha. Initalise must run before Draw, which uses the device it stores.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using LorvoTec;
using LorvoTec.Hud;
using LorvoTec.Reuse;

/* HudOverlay
 * A series of state transition animations, which then execute on screen play or triggers, will then invole 
 * a state transition in the game state system.
 * 
 * Mechanism
 * 1) Capture last game screen
 * 2) Render transition
 * 3) Restore game screen to backbuffer
 * 4) Call state stack request to change state
 * 5) Later on (?) restore emppasis.
 */

namespace blindgirl
{
    public class HudOverlayStateEntry
    {
        public HudOverlayState StateType;
        public HudPage Page;
        public EntityDraw2DScene Scene;

        public float ZoomVel;

        /// <summary>
        /// When scene is true a scene is loaded and Page stays null. Otherwise a HUD page is loaded
        /// and Scene stays null.
        /// </summary>
        public HudOverlayStateEntry( HudOverlayState type, string PageName, float zv, bool scene )
        {
            ZoomVel = zv;
            
            StateType = type;

            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(PageName);

            if (scene)
            {
                Scene = new EntityDraw2DScene();
                Scene.Load(doc.GetRoot());
            }
            else
            {
                this.Page = HudPage.LoadFromDoc(doc);
                Page.ResetItems();
            }
        }

    }

    public class HudOverlay
    {

        // SystemInterface
        GraphicsDevice m_GraphicsDevice;
        
        // Internal
        List<HudOverlayStateEntry> m_List;
        HudOverlayStateEntry m_Current;
        TimerASR m_Timer;
        HudPanel m_Panel;
        Effect m_EffectScale;
        EntityDraw2DScenePlayer m_Player;


        bool m_Pending;
        GameStateStackRequest m_PendingRequest;
        LorvoTec.Timer m_PendingTimer;

        float m_Zoom;

        public HudOverlay()
        {
            m_List = new List<HudOverlayStateEntry>();
            // A short initial timer, so Update has something to advance before any transition is
            // triggered.
            m_Timer = new TimerASR(0.1f, 0.1f, 0.1f);
            m_PendingTimer = new LorvoTec.Timer(1.0f);
            m_Pending = false;

            // Every entry here is a scene, which Initalise relies on when it registers each
            // entry's Scene. Entries with a negative zoom velocity start zoomed in and drift out.
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelEnter, "Data/level_enter_scene", 0.02f, true ));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelComplete, "Data/level_complete_scene", 0.02f, true ));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelExit, "Data/level_exit_scene", -0.02f, true ));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.GameComplete, "Data/game_complete_scene", -0.02f, true ));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.RoomRestart, "Data/room_restart_scene", -0.02f, true ));

            m_EffectScale = ShaderManager.GetInstance().Shader("Shaders\\Zoom2D");
            m_Player = new EntityDraw2DScenePlayer();
        }

        public void Initalise( GraphicsDevice device )
        {
            m_GraphicsDevice = device;

            // Register the player
            foreach (HudOverlayStateEntry item in m_List )
            {
                item.Scene.RegisterPlayer(m_Player);
            }
            m_Player.Iinitalise(device);
        }

        // Schedule a transition. NOTE: It's up the the caller to check for transition any time before this called
        public void ScheduleState( GameStateStackRequest request, HudOverlayState Transition )
        {
            // A second request made while one is pending is dropped, not queued.
            if (m_Pending)
            {
                // Ignor, already got a pending state request
            }
            else
            {
                m_Pending = true;
                m_PendingRequest = request; 
                this.Trigger(Transition);
                // The request is held for 0.3 s, the same length as the trigger timer's first
                // phase.
                m_PendingTimer = new LorvoTec.Timer(0.3f);
            }
        }

        // Trigger current 
        public void Trigger(HudOverlayState Type)
        {
            // Ignored while a transition is showing. If several entries share the type, the last
            // one in the list ends up current. A type with no entry leaves the overlay idle.
            if (m_Current == null)
            {

                foreach (HudOverlayStateEntry item in m_List)
                {
                    if (item.StateType == Type)
                    {
                        // Transition triggered
                        m_Current = item;
                        m_Player.Scene = m_Current.Scene;
                        m_Timer = new TimerASR(0.3f, 2.0f, 0.3f);

                        // Zoom starts at 1.0 for zoom-in entries and 1.1 for zoom-out ones. At
                        // plus or minus 0.02 per second over the 2.6 s timer, it ends near 1.052
                        // or 1.048, and the shader receives its reciprocal.
                        m_Zoom = 1.0f;
                        if (item.ZoomVel < 0)
                        {
                            m_Zoom = 1.1f;
                        }

                    }
                }
            }
        }

        // If overlay acrive
        public bool IsActive()
        {
            return !(m_Current == null);
        }


        // Update
        public void Update(float fDeltaTime)
        {
            // Update pending
            if (m_Pending)
            {
                m_PendingTimer.Update(fDeltaTime);
                if (m_PendingTimer.IsFinished())
                {
                    LorvoTec.GameStateStack.GetInstance().AddThreadedCommand(m_PendingRequest);
                    // Hands the request over and clears the slot, so the next ScheduleState call
                    // is accepted.
                    m_PendingRequest = new GameStateStackRequest();
                    m_Pending = false;
                }

            }

            if (m_Current != null)
            {
                m_Zoom += m_Current.ZoomVel * fDeltaTime;
                m_EffectScale.Parameters["ZoomCentre"].SetValue(new Vector2(0.5f, 0.5f));
                m_EffectScale.Parameters["ZoomFactor"].SetValue(1.0f / m_Zoom);

            }
            // Update timer
            m_Timer.Update(fDeltaTime);
            float localTime = m_Timer.Progress();

            // Update scene
            m_Player.SetLocalTime( localTime );
            m_Player.Update( fDeltaTime );

            // Set an event to shutdown render
            if (m_Timer.IsFinished())
            {
                m_Current = null;
            
                m_Player.Scene = null;
            }
        }

        // Draw overlay
        public void Draw(SpriteBatch batch, PostProcess Process )
        {
            if (m_Current != null)
            {
                RenderTarget2D targetA = LorvoTec.RenderTargetManager.GetInstance().Target(LorvoTec.RT.GAME_SHAPE);
                RenderTarget2D targetB = LorvoTec.RenderTargetManager.GetInstance().Target(LorvoTec.RT.POST_PROCESS_0);

                // Capture screen
                Process.ImageCopy(targetA, targetB, Color.White);

                
                m_GraphicsDevice.SetRenderTarget(0, targetA);
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);

                float alpha = m_Timer.Value();
                m_Player.Draw(alpha);

                Process.m_Blend = SpriteBlendMode.AlphaBlend; 

                // Alpha blending lays the captured game image back over the scene at 1 - alpha.
                // The game shows fully at alpha 0 and the scene alone at alpha 1.
                Process.ImageCopy(targetB, targetA, new Color(new Vector4(1, 1, 1, 1 - alpha)));
            }
        }
    }
}
