/*
 * Runs one room of a level as a game state. DoInit picks the hub or NextLevel, adds a room taken
 * from a second level document as room 255, builds the world for the start or restart room, and
 * wires up two sets of per-player pie and sing HUD items. Update fades focus while another state
 * is on top, switches between split-screen and shared-pad play, and runs a scripted final song
 * that pings level triggers and then pushes a cutscene. It also builds the next room's world on a
 * worker thread when an exit is used, and feeds poem parts to the subtitle delivery. Draw renders
 * the scene and bloom, once per view when split, composites blur, focus, colour-blind and fade
 * passes, then sets and draws the HUD. Static fields carry level, note, player and restart data
 * from one instance of this state to the next.
 */
using blindgirl.Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using waveroom;
using LorvoTec;

namespace blindgirl.GameStates
{
    class GameStateRoom : GameStateBase
    {
        private SpriteBatch m_SpriteBatch;
        private Effect m_FloatEffect;
        private Effect m_ColourBlind;

        /// <summary>
        /// Screen-space normal of the split line, rebuilt in DrawSplitLine and passed to the
        /// colour-blind shader as its clip plane.
        /// </summary>
        private Vector2 m_SplitVectorNorm;

        private PostProcess m_PostProcess;
        private LineDraw2D m_LineDraw;

        private LorvoTec.Hud.HudPage m_HudPage;

        /// <summary>
        /// Name of the poem part DoInit queues. It is reset to "empty" once read, so a given value
        /// is shown for only one room state.
        /// </summary>
        public static string NextHubPoem = "first";
        private string m_DebugLevelString;
        private string m_DebugRoomString;

        private static bool m_DebugForceSplitscreen = true;

        /// <summary>
        /// Null selects the hub level in DoInit; any other value is loaded as the level path. It is
        /// read but not cleared here.
        /// </summary>
        public static string NextLevel = null;
        public static int NoteID = 0;
        public static int AchievedNoteID = 0;
        /// <summary>
        /// Consumed by DoInit, which clears it and turns on the final-song sequence for the new
        /// instance.
        /// </summary>
        public static bool StageComplete = false;
        /// <summary>
        /// When set, DoInit starts in RestartRoomID at RestartExit instead of the level's start
        /// point, and increments RestartCount.
        /// </summary>
        public static bool RestartRoom = false;

        /// <summary>
        /// m_PoemPart is a part waiting for m_PoemStart to finish. m_PoemPartBackup is the last
        /// part handed to m_Delivery, replayed after long idling or when this state returns to the
        /// top.
        /// </summary>
        private PoemDelivery m_Delivery;
        private PoemPart m_PoemPart;
        private PoemPart m_PoemPartBackup;
        private Timer m_PoemStart;
        private bool m_Hub;

        /// <summary>
        /// Polled and cleared in Update, which then plays the "locked" poem part at once, without
        /// the start delay.
        /// </summary>
        public static bool LockedNoteTriggered = false;

        private GameWorldBG2 m_World;
        private WaveLevel m_Level;
        private WaveRoom m_Room;

        /// <summary>
        /// Static so a new room state starts with whichever player was last chosen with the Y
        /// button. The hub override in DoInit changes only the instance field.
        /// </summary>
        private static int m_LastActivePlayer = 1;


        /// <summary>
        /// Drives the alpha of the "player2" HUD text while more than one input is connected. It is
        /// rebuilt whenever that count drops, so the fade starts over next time.
        /// </summary>
        TimerASR m_Player2Timer;

        /// <summary>
        /// Non-null from the moment a next-room world is queued on the worker thread until Update
        /// swaps that world in.
        /// </summary>
        private ThreadCommandRoomInit m_RoomInitComm;

        private Texture2D m_SingTexture;
        /// <summary>
        /// One entry per player index. Draw sets each LimitDir parameter from that player's song
        /// progress to cut the pie.
        /// </summary>
        private Effect[] m_PieEffect;
        private EffectParameter[] m_PieEffectDireciton;

        private LorvoTec.Hud.HudPanel[] m_PiePanel;
        private LorvoTec.Hud.HudPanel[] m_PiePanelGray;
        private LorvoTec.Hud.HudItem[] m_PieFace;

        private LorvoTec.Hud.HudText m_Player2Item;

        private LorvoTec.Hud.HudGroupUtil[] m_SingGroup;
        private LorvoTec.Hud.HudGroupUtil[] m_PieGroup;

        /// <summary>
        /// Original and target centres, plus target alpha, for the pie groups. UpdateHudGroups
        /// eases the groups toward these targets.
        /// </summary>
        private Vector2[] m_PieCentreOrg;
        private Vector2[] m_PieCentreTarget;
        private float[] m_PieAlphaTarget;

        /// <summary>
        /// Built and then advanced by its full second so it starts out finished. During the final
        /// song it is restarted every frame while player 1 sings, so it finishes one second after
        /// singing stops. Its Progress drives the end fade in Draw.
        /// </summary>
        private Timer m_StartTimer;

        /// <summary>
        /// The trigger timer paces room transitions: 0.5 s per transition, and its Progress scales
        /// the motion blur in Draw. m_TriggeredExit is the exit being used, and m_Triggred marks
        /// the second, waiting phase.
        /// </summary>
        private Timer m_TriggerTimer;
        private WaveRoomExit m_TriggeredExit;
        private bool m_Triggred;

