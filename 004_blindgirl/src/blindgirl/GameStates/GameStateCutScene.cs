/*
 * Plays either the intro poem or the closing sequence, chosen by the constructor flag, then swaps
 * itself off the state stack. In intro mode a poem delivery fades the opening text, Start skips it
 * once, and its end swaps to a room state. Draw renders that HUD and smears it with two opposing
 * directional blurs that grow as the text fades. In end mode, three scene files share one scene
 * player and are shown in turn, each on its own timer, before swapping to the ending state. Update
 * does nothing while another state is above this one on the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorvoTec;
using LorvoTec.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec.Reuse;
using Microsoft.Xna.Framework.Input;

namespace blindgirl.GameStates
{
    class CutSceneEntry
    {
        public EntityDraw2DScene Scene;

        /// <summary>
        /// Loads the named property document from the cache and builds a drawable scene from its
        /// root.
        /// </summary>
        public CutSceneEntry( string Name )
        {
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(Name);
            Scene = new EntityDraw2DScene();
            Scene.Load(doc.GetRoot());
        }

    }


    class GameStateCutScene : GameStateBase
    {
        // External
        SpriteBatch m_SpriteBatch;
        PostProcess m_PostProcess;
        List<CutSceneEntry> m_SceneList;

        // Internal
        HudPage m_HudPage;
        Game.PoemDelivery m_Delivery;

        // other
        bool m_Skiped;
        bool m_EndGame;

        // For end sequence
        EntityDraw2DScenePlayer m_Player;
        /// <summary>
        /// Index of the next scene to start, not of the one currently playing.
        /// </summary>
        int m_CurrentScene;
        TimerASR m_SceneTimer;
        
        public GameStateCutScene( bool EndGame )
        {
            m_Delivery = new Game.PoemDelivery();
            m_Skiped = false;
            m_EndGame = EndGame;
            m_SceneList = new List<CutSceneEntry>();
        }

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch( m_Graphics.GraphicsDevice );
            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(m_Content, m_Graphics, LorvoTec.Camera.FullViewPort);

            // hud
            PropertyDoc doc = LorvoTec.PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\IntroHudLayout");
            m_HudPage = HudPage.LoadFromDoc(doc);   
            m_HudPage.ResetItems();

            // Set up first poem
            Game.PoemPart part = GameMain.Inst.Poem.FindPart("intro1");
            m_Delivery.SetFade(0.5f);
            m_Delivery.SetPart(part);
            m_Delivery.SetSustain(2);

            // End?
            if (m_EndGame)
            {
                // Make a player
                m_Player = new EntityDraw2DScenePlayer();

                m_SceneList.Add(new CutSceneEntry("Data\\game_complete_scene01"));
                m_SceneList.Add(new CutSceneEntry("Data\\game_complete_scene02"));
                m_SceneList.Add(new CutSceneEntry("Data\\game_complete_scene03"));

                foreach (CutSceneEntry scene in m_SceneList)
                {
                    scene.Scene.RegisterPlayer(m_Player);
                }
                // Every scene is registered with the single player before the player is
                // initialised. StartNextScene then only swaps which scene the player shows.
                m_Player.Iinitalise(m_Graphics.GraphicsDevice);

                m_CurrentScene = 0;
                StartNextScene();
            }

        }


        private void StartNextScene()
        {
            // Each scene gets a fresh 0.3/1.0/0.3 timer, and Update calls back here when it ends.
            // Once all three scenes have run, the state swaps to the ending state instead.
            if (m_CurrentScene < m_SceneList.Count)
            {
                m_Player.Scene = m_SceneList[m_CurrentScene].Scene;
                m_SceneTimer = new TimerASR(0.3f, 1.0f, 0.3f);
                m_CurrentScene++;
            }
            else
            {
                GameStateStackRequest request = new GameStateStackRequest();
                request.State = new GameStateTheEnd();
                request.Action = GameStateAction.SWAP;
                GameStateStack.GetInstance().AddCommand(request);
            }
        }

        public override void Update(float fDeltaTime)
        {
            // Pause if not top of stack
            bool TopOfStack = LorvoTec.GameStateStack.GetInstance().IsTop(this);
            if (TopOfStack == false)
            {
                return;
            }

            if (!m_EndGame)
            {
                bool Trigger = false;

                // Start forces the text out only once; m_Skiped ignores later presses.
                if (InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.Start) && !m_Skiped)
                {
                    m_Delivery.ForceOut();
                    m_Skiped = true;
                }
                m_Delivery.Update(fDeltaTime);

                if (m_Delivery.IsFinished())
                {
                    Trigger = true;
                }

                // The swap to the room state is queued on the stack as a command, not applied
                // here.
                if (Trigger)
                {
                    // Start level
                    GameStateStackRequest request = new GameStateStackRequest();
                    request.State = new GameStateRoom();
                    request.Action = GameStateAction.SWAP;
                    GameStateStack.GetInstance().AddCommand(request);
                }
            }
            else
            {
                m_SceneTimer.Update(fDeltaTime);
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
            RenderTarget2D targetA = RenderTargetManager.GetInstance().Target(RT.GAME_SHAPE);
            RenderTarget2D targetB = RenderTargetManager.GetInstance().Target(RT.POST_PROCESS_0);

            if (!m_EndGame)
            {
                m_Graphics.GraphicsDevice.SetRenderTarget(0, targetA);

                // Make sure text is showing
                HudText text = (HudText)m_HudPage.FindItemByName("title");
                // The title is blanked and tinted with the delivery alpha, and hidden once the
                // delivery has finished.
                text.Enabled = !m_Delivery.IsFinished();
                text.Text = "";
                text.Colour = new Color(new Vector4(1, 1, 1, m_Delivery.Alpha));
                
                m_SpriteBatch.Begin();
                m_Graphics.GraphicsDevice.Clear(Color.Black);
                m_HudPage.Draw(m_SpriteBatch, m_Delivery.Alpha);
                m_SpriteBatch.End();

                // The blur grows as the text fades. Alpha 1 gives zoom 0 and strength 0.01. Alpha
                // 0.5 gives zoom 0.75, a horizontal offset of 3 and strength 1.51.
                float Zoom = (1 - m_Delivery.Alpha * m_Delivery.Alpha);
                Vector2 Dir = new Vector2(1, 0) * Zoom * 4;
                Dir.Y = -Dir.Y;

                float mag = Zoom * 2 + 0.01f;

                m_PostProcess.DirectionBlur(
                    targetA,
                    targetB,
                    mag,
                    1.0f,
                    Dir);

                // The second pass blurs back into targetA in the opposite direction at 90% length,
                // so the result ends in the game-shape target, as in the end branch.
                m_PostProcess.DirectionBlur(
                    targetB,
                    targetA,
                    mag,
                    1.0f,
                    -Dir * 0.9f);

            }
            else
            {
                m_Graphics.GraphicsDevice.SetRenderTarget(0, targetB);
                m_Graphics.GraphicsDevice.Clear(Color.Black);

                m_Player.Draw(1.0f);

                // The timer's value scales the copied image's colour, so each scene brightens and
                // darkens with its own timer.
                float alpha = m_SceneTimer.Value();
                m_Graphics.GraphicsDevice.SetRenderTarget(0, targetA);
                m_Graphics.GraphicsDevice.Clear(Color.Black);

                m_PostProcess.ImageCopy(targetB, targetA, new Color(new Vector4(alpha, alpha, alpha, 1)));
            }
        }


    }
}
