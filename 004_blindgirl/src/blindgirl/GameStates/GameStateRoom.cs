/*
 * Runs one room of a level. It loads the hub or the level named in NextLevel, builds a GameWorld
 * for the start or restart room, and each frame updates it, handles room exits and queues poem
 * subtitles. In final-song mode it also plays the collected notes and then pushes the cut-scene.
 * Static fields carry data between instances of this state (which level, note and poem come next,
 * and which room to restart in), and DoInit reads them and resets most of them. Leaving a room
 * builds the next GameWorld on the thread manager during a short transition and swaps it in once
 * both finish. Draw renders scene and bloom into low-res targets and composites them with blur and
 * focus fades.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LorvoTec;
using LorvoTec.Hud;
using waveroom;
using blindgirl.Game;

namespace blindgirl.GameStates
{
    class GameStateRoom : GameStateBase
    { 
      private SpriteBatch m_SpriteBatch;
      private Effect m_FloatEffect;
      private PostProcess m_PostProcess;
      private HudPage m_HudPage;
      private PoemDelivery m_Delivery;

      private PoemPart m_PoemPart;
      /// <summary>
      /// The last part handed to m_Delivery; it replays after 45 s of idling and when this state
      /// regains focus.
      /// </summary>
      private PoemPart m_PoemPartBackup;
      private Timer m_PoemStart;
      /// <summary>
      /// True only when loaded as the hub (NextLevel was null); it is passed to the menu.
      /// </summary>
      private bool m_Hub;

      private GameWorld m_World;

      private WaveLevel m_Level;
      private WaveRoom m_Room;
      /// <summary>
      /// Background build of the next room's world; null when no room change is pending.
      /// </summary>
      private ThreadCommandRoomInit m_RoomInitComm;

      private Texture2D m_SingTexture;
      private Effect m_PieEffect;
      private EffectParameter m_PieEffectDireciton;

      private HudPanel m_PiePanel;
      private HudPanel m_PiePanelGray;
      private HudGroupUtil m_SingGroup;
      private Timer m_StartTimer;
      
      private Timer m_TriggerTimer;
      
      private WaveRoomExit m_TriggeredExit;
      /// <summary>
      /// True from a valid exit until m_TriggerTimer finishes and the world swap is done.
      /// </summary>
      private bool        m_Triggred;

      /// <summary>
      /// Poem part shown the next time a room loads; DoInit sets it to "empty" after reading it.
      /// </summary>
      public static string NextHubPoem = "first";
      /// <summary>
      /// Level to load next; null means the hub.
      /// </summary>
      public static string NextLevel = null;
      public static int    NoteID = 0;
      public static int    AchievedNoteID = 0;
      public static bool   FinalPlaySong = false;

      private float m_TimeAcc = 0.0f;
      /// <summary>
      /// Fade level between 0 and 1. It rises while this state is on top of the stack and falls
      /// otherwise, and Draw uses it for the unfocused blur.
      /// </summary>
      private float m_InFocus = 1.0f;
        
      /// <summary>
      /// Makes DoInit load into RestartRoomID at RestartExit instead of the level start; DoInit
      /// clears it.
      /// </summary>
      public static bool RestartRoom = false;
      public static int  RestartRoomID;
      public static int  RestartCount = 0;
      public static WaveRoomExit RestartExit;

      private ParticleSim m_ParticleSim;

      /// <summary>
      /// Shows the "locked" poem part once when raised; Update clears it.
      /// </summary>
      public static bool LockedNoteTriggered = false;

      Boolean     m_FinalPlaySong;
      Boolean     m_FinalSongStarted;
      Timer       m_FinalPlayTimer;
      /// <summary>
      /// Last note whose level trigger was pinged, so each note pings only once; -1 before any
      /// note.
      /// </summary>
      int        m_FinalPlayLastPing;

      public GameStateRoom()
      {        
        m_TimeAcc = 0.0f;
        m_InFocus = 1.0f;
        m_Triggred = false;
        m_TriggerTimer = new Timer(0.1f);
        m_Hub = false;
        m_FinalPlaySong = false;
        m_FinalSongStarted = false;
        m_StartTimer = new Timer(1.0f);
        // The start timer receives its full one-second length as a single update at construction.
        m_StartTimer.Update(1.0f);

        m_Delivery = new PoemDelivery();
        m_FinalPlayLastPing = -1;
      }

      /// <summary>
      /// Releases the HUD, the current world and the sprite batch before the base shutdown.
      /// </summary>
      override public void Shutdown()
      {
        m_HudPage.Shutdown();
        m_World.Shutdown();
        m_SpriteBatch.Dispose();

        base.Shutdown();
      }


      protected override void DoInit()
      {
        m_ParticleSim = new ParticleSim(m_Graphics.GraphicsDevice, 128);
        // Particles run only once every note has been collected.
        m_ParticleSim.SetEnabled(GameMain.Inst.SaveData.HasAllNotes());
               
        m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
        m_FloatEffect = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay");
        
        m_PostProcess = new PostProcess();
        m_PostProcess.Initialise(m_Content, m_Graphics, LorvoTec.Camera.FullViewPort);

        // The static request is copied and then cleared, so final-song mode applies to this
        // instance only.
        m_FinalPlaySong = FinalPlaySong;
        FinalPlaySong = false;

        string LevelName = "Data/Levels/hub";
        if (NextLevel != null)
        {
          LevelName = NextLevel;
          
        }
        else
        {
          // Loading the hub resets the note and the restart count.
          NoteID     = 0;
          m_Hub      = true;
          RestartCount = 0;
        }
               
        PropertyDoc level_doc = PropertyDocCache.GetInstance().PropertyDoc(LevelName);

        m_World = new GameWorld();
        m_Level = new WaveLevel();
        m_Level.Load(level_doc.GetRoot());
        m_Level.GenerateProceduralEntityDefs();
               
        WaveRoomExit exit = new WaveRoomExit();
        // GetStartPoint fills exit with the entry used for the start room.
        m_Room = m_Level.GetStartPoint(ref exit);

        // A pending restart replaces the start room and exit with the stored ones and counts the
        // restart.
        if (RestartRoom)
        {
          m_Room = m_Level.GetRoomByID(RestartRoomID);
          exit = RestartExit;
          RestartCount++;
        }
        // Afterwards the restart data points at the room just entered, so a later restart returns
        // here.
        RestartRoom     = false;
        RestartExit     = exit;
        RestartRoomID   = m_Room.ID;
        
        m_World.SetInit(m_ParticleSim,     m_Level, 
                        m_Room, 
                        m_Graphics.GraphicsDevice, 
                        exit, 
                        NoteID,
                        AchievedNoteID);
        m_World.Init();
        // AchievedNoteID goes to this world only and is then cleared.
        AchievedNoteID = 0;
        
        string no_text = GameMain.Inst.SaveData.NoteCount().ToString();
        
        // Pads the count to two digits, so 7 notes selects sing_timer07.
        if (no_text.Length==1) no_text = "0" + no_text;

        m_SingTexture = TextureManager.GetInstance().Texture("Textures\\sing_timer\\sing_timer" + no_text);

        PropertyDoc hud_page_doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\GameHudLayout");
        m_HudPage = HudPage.LoadFromDoc(hud_page_doc);

        m_PiePanel      = (HudPanel)m_HudPage.FindItemByName("PieItemA");
      
        // Without this texture, the panel keeps whatever texture the HUD layout gave it.
        if (!(m_SingTexture == null))
        {
          m_PiePanel.SetTexture(m_SingTexture);          
        }

        m_PiePanelGray  = (HudPanel)m_HudPage.FindItemByName("PieItemA_grey");
        m_SingGroup     = new HudGroupUtil(m_HudPage, "SingButton","");

        m_PieEffect = ShaderManager.GetInstance().Shader("Shaders\\GraySpritePie");
        // LimitDir is cached so Draw can set the pie direction every frame.
        m_PieEffectDireciton = m_PieEffect.Parameters["LimitDir"];
        m_PiePanel.SetShader(m_PieEffect);
        m_PiePanelGray.SetShader(m_PieEffect);

        m_PiePanel.Enabled      = false;
        m_PiePanelGray.Enabled  = false;
        
        m_PoemPart = null;        
        
        m_PoemStart = new Timer(2.5f);
        
        // The hub poem is consumed here. Inside a level, the intro for the current note takes
        // priority; for example, NoteID 3 gives "level3intro". The part is shown when the 2.5 s
        // m_PoemStart timer finishes.
        string poem_next = NextHubPoem;
        NextHubPoem = "empty";
        if (NoteID > 0)
        {
          poem_next = "level" + NoteID.ToString() + "intro";
        }
        m_PoemPart = GameMain.Inst.Poem.FindPart(poem_next);        
        

        m_HudPage.SetInputIndex(InputManager.GetInstance().MasterIndex());

        // Final-song mode freezes the player and waits 5 s before starting the song.
        if (m_FinalPlaySong)
        {
          m_World.Player.SetActive(false);          
          m_FinalPlayTimer                = new Timer(5.0f);
        }
      }

      /// <summary>
      /// Runs in this order: focus fade, final song, menu input, HUD and world update, exit
      /// handling, then poem timing. The start timer is updated last, so checks earlier in Update
      /// see the previous frame's value.
      /// </summary>
      override public void Update(float fDeltaTime)
      {
        bool bFocus = GameStateStack.GetInstance().IsTop(this);

        // While another state is on top, only the fade runs. Once the current subtitle has
        // finished, the last part is queued again with a 0.5 s delay, so it replays when focus
        // returns.
        if (!bFocus)
        {
          m_InFocus -= fDeltaTime;
          if (m_Delivery.IsFinished())
          {
            m_PoemStart = new Timer(0.5f);
            m_PoemPart = m_PoemPartBackup;
          }
          return;
        }

        m_InFocus += fDeltaTime;
        GameMain.Inst.SaveData.AddPlayTime(fDeltaTime);
        // Clamped only while focused, so however far the value fell, it restarts from 0.
        m_InFocus = MathHelper.Clamp(m_InFocus, 0.0f, 1.0f);
        

        if (m_FinalPlaySong)
        {
          m_FinalPlayTimer.Update(fDeltaTime);

          // When the 5 s wait ends, the song starts and the timer is replaced by a 10000 s one, so
          // this branch does not fire again in practice.
          if (m_FinalPlayTimer.IsFinished())
          {
            GameMain.Inst.PlayerContext.StartSong();
            m_FinalSongStarted      = true;
            m_FinalPlayTimer        = new Timer(10000.0f);
          }
          GameMain.Inst.PlayerContext.Update(fDeltaTime, new Vector2(0,0), new Vector4(0,0,0,0));

          if (GameMain.Inst.PlayerContext.IsSinging())
          {
            // Restarted on every singing frame, so it only finishes one second after singing
            // stops.
            m_StartTimer = new Timer(1.0f);
            int current_note_no   = GameMain.Inst.PlayerContext.GetCurrentNoteID();            

            if (m_FinalPlayLastPing != current_note_no)
            {
              m_FinalPlayLastPing  = current_note_no;
              EntityLevelTrigger et = m_World.GetLevelTrigger(current_note_no);
              if (et != null)
              {
                et.Ping();

                // Reaching the last note also starts the background music.
                if (current_note_no == SaveData.MaxNotes)
                {
                  AudioManager.GetInstance().StartMusic("bgstart");
                }

              }
            }
          }
          else if (m_FinalSongStarted && m_StartTimer.IsFinished())
          {
            // Once the song has started and singing has stopped for a second, the cut-scene is
            // pushed.
            GameStateStackRequest gsr = new GameStateStackRequest();
            gsr.State = new GameStateCutScene(true);
            gsr.Action = GameStateAction.PUSH;
            GameStateStack.GetInstance().AddCommand(gsr);
          }
        }
       
        InputPlayer pad = InputManager.GetInstance().DirectPadStateMaster();

        // Start pushes the menu on top and passes m_Hub to it.
        if (pad.JustPressed(Buttons.Start))
        {
          
          GameStateStackRequest gsr = new GameStateStackRequest();      
          gsr.State = new GameStateMenu(m_Hub);
          gsr.Action = GameStateAction.PUSH;
          GameStateStack.GetInstance().AddCommand(gsr);
        }
        
        

        Vector2 temp = pad.CurState.ThumbSticks.Left;

        m_HudPage.Update(fDeltaTime);

        

        m_World.Update(fDeltaTime);

        // && binds tighter than ||, so this reads as (an exit triggered with a LastExit) or (a
        // transition already running).
        if (m_World.State == GameWorldState.TriggeredExit && m_World.LastExit != null || m_Triggred)
        {
          if (m_Triggred)
          {
            m_TriggerTimer.Update(fDeltaTime);
            if (m_TriggerTimer.IsFinished())
            {     

              // Blocks, idling the thread manager, until the background build finishes. It then
              // shuts down the old world and swaps in the new world and room.
              if (m_RoomInitComm != null)
              {
                while (!m_RoomInitComm.IsFinished())
                {
                  ThreadManager.Idle();
                }

                m_World.Shutdown();

                m_Room      = m_RoomInitComm.World.Room;
                m_World     = m_RoomInitComm.World;
                m_RoomInitComm = null;

                m_ParticleSim.First = true;

                if (m_Room.DeadEnd)
                {
                  
                  // Dead-end rooms always queue part "deadend1" after 1 s.
                  int id = 1;
                  m_PoemPart = GameMain.Inst.Poem.FindPart("deadend" + id.ToString());
                  m_PoemStart = new Timer(1.0f);
                }

              }
              else
              {
                // No world was built (an End exit or no matching link), so the current world just
                // returns to Normal.
                m_World.State = GameWorldState.Normal; 
              }
              m_Triggred    = false;
              
            }
          }
          else
          {

            bool valid_link = true;
            WaveRoomExit exit = m_World.LastExit;
            
            // A LinkNext exit counts only if the level has a real link from this room at the
            // exit's coordinates; otherwise the world returns to Normal and the player stays.
            if (exit.Type == WaveRoomExitType.LinkNext)
            {
              if (!m_Level.HasRealLinkFrom(m_Room.ID, exit.X, exit.Y))
              {
                valid_link = false;
              }
            }


            if (valid_link)
            {
        

              // Starts the 0.5 s transition; Draw reads this timer's progress for the blur.
              m_Triggred      = true;
              m_TriggerTimer  = new Timer(0.5f);
              m_TriggeredExit = exit;
              if (exit.Type != WaveRoomExitType.End)
              {
                AudioManager.GetInstance().PlayFX("door");
                InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.5f);
                InputManager.GetInstance().RumbleHubMaster().Right.AddRumble(1.0f);

                WaveRoom roomTo       = null;
                WaveRoomExit toExit   = null;

                // Links work both ways, so the exit may match either end. The other end supplies
                // the target room and the exit to arrive at.
                foreach (WaveRoomLink link in m_Level.RoomLinks)
                {
                  if (link.From == m_Room && link.FromExit.IsEqualTo(exit))
                  {
                    roomTo = link.To;
                    toExit = link.ToExit;
                    break;
                  }
                  else if (link.To == m_Room && link.ToExit.IsEqualTo(exit))
                  {
                    roomTo = link.From;
                    toExit = link.FromExit;
                    break;
                  }

                }

                // The next world is built off the main thread while the transition runs, and the
                // restart data already points at the destination.
                if (roomTo != null)
                {
                  GameWorld gw = new GameWorld();
                  gw.SetInit(m_ParticleSim, m_Level, roomTo, m_Graphics.GraphicsDevice, toExit, NoteID, 0);

                  RestartExit   = toExit;
                  RestartRoomID = roomTo.ID;
                  m_RoomInitComm = new ThreadCommandRoomInit(gw);
                  ThreadManager.GetInstance().AddCommand(m_RoomInitComm);
                }


              }
            }
            else
            {
              m_World.State = GameWorldState.Normal;              
            }
            
          }
        }

        m_PoemStart.Update(fDeltaTime);
        // A pending part is handed over once its delay ends and kept as the backup for replays.
        if (m_PoemStart.IsFinished() && m_PoemPart != null)
        {
          m_Delivery.SetPart(m_PoemPart);
          m_PoemPartBackup = m_PoemPart;
          m_PoemPart = null;
        }
        
        if (LockedNoteTriggered)
        {
          LockedNoteTriggered = false;
          PoemPart pp      = GameMain.Inst.Poem.FindPart("locked");
          if (pp != null)
          {
            m_Delivery.SetPart(pp);
          }
        }

        // After 45 s of idling, the last part replays and the idle clock restarts.
        if (m_World.Player.m_IdleTime > 45.0f)
        {
          m_World.Player.m_IdleTime = 0;
          m_Delivery.SetPart(m_PoemPartBackup);
        }

        m_Delivery.Update(fDeltaTime);
        m_StartTimer.Update(fDeltaTime);
        

        base.Update(fDeltaTime);
      }

      /// <summary>
      /// The particle simulation runs only while focused, but the world is still drawn and
      /// composited on every frame.
      /// </summary>
      public override void Draw()
      {
        bool bFocus = GameStateStack.GetInstance().IsTop(this);  
        
        if (bFocus)
        {
          m_World.DrawSim();
          
          if( m_World.Player.m_StepTrigger)
          {
            m_ParticleSim.AddAttractor(m_World.Player.Position, -10.0f);
          }
          m_ParticleSim.Simulate();
        }

        
        
        // The trigger timer's progress scales the player's velocity into the blur direction, with
        // Y negated. At progress 0.5 the blur strength is 0.5 * 2 + 0.01 = 1.01.
        float progress  = m_TriggerTimer.Progress();
        Vector2 dir = m_World.Player.Velocity * progress;        
        dir.Y = -dir.Y;
        float dir_power = (progress * 2.0f) + 0.01f;
        
        Boolean dir_blur  = false;
        float   wave_str = 0.5f;
        if (m_Triggred)
        {
          
          // Only LinkNext transitions get the directional blur, a strong particle attractor and a
          // wave strength rising from 0.5 to 1.5.
          if (m_TriggeredExit.Type == WaveRoomExitType.LinkNext)
          {
            dir_blur = true;
            m_ParticleSim.AddAttractor(m_World.Player.Position, 100.0f);
            wave_str += m_TriggerTimer.Progress();
          }
        }

        RenderTarget2D target = RenderTargetManager.GetInstance().Target(RT.LowRes0);
        RenderTarget2D target1 = RenderTargetManager.GetInstance().Target(RT.LowRes1);

        // LowRes0 receives the scene and particles; LowRes1 receives the bloom pass with larger,
        // stronger particles.
        m_Graphics.GraphicsDevice.SetRenderTarget(0,target);
        m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0, 0);
        m_World.Draw();
        m_ParticleSim.Draw(m_World.Camera.m_ViewProj, 1.5f, wave_str);

        m_Graphics.GraphicsDevice.SetRenderTarget(0,target1);
        m_Graphics.GraphicsDevice.Clear(Color.Black);
        m_World.DrawBloom();
        m_ParticleSim.Draw(m_World.Camera.m_ViewProj, 2.0f, 1.0f);

        

        RenderTarget2D target2 = RenderTargetManager.GetInstance().Target(RT.LowRes2);
        RenderTarget2D target3 = RenderTargetManager.GetInstance().Target(RT.LowRes3);
        RenderTarget2D target4 = RenderTargetManager.GetInstance().Target(RT.LowRes4);  
        m_PostProcess.m_Blend = SpriteBlendMode.None;
        // The bloom image is copied to LowRes2, blurred along the motion during a transition. It
        // is then blurred twice more with LowRes3 as the second target.
        if (dir_blur)
        {         
          m_PostProcess.DirectionBlur(target1, target2, dir_power, 1.0f, dir);
        }
        else
        {
          m_PostProcess.ImageCopy(target1, target2, Color.White);
        }
        m_PostProcess.Blur2(target2, target3, 2.2f, 1.0f);
        m_PostProcess.Blur2(target2, target3, 2.2f, 1.0f);

        m_PostProcess.m_Blend = SpriteBlendMode.None;
        // The scene is copied into LowRes1, and the blurred bloom is then added on top.
        if (dir_blur)
        {
          m_PostProcess.DirectionBlur(target, target1, dir_power, 1.0f, dir);
        }
        else
        {
          m_PostProcess.ImageCopy(target, target1, Color.White);
        }
        
        m_PostProcess.m_Blend = SpriteBlendMode.Additive;
        m_PostProcess.ImageCopy(target2, target1, Color.White);

        // When focus is not full, a copy of the composite is blurred harder the less focus
        // remains. For example, focus 0.25 gives strength 0.75 * 2.2 = 1.65.
        if (m_InFocus < 1.0f)
        {
          m_PostProcess.m_Blend = SpriteBlendMode.None;
          m_PostProcess.ImageCopy(target1, target2, Color.White); 
          m_PostProcess.Blur2(target2, target3, (1.0f - m_InFocus) * 2.2f, 1.0f);
          m_PostProcess.Blur2(target2, target3, (1.0f - m_InFocus) * 2.2f, 1.0f);
        }
        
        m_PostProcess.m_Blend = SpriteBlendMode.None;
        // After the final song starts, the image darkens toward black as m_StartTimer runs once
        // singing stops. The directional-blur path does not apply this tint.
        float new_start = 1.0f;
        if (m_FinalSongStarted)
        {
          new_start = 1.0f - m_StartTimer.Progress();
        }
        
        if (dir_blur)
        {
          m_PostProcess.DirectionBlur(target1, target, dir_power , 1.0f, dir);
        }
        else
        {
          m_PostProcess.ImageCopy(target1, target, new Color(new Vector4(new_start,new_start,new_start,1.0f))); 

        }
        // The blurred copy is laid over the result with alpha 1 - focus.
        if (m_InFocus < 1.0f)
        {
          m_PostProcess.m_Blend = SpriteBlendMode.AlphaBlend;
          m_PostProcess.ImageCopy(target2, target, new Color(new Vector4(1.0f, 1.0f, 1.0f, 1.0f - m_InFocus))); 
        }
        
        float song_progress     = GameMain.Inst.PlayerContext.SongProgress();

        m_PiePanelGray.Enabled  = false;
        
        // By default both follow ValidSongControl. While song progress is below 1, singing shows
        // the coloured pie and the button group; otherwise only the grey pie shows.
        m_SingGroup.Enabled = GameMain.Inst.PlayerContext.ValidSongControl();
        m_PiePanel.Enabled  = GameMain.Inst.PlayerContext.ValidSongControl();
        if (song_progress < 1.0f)
        {
          if (GameMain.Inst.PlayerContext.IsSinging())
          {
            
            m_PiePanel.Enabled      = true;
            m_SingGroup.Enabled     = true;
          }
          else
          {           
            m_SingGroup.Enabled     = false;
            m_PiePanel.Enabled      = false;
            m_PiePanelGray.Enabled  = true; 
          }
          
          	// Turns progress into a direction that starts at (0, -1) and reaches about (1, 0) at
          	// progress 0.25. The factor 2 * 3.14 approximates a full turn.
          	float x         = (float)Math.Sin(song_progress * 2.0f * 3.14f);
          	float y         = (float)Math.Cos(song_progress * 2.0f * 3.14f);
            Vector2 limit_dir = new Vector2(x, -y);
            m_PieEffectDireciton.SetValue(limit_dir);
        }
        else
        {
          m_PieEffectDireciton.SetValue(new Vector2(0.0f, -1.0f));
        }


        // Subtitles show only while a part is being delivered, faded by the delivery's alpha.
        HudText subtitle_panel  = (HudText)m_HudPage.FindItemByName("subtitle");
        subtitle_panel.Enabled  = !m_Delivery.IsFinished();
        m_Delivery.FillFormat(subtitle_panel.GetFormat());
        subtitle_panel.Colour   = new Color(new Vector4(1.0f, 1.0f, 1.0f, m_Delivery.Alpha));
        
        // The HUD is hidden when this state is unfocused and throughout final-song mode.
        if (bFocus && !m_FinalPlaySong)
        {
          m_SpriteBatch.Begin();
          m_HudPage.Draw(m_SpriteBatch, 1.0f);
          m_SpriteBatch.End();
        }
        
        Debug.GetInstance().Draw2D(m_Graphics.GraphicsDevice); 

        base.Draw();
      }

    }
}