        private float m_TimeAcc;
        /// <summary>
        /// Focus amount, kept in 0..1 while on top. It rises while this state is on top and falls
        /// while it is not. Below 1, Draw blends in a blurred copy of the scene.
        /// </summary>
        private float m_InFocus;

        /// <summary>
        /// Final-song state. m_FinalPlaySong is set from StageComplete; m_FinalSongStarted becomes
        /// true once both songs are started. m_FinalPlayLastPing is the last note ID whose trigger
        /// was pinged, and -1 means none.
        /// </summary>
        private bool m_FinalPlaySong;
        private bool m_FinalSongStarted;
        private Timer m_FinalPlayTimer;
        private int m_FinalPlayLastPing;

        /// <summary>
        /// Room and entrance that RestartRoom returns to. They are updated on load and again each
        /// time a transition picks a new room.
        /// </summary>
        public static int RestartRoomID = 0;
        public static int RestartCount = 0;
        public static WaveRoomExit RestartExit;

        /// <summary>
        /// Recomputed every Update from the number of active inputs.
        /// </summary>
        private Boolean m_SplitScreen = false;
        private int m_CurrentActivePlayer = 0;

        /// <summary>
        /// Sets up everything Update and Draw read before DoInit has loaded content, including the
        /// per-player arrays, which are all sized for exactly two players.
        /// </summary>
        public GameStateRoom()
            : base()
        {
            m_DebugRoomString = "";
            m_DebugLevelString = "";

            m_TimeAcc = 0.0f;
            m_InFocus = 1.0f;

            m_Triggred = false;
            m_TriggerTimer = new Timer(0.1f);

            m_SplitVectorNorm = new Vector2(1.0f, 0.0f);

            m_Hub = false;

            m_FinalPlaySong = false;
            m_FinalSongStarted = false;

            m_StartTimer = new Timer(1.0f);
            m_StartTimer.Update(1.0f);

            m_Delivery = new PoemDelivery();
            m_FinalPlayLastPing = -1;

            m_CurrentActivePlayer = m_LastActivePlayer;
            m_Player2Timer = new TimerASR(0.1f, 6.0f, 1.0f);

            m_PieEffect = new Effect[2];
            m_PieEffectDireciton = new EffectParameter[2];

            m_PiePanel = new LorvoTec.Hud.HudPanel[2];
            m_PieFace = new LorvoTec.Hud.HudItem[2];
            m_PiePanelGray = new LorvoTec.Hud.HudPanel[2];

            m_SingGroup = new LorvoTec.Hud.HudGroupUtil[2];
            m_PieGroup = new LorvoTec.Hud.HudGroupUtil[2];

            m_PieCentreOrg = new Vector2[2];
            m_PieCentreTarget = new Vector2[2];
            m_PieAlphaTarget = new float[2];

            m_LineDraw = new LineDraw2D(512);
        }

        /// <summary>
        /// Releases the HUD page, the current world (which can be one swapped in by a transition)
        /// and the sprite batch, before the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            m_HudPage.Shutdown();
            m_World.Shutdown();
            m_SpriteBatch.Dispose();
            base.Shutdown();
        }

