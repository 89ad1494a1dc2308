/*
 * Plays full-screen 2D transition scenes over the game and delays one game-state change until a
 * transition is under way. ScheduleState stores a stack request and starts the matching scene
 * through Trigger; 0.3 seconds later, Update queues that request on the state stack. While a scene
 * plays, Update moves a zoom value and feeds it to a zoom shader, drives the scene player from
 * m_Timer, and clears the scene when the timer ends. Draw saves the rendered frame, draws the
 * scene, then blends the saved frame back over it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Hud;
using LorvoTec.Reuse;

namespace blindgirl {
    // HUD 2d overlay - uses 2D Scene primitives
    public class HudOverlayStateEntry
    {
        public HudOverlayState StateType;
        public HudPage Page;
        public EntityDraw2DScene Scene;
        /// <summary>
        /// The zoom changes by this amount per second while the entry plays; its sign also picks
        /// the starting zoom in Trigger.
        /// </summary>
        public float ZoomVel;
        /// <summary>
        /// When scene is true only Scene is loaded and Page stays null; when it is false only Page
        /// is loaded.
        /// </summary>
        public HudOverlayStateEntry(HudOverlayState type, 
            string PageName, 
            float zv,
            bool scene)
        {
            ZoomVel = zv;
            StateType = type;
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(PageName);

            if (scene)
            {
                Scene = new EntityDraw2DScene();
                Scene.LoadFromDoc(doc.GetRoot());            
            }
            else
            {
                Page = HudPage.LoadFromDoc(doc);
                Page.ResetItems();
            }
        }
    }

    public class HudOverlay
    {
        GraphicsDevice m_GraphicsDevice;

        /// <summary>
        /// All four entries are built as scenes, so Initalise can call RegisterPlayer on every
        /// entry's Scene.
        /// </summary>
        List<HudOverlayStateEntry> m_List;        
        HudOverlayStateEntry m_Current;
        TimerASR m_Timer;

        HudPanel m_Panel;

        Effect m_EffectScale;
        EntityDraw2DScenePlayer m_Player;


        /// <summary>
        /// True from ScheduleState until the request is queued, and blocks any further schedule in
        /// that time.
        /// </summary>
        bool m_Pending;
        GameStateStackRequest m_PendingRequest;
        Timer m_PendingTimer;
        float m_Zoom;

        public HudOverlay()
        {
            m_List = new List<HudOverlayStateEntry>();
            // A placeholder timer lets Update tick before any Trigger.
            m_Timer = new TimerASR(0.1f,0.1f,0.1f);
            m_PendingTimer = new Timer(1f);
            m_Pending = false;

            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelEnter, "Data/Scenes/level_enter_scene", 0.02f, true));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelComplete, "Data/Scenes/level_complete_scene", 0.02f, true));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.LevelExit, "Data/Scenes/level_exit_scene", -0.02f, true));
            m_List.Add(new HudOverlayStateEntry(HudOverlayState.RoomRestart, "Data/Scenes/room_restart_scene", -0.02f, true));

            m_EffectScale = ShaderManager.GetInstance().Shader("Shaders\\Zoom2D");
            m_Player = new EntityDraw2DScenePlayer();
        }

        public void Initalise(GraphicsDevice device)
        {
            m_GraphicsDevice = device;
            foreach (HudOverlayStateEntry entry in m_List)
            {
                entry.Scene.RegisterPlayer(m_Player);
            }
            m_Player.Iinitalise(device);
        }

        // Begin a transition
        public void ScheduleState(GameStateStackRequest request,HudOverlayState Transition)
        {
            // A call made while another request waits is ignored, including its transition.
            if (!m_Pending)
            {
                m_Pending = true;
                m_PendingRequest = request;
                Trigger(Transition);
                m_PendingTimer = new Timer(0.3f);
            }            
        }

        public void Trigger(HudOverlayState Type)
        {
            // Does nothing while a scene plays; if no entry matches Type, m_Current stays null.
            if (m_Current == null)
            {
                foreach (HudOverlayStateEntry entry in m_List)
                {
                    if (entry.StateType == Type)
                    {
                        m_Current = entry;

                        m_Player.Scene = m_Current.Scene;
                        m_Player.Scene.ResetPlay();
                        m_Player.SetAbsoluteTime(0.0f);

                        // The middle phase is the scene duration minus the two 0.3-second ends, so
                        // a 2-second scene gives 0.3, 1.4 and 0.3.
                        m_Timer = new TimerASR(
                            0.3f,
                            m_Current.Scene.Duration-0.6f,
                            0.3f);
                        m_Zoom = 1.0f;
                        // Shrinking entries start at 1.1, so -0.02 per second over 2 seconds takes
                        // the zoom to 1.06; growing entries start at 1.
                        if (entry.ZoomVel < 0) m_Zoom = 1.1f;
                    }
                }
            }
        }

        public bool IsActive()
        {
            return m_Current != null;
        }

        public void Update(float fDeltaTime)
        {
            if (m_Pending)
            {
                m_PendingTimer.Update(fDeltaTime);

                if (m_PendingTimer.IsFinished())
                {
                    // The request is queued 0.3 seconds after scheduling, while the scene still
                    // plays; replacing the field afterwards drops the old request.
                    GameStateStack.GetInstance().AddThreadedCommand(m_PendingRequest);
                    m_PendingRequest = new GameStateStackRequest();
                    m_Pending = false;
                }
            }

            if (m_Current != null)
            {
                m_Zoom += m_Current.ZoomVel * fDeltaTime;

                m_EffectScale.Parameters["ZoomCentre"].SetValue(new Vector2(0.5f,0.5f));
                // The shader receives the reciprocal, centred on the middle of the screen, so a
                // zoom of 1.25 gives a factor of 0.8.
                m_EffectScale.Parameters["ZoomFactor"].SetValue(1.0f / m_Zoom);
                
            }

            // The timer and player tick even when no scene plays; the player follows m_Timer's
            // progress rather than its own clock.
            m_Timer.Update(fDeltaTime);
            m_Player.SetLocalTime(m_Timer.Progress());

            m_Player.Update(fDeltaTime);

            if (m_Timer.IsFinished())
            {
                // Clearing the current entry here is what lets the next Trigger start a scene.
                m_Current = null;
                m_Player.Scene = null;
            }
        }

        public void Draw(SpriteBatch batch,PostProcess Process)
        {
            if (m_Current != null)
            {
                RenderTarget2D sceneTarget = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
                RenderTarget2D restoreTarget = RenderTargetManager.GetInstance().Target(RT.RenderBufferCopy);

                // Backup the scene to a seperate target
                Process.ImageCopy(sceneTarget, restoreTarget, Color.White);

                m_GraphicsDevice.SetRenderTarget(sceneTarget);
                // The scene is drawn onto a black target before the saved frame is laid back over
                // it.
                m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);

                float alpha = m_Timer.Value();
                m_Player.Draw(alpha);

                // NonPremultiplied lets the colour's alpha drive the blend, and this blend state
                // stays set on Process afterwards.
                Process.m_Blend = BlendState.NonPremultiplied;
                // The saved frame is drawn at 1 minus the timer value, so a value of 0.8 leaves it
                // at 0.2 over the scene.
                Process.ImageCopy(restoreTarget, sceneTarget, new Color(new Vector4(1.0f, 1.0f, 1.0f, 1.0f - alpha)));
            }
        }

    }
}
