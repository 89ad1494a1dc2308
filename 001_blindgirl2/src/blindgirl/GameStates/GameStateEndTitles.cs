/*
 * Shows one of three loaded HUD pages as an end-of-game title screen, with a fade-in, sustain and
 * fade-out cycle. DoInit loads every page, then opens index 1 for trial players and index 0 for
 * everyone else. Update ticks the timers and reads input. When the title timer ends, it moves
 * FadeIn to Sustain, Sustain to FadeOut, and FadeOut either to a queued page or to an exit
 * request. Draw scales the page's opacity by the fade.
 */
using System;
using System.Collections.Generic;
using LorvoTec;
using LorvoTec.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;


namespace blindgirl.GameStates
{
    class GameStateEndTitles : GameStateBase
    {

        // Draw handling
        SpriteBatch m_SpriteBatch;
        /// <summary>
        /// Pages are stored in load order, so indexes 0, 1 and 2 match the AddScreen calls in
        /// DoInit.
        /// </summary>
        List<TitlePageEntry> m_TitleList;
        /// <summary>
        /// Holds only the page being shown; TitleStateIn clears it and adds the new page.
        /// </summary>
        List<TitlePageEntry> m_CurrentTitles;
        int m_CurrentTitleCount;
        FrontTitleState m_TitleState;
        Timer m_TitleTimer;
        HudPage m_HudPage;
        Timer m_StateTimer;
        int m_CurrentTitleIndex;
        /// <summary>
        /// A value of -1 means no page is queued, so the next fade-out ends the state; any other
        /// value is the page index to load after the fade-out.
        /// </summary>
        int m_NextTitleIndex;
        bool m_Trial;

        // Construction
        public GameStateEndTitles()
        {
            m_TitleList = new List<TitlePageEntry>();
            m_CurrentTitles = new List<TitlePageEntry>();
            m_CurrentTitleCount = 0;
            m_CurrentTitleIndex = 0;
            m_StateTimer = new Timer(10.0f);
        }

        void AddScreen(string PageName)
        {
            PropertyDoc pageProps = PropertyDocCache.GetInstance().PropertyDoc(PageName);
            TitlePageEntry title = new TitlePageEntry();
            title.HudPage = HudPage.LoadFromDoc(pageProps);
            // Items are reset once here at load time; TitleStateIn shows the same page object
            // again without resetting it.
            title.HudPage.ResetItems();
            m_TitleList.Add(title);
        }

        // Initialse screen 
        protected override void DoInit()
        {
            GamerHelper.SetPresence(GamerPresenceMode.WatchingCutscene);

            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            AddScreen("Data/HudPages/ExitGameHudLayout");
            AddScreen("Data/HudPages/ExitGameDemoHudLayout");
            AddScreen("Data/HudPages/ExitGameGlpeasHudLayout");

            m_Trial = GameProgress.GetInstance().IsTrial();
            m_NextTitleIndex = -1;

            // Trial players start on the second page and everyone else on the first.
            if (m_Trial)
                TitleStateIn(1);
            else
                TitleStateIn(0);

            // Must run after TitleStateIn, because it looks up its group on m_HudPage.
            UpdateBButton();
        }

        void UpdateBButton()
        {
            bool enable = false;

            // The "trial" group is enabled only in demo mode when the master player's profile can
            // purchase; otherwise it is disabled.
            if (GameProgress.GetInstance().IsDemo())
            {
                PlayerProfile profile = PlayerProfileManager.GetInstance().Profile(InputManager.GetInstance().MasterIndex());
                enable = profile.CanPurchase;
            }

            HudGroupUtil bGroup = new HudGroupUtil(m_HudPage, "trial", "");
            bGroup.Enabled = enable;
        }

        void BackToMenu()
        {
            GameStateStackRequest exitTrialRequest;
            exitTrialRequest = new GameStateStackRequest();
            exitTrialRequest.State = new GameStateStart();
            // PushRemoveAll with a new GameStateStart returns the stack to the start screen; the
            // request is only queued here.
            exitTrialRequest.Action = GameStateAction.PushRemoveAll;
            GameStateStack.GetInstance().AddCommand(exitTrialRequest);
        }