        protected override void DoInit()
        {
            
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            m_FloatEffect = ShaderManager.GetInstance().Shader("Shaders/WaveDisplay");
            m_ColourBlind = ShaderManager.GetInstance().Shader("Shaders/ColourBlindClip");

            m_LineDraw.Init(m_Graphics.GraphicsDevice);

            m_PostProcess = new PostProcess();
            m_PostProcess.Initialise(m_Content, m_Graphics, Camera.FullViewPort);
            m_PostProcess.InitColourBlind();

            // The flag is consumed here, so only this instance plays the final song.
            if (StageComplete)
            {
                m_FinalPlaySong = true;
                StageComplete = false;

            }

            // Load in the level and world description

            string levelstring = "Data/Levels/hub";

            // Without a NextLevel this is the hub, so the note ID and the restart count are reset.
            if (NextLevel != null)
            {
                levelstring = NextLevel;
                
            }
            else
            {
                NoteID = 0;
                m_Hub = true;
                RestartCount = 0;
            }

            m_DebugLevelString = levelstring;

            PropertyDoc doc;
            // The doom level is loaded first only to take its first room. Renumbering that room to
            // 255 lets DoomRoom exits in Update find it with GetRoomByID(255).
            PropertyDoc doc2 = PropertyDocCache.GetInstance().PropertyDoc("Data/Levels/doom");
            m_Level = new WaveLevel();
            m_Level.Load(doc2.GetRoot());

            WaveRoom doomRoom = m_Level.Rooms[0];

            doomRoom.SetID(255);


            doc = PropertyDocCache.GetInstance().PropertyDoc(levelstring);

            m_World = new GameWorldBG2();
            // m_Level is replaced by the real level. The doom room is appended before
            // GenerateProceduralEntityDefs, so it is part of the level when definitions are
            // generated.
            m_Level = new WaveLevel();
            m_Level.Load(doc.GetRoot());

           

            m_Level.Rooms.Add(doomRoom);

            m_Level.GenerateProceduralEntityDefs();

            WaveRoomExit entrance = new WaveRoomExit();

            // GetStartPoint supplies the default room and entrance; a pending restart overrides
            // both just below.
            m_Room = m_Level.GetStartPoint(out entrance);

            if (RestartRoom)
            {
                m_Room = m_Level.GetRoomByID(RestartRoomID);
                entrance = RestartExit;
                RestartCount++;
            }

           // The restart request is cleared and the chosen room and entrance are recorded, so a
           // later restart returns to where this load began.
           EntityPlayerBG.Immune = false;
            RestartRoom = false;
            RestartExit = entrance;
            RestartRoomID = m_Room.ID;

            m_DebugRoomString = "room: " + m_Room.ID;

            // AchievedNoteID goes only to this first world and is then zeroed. Worlds built for
            // later room transitions receive 0.
            m_World.SetInit(m_Level, m_Room, m_Graphics.GraphicsDevice, entrance, NoteID, AchievedNoteID);
            m_World.Init();

            AchievedNoteID = 0;

            // In the hub, player 0 is placed relative to player 1: 12 units along +Y, or 14 units
            // along -Y once the next note is above 11. For example, note 12 gives (0,-14). Player
            // 1 is made active.
            if (m_Hub)
            {
                int note = GameMain.Inst.SaveData.NextNote();

                Vector2 noteRelPos = new Vector2(0.0f, 12.0f);

                if (note > 11)
                {
                    noteRelPos = new Vector2(0.0f, -14.0f);
                }

                m_World.GetPlayer(0).Position = m_World.GetPlayer(1).Position + noteRelPos;


                m_CurrentActivePlayer = 1;

            }

            // Load in the Hud
            PropertyDoc hudDoc = PropertyDocCache.GetInstance().PropertyDoc("Data\\HudPages\\GameHudLayout");
            m_HudPage = LorvoTec.Hud.HudPage.LoadFromDoc(hudDoc);

            // HUD items are fetched by name, in pairs for player indices 0 and 1. The casts throw
            // if a named item is not a panel.
            m_PiePanel[0] = (LorvoTec.Hud.HudPanel)m_HudPage.FindItemByName("PieItemA");
            m_PieFace[0] = m_HudPage.FindItemByName("FaceGirl");
            m_PiePanelGray[0] = (LorvoTec.Hud.HudPanel)m_HudPage.FindItemByName("PieItemA_grey");
            m_SingGroup[0] = new LorvoTec.Hud.HudGroupUtil(m_HudPage, "SingButton", "");
            m_PieGroup[0] = new LorvoTec.Hud.HudGroupUtil(m_HudPage, "PieGroup", "");
            m_PieCentreOrg[0] = m_PieGroup[0].Centre;

            m_PiePanel[1] = (LorvoTec.Hud.HudPanel)m_HudPage.FindItemByName("PieItemA1");
            m_PieFace[1] = m_HudPage.FindItemByName("FaceBoy");
            m_PiePanelGray[1] = (LorvoTec.Hud.HudPanel)m_HudPage.FindItemByName("PieItemA1_grey");
            m_SingGroup[1] = new LorvoTec.Hud.HudGroupUtil(m_HudPage, "SingButton1", "");
            m_PieGroup[1] = new LorvoTec.Hud.HudGroupUtil(m_HudPage, "PieGroup1", "");
            m_PieCentreOrg[1] = m_PieGroup[1].Centre;

            m_Player2Item = (LorvoTec.Hud.HudText)m_HudPage.FindItemByName("player2");

            // Each index keeps its own Effect and LimitDir reference, so Draw can set the pie
            // direction separately for each player.
            m_PieEffect[0] = ShaderManager.GetInstance().Shader("Shaders\\GraySpritePie");
            m_PieEffectDireciton[0] = m_PieEffect[0].Parameters["LimitDir"];

            m_PieEffect[1] = ShaderManager.GetInstance().Shader("Shaders\\GraySpritePie");
            m_PieEffectDireciton[1] = m_PieEffect[1].Parameters["LimitDir"];

            m_PiePanel[0].SetShader(m_PieEffect[0]);
            m_PiePanelGray[0].SetShader(m_PieEffect[0]);

            m_PiePanel[1].SetShader(m_PieEffect[1]);
            m_PiePanelGray[1].SetShader(m_PieEffect[1]);

            // The sing texture is chosen for the current player, then all pies are hidden. Draw
            // re-enables them every frame from song state.
            SetUpHudForPlayer(m_CurrentActivePlayer);

            m_PiePanel[0].Enabled = false;
            m_PiePanelGray[0].Enabled = false;

            m_PiePanel[1].Enabled = false;
            m_PiePanelGray[1].Enabled = false;


            m_PoemPart = null;
            // The queued poem starts after 2.5 s. A nonzero NoteID replaces the hub poem; for
            // example, NoteID 3 gives "level3intro".
            m_PoemStart = new Timer(2.5f);

            string poemName = NextHubPoem;

            NextHubPoem = "empty";

            if (NoteID > 0)
            {
                poemName = "level" + NoteID + "intro";
            }


            m_PoemPart = GameMain.Inst.Poem.FindPart(poemName);

            m_HudPage.SetInputIndex(InputManager.GetInstance().MasterIndex());

            // During the final song, pinging is inhibited and both players are deactivated. Songs
            // start after 5 s.
            if(m_FinalPlaySong)
            {
                m_World.m_InhibitPing = true;
                m_World.GetPlayer(0).SetActive(false);
                m_World.GetPlayer(1).SetActive(false);
                m_FinalPlayTimer = new Timer(5.0f);
            }

            if (!m_SplitScreen)
            {
                m_World.SetActivePlayer(m_CurrentActivePlayer);
            }

        }


