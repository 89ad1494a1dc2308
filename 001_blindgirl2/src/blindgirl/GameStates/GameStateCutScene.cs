/*
 * Runs in one of two modes, chosen by the EndGame flag. In intro mode it shows a HUD layout picked
 * by the completion status of song context 1. It delivers the poem part "intro1", lets the A
 * button skip it once, and on completion queues GameStateRoom with PushRemoveAll. In end mode it
 * builds a list of one to three scenes from that same status and plays them in turn on one shared
 * player, each timed by a TimerASR whose progress drives the player's local time; after the last
 * scene it queues GameStateTheEnd. Draw blurs and fades the intro HUD by the delivery's alpha, or
 * copies the current scene into the render buffer scaled by the scene timer's value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using LorvoTec;
using blindgirl.Game;
using LorvoTec.Hud;
using LorvoTec.Reuse;


namespace blindgirl.GameStates
{
    class GameStateCutScene : GameStateBase
    {
        SpriteBatch     m_SpriteBatch;
        PostProcess     m_PostProcess;
        HudPage         m_HudPage;
        PoemDelivery    m_Delivery;
        /// <summary>
        /// Ensures ForceOut is sent to the delivery at most once, however often A is pressed.
        /// </summary>
        bool            m_Skiped;
        bool            m_EndGame;
        /// <summary>
        /// Read once at construction; values 1–3 pick a numbered HUD layout, any other value keeps
        /// the default, and values above 0 also hide the "input" group.
        /// </summary>
        int             m_StageComplete;

        // the scene streaming mechanism
        List<CutSceneEntry> m_SceneList;
        EntityDraw2DScenePlayer m_Player;
        int m_CurrentScene;
        TimerASR m_SceneTimer;

        #region 'gamestate over-rides'

        public GameStateCutScene(bool EndGame)
        {
            m_Delivery = new PoemDelivery();
            m_Skiped = false;
            m_EndGame = EndGame;
            m_StageComplete = GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus();
            m_SceneList = new List<CutSceneEntry>();
        }

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(m_Content, m_Graphics, Camera.FullViewPort);

            string szHudPageFile = "Data\\HudPages\\IntroHudLayout";
            switch (m_StageComplete)
            {
                case 1: szHudPageFile = "Data\\HudPages\\IntroHudLayout_1"; break;
                case 2: szHudPageFile = "Data\\HudPages\\IntroHudLayout_2"; break;
                case 3: szHudPageFile = "Data\\HudPages\\IntroHudLayout_3"; break;
            }
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(szHudPageFile);
            m_HudPage = HudPage.LoadFromDoc(doc);
            m_HudPage.ResetItems();

            // disable the input display on repeat runs
            if (m_StageComplete > 0)
            {                
                HudGroupUtil h = new HudGroupUtil(m_HudPage, "input", "");
                h.Enabled = false;
            }
            

            // set up the dialog part
            PoemPart p = GameMain.Inst.Poem.FindPart("intro1");

            // first set the length
            m_Delivery.SetFade(0.5f);
            m_Delivery.SetPart(p);
            m_Delivery.SetSustain(2.0f);

            // set up the game complete scenes if we need to.
            if (m_EndGame)
            {
                m_Player = new EntityDraw2DScenePlayer();
                m_SceneList.Add(new CutSceneEntry("Data\\Scenes\\game_complete_scene01", 1.0f));
                // Scene count follows the status: status 0 or 1 gives one scene, 2 gives two, and
                // 3 or more gives three.
                if (m_StageComplete > 1)
                {
                    m_SceneList.Add(new CutSceneEntry("Data\\Scenes\\game_complete_scene02", 1.0f));
                }
                if (m_StageComplete > 2)
                {
                    m_SceneList.Add(new CutSceneEntry("Data\\Scenes\\game_complete_scene03", 1.0f));
                }

                // Every scene is registered with the single shared player before the player is
                // initialised; StartNextScene then only switches which scene the player shows.
                foreach (CutSceneEntry e in m_SceneList)
                {
                    e.Scene.RegisterPlayer(m_Player);
                }

                m_Player.Iinitalise(m_Graphics.GraphicsDevice);
                m_CurrentScene = 0;
                // Starting the first scene here sets m_SceneTimer before the first Update or Draw
                // in end mode, both of which read it without a null check.
                StartNextScene();
            }
        }

        /// <summary>
        /// Sets the player to the next scene, resets its absolute time and the scene's playback,
        /// and creates the timer. The timer's first argument is 0.7 for the opening scene and 0.3
        /// for later ones, the second is the entry's TimeSustain, and the third is 0.5. The index
        /// then advances; once it passes the last scene, the final state is queued instead.
        /// </summary>
        void StartNextScene()
        {
            if (m_CurrentScene < m_SceneList.Count)
            {
                m_Player.Scene = m_SceneList[m_CurrentScene].Scene;
                m_Player.SetAbsoluteTime(0.0f);
                m_Player.Scene.ResetPlay();

                float fade = 0.3f;
                if (m_CurrentScene == 0) fade = 0.7f;

                m_SceneTimer = new TimerASR(fade, m_SceneList[m_CurrentScene].TimeSustain, 0.5f);

                ++m_CurrentScene;
            }
            else
            {
                GameStateStackRequest r = new GameStateStackRequest();
                r.State = new GameStateTheEnd();
                r.Action = GameStateAction.PushRemoveAll;
                GameStateStack.GetInstance().AddCommand(r);
            }
        }

        public override void Update(float fDeltaTime)
        {
            // Input and timing only advance while this state is on top of the stack.
            bool bStacked = GameStateStack.GetInstance().IsTop(this);
            if (false == bStacked)
            {
                return;
            }

            if (!m_EndGame)
            {
                // handle input to skip the dialog
                bool bForceOut = false;
                if ((InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.A)) && !m_Skiped)
                {
                    m_Delivery.ForceOut();
                    m_Skiped = true;
                }

                // for now just run the dialog and wait until it complete
                m_Delivery.Update(fDeltaTime);
                // Both a natural finish and a ForceOut skip end up here once the delivery reports
                // it is finished.
                if (m_Delivery.IsFinished())
                {
                    bForceOut = true;
                }

                // remove this state, appending the new state to be the next one we want
                if (bForceOut)
                {
                    GameStateStackRequest r = new GameStateStackRequest();
                    r.State = new GameStateRoom();
                    r.Action = GameStateAction.PushRemoveAll;
                    GameStateStack.GetInstance().AddCommand(r);
                }
            }
            else
            {
                m_SceneTimer.Update(fDeltaTime);

                // The scene's local time follows the timer's progress rather than accumulated
                // seconds, so the scene's pace is set by the entry's timing.
                m_Player.SetLocalTime(m_SceneTimer.Progress());
                m_Player.Update(fDeltaTime);

                if (m_SceneTimer.IsFinished())
                {
                    StartNextScene();
                }
            }
        }


        public override void Draw()
        {
            RenderTarget2D RT0 = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
            RenderTarget2D RT1 = RenderTargetManager.GetInstance().Target(RT.RenderBufferCopy);

            if (!m_EndGame)
            {
                m_Graphics.GraphicsDevice.SetRenderTarget(RT0);
                HudText text = (HudText)m_HudPage.FindItemByName("title");
                m_Delivery.FillFormat(text.GetFormat());
                m_SpriteBatch.Begin();
                m_Graphics.GraphicsDevice.Clear(Color.Black);
                m_HudPage.Draw(m_SpriteBatch, m_Delivery.Alpha);
                m_SpriteBatch.End();

                // As the delivery alpha a falls, the blur grows. For example, a=1 gives alpha 0,
                // so n=(0,0) and amt=0.01. a=0.5 gives alpha 0.75, n=(3,0) and amt 1.51. a=0 gives
                // n=(4,0) and amt 2.01.
                float alpha = 1 - (m_Delivery.Alpha * m_Delivery.Alpha);

                Vector2 n = new Vector2(1.0f, 0.0f) * alpha * 4;
                n.Y = -n.Y;

                float amt = alpha * 2 + 0.01f;

                m_PostProcess.DirectionBlur(RT0, RT1, amt, 1.0f, n);
                // The second blur runs in the opposite direction at 90% strength and writes back
                // into RT0, so the blurred image ends up in RT0.
                m_PostProcess.DirectionBlur(RT1, RT0, amt, 1.0f, -n * 0.9f);

                // The image round-trips through RT1 so it can be copied back into RT0 tinted by
                // the square root of the delivery alpha; for example, an alpha of 0.25 dims it to
                // 0.5.
                m_PostProcess.ImageCopy(RT0, RT1, new Color(new Vector4(1.0f, 1.0f, 1.0f, 1.0f)));
                alpha = (float)Math.Sqrt(m_Delivery.Alpha);
                m_PostProcess.ImageCopy(RT1, RT0, new Color(new Vector4(alpha, alpha, alpha, 1.0f)));
            }
            else
            {
                // The scene is drawn into the copy buffer first so it can be transferred to the
                // main buffer at a faded brightness.
                m_Graphics.GraphicsDevice.SetRenderTarget(RT1);
                m_Graphics.GraphicsDevice.Clear(Color.Black);
                m_Player.Draw(1.0f);

                // The timer's value scales the RGB of the copy, fading each scene in and out while
                // alpha stays at 1.
                float fade = m_SceneTimer.Value();

                m_Graphics.GraphicsDevice.SetRenderTarget(RT0);
                m_Graphics.GraphicsDevice.Clear(Color.Black);
                m_PostProcess.ImageCopy(RT1, RT0, new Color(new Vector4(fade, fade, fade, 1.0f)));
            }
        }

        #endregion
    }

 }
