/*
 * Shows an end-of-game sequence of HUD pages, one at a time. DoInit loads three pages into
 * m_TitleList and starts on page 1 for trial players or page 0 otherwise. Update drives
 * m_TitleState and m_TitleTimer: a page fades in, sustains, then fades out. After the fade-out it
 * either enters the queued m_NextTitleIndex page or requests exit. Draw turns the state and timer
 * progress into the page opacity. The A, B and Y buttons let the player exit early, open the
 * marketplace, or jump to page 2.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class TitlePageEntry
    {
        public HudPage HudPage;
        public string PageLayout;
        public float InTime;
        public float SustainTime;
        public float OutTime;
        public bool Keep;

        /// <summary>
        /// Sets default timings; the fade and sustain lengths GameStateEndTitles actually uses come
        /// from its own Timer constructions, not from these fields.
        /// </summary>
        public void Init()
        {
            InTime = 1f;
            OutTime = 1f;
            SustainTime = 2f;
            Keep = false;
        }
    }

    class GameStateEndTitles : GameStateBase
    {
        private SpriteBatch m_SpriteBatch;
        private List<TitlePageEntry> m_TitleList;
        private List<TitlePageEntry> m_CurrentTitles;
        private int m_CurrentTitleCount;
        private FrontTitleState m_TitleState;
        private Timer m_TitleTimer;
        private HudPage m_HudPage;
        private Timer m_StateTimer;
        private int m_CurrentTitleIndex;
        private int m_NextTitleIndex;
        private bool m_Trial;

        public GameStateEndTitles( )
        {
            m_TitleList = new List<TitlePageEntry>();
            m_CurrentTitles = new List<TitlePageEntry>();
            m_CurrentTitleCount = 0;
            m_CurrentTitleIndex = 0;
            // Runs for the whole life of the state and is advanced in Update.
            m_StateTimer = new Timer(10f);
        }

        void AddScreen(string PageName)
        {
            PropertyDoc prop = PropertyDocCache.GetInstance().PropertyDoc(PageName);
            TitlePageEntry title = new TitlePageEntry();
            // Each page is loaded from a cached property doc with its items reset. List order
            // follows call order, so indices 0, 1 and 2 match the three AddScreen calls in DoInit.
            title.HudPage = HudPage.LoadFromDoc(prop);
            title.HudPage.ResetItems();
            m_TitleList.Add(title);
        }

        protected override void DoInit()
        {
            GamerHelper.SetPresence(Microsoft.Xna.Framework.GamerServices.GamerPresenceMode.Preoccupied);

            m_SpriteBatch = new SpriteBatch( m_Graphics.GraphicsDevice );
            AddScreen("Data/HudPages/ExitGameHudLayout");
            AddScreen("Data/HudPages/ExitGameDemoHudLayout");
            AddScreen("Data/HudPages/ExitGameGlpeasHudLayout");

            m_Trial = GameProgress.GetInstance().IsTrial();

            // So that this always gets set.
            m_NextTitleIndex = -1;
            // Trial starts on index 1 (the demo layout); otherwise index 0.
            if (m_Trial)
                TitleStateIn(1);
            else
                TitleStateIn(0);

            // Must follow TitleStateIn, which sets m_HudPage. It only affects the page current at
            // the time of the call.
            UpdateBButton();
        }
        void UpdateBButton()
        {
            // The trial group is enabled only in demo mode when the master player's profile can
            // purchase; otherwise it is disabled.
            bool bEnabled = false;
            if (GameProgress.GetInstance().IsDemo())
            {
                PlayerProfile profile = PlayerProfileManager.GetInstance().Profile(InputManager.GetInstance().MasterIndex());
                bEnabled = profile.CanPurchase;
            }

            HudGroupUtil bGroup = new HudGroupUtil(m_HudPage,"trial","");
            bGroup.Enabled = bEnabled;
        }

        void BackToMenu()
        {
            // Queues a Replace so GameStateStart takes this state's place.
            GameStateStackRequest req = default(GameStateStackRequest);
            req.State = new GameStateStart();
            req.Action = GameStateAction.Replace;
            GameStateStack.GetInstance().AddCommand(req);
        }


        public override void Update(float fDeltaTime)
        {
            // Player profile changes.
            if (PlayerProfileManager.GetInstance().HasChanged)
            {
                UpdateBButton();
            }

            LorvoTec.InputPlayer player = InputManager.GetInstance().DirectPadStateMaster();

            m_StateTimer.Update(fDeltaTime);
            m_TitleTimer.Update(fDeltaTime);
            // The timers advance before bTimerDone is read, so a timer finishing this frame
            // triggers its transition in the same frame.
            m_HudPage.Update(fDeltaTime);

            bool bTimerDone = m_TitleTimer.IsFinished();              

            // A exits only outside trial, checked live rather than through the cached m_Trial.
            if (!GameProgress.GetInstance().IsTrial() && player.JustPressed(Buttons.A))
            {
                GameStateStack.GetInstance().RequestExit = true;
            }
            if (player.JustPressed(Buttons.B))
            {
                // If ShowMarketplace throws GamerPrivilegeException, BackToMenu is skipped; the
                // message is logged and the state carries on.
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace((PlayerIndex)InputManager.GetInstance().MasterIndex());
                    BackToMenu();
                }
                catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException gp)
                {
                    Debug.GetInstance().AddText("ShowMarketPlace exception: " + gp.Message);
                }
            }
            if (player.JustPressed(Buttons.Y))
            {
                // Only from page 0 or 1: starts a fresh fade-out and queues page 2. On page 2, Y
                // does nothing.
                if (m_CurrentTitleIndex < 2)
                {
                    TitleStateOut();
                    m_NextTitleIndex = 2;
                }
            }

            // FadeIn leads to Sustain, Sustain leads to FadeOut, and FadeOut leads to the queued
            // page or to exit. For example, on page 0 with no input, that is 1 + 10 + 1 timer
            // units before exit.
            if (bTimerDone)
            {
                switch (m_TitleState)
                {
                    case FrontTitleState.FadeIn:
                        TitleStateSustain();
                        break;
                    case FrontTitleState.FadeOut:
                        {
                            if (m_NextTitleIndex == -1)
                                GameStateStack.GetInstance().RequestExit = true;
                            else
                            {
                                TitleStateIn(m_NextTitleIndex);
                                // Resetting the queue means the page just entered ends with exit
                                // unless Y queues another.
                                m_NextTitleIndex = -1;
                            }
                        }
                        break;
                    case FrontTitleState.Sustain:
                        TitleStateOut();
                        break;
                    default:
                        break;
                }
            }
        }

        public override void Draw()
        {
            m_SpriteBatch.Begin();
            m_Graphics.GraphicsDevice.Clear(Color.Black);

            float fWaterMarkOpacity = m_StateTimer.Progress();

            float fOpacity = 1f;

            // Opacity follows the timer during fades, rising in FadeIn and falling in FadeOut, and
            // stays at 1 during Sustain.
            switch (m_TitleState)
            {
                case FrontTitleState.FadeIn:
                    fOpacity = m_TitleTimer.Progress();
                    break;
                case FrontTitleState.FadeOut:
                    fOpacity = 1f - m_TitleTimer.Progress();
                    break;
                default:
                    break;
            }

            m_HudPage.Draw(m_SpriteBatch, fOpacity);
            m_SpriteBatch.End();

        }

		private void TitleStateIn(int TitleIndex)
        {
            m_CurrentTitleIndex = TitleIndex;
            // m_CurrentTitles holds only the active entry.
            m_CurrentTitles.Clear();
            TitlePageEntry p = m_TitleList[TitleIndex];
            m_CurrentTitles.Add(p);

            m_TitleState = FrontTitleState.FadeIn;
            // Fade-in lasts 1, in the same units as fDeltaTime.
            m_TitleTimer = new Timer(1f);
            m_HudPage = p.HudPage;
        }

        private void TitleStateSustain()
        {
            m_TitleState = FrontTitleState.Sustain;
            // Sustain lasts 10.
            m_TitleTimer = new Timer(10f);
        }

        private void TitleStateOut()
        {
            m_TitleState = FrontTitleState.FadeOut;
            // Fade-out lasts 1; calling this again during a fade-out restarts it.
            m_TitleTimer = new Timer(1f);
        }
    }
}
