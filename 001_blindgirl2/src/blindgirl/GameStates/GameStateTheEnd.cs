using System;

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

using LorvoTec.Reuse;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class GameStateTheEnd : GameStateBase
    {
        SpriteBatch m_SpriteBatch;

        HudPage m_Page;
        EntityDraw2DScene m_Scene;
        EntityDraw2DScenePlayer m_Player;
        Timer m_Timer;

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            string hudName = @"Data\HudPages\GameCompleteHudLayout";
            string sceneName = @"Data\Scenes\game_complete_stage03";
            int SongIndex = 1;
            int CompleteStatus = GameMain.Inst.PlayerContext.GetSongContext(SongIndex).CompleteStatus();
            switch (CompleteStatus)
            {
                case 1:
                    hudName = @"Data\HudPages\GameCompleteStage1HudLayout";
                    sceneName = @"Data\Scenes\game_complete_stage01";
                    break;

                case 2:
                    hudName = @"Data\HudPages\GameCompleteStage2HudLayout";
                    sceneName = @"Data\Scenes\game_complete_stage02";
                    break;
            }
            
            
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(hudName);

            m_Page = HudPage.LoadFromDoc(doc);
            // load in the scene PropertyDoc for the draw 2d scene




            doc = PropertyDocCache.GetInstance().PropertyDoc(sceneName);

            m_Scene = new EntityDraw2DScene();
            m_Scene.LoadFromDoc(doc.GetRoot());
            m_Player = new EntityDraw2DScenePlayer();
            m_Scene.RegisterPlayer(m_Player);
            m_Player.Iinitalise(m_Graphics.GraphicsDevice);
            m_Player.Scene = m_Scene;
            m_Player.SetAbsoluteTime(0.0f);
            m_Player.Scene.ResetPlay();

            GameMain.Inst.Loaded = false; 

            m_Timer = new Timer(0.5f);
        }
        public override void Shutdown()
        {
            if(m_Page!=null)
            {
                m_Page.Shutdown();
            }

            base.Shutdown();
        }
        public override void Update(float fDeltaTime)
        {

            m_Timer.Update(fDeltaTime);
            bool IsTop = (LorvoTec.GameStateStack.GetInstance().IsTop(this));

            if (IsTop == true)
            {
                m_Player.Update(fDeltaTime);

                bool indicate = InputManager.GetInstance().DirectPadStateMaster().JustPressed(Buttons.X);
                if (indicate)
                {
                    GameStateRoom.NextLevel = null;
                    GameStateRoom.NoteID = 0;
                    LorvoTec.GameStateStackRequest opt = new LorvoTec.GameStateStackRequest();

                    if (GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus() == 3)
                    {
                        opt.State = new GameStateStart();
                    }
                    else
                    {
                        opt.State = new GameStateRoom();
                    }
                    opt.Action = LorvoTec.GameStateAction.Push;
                    LorvoTec.GameStateStack.GetInstance().AddCommand(opt);
                }
            }
        }
        public override void Draw()
        {
            m_Player.Draw(1.0f);
            
            m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            m_Page.Draw(m_SpriteBatch, m_Timer.Progress());
            m_SpriteBatch.End();
        }

    }
}