        /// <summary>
        /// Turns the player's last count tag into a two-digit texture suffix, so 7 gives
        /// "sing_timer07" and 12 stays "sing_timer12". If the texture is not found, the panel keeps
        /// its current texture.
        /// </summary>
        private void SetUpHudForPlayer(int Index)
        {
            int lastCountOnTag = GameMain.Inst.PlayerContext.GetSongContext(Index).GetCountTag();

            string texName = lastCountOnTag.ToString();

            if (texName.Length == 1)
            {
                texName = "0" + texName;
            }

            m_SingTexture = TextureManager.GetInstance().Texture("Textures\\sing_timer\\sing_timer" + texName);

            if (m_SingTexture != null)
            {
                m_PiePanel[Index].SetTexture(m_SingTexture);
            }
        }

        public override void Update(float fDeltaTime)
        {
            // While another state is on top, only the focus fade runs. When the delivery has
            // finished, the backup part is re-queued with a 0.5 s delay, so it plays again once
            // this state is back on top.
            bool top = GameStateStack.GetInstance().IsTop(this);

            if (!top)
            {
                m_InFocus -= fDeltaTime;

                if(m_Delivery.IsFinished())
                {
                    m_PoemStart = new Timer(0.5f);
                    m_PoemPart = m_PoemPartBackup;
                }
           
                return;
            }

            // The clamp after the input checks brings a value driven below 0 while off the top
            // back to 0 on the first frame back.
            m_InFocus += fDeltaTime;

            GameMain.Inst.SaveData.AddPlayTime(fDeltaTime);

            // The player-2 prompt shows only while a second input is connected. Rebuilding the
            // timer otherwise restarts its fade the next time a pad connects.
            if (InputManager.GetInstance().InputConnectedCount() > 1)
            {
                m_Player2Item.Enabled = true;
                m_Player2Timer.Update(fDeltaTime);
            }
            else
            {
                m_Player2Item.Enabled = false;
                m_Player2Timer = new TimerASR(0.1f, 6.0f, 2.0f);
            }

            Color player2Colour = m_Player2Item.Colour;
            // Scales the timer value to a byte alpha; a value of 0.5 gives 127.
            player2Colour.A = (byte)(255.0f * m_Player2Timer.Value());
            m_Player2Item.Colour = player2Colour;

            // With two active inputs, player 0 reads pad 1 and player 1 reads pad 0. Each sing
            // group follows the remapped index of its own pad, and the join prompt is hidden.
            if (InputManager.GetInstance().ActiveCount() > 1)
            {
                m_SplitScreen = true;

                ((EntityPlayerBG)m_World.GetPlayer(0)).SetPadIndex(1);
                ((EntityPlayerBG)m_World.GetPlayer(0)).SetInputActive(true);
                m_SingGroup[0].SetInputIndex(InputManager.GetInstance().GetRemapFor(1));

                ((EntityPlayerBG)m_World.GetPlayer(1)).SetPadIndex(0);
                ((EntityPlayerBG)m_World.GetPlayer(1)).SetInputActive(true);
                m_SingGroup[1].SetInputIndex(InputManager.GetInstance().GetRemapFor(0));

                m_Player2Item.Enabled = false;

            }
            else
            {
                // With one active input, both players share pad 0. Setting the other player active
                // and then the current one leaves the current player active every frame.
                m_SplitScreen = false;

                ((EntityPlayerBG)m_World.GetPlayer(0)).SetPadIndex(0);
                ((EntityPlayerBG)m_World.GetPlayer(1)).SetPadIndex(0);

                m_World.SetActivePlayer(1 - m_CurrentActivePlayer);
                m_World.SetActivePlayer(m_CurrentActivePlayer);

                m_SingGroup[1].SetInputIndex(InputManager.GetInstance().GetRemapFor(0));
                m_SingGroup[0].SetInputIndex(InputManager.GetInstance().GetRemapFor(0));

            }

            m_InFocus = MathHelper.Clamp(m_InFocus, 0.0f, 1.0f);

            // Once the 5 s wait ends, both songs start. If player 1's song has complete status 1,
            // player 0 stops at player 1's count tag. The 10000 s timer that follows keeps this
            // start block from running again.
            if (m_FinalPlaySong)
            {
                m_FinalPlayTimer.Update(fDeltaTime);

                if (m_FinalPlayTimer.IsFinished() == true)
                {

                    GameMain.Inst.PlayerContext.GetSongContext(0).StartSong();
                    GameMain.Inst.PlayerContext.GetSongContext(1).StartSong();

                    if (GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus() == 1)
                    {
                        GameMain.Inst.PlayerContext.GetSongContext(0).SetStopNote(GameMain.Inst.PlayerContext.GetSongContext(1).GetCountTag());
                    }

                    m_FinalSongStarted = true;
                    m_FinalPlayTimer = new Timer(10000.0f);
                }

                // Both songs are advanced every frame of the sequence, with zero stick and trigger
                // input.
                GameMain.Inst.PlayerContext.GetSongContext(0).Update(fDeltaTime, new Vector2(0, 0), new Vector4(0, 0, 0, 0));
                GameMain.Inst.PlayerContext.GetSongContext(1).Update(fDeltaTime, new Vector2(0, 0), new Vector4(0, 0, 0, 0));


                // While player 1 sings, each new note ID pings its matching level trigger once.
                // Reaching note SaveData.MaxNotes with a complete status above 2 also starts the
                // "bgstart" music.
                if (GameMain.Inst.PlayerContext.GetSongContext(1).IsSinging())
                {
                    m_StartTimer = new Timer(1.0f);

                    int noteID = GameMain.Inst.PlayerContext.GetSongContext(1).GetCurrentNoteID();

                    if (m_FinalPlayLastPing != noteID)
                    {
                        m_FinalPlayLastPing = noteID;

                        EntityLevelTrigger trigger = m_World.GetLevelTrigger(noteID);

                        if (trigger != null)
                        {
                            trigger.Ping();

                            if (noteID == SaveData.MaxNotes)
                            {
                                if (GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus() > 2)
                                {
                                    AudioManager.GetInstance().StartMusic("bgstart");
                                }
                            }
                        }
                    }

                }
                else
                {
                    // After the song has started and singing has stopped, the cutscene push waits
                    // for m_StartTimer to finish, which is one second after the last sung frame.
                    if (m_FinalSongStarted)
                    {
                        if (m_StartTimer.IsFinished())
                        {
                            GameStateStackRequest request = new GameStateStackRequest();
                            request.State = new GameStateCutScene(true);
                            request.Action = GameStateAction.Push;

                            GameStateStack.GetInstance().AddCommand(request);
                        }
                    }
                }


            }


            InputPlayer masterControl = InputManager.GetInstance().DirectPadStateMaster();

            // enable for player switch
            if (!m_SplitScreen && masterControl.JustPressed(Buttons.Y))
            {
                m_CurrentActivePlayer = 1 - m_CurrentActivePlayer;

                m_LastActivePlayer = m_CurrentActivePlayer;

                m_World.SetActivePlayer(m_CurrentActivePlayer);

                AudioManager.GetInstance().PlayFX("PlayerSwitch");

                SetUpHudForPlayer(m_CurrentActivePlayer);
            }

            if (masterControl.JustPressed(Buttons.Start))
            {
                GameStateStackRequest request2 = new GameStateStackRequest();
                // The menu receives the hub flag of this room state.
                request2.State = new GameStateMenu(m_Hub);
                request2.Action = GameStateAction.Push;

                GameStateStack.GetInstance().AddCommand(request2);
            }

            Vector2 leftStick = masterControl.CurState.ThumbSticks.Left;

            // The HUD is updated before the world. The world update may report a triggered exit,
            // which is handled in the same frame.
            m_HudPage.Update(fDeltaTime);

            m_World.Update(fDeltaTime);

            // Room transitions take two phases. The first frame that sees a triggered exit starts
            // the timer and any background world build; later frames wait in the m_Triggred branch
            // until both the timer and the build are done.
            if ((m_World.State == GameWorldState.TriggeredExit && m_World.LastExit != null) || m_Triggred == true)
            {
                if (m_Triggred)
                {
                    m_TriggerTimer.Update(fDeltaTime);

                    // the new room is made on a worker thread whose GPU work waits for frames, so wait frame by frame
                    if (m_TriggerTimer.IsFinished() && (m_RoomInitComm == null || m_RoomInitComm.IsFinished()))
                    {
                        // The old world is shut down only after the new one is fully built. The
                        // new world's room then becomes the current room, and player immunity from
                        // the transition is lifted.
                        if (m_RoomInitComm != null)
                        {
                            m_World.Shutdown();

                            m_Room = m_RoomInitComm.World.Room;
                            m_World = (GameWorldBG2)m_RoomInitComm.World;
                            EntityPlayerBG.Immune = false;
                            m_RoomInitComm = null;

                            if (!m_SplitScreen)
                            {
                                m_World.SetActivePlayer(m_CurrentActivePlayer);
                            }

                            if (m_Room.DeadEnd)
                            {
                                // Dead-end rooms queue the "deadend1" poem part after a 1 s delay.
                                int deadEndNo = 1;

                                m_PoemPart = GameMain.Inst.Poem.FindPart("deadend" + deadEndNo);
                                m_PoemStart = new Timer(1.0f);
                            }
                        }
                        else
                        {
                            // No world was queued, which covers End exits and exits with no
                            // matching link. The world simply returns to normal play.
                            m_World.State = GameWorldState.Normal;
                        }
                        m_Triggred = false;
                    }
                }
                else
                {
                    bool doTransition = true;

                    WaveRoomExit exit = m_World.LastExit;
                    // A Link exit with no real link from this room at these exit coordinates is
                    // ignored, and the world returns to normal state.
                    if(exit.Type == WaveRoomExitType.Link)
                    {
                        if (!m_Level.HasRealLinkFrom(m_Room.ID, exit.X, exit.Y))
                        {
                            doTransition = false;
                        }
                    }

                    if (doTransition)
                    {

                        m_Triggred = true;


                        m_TriggerTimer = new Timer(0.5f);
                        m_TriggeredExit = exit;

                        // End exits only run the timer. Every other exit type plays the door
                        // sound, makes the player immune, rumbles the pads and looks for a
                        // destination room.
                        if (exit.Type != WaveRoomExitType.End)
                        {
                            AudioManager.GetInstance().PlayFX("door");
                            EntityPlayerBG.Immune = true;

                            InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.5f);
                            InputManager.GetInstance().RumbleHubMaster().Right.AddRumble(1.0f);

                            if (m_SplitScreen)
                            {
                                InputManager.GetInstance().RumbleHub(1).Left.AddRumble(0.5f);
                                InputManager.GetInstance().RumbleHub(1).Right.AddRumble(1.0f);

                            }

                            WaveRoom newRoom = null;
                            WaveRoomExit entrance = null;

                            // DoomRoom exits go to the room renumbered 255 in DoInit and enter
                            // through its first exit.
                            if (exit.Type == WaveRoomExitType.DoomRoom)
                            {
                                newRoom = m_Level.GetRoomByID(255);
                                entrance = newRoom.Exits[0];
                            }
                            else
                            {

                                // Links can be walked in either direction, so the exit is matched
                                // against both ends. The first match wins.
                                foreach (WaveRoomLink link in m_Level.RoomLinks)
                                {
                                    if (link.From == m_Room && link.FromExit.IsEqualTo(exit))
                                    {
                                        newRoom = link.To;
                                        entrance = link.ToExit;
                                        break;
                                    }
                                    if (link.To == m_Room && link.ToExit.IsEqualTo(exit))
                                    {
                                        newRoom = link.From;
                                        entrance = link.FromExit;
                                        break;
                                    }
                                }
                            }

                            if (newRoom != null)
                            {
                                GameWorldBG2 newWorld = new GameWorldBG2();

                                newWorld.SetInit(m_Level, newRoom, m_Graphics.GraphicsDevice, entrance, NoteID, 0);

                                // Restart data points at the new room as soon as it is chosen,
                                // before the world swap happens.
                                RestartExit = entrance;
                                RestartRoomID = newRoom.ID;
                                m_DebugRoomString = "room: " + newRoom.ID.ToString();

                                // The new world is initialised on the worker thread. The waiting
                                // phase above polls this command until it reports finished.
                                m_RoomInitComm = new ThreadCommandRoomInit(newWorld);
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
            // Each pending part is handed to the delivery once, kept as the backup for replays,
            // then cleared.
            if(m_PoemStart.IsFinished() && m_PoemPart != null)
            {
                m_Delivery.SetPart(m_PoemPart);
                m_PoemPartBackup = m_PoemPart;
                m_PoemPart = null;
            }

            if (LockedNoteTriggered)
            {
                LockedNoteTriggered = false;

                PoemPart part = GameMain.Inst.Poem.FindPart("locked");

                if (part != null)
                {
                    m_Delivery.SetPart(part);
                    m_PoemPartBackup = part;
                }
            }

            // After more than 45 s of idling, the idle time resets and the last part is delivered
            // again.
            if (m_World.Player.m_IdleTime > 45.0f)
            {
                m_World.Player.m_IdleTime = 0.0f;
                m_Delivery.SetPart(m_PoemPartBackup);
            }

            m_Delivery.Update(fDeltaTime);
            m_StartTimer.Update(fDeltaTime);

            base.Update(fDeltaTime);
        }

        /// <summary>
        /// In single-player, both pie groups aim at player 1's original centre. The active group
        /// sits there at full alpha; the other is offset by (-16,-16) at alpha 0.4, and the active
        /// one gets 20 more z-order if it was below. Each call moves 5 × delta of the remaining
        /// distance, so a delta of 0.02 closes 10 % of the gap. Split screen snaps both groups back
        /// to their original centres.
        /// </summary>
        private void UpdateHudGroups(float fDeltaTime)
        {
            Vector2 screenTopRight = m_PieCentreOrg[1];

            if (!m_SplitScreen)
            {
                if (m_CurrentActivePlayer == 0)
                {
                    m_PieCentreTarget[0] = screenTopRight;
                    m_PieAlphaTarget[0] = 1.0f;

                    m_PieCentreTarget[1] = screenTopRight;
                    m_PieCentreTarget[1] -= new Vector2(16.0f, 16.0f);
                    m_PieAlphaTarget[1] = 0.4f;

                    if (m_PiePanel[0].Zorder < m_PiePanel[1].Zorder)
                    {
                        m_PieGroup[0].AddZOrder(20.0f);
                        m_SingGroup[0].AddZOrder(20.0f);
                        m_HudPage.ResortItems();
                    }
                }
                else
                {
                    m_PieCentreTarget[1] = screenTopRight;
                    m_PieAlphaTarget[1] = 1.0f;

                    m_PieCentreTarget[0] = screenTopRight;
                    m_PieCentreTarget[0] -= new Vector2(16.0f, 16.0f);
                    m_PieAlphaTarget[0] = 0.4f;

                    if (m_PiePanel[1].Zorder < m_PiePanel[0].Zorder)
                    {
                        m_PieGroup[1].AddZOrder(20.0f);
                        m_SingGroup[1].AddZOrder(20.0f);
                        m_HudPage.ResortItems();
                    }
                }

                for (int i = 0; i < 2; i++)
                {
                    Vector2 centre = m_PieGroup[i].Centre;
                    Vector2 diff = m_PieCentreTarget[i] - centre;

                    centre = centre + (diff * fDeltaTime * 5.0f);

                    m_PieGroup[i].Centre = centre;
                    m_SingGroup[i].Centre = centre;

                    m_PieGroup[i].Alpha = m_PieAlphaTarget[i];
                    m_SingGroup[i].Alpha = m_PieAlphaTarget[i];
                }
            }
            else
            {
                m_PieGroup[0].Centre = m_PieCentreOrg[0];
                m_SingGroup[0].Centre = m_PieCentreOrg[0];

                m_PieGroup[1].Centre = m_PieCentreOrg[1];
                m_SingGroup[1].Centre = m_PieCentreOrg[1];
            }
        }

        /// <summary>
        /// Queues a fading grey line through the screen centre along the world's split vector. The
        /// normal is taken from Left2D, its X is stretched by 1280/720 for the aspect ratio, and it
        /// is normalised and flipped for player 0 before use as the colour-blind clip plane.
        /// </summary>
        public void DrawSplitLine()
        {
            Vector2 centre = new Vector2(640.0f, 360.0f);

            Vector2 dir = m_World.m_SplitVector;

            float widthFix = 1280.0f / 720.0f;

            m_SplitVectorNorm = MatrixHelp.Left2D(dir);
            m_SplitVectorNorm.X *= widthFix;
            m_SplitVectorNorm.Normalize();

            if (m_CurrentActivePlayer == 0)
            {
                m_SplitVectorNorm = -m_SplitVectorNorm;
            }

            dir *= 600.0f;

            float alpha = m_World.m_SplitAlpha;

            float t = 0.0f;
            float inc = 0.1f;

            // Each 0.1 step adds one segment on each side of the centre. The grey falls linearly
            // with distance, so the first segment runs from alpha to 0.9 × alpha.
            for (float s = inc; s < 1.0f; s += inc)
            {
                float grey0 = (1.0f - t) * alpha;
                float grey1 = (1.0f - s) * alpha;

                Color c0 = new Color(new Vector4(grey0, grey0, grey0, 1.0f));
                Color c1 = new Color(new Vector4(grey1, grey1, grey1, 1.0f));
               
                m_LineDraw.AddLine2D(centre + (dir * t), centre + (dir * s), c0, c1);
                m_LineDraw.AddLine2D(centre - (dir * t), centre - (dir * s), c0, c1);

                t += inc;
            }
        }

        public override void Draw()
        {
            bool top = GameStateStack.GetInstance().IsTop(this);

            if (top)
            {
                // The world simulation only runs while this state is on top, but the frame is
                // still drawn underneath other states.
                m_World.DrawSim();
            }

            bool tracking = (!m_Hub);

            float progress = m_TriggerTimer.Progress();

            // Directional blur follows the player's velocity scaled by transition progress. Y is
            // negated for screen space, and the blur length grows from 0.01 to 2.01 as progress
            // goes from 0 to 1.
            Vector2 vel = m_World.Player.Velocity * progress;

            vel.Y = -vel.Y;

            float directionBlurLenth = (progress * 2.0f) + 0.01f;

            bool doBlur = false;

            float blurStrength = 0.5f;

            // Motion blur applies only during a transition through a Link exit.
            if (m_Triggred && (m_TriggeredExit.Type == WaveRoomExitType.Link))
            {
                doBlur = true;
                blurStrength += m_TriggerTimer.Progress();
            }

            RenderTarget2D target0 = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
            RenderTarget2D target1 = RenderTargetManager.GetInstance().Target(RT.RenderBufferCopy);

            m_Graphics.GraphicsDevice.SetRenderTarget(target0);
            m_Graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);

            int active = m_CurrentActivePlayer;
            int inactive = 1 - m_CurrentActivePlayer;

            // CalculateCamera reports whether the two players need separate views. In that case
            // the first view, centred on the active player, is committed, the camera is
            // recalculated for the other player, and the split line is queued.
            bool doSplitscreen = m_World.CalculateCamera(m_World.GetPlayer(active).Position, m_World.GetPlayer(inactive).Position, tracking);

            int slot = 0;

            m_World.Draw(slot, false);

            if (doSplitscreen)
            {
                m_World.DrawCommit(slot);
                m_World.CalculateCamera(m_World.GetPlayer(inactive).Position, m_World.GetPlayer(active).Position, tracking);

                DrawSplitLine();
            }

            m_World.DrawCommit(slot);
            m_World.DrawReset(slot);

            // The split line is drawn into the main scene target only; the queue is reset after
            // the bloom pass so it stays out of the bloom.
            m_LineDraw.Draw(m_Graphics.GraphicsDevice);

            m_Graphics.GraphicsDevice.SetRenderTarget(target1);

            m_Graphics.GraphicsDevice.Clear(Color.Black);

            m_World.CalculateCamera(m_World.GetPlayer(active).Position, m_World.GetPlayer(inactive).Position, tracking);

            slot = 0;
            m_World.DrawBloom(slot, false);

            if (doSplitscreen)
            {
                m_World.DrawBloomCommit(slot);
                m_World.CalculateCamera(m_World.GetPlayer(inactive).Position, m_World.GetPlayer(active).Position, tracking);
            }

            m_World.DrawBloomCommit(slot);
            m_World.DrawBloomReset(slot);

            m_LineDraw.Reset();

            RenderTarget2D target2 = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer1);
            RenderTarget2D target3 = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer2);

            RenderTarget2D targetOut = RenderTargetManager.GetInstance().Target(RT.HalfResBuffer3);

            m_PostProcess.m_Blend = BlendState.Opaque;

            if (doBlur)
            {
               
                // The bloom pass is copied or motion-blurred into half-resolution target2, then
                // blurred twice using target3 as scratch.
                m_PostProcess.DirectionBlur(target1, target2, directionBlurLenth, 1.0f, vel);
            }
            else
            {
                m_PostProcess.ImageCopy(target1, target2, Color.White);
            }


            m_PostProcess.Blur2(target2, target3, 2.2f, 1.0f);
            m_PostProcess.Blur2(target2, target3, 2.2f, 1.0f);

            m_PostProcess.m_Blend = BlendState.Opaque;

            // Two off screen targets now "target1 and target2

            if (doBlur)
            {
                // The scene moves to target1, and bloom is added on top, giving the composited
                // frame in target1.
                m_PostProcess.DirectionBlur(target0, target1, directionBlurLenth, 1.0f, vel);
            }
            else
            {
                m_PostProcess.ImageCopy(target0, target1, Color.White);
            }

            m_PostProcess.m_Blend = BlendState.Additive;

             m_PostProcess.ImageCopy(target2, target1, Color.White);


              // While out of focus, a blurred copy is made in target2 with strength proportional
              // to the missing focus; for example, focus 0.5 gives 1.1.
              if (m_InFocus < 1.0f)
              {
                  m_PostProcess.m_Blend = BlendState.Opaque;
                  m_PostProcess.ImageCopy(target1, target2, Color.White);
                  m_PostProcess.Blur2(target2, target3, (1.0f - m_InFocus) * 2.2f, 1.0f);
                  m_PostProcess.Blur2(target2, target3, (1.0f - m_InFocus) * 2.2f, 1.0f);
              }
             
            // Apply colour blind attenuation to target1

            m_PostProcess.m_Blend = BlendState.Opaque;

            // So we can have the whole screen fade out
            float fadeToWhite = 1.0f;

            // After the final song starts, the tint falls from 1 as m_StartTimer progresses. Only
            // the non-colour-blind copy applies it.
            if(m_FinalSongStarted)
            {
                fadeToWhite = 1.0f - m_StartTimer.Progress();
            }

            if (doBlur)
            {
                m_PostProcess.DirectionBlur(target1, target0, directionBlurLenth, 1.0f, vel);
                m_PostProcess.ImageCopy(target0, target1, Color.White);
            }

            // In split screen with a colour-blind setting above 0, the setting minus one selects
            // the mode. The clip plane from DrawSplitLine limits the effect to one side of the
            // split, using the split alpha.
            if (doSplitscreen && GameProfile.ColourBlind() > 0)
            {
                m_ColourBlind.Parameters["ClipPlane"].SetValue(new Vector4(m_SplitVectorNorm.X, m_SplitVectorNorm.Y, 0.0f, m_World.m_SplitAlpha));
                m_PostProcess.ColorBlind(target1, target0, GameProfile.ColourBlind() - 1, m_ColourBlind);
            }
            else
            {
                m_PostProcess.ImageCopy(target1, target0, new Color (new Vector4(fadeToWhite, fadeToWhite, fadeToWhite, 1.0f)));
            }

            // Two off screen targets with colour blind applied

            if (m_InFocus < 1.0f)
            {
                m_PostProcess.m_Blend = BlendState.NonPremultiplied;
                // The blurred copy is blended over the frame with alpha 1 - focus, so focus 0
                // shows only the blur.
                m_PostProcess.ImageCopy(target2, target0, new Color(new Vector4(1.0f, 1.0f, 1.0f, 1.0f - m_InFocus)));
            }

            // HUD stuff
            for (int i = 0; i < 2; i++)
            {
                // A player counts as active if selected or in split screen. The face icon shows
                // only for the inactive player in single-player play.
                bool active2 = (m_CurrentActivePlayer == i) || m_SplitScreen;
                m_PieFace[i].Enabled = (!active2) && !m_SplitScreen;
                m_PiePanelGray[i].Enabled = false;

                m_SingGroup[i].Enabled = active2 && GameMain.Inst.PlayerContext.GetSongContext(i).ValidSongControl();
                m_PiePanel[i].Enabled = GameMain.Inst.PlayerContext.GetSongContext(i).ValidSongControl();

                m_PieGroup[i].Alpha = (active2) ? 1.0f : 0.5f;

                float songProgress = GameMain.Inst.PlayerContext.GetSongContext(i).LinearSongProgress();

                // While a song is unfinished, a singing player sees the pie and a non-singing
                // player sees the grey pie. The pie edge angle is progress × 2 × 3.14: progress 0
                // gives (0,-1), pointing up, and 0.25 gives roughly (1,0). Finished songs reset
                // the edge to (0,-1).
                if (songProgress < 1.0f)
                {
                    if (GameMain.Inst.PlayerContext.GetSongContext(i).IsSinging())
                    {
                        m_PiePanel[i].Enabled = true;
                        m_SingGroup[i].Enabled = false;
                    }
                    else
                    {
                        m_SingGroup[i].Enabled = false;
                        m_PiePanel[i].Enabled = false;
                        m_PiePanelGray[i].Enabled = true;
                    }

                    float sine = (float)Math.Sin(songProgress * 2.0f * 3.14f);
                    float cosine = (float)Math.Cos(songProgress * 2.0f * 3.14f);

                    Vector2 dir = new Vector2(sine, -cosine);

                    m_PieEffectDireciton[i].SetValue(dir);
                }
                else
                {
                    m_PieEffectDireciton[i].SetValue(new Vector2(0.0f, -1.0f));
                }
            }


            LorvoTec.Hud.HudText text = (LorvoTec.Hud.HudText)m_HudPage.FindItemByName("subtitle");

            text.Enabled = !m_Delivery.IsFinished();

            // The subtitle shows while delivery is running, and every colour channel, alpha
            // included, takes the delivery's alpha.
            m_Delivery.FillFormat(text.GetFormat());
            float t = m_Delivery.Alpha;
            text.Colour = new Color(new Vector4(t, t, t, t));

            // The HUD is hidden while another state is on top and during the final song.
            if (top && !m_FinalPlaySong)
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
