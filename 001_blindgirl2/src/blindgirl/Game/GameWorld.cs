/*
 * Runs one room of the game. SetInit must come first, because Init reads the room, the graphics
 * device and the start exit that SetInit stores. Init then builds the coordinate space, collision
 * world, wave-field, echo and draw buckets, and creates the player and the entities described by
 * the room's exits and entity definitions. Each Update shifts the AI target history, fades the
 * wave parameters, pulses the next note and checks whether the player has reached an exit. DrawSim
 * steps the entities and the texture-based simulations. CalculateCamera places the camera, and
 * each Draw, Commit and Reset call works on the bucket set chosen by its index.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
    /// <summary>
    /// One recorded sample for a target: its position and a four-channel amplitude.
    /// </summary>
    public struct AITargetHistoryItem
    {
        public Vector2 Pos;
        public Vector4 Amplitude;

        /// <summary>
        /// Linear blend between this sample and Rhs: t = 0 gives this, t = 1 gives Rhs, t = 0.25
        /// gives 75% of this plus 25% of Rhs. t is not clamped, so values outside 0..1 extrapolate.
        /// </summary>
        public AITargetHistoryItem Interp(AITargetHistoryItem Rhs, float t)
        {
            AITargetHistoryItem n = new AITargetHistoryItem();
            n.Pos = (this.Pos * (1.0f - t)) + (Rhs.Pos * t);
            n.Amplitude = (this.Amplitude * (1.0f - t)) + (Rhs.Amplitude * t);
            return n;
        }
    }

    /// <summary>
    /// Rolling history for AIHistoryListSize target slots, each AIHistorySize samples deep. Values
    /// for the current frame are staged in m_CurrentItems and are only committed to the history by
    /// ShiftHistory.
    /// </summary>
    class AITargetHistory
    {
        public const int AIHistorySize = 512;
        public const int AIHistoryListSize = 3;

        /// <summary>
        /// One array per target slot; after a shift, element 0 is the newest sample and element
        /// AIHistorySize - 1 the oldest.
        /// </summary>
        List<AITargetHistoryItem[]> m_HistoryList;
        /// <summary>
        /// Staging values written by AddTargetHistory; ShiftHistory copies them to element 0 and
        /// then clears their amplitude.
        /// </summary>
        AITargetHistoryItem[] m_CurrentItems;

        /// <summary>
        /// The amplitudes are set to zero explicitly, so slots that are never fed fail the 0.1
        /// dot-product test in SampleClosestTarget.
        /// </summary>
        public AITargetHistory()
        {
            m_HistoryList = new List<AITargetHistoryItem[]>();
            for (int i = 0; i < AIHistoryListSize; i++)
            {
                m_HistoryList.Add(new AITargetHistoryItem[AIHistorySize]);
                for (int j = 0; j < AIHistorySize; j++)
                {
                    (m_HistoryList[i])[j].Amplitude = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
                }
            }

            m_CurrentItems = new AITargetHistoryItem[AIHistoryListSize];
            for (int i = 0; i < AIHistoryListSize; i++)
            {
                m_CurrentItems[i].Amplitude = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// Plain indexer; i must be within 0..AIHistoryListSize - 1.
        /// </summary>
        AITargetHistoryItem[] GetHistory(int i)
        {
            return m_HistoryList[i];
        }

        /// <summary>
        /// The loop runs from the end downward so each element is copied one place older before it
        /// is overwritten, and the oldest sample is dropped. A target that is not refreshed before
        /// the next shift is recorded with zero amplitude at its last position.
        /// </summary>
        public void ShiftHistory()
        {
            foreach (AITargetHistoryItem[] a in m_HistoryList)
            {
                for (int i = (AIHistorySize - 1); i > 0; i--)
                {
                    a[i] = a[i - 1];
                }
            }

            for (int i = 0; i < AIHistoryListSize; i++)
            {
                (m_HistoryList[i])[0] = m_CurrentItems[i];
                // Only the amplitude is cleared; Pos keeps the last reported position, which
                // SqDistanceToTarget still reads.
                m_CurrentItems[i].Amplitude = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            }
        }

        /// <summary>
        /// TargetIndex must lie in 0..AIHistoryListSize - 1. Several calls within one frame
        /// overwrite each other. Amplitudes are stored as absolute values, so a signed input counts
        /// by its magnitude.
        /// </summary>
        public void AddTargetHistory(
            int TargetIndex,
            Vector2 Pos,
            Vector4 Amplitude
            )
        {
            m_CurrentItems[TargetIndex].Pos = Pos;
            m_CurrentItems[TargetIndex].Amplitude = new Vector4(
                Math.Abs(Amplitude.X),
                Math.Abs(Amplitude.Y),
                Math.Abs(Amplitude.Z),
                Math.Abs(Amplitude.W)
                );
        }

        /// <summary>
        /// Looks back into the history by fraction f of its depth and returns the nearest target
        /// whose blended amplitude matches col. For example, f = 0.5 gives 255.5, so samples 255
        /// and 256 are blended half and half. Because element iIndex + 1 is read, f must stay below
        /// 1.
        /// </summary>
        public bool SampleClosestTarget(
            Vector2 Pos,
            Vector4 col,
            float f,
            out Vector2 OutPosition
            )
        {
            float fRealIndex = (float)(AIHistorySize - 1) * f;
            int iIndex = (int)fRealIndex;
            float blend = fRealIndex - iIndex;

            bool bFound = false;
            Vector2 Curpos = new Vector2(0.0f, 0.0f);

            // Starting bound: only targets within a squared distance of 10000 (distance 100) can
            // be chosen.
            float CurDistSq = 10000.0f;

            foreach (AITargetHistoryItem[] a in m_HistoryList)
            {
                AITargetHistoryItem Item = a[iIndex].Interp(a[iIndex + 1], blend);

                // col selects which amplitude channels count; the sample qualifies only if the dot
                // product exceeds 0.1.
                float targetdot = Vector4.Dot(Item.Amplitude, col);

                if (targetdot > 0.1f)
                {
                    Vector2 diff = Item.Pos - Pos;
                    float distsq = diff.LengthSquared();
                    if (distsq < CurDistSq)
                    {
                        CurDistSq = distsq;
                        Curpos = Item.Pos;
                        bFound = true;
                    }
                }
            }
            // When nothing qualifies, OutPosition stays at the zero vector and false is returned.
            OutPosition = Curpos;
            return bFound;
        }

        /// <summary>
        /// Checks only target slots 0 and 1, using their staged positions rather than the history.
        /// OutDiff points from Pos to the nearer target. If neither is within a squared distance of
        /// 1000 (about 31.6 units), the result is 1000 and OutDiff is zero.
        /// </summary>
        public float SqDistanceToTarget(Vector2 Pos, out Vector2 OutDiff)
        {
            OutDiff = new Vector2(0.0f, 0.0f);
            float result = 1000.0f;
            for (int i = 0; i < 2; i++)
            {
                Vector2 diff = m_CurrentItems[i].Pos - Pos;
                float distsq = diff.LengthSquared();
                if (distsq < result)
                {
                    result = distsq;
                    OutDiff = diff;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Runtime state for one room, created per room and driven by the game loop.
    /// </summary>
    class GameWorld
    {
        /// <summary>
        /// Number of draw-bucket sets; the index passed to Draw and the other draw methods must be
        /// below it, and DrawSim runs Simulation this many times.
        /// </summary>
        const int EDCount = 1;

        protected GraphicsDevice m_GraphicsDevice;
        protected WaveLevel m_Level;
        protected WaveRoom m_Room;

        /// <summary>
        /// A NoteID of 0 marks the hub room: it enables hub mode, a wide camera window and the
        /// next-note handling in Init.
        /// </summary>
        int m_NoteID;
        int m_AchievedNoteID;
        GameWorldState m_State;
        /// <summary>
        /// Static, so a single SpriteBatch, created from the first world's device, is shared by
        /// every GameWorld.
        /// </summary>
        static SpriteBatch m_SpriteBatch;
        protected WaveSpace m_Space;
        CameraOffsetState m_CameraOffsetState;
        FieldMapRuntime m_FieldMap;
        protected WaveField m_FieldSim;
        WaveSamplerComposite m_CompositeSampler;
        protected EnvironmentEcho m_Echo;

        protected EntityDraw[] m_EntityDraw;
        protected EntityDraw[] m_EntityDrawBloom;

        List<EntityLevelTrigger> m_Notes;
        EntityDrawCustomTextureDB m_EntityCustomTexDB;

        LorvoTec.Collision.CollisionWorld2D m_CollisionWorld;

        protected EntityManager m_Entities;

        /// <summary>
        /// Clip plane set by CalculateCamera while the screen is split; it stays (0, 0, 0, 1)
        /// otherwise.
        /// </summary>
        public Vector4 m_SplitClipPlane;
        public Vector2 m_SplitVector;
        /// <summary>
        /// Ranges over 0..1 and rises as the split camera moves closer to the first player.
        /// </summary>
        public float m_SplitAlpha;
        /// <summary>
        /// When true, Update stops sending automatic pings to the next note.
        /// </summary>
        public bool m_InhibitPing;

        protected EntityPlayer m_MainPlayer;

        AITargetHistory m_TargetHistory;

        /// <summary>
        /// Set only in the hub: the trigger for the save data's next note, which pulses and pings.
        /// </summary>
        EntityLevelTrigger m_NextNoteEntity;
        /// <summary>
        /// Set only in the hub for the note just achieved; Update makes it arrive after 2 seconds
        /// and then clears it.
        /// </summary>
        EntityLevelTrigger m_ArriveNoteEntity;

        /// <summary>
        /// Exits listed here cannot trigger. Slot 0 holds the start exit or the last exit
        /// triggered; this class only writes slot 0, and Update clears a slot once the player is
        /// more than 2 units away.
        /// </summary>
        protected WaveRoomExit[] m_IgnoreExit = new WaveRoomExit[2];

        /// <summary>
        /// Half-width of the camera dead zone in world units; Init sets 100 in the hub and 8
        /// elsewhere.
        /// </summary>
        public float m_WindowThreshold = 8.0f;

        float m_WaveFade;

        /// <summary>
        /// Last sine value and its last change; together they let Update detect when the pulse
        /// passes its minimum.
        /// </summary>
        float m_OldSVal;
        float m_OldSDiff;

        /// <summary>
        /// Ping fires when this count is a multiple of 4. Init starts it at 3, so the second call
        /// pings and after that every fourth call does.
        /// </summary>
        int m_PingCount;

        protected LorvoTec.Camera m_Camera;
        protected Vector3 m_CameraPos;
        protected Vector3 m_CameraPosAt;
        protected Vector3 m_CameraRight;
        float m_CameraHeight;

        /// <summary>
        /// m_TimeAcc is never reset in this class; it drives the pulse sine and the 2-second
        /// arrival delay. DrawSim resets m_TimeElapsed.
        /// </summary>
        float m_TimeElapsed;
        float m_TimeAcc;

        bool m_DebugWalls;

        public WaveField Field
        {
            get { return m_FieldSim; }
        }

        public FieldMapRuntime Map
        {
            get { return m_FieldMap; }
        }
        public WaveRoom Room
        {
            get { return m_Room; }
        }

        public LorvoTec.Camera Camera
        {
            get { return m_Camera; }
        }

        public CameraOffsetState CameraOffsetState
        {
            get { return m_CameraOffsetState; }
        }

        public AITargetHistory TargetHistory
        {
            get { return m_TargetHistory; }
        }

        /// <summary>
        /// Sets only the split defaults; everything else is built in Init.
        /// </summary>
        public GameWorld()
        {
            m_SplitVector = new Vector2(1.0f, 0.0f);
            m_SplitAlpha = 0.0f;
            m_InhibitPing = false;
        }

        /// <summary>
        /// Must run before Init. Start goes into ignore slot 0 so that a player spawned on it does
        /// not trigger it at once.
        /// </summary>
        public void SetInit(WaveLevel level, WaveRoom room, GraphicsDevice device, WaveRoomExit Start, int NoteID, int AchievedNoteID)
        {
            m_Level = level;
            m_Room = room;
            m_GraphicsDevice = device;

            m_IgnoreExit[0] = Start;

            m_NoteID = NoteID;
            m_AchievedNoteID = AchievedNoteID;
        }

        /// <summary>
        /// Places the player at the centre of the start tile (the +0.5 offsets). It needs m_Space
        /// and m_Entities, so Init calls it only after creating both.
        /// </summary>
        public virtual void CreatePlayer(WaveRoomExit Start)
        {
            m_MainPlayer = new EntityPlayerBG(GameMain.Inst.PlayerContext, PlayerType.Girl);
            m_MainPlayer.Position = m_Space.TileToWorld(new Vector2(Start.X + 0.5f, Start.Y + 0.5f));
            m_Entities.AddEntity(m_MainPlayer);
        }

        /// <summary>
        /// The order of steps matters: the space comes before the collision world and the player,
        /// the entity manager before CreatePlayer, InitBuckets before any FindID texture lookups,
        /// and InitBuckets2 only after every entity is added.
        /// </summary>
        public void Init()
        {
            WaveRoomExit Start = m_IgnoreExit[0];

            // Created only once because the field is static.
            if (m_SpriteBatch == null)
            {
                m_SpriteBatch = new SpriteBatch(m_GraphicsDevice);
            }

            m_State = GameWorldState.Normal;

            m_MonitorDraw = new MonitorDraw();
            m_MonitorDraw.Initalise(m_GraphicsDevice, 256, 64);

            m_TargetHistory = new AITargetHistory();

            m_TimeAcc = 0.0f;
            m_TimeElapsed = 0.0f;

            m_OldSDiff = 0.0f;
            m_OldSVal = 0.0f;

            m_PingCount = 3;

            m_Notes = new List<EntityLevelTrigger>();

            m_CameraOffsetState = new CameraOffsetState();

            // The collision box runs from (-32, -32) to (32, 32).
            Vector2 CollisionMin = new Vector2(-32.0f, -32.0f);
            Vector2 CollisionSize = new Vector2(64.0f, 64.0f);

            Vector2 MinPos = new Vector2(-32.0f, 32.0f);
            Vector2 MaxPos = new Vector2(64.0f, -64.0f);
            m_Space = new WaveSpace(m_Room.Width, m_Room.Height, m_Room.TileSize, MinPos, MaxPos);

            m_CollisionWorld = new LorvoTec.Collision.CollisionWorld2D(
                m_Room.Width,
                m_Room.Height,
                new LorvoTec.Collision.Box2D(CollisionMin, CollisionMin + CollisionSize)
                );
            WaveMapCollision.CreateWorld(m_Room, m_Space, m_CollisionWorld);

            // Gives (-32, 32, 1/64, -1/64) from the MinPos and MaxPos above.
            Vector4 DrawParams = new Vector4(
                MinPos.X,
                MinPos.Y,
                1.0f / MaxPos.X,
                1.0f / MaxPos.Y
                );


            // Both the normal and the bloom bucket sets are registered as sinks, so custom
            // textures found later reach both.
            m_EntityCustomTexDB = new EntityDrawCustomTextureDB(DrawParams);

            m_EntityDraw = new EntityDraw[EDCount];
            m_EntityDrawBloom = new EntityDraw[EDCount];
            for (int i = 0; i < EDCount; i++)
            {
                m_EntityDraw[i] = new EntityDraw(DrawParams);
                m_EntityDraw[i].InitBuckets(m_GraphicsDevice);
                m_EntityCustomTexDB.AddSink(m_EntityDraw[i]);

                m_EntityDrawBloom[i] = new EntityDraw(DrawParams);
                m_EntityDrawBloom[i].InitBuckets(m_GraphicsDevice);

                m_EntityCustomTexDB.AddSink(m_EntityDrawBloom[i]);
                m_EntityDrawBloom[i].Bloom = true;
            }


            m_DebugWalls = false;

            // Field Map
            m_FieldMap = new FieldMapRuntime(m_Room.TileSize);
            m_FieldMap.Init(m_GraphicsDevice, m_Room);

            m_CompositeSampler = new WaveSamplerComposite(m_GraphicsDevice, m_Space);


            // Field size in pixels: tiles times tile size, for example 32 tiles of 16 pixels gives
            // 512.
            int baseSize = m_Room.TileSize * m_Room.Width;
            int height = m_Room.TileSize * m_Room.Height;

            m_FieldSim = new WaveField(m_GraphicsDevice);
            m_FieldSim.Initialise(baseSize, height, m_Space);
            m_FieldSim.SetParameters(m_Room.GetParams());

            m_WaveFade = m_Room.GetParams().W;
            // The fade ends at 0.975; Update writes it to the field as X = 1.975 and as Y and W.
            m_WaveFade = 1.0f - 0.025f;

            GameMain.Inst.PlayerContext.SetSongEnabled(true);

            m_Echo = new EnvironmentEcho(m_GraphicsDevice);
            m_Echo.Initialise(baseSize, height);

            m_Entities = new EntityManager(this);

            GameMain.Inst.PlayerContext.SetHub(m_NoteID == 0);


            // A threshold of 100 in the hub keeps the camera almost still there.
            m_WindowThreshold = (m_NoteID == 0) ? 100.0f : 8.0f;

            m_CameraOffsetState = new CameraOffsetState();

            // Entity Stuff
            int NextNoteID = GameMain.Inst.SaveData.NextNote();
            // create main player
            CreatePlayer(Start);

            // camera height
            m_CameraHeight = 35.0f;

            // The camera starts above the origin at height 35.
            m_Camera = new LorvoTec.Camera();

            m_Camera.Viewport = LorvoTec.Camera.FullViewPort;


            m_CameraPos = new Vector3(0.0f, m_CameraHeight, 0.0f);
            m_CameraPosAt = new Vector3(0.0f, 0.0f, 0.0f);
            m_CameraRight = new Vector3(0.0f, 0.0f, 1.0f);

            // firstly, load exit triggers
            foreach (WaveRoomExit e in m_Room.Exits)
            {
                // The +0.5 offset aims at the centre of the exit tile.
                Vector2 pos = new Vector2(e.X, e.Y) + new Vector2(0.5f, 0.5f);
                Vector2 worldpos = m_Space.TileToWorld(pos);

                // Begin and Begin2 exits get no trigger. Each trigger is created inactive when its
                // exit is currently ignored, as the start exit is.
                if ((e.Type != WaveRoomExitType.Begin) && (e.Type != WaveRoomExitType.Begin2))
                {

                    // End exits become a level trigger for this room's own note.
                    if (e.Type == WaveRoomExitType.End)
                    {
                        // interactable note
                        WaveEntityLevelTriggerDef leveldef = new WaveEntityLevelTriggerDef();
                        leveldef.NoteID = m_NoteID;
                        leveldef.TilePosition = pos;
                        leveldef.LevelName = null;
                        Entity levelentity = new EntityLevelTrigger();
                        levelentity.SetDef(leveldef);
                        m_Entities.AddEntity(levelentity);
                    }

                    if (e.Type == WaveRoomExitType.Link)
                    {
                        if (m_Level.HasRealLinkFrom(m_Room.ID, e.X, e.Y))
                        {
                            // this is a real thing
                            m_Entities.AddEntity(new EntityLinkTrigger(worldpos, !ExitIgnored(e)));
                        }
                    }

                    if (e.Type == WaveRoomExitType.DoomRoom)
                    {
                        // boats always link to real place
                        m_Entities.AddEntity(new EntityLinkTrigger(worldpos, !ExitIgnored(e)));
                    }
                }
            }

            // now load entities
            foreach (WaveEntityDef def in m_Room.EntityDefs)
            {
                // Each definition type is tested on its own; a type that matches none leaves e
                // null, and nothing is added.
                Entity e = null;
                if (def.EntityType == WaveEntityDefType.Bot)
                {
                    EntityBot bot = new EntityBot();
                    bot.SetDef(def);
                    e = bot;
                }

                if (def.EntityType == WaveEntityDefType.Beast)
                {
                    EntityBeast beast = new EntityBeast();
                    beast.SetDef(def);
                    e = beast;
                }

                if (def.EntityType == WaveEntityDefType.BreakableWall)
                {
                    e = new EntityBreakableWall();
                    e.SetDef(def);
                }

                // Every level trigger is listed in m_Notes; the next-note, arrival and trial-lock
                // rules apply only in the hub.
                if (def.EntityType == WaveEntityDefType.LevelTrigger)
                {
                    e = new EntityLevelTrigger();
                    e.SetDef(def);
                    int NoteID = (def as WaveEntityLevelTriggerDef).NoteID;
                    if (m_NoteID == 0)
                    {
                        // special just for closet, see if this is next id
                        if (NextNoteID == NoteID)
                        {
                            m_NextNoteEntity = (e as EntityLevelTrigger);
                            m_NextNoteEntity.SetAlphaOverride(1.0f);
                        }

                        if (m_AchievedNoteID == NoteID)
                        {
                            m_ArriveNoteEntity = (e as EntityLevelTrigger);
                            m_ArriveNoteEntity.SetFoceState();
                        }

                        // In trial mode every note is locked except NoteIDs below 7.
                        if (GameProgress.GetInstance().IsTrial())
                        {
                            (e as EntityLevelTrigger).SetLocked(true);
                            if (NoteID < 7)
                            {
                                (e as EntityLevelTrigger).SetLocked(false);
                            }
                        }

                    }

                    m_Notes.Add((e as EntityLevelTrigger));
                }

                // Default is the TexturedRawClip shader with Always alpha and sRGB on.
                // WaveIlluminated switches to TexturedWave with sRGB off, WaveSensitive switches
                // to Sustain, and any other type keeps the defaults.
                if (def.EntityType == WaveEntityDefType.Decal)
                {
                    WaveEntityDecalDef decaldef = def as WaveEntityDecalDef;
                    string shader = "Shaders/TexturedRawClip";
                    PropAlphaMode mod = PropAlphaMode.Always;
                    bool srgb = true;
                    switch (decaldef.DecalType)
                    {
                        case DecalType.WaveIlluminated:
                            shader = "Shaders\\TexturedWave";
                            mod = PropAlphaMode.Always;
                            srgb = false;
                            break;
                        case DecalType.WaveSensitive:
                            mod = PropAlphaMode.Sustain;
                            break;
                        case DecalType.AlwaysOn:
                            mod = PropAlphaMode.Always;
                            break;
                    }
                    // The texture lookup happens after InitBuckets and before InitBuckets2, as
                    // Init requires.
                    int texid = m_EntityCustomTexDB.FindID(decaldef.TextureName, shader, LorvoTec.Reuse.BucketBlend.Normal);
                    e = new EntityPropDecal(mod, texid, srgb);
                    e.SetDef(def);
                }

                if (e != null)
                {
                    m_Entities.AddEntity(e);
                }
            }

            // In the hub, the player's X is aligned with the next note while Y is kept, and the
            // player is partly reset.
            if (m_NoteID == 0)
            {
                if (m_NextNoteEntity != null)
                {
                    // move the player to the right place
                    Vector2 plrpos = m_MainPlayer.Position;
                    plrpos.X = m_NextNoteEntity.Position.X;
                    m_MainPlayer.Position = plrpos;
                    m_MainPlayer.PartialReset();
                }
            }


            // Save data is loaded only after every entity exists.
            m_Entities.LoadData(GameMain.Inst.SaveData);

            // The second bucket stage runs now that all decal textures are registered.
            for (int i = 0; i < EDCount; i++)
            {
                m_EntityDraw[i].InitBuckets2(m_GraphicsDevice);
                m_EntityDrawBloom[i].InitBuckets2(m_GraphicsDevice);
                m_EntityDraw[i].Initialise(m_GraphicsDevice);
                m_EntityDrawBloom[i].Initialise(m_GraphicsDevice);
            }

            GameMain.Inst.PlayerContext.SetNotSinging();
        }

        void GenerateBreakables()
        {

        }

        /// <summary>
        /// Linear search that returns the first trigger with a matching NoteID, or null if there is
        /// none.
        /// </summary>
        public EntityLevelTrigger GetLevelTrigger(int NoteID)
        {
            foreach (EntityLevelTrigger e in m_Notes)
            {
                if (e.NoteID == NoteID)
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing without a next note; otherwise it pings on calls 2, 6, 10 and so on,
        /// because of the starting count of 3.
        /// </summary>
        public void Ping()
        {
            if (m_NextNoteEntity != null)
            {
                if ((m_PingCount % 4) == 0)
                {
                    m_NextNoteEntity.Ping();
                }
                m_PingCount++;
            }
        }

        public void Shutdown()
        {
            m_Entities.Shutdown();
        }

        public GameWorldState State
        {
            get { return m_State; }
            set { m_State = value; }
        }

        public WaveSpace Space
        {
            get { return m_Space; }
        }

        /// <summary>
        /// Empty slots are skipped; the comparison uses IsEqualTo.
        /// </summary>
        public bool ExitIgnored(WaveRoomExit ex)
        {
            foreach (WaveRoomExit e in m_IgnoreExit)
            {
                if ((e != null) && e.IsEqualTo(ex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The start exit, or the last exit set by SetTriggeredExit.
        /// </summary>
        public WaveRoomExit LastExit
        {
            get { return m_IgnoreExit[0]; }
        }

        public EntityPlayer Player
        {
            get { return m_MainPlayer; }
        }

        /// <summary>
        /// ShiftHistory runs first, so whatever was staged since the last Update becomes sample 0.
        /// </summary>
        public void Update(float fDeltaTime)
        {
            // shift the history
            m_TargetHistory.ShiftHistory();

            m_CameraOffsetState.Update(fDeltaTime);

            // fade the wave passively
            Vector4 redrawparams = m_Room.GetParams();
            // Parameter set 0 uses the fixed fade: X = 1.975, Y = W = 0.975.
            redrawparams.X = 1.0f + m_WaveFade;
            redrawparams.Y = m_WaveFade;
            redrawparams.W = m_WaveFade;

            m_FieldSim.SetParameters(redrawparams);

            // multiple the above by the progress according to the curve
            float Progress = GameMain.Inst.SaveData.Progress();
            // ease out
            Progress = Progress * Progress;
            // ed runs from 0.985 at zero progress to 0.99 at full progress. For example, progress
            // 0.5 squares to 0.25, giving 0.98625, which goes into parameter set 1.
            float ed = 0.985f * (1.0f - Progress) + 0.99f * Progress;
            redrawparams.X = 1.0f + ed;
            redrawparams.Y = ed;
            redrawparams.W = ed;
            m_FieldSim.SetParameter(1, redrawparams);

            m_TimeElapsed += fDeltaTime;

            m_TimeAcc += fDeltaTime;

            // Fires once, the first Update after 2 seconds have accumulated.
            if (m_ArriveNoteEntity != null && m_TimeAcc > 2.0f)
            {
                m_ArriveNoteEntity.Arrive(1.0f);
                m_ArriveNoteEntity = null;
            }

            if (m_NextNoteEntity != null)
            {
                // The sine has a period of 2π/3, about 2.09 s, so alpha swings between 0.4 and
                // 1.0.
                float sindiff = (float)Math.Sin((double)(m_TimeAcc * 3.0f));
                float alph = 0.7f + (sindiff * 0.3f);
                m_NextNoteEntity.SetAlphaOverride(alph);

                // A rise following a fall means the sine has just passed its minimum: one Ping
                // call per cycle, so with Ping's every-fourth rule a real ping comes about every
                // 8.4 s.
                float diff = sindiff - m_OldSVal;
                if (diff > 0.0f && m_OldSDiff < 0.0f && !m_InhibitPing)
                {
                    // hit bang on
                    Ping();
                }

                m_OldSDiff = diff;
                m_OldSVal = sindiff;
            }

            // check if we are trying to trigger an exit
            foreach (WaveRoomExit e in m_Room.Exits)
            {
                // Ignored exits are skipped; a squared distance below 4 (2 units) triggers any
                // exit that is not a Begin type, and the first match wins.
                bool bActive = true;
                if (ExitIgnored(e))
                {
                    bActive = false;
                }
                if (bActive)
                {
                    Vector2 exitpos = new Vector2(e.X, e.Y);
                    exitpos = m_Space.TileToWorld(exitpos + new Vector2(0.5f, 0.5f));
                    if ((SqDistanceToExit(exitpos) < 4.0f) && (e.Type != WaveRoomExitType.Begin) && (e.Type != WaveRoomExitType.Begin2))
                    {
                        // SetTriggeredExit stores the exit in ignore slot 0, so it cannot fire
                        // again straight away.
                        SetTriggeredExit(e);
                        m_State = GameWorldState.TriggeredExit;
                        break;
                    }
                }
            }

            // clear ignore exits
            if (m_State != GameWorldState.TriggeredExit)
            {
                for (int i = 0; i < m_IgnoreExit.Length; i++)
                {
                    if (m_IgnoreExit[i] != null)
                    {
                        Vector2 exitpos = new Vector2(m_IgnoreExit[i].X, m_IgnoreExit[i].Y);
                        exitpos = m_Space.TileToWorld(exitpos + new Vector2(0.5f, 0.5f));
                        if (SqDistanceToExit(exitpos) > 4.0f)
                        {
                            m_IgnoreExit[i] = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so a subclass can measure from elsewhere; this version uses the main player's
        /// position.
        /// </summary>
        public virtual float SqDistanceToExit(Vector2 pos)
        {
            return (pos - m_MainPlayer.Position).LengthSquared();
        }

        public virtual void SetTriggeredExit(WaveRoomExit ex)
        {
            m_IgnoreExit[0] = ex;
        }

        /// <summary>
        /// Order of steps: entities update, the field map is rendered and passed to the wave field
        /// as its wave map, the wave field steps, the samplers read the field texture, and the echo
        /// reads both the field and map textures.
        /// </summary>
        void Simulation(float fTime)
        {
            m_Entities.Update(fTime);

            m_FieldMap.DrawSim(m_SpriteBatch);
            m_FieldSim.SetWaveMap(m_FieldMap.Texture);
            m_FieldSim.DrawSim(m_SpriteBatch);

            m_CompositeSampler.Sample(m_FieldSim.Texture, m_SpriteBatch);

            m_Echo.DrawSim(m_FieldSim.Texture, m_FieldMap.Texture, fTime, m_SpriteBatch);
        }

        /// <summary>
        /// Uses the fixed GameMain.TimeStep rather than the frame delta, and draws the monitors
        /// after the simulation.
        /// </summary>
        public void DrawSim()
        {
            float fTime = GameMain.TimeStep;

            for (int i = 0; i < EDCount; i++)
            {
                Simulation(fTime);
            }

            m_TimeElapsed = 0.0f;

            m_MonitorDraw.Draw();
        }
        
        /// <summary>
        /// Converts to tile coordinates, truncates to int, and treats tile value 9 as a pit.
        /// </summary>
        public bool TestPit(Vector2 Pos)
        {
            Vector2 tilepos = m_Space.WorldToTile(Pos);
            if (m_Room.GetTile((int)tilepos.X, (int)tilepos.Y) == 9)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the split view is active. Clip plane: normal from the camera towards
        /// the first player in the XZ plane, with W = -dot(normal, camera), so the plane passes
        /// through the camera point.
        /// </summary>
        public bool CalculateCamera(Vector2 PlayerPos, Vector2 PlayerPos2, bool SplitEnabled)
        {
            m_SplitClipPlane = new Vector4(0.0f, 0.0f, 0.0f, 1.0f);
            m_CameraPos.Y = 35.0f;


            bool split = false;
            if (SplitEnabled)
            {
                // split screen
                Vector2 CameraPos;
                split = CalculateSplit(PlayerPos, PlayerPos2, out CameraPos);
                if (split)
                {
                    Vector2 PlaneDir = PlayerPos - CameraPos;
                    PlaneDir.Normalize();
                    m_SplitClipPlane.X = PlaneDir.X;
                    m_SplitClipPlane.Y = 0.0f;
                    m_SplitClipPlane.Z = PlaneDir.Y;
                    m_SplitClipPlane.W = -Vector2.Dot(PlaneDir, CameraPos);

                    // calculate split vector
                    Vector2 diff = CameraPos - PlayerPos;
                    float diffdist = diff.Length();

                    Vector2 pdiff = PlayerPos2 - PlayerPos;
                    float pdiffdist = pdiff.Length();
                    pdiff.Normalize();
                    pdiff.Y = pdiff.Y * -1.0f;
                    Vector2 splitvec = MatrixHelp.Right2D(pdiff);

                    // Camera distance from the first player over half the players' distance,
                    // cubed, then 1 minus that, clamped. For example, players 20 apart with the
                    // camera 5 away give 0.5, then 0.125, so alpha is 0.875.
                    float alpha = diffdist / (pdiffdist * 0.5f);
                    alpha = alpha * alpha * alpha;
                    alpha = MathHelper.Clamp(1.0f - alpha, 0.0f, 1.0f);
                    m_SplitVector = splitvec;
                    m_SplitAlpha = alpha;
                }

                // Without a split this is the midpoint of the two players.
                m_CameraPos.X = CameraPos.X;
                m_CameraPos.Z = CameraPos.Y;

                float fOffsetFrac = m_CameraOffsetState.FractionHeight();

                m_CameraPos.Y = 35.0f * (1.0f + fOffsetFrac);
            }
            else
            {
                // A single view uses the dead-zone camera.
                CameraWindow(PlayerPos);
            }

            // and update camera
            Matrix cameraworld = MatrixHelp.LookAt(m_CameraPos, new Vector3(0.0f, -1.0f, 0.0f), new Vector3(0.0f, 0.0f, 1.0f));
            m_Camera.SetCameraMatrix(cameraworld);
            m_Camera.Calculate();
            return split;
        }

        /// <summary>
        /// Moves the camera only as far as needed to keep the player within the threshold on each
        /// axis. For example, threshold 8, camera X 0 and player X 10 give diffx 10, so the camera
        /// X becomes 2. The player's 2D Y maps to camera Z.
        /// </summary>
        protected void CameraWindow(Vector2 PlayerPos)
        {
            float diffx = PlayerPos.X - m_CameraPos.X;
            float diffy = PlayerPos.Y - m_CameraPos.Z;

            if (diffx > m_WindowThreshold)
            {
                m_CameraPos.X = PlayerPos.X - m_WindowThreshold;
            }
            if (diffx < -m_WindowThreshold)
            {
                m_CameraPos.X = PlayerPos.X + m_WindowThreshold;
            }
            if (diffy > m_WindowThreshold)
            {
                m_CameraPos.Z = PlayerPos.Y - m_WindowThreshold;
            }
            if (diffy < -m_WindowThreshold)
            {
                m_CameraPos.Z = PlayerPos.Y + m_WindowThreshold;
            }

            // move camera up
            m_CameraPos.Y = 35.0f;

            float fOffsetFrac = m_CameraOffsetState.FractionHeight();
            m_CameraPos.Y += 35.0f * fOffsetFrac;

            fOffsetFrac = MathHelper.Clamp(fOffsetFrac, 0.0f, 1.0f);
        }

        /// <summary>
        /// Centres on the midpoint of the two players unless the first player is more than 1.8 ×
        /// threshold (horizontally) or 0.9 × threshold (vertically) from it. In that case the
        /// camera goes where the ray from the first player towards the midpoint leaves that box.
        /// For example, threshold 8 with players at (0, 0) and (40, 0) gives a midpoint at (20, 0),
        /// so CamPos is (14.4, 0) and the method returns true.
        /// </summary>
        bool CalculateSplit(Vector2 PlayerPos, Vector2 Pos2, out Vector2 CamPos)
        {
            // look at centre
            Vector2 CurCamPos = (PlayerPos + Pos2) * 0.5f;
            Vector2 diff = PlayerPos - CurCamPos;

            Vector2 ScrollBox = new Vector2(m_WindowThreshold * 1.8f, m_WindowThreshold * 0.9f);

            if (Math.Abs(diff.X) > ScrollBox.X || Math.Abs(diff.Y) > ScrollBox.Y)
            {
                Vector2 MaxDistX = ScrollBox;
                Vector2 MinDistX = ScrollBox;

                Vector2 EdgePos = PlayerPos;

                Vector2 Normal = CurCamPos - EdgePos;
                float Mag = Normal.Length();
                Normal /= Mag;

                // An axis whose normal component lies within 1e-4 of zero gets no limit (10000);
                // the smaller of the two limits is used.
                float InterpX = 10000.0f;
                float InterpY = 10000.0f;

                float SmallestTest = 0.0001f;

                if (Normal.X > SmallestTest)
                {
                    InterpX = MaxDistX.X / Normal.X;
                }
                else
                {
                    if (Normal.X < -SmallestTest)
                    {
                        InterpX = -MinDistX.X / Normal.X;
                    }
                }

                if (Normal.Y > SmallestTest)
                {
                    InterpY = MaxDistX.Y / Normal.Y;
                }
                else
                {
                    if (Normal.Y < -SmallestTest)
                    {
                        InterpY = -MinDistX.Y / Normal.Y;
                    }
                }

                if (InterpX > InterpY)
                {
                    InterpX = InterpY;
                }

                CamPos = EdgePos + Normal * InterpX;
                return true;
            }
            else
            {
                CamPos = CurCamPos;
                return false;
            }
        }

        /// <summary>
        /// With UseCull the split plane applies; otherwise the plane (0, -1, 0, 100) is used. Two
        /// full-room quads for the wave and echo simulations are added before the entities, and the
        /// buckets keep filling until DrawReset.
        /// </summary>
        public virtual void Draw(int index, bool UseCull)
        {
            if (UseCull)
            {
                m_EntityDraw[index].SetCullPlane(m_SplitClipPlane);
            }
            else
            {
                m_EntityDraw[index].SetCullPlane(new Vector4(0.0f, -1.0f, 0.0f, 100.0f)); // no cull
            }

            m_EntityDraw[index].SetTextures(m_FieldSim.Texture, m_Echo.GetTexture());

            m_EntityDraw[index].AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.WaveSim, Color.White);
            m_EntityDraw[index].AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.EchoSim, Color.White);


            m_Entities.Draw(m_EntityDraw[index]);
        }

        public void DrawDebug()
        {
        }

        /// <summary>
        /// Uses the camera's view-projection, so CalculateCamera must have run this frame.
        /// </summary>
        public virtual void DrawCommit(int index)
        {
            m_EntityDraw[index].Draw(m_GraphicsDevice, m_Camera.m_ViewProj, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), m_SplitClipPlane);
        }

        public virtual void DrawReset(int index)
        {
            m_EntityDraw[index].Reset();
        }

        /// <summary>
        /// Same as Draw but adds only the echo quad, with no wave quad.
        /// </summary>
        public virtual void DrawBloom(int index, bool UseCull)
        {
            if (UseCull)
            {
                m_EntityDrawBloom[index].SetCullPlane(m_SplitClipPlane);
            }
            else
            {
                m_EntityDrawBloom[index].SetCullPlane(new Vector4(0.0f, -1.0f, 0.0f, 100.0f)); // no cull
            }
            m_EntityDrawBloom[index].SetTextures(m_FieldSim.Texture, m_Echo.GetTexture());

            m_EntityDrawBloom[index].AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.EchoSim, Color.White);
            m_Entities.Draw(m_EntityDrawBloom[index]);
        }

        public virtual void DrawBloomCommit(int index)
        {
            m_EntityDrawBloom[index].Draw(m_GraphicsDevice, m_Camera.m_ViewProj, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), m_SplitClipPlane);
        }

        public virtual void DrawBloomReset(int index)
        {
            m_EntityDrawBloom[index].Reset();
        }

        /// <summary>
        /// Emitters, samplers and monitors go to the field, the composite sampler and the monitor
        /// drawer; all three exist only after Init.
        /// </summary>
        public void RegisterEmitter(WaveEmitter em)
        {
            m_FieldSim.AddEmitter(em);
        }

        public void UnregisterEmitter(WaveEmitter em)
        {
            m_FieldSim.RemoveEmitter(em);
        }

        public void RegisterSampler(WaveSampler smp)
        {
            m_CompositeSampler.AddSampler(smp);
        }

        public void UnregisterSampler(WaveSampler smp)
        {
            m_CompositeSampler.RemoveSampler(smp);
        }

        public void RegisterMonitor(WaveMonitor mon)
        {
            m_MonitorDraw.RegisterMonitor(mon);
        }

        public void UnregisterMonitor(WaveMonitor smp)
        {
            m_MonitorDraw.UnregisterMonitor(smp);
        }

        /// <summary>
        /// Created in Init with size 256 × 64 and drawn at the end of DrawSim.
        /// </summary>
        MonitorDraw m_MonitorDraw;


        public LorvoTec.Collision.CollisionWorld2D CollisionWorld
        {
            get { return m_CollisionWorld; }
        }
    }
}