        // Update
        public override void Update(float fDeltaTime)
        {
            // Purchase rights are checked again whenever the profile set changes.
            if (PlayerProfileManager.GetInstance().HasChanged)
            {
                UpdateBButton();
            }

            InputPlayer master = InputManager.GetInstance().DirectPadStateMaster();
            m_StateTimer.Update(fDeltaTime);
            m_TitleTimer.Update(fDeltaTime);
            m_HudPage.Update(fDeltaTime);
            bool sustainFinished = m_TitleTimer.IsFinished();

            // A exits only outside trial mode.
            if (!GameProgress.GetInstance().IsTrial() &&
                master.JustPressed(Buttons.A))
            {
                GameStateStack.GetInstance().RequestExit = true;
            }

            if (master.JustPressed(Buttons.B))
            {
                // If the marketplace call throws GamerPrivilegeException, BackToMenu is skipped
                // and the message goes to the debug console.
                try
                {
                    Guide.ShowMarketplace((PlayerIndex)InputManager.GetInstance().MasterIndex());
                    BackToMenu();
                }
                catch (GamerPrivilegeException e)
                {
                    ((TextConsole)Debug.GetInstance()).AddText("ShowMarketPlace exception: " + e.Message);
                }

            }

            // From page 0 or 1, Y starts a fade-out and queues index 2, so the FadeOut case loads
            // that page instead of exiting.
            if (master.JustPressed(Buttons.Y) &&
                m_CurrentTitleIndex < 2)
            {
                TitleStateOut(); // fade the current one out
                m_NextTitleIndex = 2;
            }

            // With no input, a page fades in for 1 second, holds for 10 and fades out for 1, so it
            // is shown for about 12 seconds before the state exits or the queued page appears.
            if (sustainFinished)
            {
                switch (m_TitleState)
                {
                    case FrontTitleState.FadeIn:
                        TitleStateSustain();
                        break;
                    case FrontTitleState.FadeOut:
                        {
                            if (m_NextTitleIndex == -1)
                            {
                                GameStateStack.GetInstance().RequestExit = true;
                            }
                            else
                            {
                                TitleStateIn(m_NextTitleIndex);
                                m_NextTitleIndex = -1;
                            }
                        }
                        break;
                    case FrontTitleState.Sustain:
                        TitleStateOut();
                        break;
                }
            }
        }

        // Draw
        public override void Draw()
        {
            m_SpriteBatch.Begin();
            m_Graphics.GraphicsDevice.Clear(Color.Black);

            // Sustain keeps full opacity, while the fades scale it, so 0.3 into a fade-out gives
            // 0.7.
            float globalFrac = 1.0f;
            m_StateTimer.Progress();

            // Scene frac
            switch (m_TitleState)
            {
                case FrontTitleState.FadeIn:
                    globalFrac = m_TitleTimer.Progress();
                    break;

                case FrontTitleState.FadeOut:
                    globalFrac = 1.0f - m_TitleTimer.Progress();
                    break;
            }

            m_HudPage.Draw(m_SpriteBatch, globalFrac);

            m_SpriteBatch.End();
        }

        /// <summary>
        /// Replaces the page and restarts a 1-second fade-in; TitleIndex must be 0 to 2, or the
        /// list lookup throws.
        /// </summary>
        void TitleStateIn(int TitleIndex)
        {
            m_CurrentTitleIndex = TitleIndex;
            m_CurrentTitles.Clear();
            TitlePageEntry currentTitle = m_TitleList[TitleIndex];
            m_CurrentTitles.Add(currentTitle);
            m_TitleState = FrontTitleState.FadeIn;
            m_TitleTimer = new Timer(1.0f);
            m_HudPage = currentTitle.HudPage;
        }

        void TitleStateSustain()
        {
            m_TitleState = FrontTitleState.Sustain;
            m_TitleTimer = new Timer(10.0f);
        }

        void TitleStateOut()
        {
            m_TitleState = FrontTitleState.FadeOut;
            m_TitleTimer = new Timer(1.0f);
        }
    }
}
