/*
 * Builds and runs one room of the game. SetInit stores the level, the room, the device, the entry
 * exit and the note IDs. Init then builds the wave space, the collision world, two entity draw
 * sinks, the wave field, the echo, the entities and the camera. In each frame, Update tunes the
 * field parameters, pulses the next note and detects exits by setting State to TriggeredExit.
 * DrawSim runs the simulation passes, while Draw and DrawBloom render the entities into the normal
 * sink and the bloom sink. Entities call back through the Register and Unregister methods to add
 * emitters and samplers. A note ID of 0 marks the hub room, which gets a wide camera window,
 * next-note highlighting and an arrival effect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LorvoTec.Collision;
using LorvoTec.Reuse;

namespace blindgirl.Game
{
    class GameWorld
    {
        // Game settings.
        private GraphicsDevice m_GraphicsDevice;
        private waveroom.WaveLevel m_Level;
        private waveroom.WaveRoom m_Room;
        /// <summary>
        /// The note ID of this room; 0 switches on the hub-only logic in Init and sets the camera
        /// window to 100.
        /// </summary>
        private int m_NoteID;
        /// <summary>
        /// In the hub, the trigger with this note ID plays its arrival effect two seconds after
        /// Init.
        /// </summary>
        private int m_AchievedNoteID;
        private GameWorldState m_State;
        private ParticleSim m_ParticleSim;

        // Internal Game
        static SpriteBatch m_SpriteBatch;
        private WaveSpace m_Space;
        private CameraOffsetState m_CameraOffsetState;
        private FieldMapRuntime m_FieldMap;
        private WaveField m_FieldSim;
        private WaveSamplerComposite m_CompositeSampler;
        private EnvironmentEcho m_Echo;
        private EntityDraw m_EntityDraw;
        private EntityDraw m_EntityDrawBloom;
        private List<EntityLevelTrigger> m_Notes;
        private EntityDrawCustomTextureDB m_EntityCustomTexDB;
        private CollisionWorld2D m_CollisionWorld;
        
        // World
        private EntityManager m_Entities;
        private EntityPlayer m_MainPlayer;
        private EntityLevelTrigger m_NextNoteEntity;
        private EntityLevelTrigger m_ArriveNoteEntity;
        /// <summary>
        /// Holds the exit the player entered by or just triggered. It is skipped by exit detection
        /// until the player is more than 2 world units from it.
        /// </summary>
        private waveroom.WaveRoomExit m_IgnoreExit;
        
        // Wave settings
        private float m_WaveFade;

        /// <summary>
        /// The previous sine sample and its change, used by Update to find each trough of the
        /// pulse.
        /// </summary>
        private float m_OldSVal;
        private float m_OldSDiff;
        /// <summary>
        /// Starts at 3, and Ping fires only when the count is a multiple of 4. So pings happen on
        /// the 2nd, 6th, 10th trough and so on, which is every fourth pulse of about 2.09 s.
        /// </summary>
        private int m_PingCount;
        
        private LorvoTec.Camera m_Camera;
        private Vector3 m_CameraPos;
        private Vector3 m_CameraPosAt;
        private Vector3 m_CameraRight;
        private float m_CameraHeight;

        /// <summary>
        /// m_TimeElapsed is cleared on every DrawSim, while m_TimeAcc keeps adding up from Init and
        /// drives the pulse and the arrival delay.
        /// </summary>
        private float m_TimeElapsed;
        private float m_TimeAcc;
        private bool m_DebugWalls;
        
        // Getters
        public WaveField Field { get { return m_FieldSim; } }
        public FieldMapRuntime Map { get { return m_FieldMap; } }
        public waveroom.WaveRoom Room { get { return m_Room; } }
        public LorvoTec.Camera Camera { get { return m_Camera; } }
        public CameraOffsetState CameraOffsetState { get { return m_CameraOffsetState; } }
        /// <summary>
        /// Must be called before Init. Start is both the spawn tile and the first ignored exit, so
        /// the player does not leave the room at once through the exit they came in by.
        /// </summary>
        public void SetInit(ParticleSim Sim, waveroom.WaveLevel level, waveroom.WaveRoom room, GraphicsDevice device,waveroom.WaveRoomExit Start, int NoteID, int AchievedNoteID)
        {
            m_ParticleSim = Sim;
            m_Level = level;
            m_Room = room;
            m_GraphicsDevice = device;
            m_IgnoreExit = Start;
            m_NoteID = NoteID;
            m_AchievedNoteID = AchievedNoteID;
        }

        public void Init()
        {
            // Check for General Settings.
            waveroom.WaveRoomExit ExitStart = m_IgnoreExit;
            // The sprite batch is static, so it is created only once and shared by all worlds.
            if (m_SpriteBatch == null)
            {
                m_SpriteBatch = new SpriteBatch(m_GraphicsDevice);
            }
            m_State = GameWorldState.Normal;
            m_TimeAcc = 0.0f;
            m_TimeElapsed = 0.0f;
            m_OldSDiff = 0.0f;
            m_OldSVal = 0.0f;
            m_PingCount = 3;
            m_Notes = new List<EntityLevelTrigger>();

            // Create Camera offset state.
            m_CameraOffsetState = new CameraOffsetState();

            // Internal Game.
            Vector2 WorldStart = new Vector2(-32.0f, -32.0f);
            Vector2 WorldSize = new Vector2(64.0f, 64.0f);

            // The wave space starts at Y = 32 with a height of -64, so its Y axis runs opposite to
            // the collision space.
            Vector2 WaveStart = new Vector2(-32.0f, 32.0f);
            Vector2 WaveSize = new Vector2(64.0f, -64.0f);

            m_Space = new WaveSpace(m_Room.Width, m_Room.Height, m_Room.TileSize, WaveStart, WaveSize);

            int SpatialWidth = m_Room.Width;
            int SpatialHeight = m_Room.Height;
            Box2D WorldBounds = new Box2D(WorldStart, WorldStart + WorldSize);
            m_CollisionWorld = new CollisionWorld2D(SpatialWidth, SpatialHeight, WorldBounds);

            WaveMapCollision.CreateWorld(m_Room, m_Space, m_CollisionWorld);

            // Create entity draw.
            Vector4 SpaceVec = new Vector4(WaveStart.X, WaveStart.Y, 1.0f / WaveSize.X, 1.0f / WaveSize.Y);

            m_EntityDraw = new EntityDraw(SpaceVec);
            m_EntityDraw.InitBuckets(m_GraphicsDevice);
            
            m_EntityCustomTexDB = new EntityDrawCustomTextureDB(SpaceVec);
            // Both sinks must be added here, before the prop loop below calls FindID, so that each
            // custom bucket exists in both sinks.
            m_EntityCustomTexDB.AddSink(m_EntityDraw);

            m_EntityDrawBloom = new EntityDraw(SpaceVec);
            m_EntityDrawBloom.InitBuckets(m_GraphicsDevice);
            m_EntityCustomTexDB.AddSink(m_EntityDrawBloom);
            m_EntityDrawBloom.Bloom = true;

            m_DebugWalls = false;
           

            m_FieldMap = new FieldMapRuntime(m_Room.TileSize);
            m_FieldMap.Init(m_GraphicsDevice, m_Room);

            m_CompositeSampler = new WaveSamplerComposite(m_GraphicsDevice, m_Space);

            // The field and echo resolutions are in texels, found as tile size times tile count.
            int WidthTiles = m_Room.TileSize * m_Room.Width;
            int HeightTiles = m_Room.TileSize * m_Room.Height;

            m_FieldSim = new WaveField(m_GraphicsDevice);
            m_FieldSim.Initialise(WidthTiles, HeightTiles, m_Space);
            m_FieldSim.SetParameters(m_Room.GetParams());
            m_WaveFade = m_Room.GetParams().W;
            m_WaveFade = 0.975f;
            GameMain.Inst.PlayerContext.SetSongEnabled(true);
            m_Echo = new EnvironmentEcho(m_GraphicsDevice);
            m_Echo.Initialise(WidthTiles, HeightTiles);

            m_Entities = new EntityManager(this);
            GameMain.Inst.PlayerContext.SetHub(m_NoteID == 0);

            // The player can move this far from the camera centre before the camera follows: 100
            // in the hub and 8 in other rooms.
            m_WindowThreshold = (m_NoteID == 0) ? 100.0f : 8.0f;

            m_CameraOffsetState = new CameraOffsetState();

            // Compared with each trigger's NoteID below to pick the hub's next note.
            int LastAchieved = GameMain.Inst.SaveData.NextNote();
            m_MainPlayer = new EntityPlayer(GameMain.Inst.PlayerContext);
            // The spawn point is the centre of the start exit's tile.
            m_MainPlayer.Position = m_Space.TileToWorld(new Vector2(ExitStart.X + 0.5f, ExitStart.Y + 0.5f));
            
            m_Entities.AddEntity(m_MainPlayer);

            // Camera
            m_CameraHeight = 35;

            m_Camera = new LorvoTec.Camera();
            m_Camera.Viewport = LorvoTec.Camera.FullViewPort;
            m_CameraPos = new Vector3(0.0f, m_CameraHeight, 0.0f);
            m_CameraPosAt = new Vector3(0.0f, 0.0f, 0.0f);
            m_CameraRight = new Vector3(0.0f, 0.0f, 1.0f);
            CalculateCamera(m_CameraPos);

            // Regular exits add nothing. End exits add a level trigger carrying this room's note
            // ID. Room links add a link trigger only when the level has a real link, and the entry
            // exit is passed false.
            foreach (waveroom.WaveRoomExit ex in m_Room.Exits)
            {
                Vector2 TilePos = (new Vector2(ex.X, ex.Y)) + new Vector2(0.5f, 0.5f);
                Vector2 WorldPos = m_Space.TileToWorld(TilePos);
                if (ex.Type == waveroom.WaveRoomExitType.Regular)
                {
                }
                else if (ex.Type == waveroom.WaveRoomExitType.End)
                {
                    waveroom.WaveEntityLevelTriggerDef def = new waveroom.WaveEntityLevelTriggerDef();
                    def.NoteID = m_NoteID;
                    def.TilePosition = TilePos;
                    def.LevelName = null;
                    EntityLevelTrigger tr = new EntityLevelTrigger();
                    tr.SetDef(def);
                    m_Entities.AddEntity(tr);
                }
                else if (ex.Type == waveroom.WaveRoomExitType.RoomLink)
                {
                    if (!m_Level.HasRealLinkFrom(m_Room.ID, ex.X, ex.Y))
                    {
                        continue;
                    }
                    // Add a level entity as a room link.
                    m_Entities.AddEntity(new EntityLinkTrigger(WorldPos, !m_IgnoreExit.IsEqualTo(ex)));
                }
            }

            foreach(waveroom.WaveEntityDef ed in m_Room.EntityDefs)
            {
                Entity NewEnt = null;
                // Entity types not handled below leave NewEnt null and are skipped.
                if (ed.EntityType == waveroom.WaveEntityDefType.Beast)
                {
                    NewEnt = new EntityBeast();
                    NewEnt.SetDef(ed);
                }
                else if (ed.EntityType == waveroom.WaveEntityDefType.Breakable)
                {
                    NewEnt = new EntityBreakableWall();
                    NewEnt.SetDef(ed);
                }
                else if (ed.EntityType == waveroom.WaveEntityDefType.LevelTrigger)
                {
                    NewEnt = new EntityLevelTrigger();
                    NewEnt.SetDef(ed);

                    int id = ((waveroom.WaveEntityLevelTriggerDef)ed).NoteID;
                    // In the hub, a trigger can become the next note, which is fully opaque and
                    // later pulsed. It can also become the arrival note, which is forced into its
                    // state now and given its arrival effect later in Update.
                    if (m_NoteID == 0)
                    {
                        if (LastAchieved == id)
                        {
                            m_NextNoteEntity = (EntityLevelTrigger)NewEnt;
                            m_NextNoteEntity.SetAlphaOverride(1.0f);                            
                        }
                        if (m_AchievedNoteID == id)
                        {
                            m_ArriveNoteEntity = (EntityLevelTrigger)NewEnt;
                            m_ArriveNoteEntity.SetFoceState();
                        }
                        // Trial mode locks every trigger, then unlocks those with an id below 12.
                        if (LorvoTec.GameProgress.GetInstance().IsTrial())
                        {
                            ((EntityLevelTrigger)NewEnt).SetLocked(true);
                            if (id < 12)
                            {
                                ((EntityLevelTrigger)NewEnt).SetLocked(false);
                            }
                        }
                    }

                    // Every level trigger is kept here, in the hub or not, so GetLevelTrigger can
                    // find it.
                    m_Notes.Add((EntityLevelTrigger)NewEnt);
                }
                else if (ed.EntityType == waveroom.WaveEntityDefType.Prop)
                {
                    waveroom.WaveEntityDecalDef dec = (waveroom.WaveEntityDecalDef)ed;
                    // Wave decals use the wave shader, so FindID gives them additive wave buckets;
                    // the other decal types use TexturedRaw.
                    String shader = "TexturedRaw";
                    PropAlphaMode mode = PropAlphaMode.Always;
                    switch (dec.DecalType)
                    {
                        case waveroom.DecalType.Wave:
                            shader = "Shaders\\TexturedWave";
                            mode = PropAlphaMode.Always;
                            break;
                        case waveroom.DecalType.Music:
                            mode = PropAlphaMode.Sustain;
                            break;
                        case waveroom.DecalType.Scenery:
                            mode = PropAlphaMode.Always;
                            break;
                    }
                    // Props with the same texture and shader share one bucket ID.
                    int entityTexID = m_EntityCustomTexDB.FindID(dec.TextureName, shader, BucketBlend.Additive);
                    NewEnt = new EntityPropDecal(mode, entityTexID);
                    NewEnt.SetDef(ed);
                }

                if (NewEnt != null)
                {
                    m_Entities.AddEntity(NewEnt);
                }
            }

           


            // Finaliase the entity draw buckets.
            if ((m_NoteID == 0) && (m_NextNoteEntity != null))
            {
                // In the hub, the player is moved sideways to line up with the next note's X while
                // keeping Y, and the tails are reset after this jump.
                Vector2 Pos = m_MainPlayer.Position;
                Pos.X = m_NextNoteEntity.Position.X;
                m_MainPlayer.Position = Pos;
                m_MainPlayer.ResetTails();
            }

            // Save data is loaded only after all entities exist.
            m_Entities.LoadData(GameMain.Inst.SaveData);
            // The second bucket setup runs after the prop loop, once FindID has added every custom
            // bucket to both sinks.
            m_EntityDraw.InitBuckets2(m_GraphicsDevice);
            m_EntityDrawBloom.InitBuckets2(m_GraphicsDevice);
            m_EntityDraw.Initialise(m_GraphicsDevice);
            m_EntityDrawBloom.Initialise(m_GraphicsDevice);

            GameMain.Inst.PlayerContext.SetNotSinging();
        }

        private void GenerateBreakables()
        {
        }


        /// <summary>
        /// A linear search that returns the first trigger with this note ID, or null if none has
        /// it.
        /// </summary>
        public EntityLevelTrigger GetLevelTrigger(int NoteID)
        {
            foreach (EntityLevelTrigger lt in m_Notes)
            {
                if (lt.NoteID == NoteID)
                {
                    return lt;
                }
            }
            return null;
        }

        public void AddAttractor(Vector2 Pos, float force)
        {
            m_ParticleSim.AddAttractor(Pos, force);
        }

        /// <summary>
        /// Does nothing if there is no next note, and the count only advances while one exists.
        /// </summary>
        public void Ping()
        {
            if (m_NextNoteEntity != null)
            {
                
                if (m_PingCount % 4 == 0)
                {
                    m_NextNoteEntity.Ping();
                }
                m_PingCount++;
            }
        }

        
        private void CalculateCamera(Vector3 CameraPos)
        {
            // The camera looks straight down -Y with +Z as its up vector, so screen up matches
            // world Z and the player's 2D Y maps to camera Z.
            Matrix CameraMat = LorvoTec.MatrixHelp.LookAt(CameraPos, new Vector3(0.0f, -1.0f, 0.0f), new Vector3(0.0f, 0.0f, 1.0f));
            m_Camera.SetCameraMatrix(CameraMat);
            m_Camera.Calculate();
        }

        public void Shutdown()
        {
            m_Entities.Shutdown();
        }

        public GameWorldState State { get { return m_State; } set { m_State = value; } } 
        
        
        public WaveSpace Space { get { return m_Space; } }
        public waveroom.WaveRoomExit LastExit { get { return m_IgnoreExit; } }

        // Sim:
        public EntityPlayer Player { get { return m_MainPlayer; } }

        public void Update(float fDeltaTime)
        {
            m_CameraOffsetState.Update(fDeltaTime);

            // Update Field constants
            Vector4 Consts = m_Room.GetParams();
            // Field constants are X = 1 + fade and Y = W = fade, with Z kept from the room; a fade
            // of 0.975 gives X = 1.975.
            Consts.X = 1.0f + m_WaveFade;
            Consts.Y = m_WaveFade;
            Consts.W = m_WaveFade;
    
            m_FieldSim.SetParameters(Consts);
            // Squared save progress blends parameter set 1 from 0.985 to 0.990. A progress of 0.5
            // gives 0.25, so Fade = 0.98625.
            float fProgress = GameMain.Inst.SaveData.Progress();
            fProgress *= fProgress;
            float Fade = 0.985f * (1.0f - fProgress) + 0.990f * fProgress;
            Consts.X = 1.0f + Fade;
            Consts.Y = Fade;
            Consts.W = Fade;
            m_FieldSim.SetParameter(1, Consts);

            m_TimeElapsed += fDeltaTime;
            m_TimeAcc += fDeltaTime;

            if (m_ArriveNoteEntity != null)
            {
                // Fires once, on the first update after 2 s, and is then cleared.
                if (m_TimeAcc > 2.0f)
                {
                    m_ArriveNoteEntity.Arrive(1.0f);
                    m_ArriveNoteEntity = null;
                }
            }

            if (m_NextNoteEntity != null)
            {
                float s = (float)(Math.Sin(m_TimeAcc * 3.0f));
                // The alpha swings between 0.4 and 1.0 with a period of 2π/3, about 2.09 s.
                float pulse = 0.7f + 0.3f * s;
                m_NextNoteEntity.SetAlphaOverride(pulse);

                float diff = s - m_OldSVal;
                // The change turns from falling to rising once per period at the sine's minimum,
                // which gives one Ping call per trough.
                if ((diff > 0.0f) && (m_OldSDiff < 0.0f))
                {
                    Ping();
                }
                m_OldSDiff = diff;
                m_OldSVal = s;
            }

            // First check exits.
            foreach (waveroom.WaveRoomExit ex in m_Room.Exits)
            {
                bool IsValid = true;
                if (m_IgnoreExit != null)
                {
                    if (m_IgnoreExit.IsEqualTo(ex))
                    {
                        IsValid = false;
                    }
                }

                if (IsValid && (SqDistanceToExit(ex) < 4.0f) && (ex.Type != waveroom.WaveRoomExitType.Regular))
                {
                    m_IgnoreExit = ex;
                    m_State = GameWorldState.TriggeredExit;
                    break;
                }
            }

            // Releases the ignored exit once the player is more than 2 units away, so the entry
            // exit works again after stepping off it.
            if (m_IgnoreExit != null)
            {
                if (SqDistanceToExit(m_IgnoreExit) > 4.0f)
                {
                    m_IgnoreExit = null;
                }
            }
        }

        /// <summary>
        /// Returns the squared world distance from the player to the centre of the exit's tile.
        /// </summary>
        private float SqDistanceToExit(waveroom.WaveRoomExit ex)
        {
            Vector2 TilePos = new Vector2(ex.X, ex.Y);
            TilePos = m_Space.TileToWorld(TilePos + new Vector2(0.5f, 0.5f));
            return (TilePos - m_MainPlayer.Position).LengthSquared();
        }


        /// <summary>
        /// The order matters because each pass reads the texture made before it. Entities update
        /// first, then the wave map is drawn, and the field steps on that map. The composite
        /// sampler and the echo then read the new field texture.
        /// </summary>
        private void Simulation(float fTime)
        {
            // Step entities, get final force vector.
            m_Entities.Update(fTime);

            // Update the wave map.
            m_FieldMap.DrawSim(m_SpriteBatch);

            // Update the field
            m_FieldSim.SetWaveMap(m_FieldMap.Texture);
            m_FieldSim.DrawSim(m_SpriteBatch);

            // Composite sampler
            m_CompositeSampler.Sample(m_FieldSim.Texture, m_SpriteBatch);     
            
            // Echo:
            m_Echo.DrawSim(m_FieldSim.Texture, m_FieldMap.Texture, fTime, m_SpriteBatch);
        }

        public void DrawSim()
        {
            // The depth buffer is taken off for the simulation passes and put back afterwards.
            m_GraphicsDevice.RenderState.DepthBufferEnable = false;
            DepthStencilBuffer OldDepthStencil = m_GraphicsDevice.DepthStencilBuffer;
            m_GraphicsDevice.DepthStencilBuffer = null;

            float dt = GameMain.TimeStep;
            // With Steps at 1, a frame runs one simulation step of GameMain.TimeStep.
            int Steps = 1;

            for (int x = 0; x < Steps; x++)
            {
                Simulation(dt / ((float)Steps));
            }

            m_TimeElapsed = 0.0f;

            m_GraphicsDevice.DepthStencilBuffer = OldDepthStencil;
        }

        public void Draw()
        {
            // dx and dy are measured before the window moves and are reused below for the
            // recentring offset.
            float dx = m_MainPlayer.Position.X - m_CameraPos.X;
            float dy = m_MainPlayer.Position.Y - m_CameraPos.Z;
            // The camera moves only when the player leaves the window. With a threshold of 8,
            // player X 20 and camera X 10, dx is 10, so the camera X becomes 12.
            if (dx > m_WindowThreshold)
            {
                m_CameraPos.X = m_MainPlayer.Position.X - m_WindowThreshold;
            }
            if (dx < -m_WindowThreshold)
            {
                m_CameraPos.X = m_MainPlayer.Position.X + m_WindowThreshold;
            }
            if (dy > m_WindowThreshold)
            {
                m_CameraPos.Z = m_MainPlayer.Position.Y - m_WindowThreshold;
            }
            if (dy < -m_WindowThreshold)
            {
                m_CameraPos.Z = m_MainPlayer.Position.Y + m_WindowThreshold;
            }

            // The height follows the player plus 35 times the raw offset fraction, and only the
            // recentring below uses the fraction clamped to 0..1.
            m_CameraPos.Y = m_MainPlayer.CameraHeight;
            
            // Update the current State
            float CameraHeightExtra = m_CameraOffsetState.FractionHeight();
            m_CameraPos.Y += 35.0f * CameraHeightExtra;
            CameraHeightExtra = MathHelper.Clamp(CameraHeightExtra, 0.0f, 1.0f);
            Vector3 DrawPos = m_CameraPos;
            // If the window did not move this frame, a fraction of 1 puts the draw position right
            // above the player.
            DrawPos.X += dx * CameraHeightExtra;
            DrawPos.Z += dy * CameraHeightExtra;

            CalculateCamera(DrawPos);

            // Setup the entity draw:
            m_EntityDraw.SetTextures(m_FieldSim.Texture, m_Echo.GetTexture());

            // The wave and echo results are drawn as room-sized quads centred on the wave space.
            m_EntityDraw.AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.WaveSim, Color.White);
            m_EntityDraw.AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.EchoSim, Color.White);

            m_Entities.Draw(m_EntityDraw);

            m_EntityDraw.Draw(m_GraphicsDevice, m_Camera.m_ViewProj, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            // Reset clears the queued draws so the next frame starts empty.
            m_EntityDraw.Reset();
        }

        /// <summary>
        /// Only the echo quad and the entities go into the bloom sink. It uses the camera matrix
        /// from the last Draw, so Draw should run first in each frame.
        /// </summary>
        public void DrawBloom()
        {
            m_EntityDrawBloom.SetTextures(m_FieldSim.Texture, m_Echo.GetTexture());
            m_EntityDrawBloom.AddBucketQuad(m_Space.Centre, new Vector2(0.0f, 1.0f), 32.0f, (int)EntityDrawType.EchoSim, Color.White);
            m_Entities.Draw(m_EntityDrawBloom);
            m_EntityDrawBloom.Draw(m_GraphicsDevice, m_Camera.m_ViewProj, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            m_EntityDrawBloom.Reset();
        }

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
        public CollisionWorld2D CollisionWorld { get { return m_CollisionWorld; } }
        /// <summary>
        /// A public field; Init sets it from the room's note ID.
        /// </summary>
        public float m_WindowThreshold = 8.0f;
    }
}
