/*
 * A prop that shows a song note's notation and acts as a room exit. It is either a level entry,
 * whose definition names a level, or a note pickup, whose definition has no level name. ReadData
 * resolves the note, its saved clear state and its restart count, and Reset sets the facing and
 * the entry mode. When the exit distance drops below 2 and the trigger is unlocked, Update starts
 * a delay; CommitTrigger then sets static fields on the room state, records and saves a picked-up
 * note, and schedules a new room state behind an overlay.
 */
using System;
using Microsoft.Xna.Framework;
using LorvoTec;

namespace blindgirl.Game
{
    class EntityLevelTrigger : EntityProp
    {
        public EntityLevelTrigger()
        {
            m_AlphaMode = PropAlphaMode.Sustain;
            m_Sensitivity = new Vector4(5f, 2f, 1f, 0f);
            m_Triggered = false;
            m_Cleared = false;
            m_AlphaOverride = false;
            m_LevelEntry = true;
            m_Emitter = null;
            m_Locked = false;
            m_Arrive = false;
            m_LockedTriggered = false;
            m_ForceState = false;
        }

        public void SetLocked(bool LockeD)
        {
            m_Locked = LockeD;
        }

        public override void ReadData(SaveData Data)
        {
            m_Definition = (waveroom.WaveEntityLevelTriggerDef)m_Def;

            // The note reference supplies Ping's sound cue and Draw's notation list.
            m_NoteRef = GameMain.Inst.PlayerContext.GetSongContext(1).GetSongNote(m_Definition.NoteID);
            m_Cleared = Data.HasNote(m_Definition.NoteID);
            m_RestartCount = Data.NoteRestartCount(m_Definition.NoteID);

            // NoteRestartCount returns -1 for a note that is not in the save. That is clamped to 0
            // so Draw's colour maths sees zero restarts.
            if (m_RestartCount < 0)
            {
                m_RestartCount = 0;
            }
            // For a pickup, a note with restarts on record counts as not cleared; a level entry
            // keeps its cleared state. m_LevelEntry is set by Reset and stays true until Reset
            // runs.
            if (m_RestartCount > 0 && !m_LevelEntry)
            {
                m_Cleared = false;
            }

            base.ReadData(Data);
        }

        /// <summary>
        /// Starts the arrive animation for Time seconds and clears any forced display state. Update
        /// and Draw read m_Arrive until the timer ends.
        /// </summary>
        public void Arrive(float Time)
        {
            m_Arrive = true;
            m_ForceState = false;
            m_ArriveTimer = new Timer(Time);
        }

        public void SetFoceState()
        {
            m_ForceState = true;
        }

        /// <summary>
        /// The emitter is created and added to the field once, then reused. Each ping re-enables it
        /// at this position with a green wave of amplitude 10 and plays the note's cue, and Update
        /// disables the emitter when the 0.2 s ping timer ends.
        /// </summary>
        public void Ping()
        {
            if (m_Emitter == null)
            {
                m_Emitter = new WaveEmitter();
                m_World.Field.AddEmitter(m_Emitter);
            }

            m_Emitter.Enabled = true;
            m_Emitter.Position = this.Position;
            m_Emitter.Amplitude = 10f;
            m_Emitter.Col = new Vector4(0f, 1f, 0f, 0f);

            Microsoft.Xna.Framework.Audio.Cue snd = AudioManager.GetInstance().GetFXCue(m_NoteRef.SoundCue);
            snd.SetVariable("NoteVolume", 100);
            snd.Play();

            m_PingTimer = new LorvoTec.Timer(0.2f);
        }

        public override void Reset()
        {
            base.Reset();

            waveroom.WaveEntityLevelTriggerDef def = (waveroom.WaveEntityLevelTriggerDef)m_Def;

            // Rotation is in degrees. Taking (sin, cos) of the radians gives a unit facing where 0
            // degrees points along +Y and 90 degrees gives (1, 0).
            float rads = def.Rotation;
            rads = rads * 3.14159f / 180f;

            m_Direction = new Vector2((float)Math.Sin(rads), (float)Math.Cos(rads));

            // A definition with a level name makes a level entry; one without a level name makes a
            // note pickup.
            m_LevelEntry = def.LevelName != null;
        }

        public override void Init(GameWorld World)
        {
            base.Init(World);
        }

        public override void Shutdown(GameWorld World)
        {
            m_World = null;
            base.Shutdown(World);
        }

        public override void Update(float fTime)
        {
            if (m_Emitter != null) 
            {
                m_PingTimer.Update(fTime);
                if (m_PingTimer.IsFinished())
                {
                    m_Emitter.Enabled = false;
                }
            }

            float dist = m_World.SqDistanceToExit(this.Position);

            // Fires at most once, when the world's exit distance for this position falls below 2.
            // A locked trigger does not fire; instead it sets the room state's locked-note flag
            // once.
            if (dist < 2.0f && !m_Triggered)
            {
                if (!m_Locked)
                {
                    m_Triggered = true;
                    // The camera zooms out only outside the hub. The player is flagged immune from
                    // this point on.
                    if (!GameMain.Inst.PlayerContext.InHub())
                    {
                        m_World.CameraOffsetState.SetZoomOut(5f);
                    }
                    m_TriggerTimer = new Timer(0.1f);
                    EntityPlayerBG.Immune = true;
                    waveroom.WaveEntityLevelTriggerDef def = (waveroom.WaveEntityLevelTriggerDef)m_Def;

                    // An uncleared pickup gets a ping, a 1.5 s arrive animation and a 1 s delay
                    // before committing, instead of the default 0.1 s.
                    if (def.LevelName == null && !m_Cleared)
                    {
                        Ping();
                        Arrive(1.5f);
                        m_TriggerTimer = new Timer(1.0f);
                    }
                }
                else
                {
                    if (!m_LockedTriggered)
                    {
                        m_LockedTriggered = true;
                        blindgirl.GameStates.GameStateRoom.LockedNoteTriggered = true;
                    }
                }
            }
            if (m_Triggered)
            {
                m_TriggerTimer.Update(fTime);
                if (m_TriggerTimer.IsFinished())
                {
                    // After committing, the timer is replaced with a 10000 s one. Since
                    // m_Triggered stays true, this keeps CommitTrigger from running again within
                    // that time.
                    m_TriggerTimer = new Timer(10000f);
                    CommitTrigger();
                    if (m_Definition.LevelName == null)
                    {
                        AudioManager.GetInstance().StartMusic("success_jingle");
                    }
                }
            }

            if (m_Arrive)
            {
                m_ArriveTimer.Update(fTime);
                if (m_ArriveTimer.IsFinished())
                {
                    // When the arrive animation ends, an entry pings, while a pickup flips its
                    // displayed state through m_ForceState.
                    if (m_LevelEntry)
                    {
                        Ping();
                    }
                    else
                    {
                        m_ForceState = true;
                    }
                    m_Arrive = false;
                }
            }

            base.Update(fTime);
        }

        /// <summary>
        /// For an entry, the room state gets the level path under Data/Levels/ and the note ID. For
        /// a pickup, the next level is cleared and the note is recorded with the room's restart
        /// count and saved. If the record was new or improved, the song is disabled, the hub poem
        /// key is built from the note count (3 notes gives level3outro) and the restart flag is
        /// cleared. Stage completion is flagged when the song's completion status changed or all
        /// its notes are held.
        /// </summary>
        void CommitTrigger()
        {
            waveroom.WaveEntityLevelTriggerDef def = (waveroom.WaveEntityLevelTriggerDef)m_Def;

            HudOverlayState overlayState = HudOverlayState.LevelEnter;

            if (def.LevelName != null)
            {
                string levelName = "Data/Levels/" + def.LevelName;
                GameStates.GameStateRoom.NextLevel = levelName;
                GameStates.GameStateRoom.NoteID = def.NoteID;
            }
            else
            {
                GameStates.GameStateRoom.NextLevel = null;
                GameStates.GameStateRoom.NoteID = 0;

                overlayState = HudOverlayState.LevelComplete;

                int prevComplete = GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus();
                bool itAdded = GameMain.Inst.SaveData.AddNote(def.NoteID, GameStates.GameStateRoom.RestartCount);
                GameMain.Inst.SaveGame();
                if (itAdded)
                {
                    GameMain.Inst.PlayerContext.SetSongEnabled(false);
                    
                    int noteC = GameMain.Inst.SaveData.NoteCount();
                    GameStates.GameStateRoom.NextHubPoem = "level" + noteC.ToString() + "outro";
                    GameStates.GameStateRoom.AchievedNoteID = def.NoteID;

                    GameStates.GameStateRoom.RestartRoom = false;
                }
                if (prevComplete != GameMain.Inst.PlayerContext.GetSongContext(1).CompleteStatus() ||
                    GameMain.Inst.PlayerContext.GetSongContext(1).HasAllNotes())
                {
                    GameStates.GameStateRoom.StageComplete = true;
                }
            }

            // overlayState can only be LevelEnter or LevelComplete here, so a new room state is
            // pushed behind the overlay on every commit.
            if (overlayState != HudOverlayState.GameComplete)
            {
                GameStateStackRequest req = new GameStateStackRequest();
                req.State = new GameStates.GameStateRoom();
                req.Action = GameStateAction.Push;
                GameMain.Inst.Overlay.ScheduleState(req, overlayState);
            }
        }

        /// <summary>
        /// Returns 0 until ReadData has stored the typed definition.
        /// </summary>
        public int NoteID
        {
            get
            {
                if (m_Definition != null)
                {
                    return m_Definition.NoteID;
                }
                return 0;
            }
        }

        /// <summary>
        /// Once set, the override alpha replaces the computed alpha in every later Draw. No method
        /// of this class clears it.
        /// </summary>
        public void SetAlphaOverride(float Alpha)
        {
            m_AlphaOverrideValue = Alpha;
            m_AlphaOverride = true;
        }

        public override void Draw(EntityDraw sink)
        {
            Vector4 passColour = new Vector4(0f, 1f, 0f, 1f);
            Vector4 failColour = new Vector4(1f, 0f, 0f, 1f);

            Vector4 finalColour = new Vector4(1f, 1f, 1f, 1f);

            // Cleared entries and uncleared pickups are tinted from green toward red by restart
            // count n, with passF = 1/(1+n). n=0 gives pure green. n=1 gives passF 0.5, so red and
            // green are both full. n=3 gives passF 0.25, so red is full and green is 0.5. All
            // other cases stay white.
            if ((m_Cleared && m_LevelEntry) || (!m_LevelEntry && !m_Cleared))
            {
                float passF = 1f / (1f + m_RestartCount);
                float failF = (1f - passF) *2.0f;
                failF = MathHelper.Clamp(failF, 0f, 1f);

                float passM = passF * 2.0f;
                passM = MathHelper.Clamp(passM, 0f, 1f);


                finalColour = failColour * failF + passColour * passM;
            }



            Microsoft.Xna.Framework.Color alphaColor = new Microsoft.Xna.Framework.Color(finalColour);
            float aFinal = MathHelper.Clamp(m_Alpha, 0f, 1f);
            // In the bloom pass only the alpha above 0.7 shows. In the normal pass an entry draws
            // fully opaque. The override then wins in both passes, and a locked trigger forces 0.3
            // over everything.
            if (sink.Bloom)
            {
                aFinal = MathHelper.Clamp(m_Alpha-0.7f, 0f, 1f);
            }
            else
            {
                if (m_LevelEntry)
                {
                    if (!m_AlphaOverride)
                    {
                        aFinal = 1f;
                    }

                }
            }

            if (m_AlphaOverride)
            {
                aFinal = m_AlphaOverrideValue;
            }

            int shapeOff = 0;
            int shapeOn = 0;

            // An offset of 6 is added to each notation index. The displayed state starts as
            // cleared and is inverted by m_ForceState. Entries use the offset when they are not
            // shown as on, and pickups use it when they are shown as on.
            bool dispOn = m_Cleared;

            if (m_ForceState)
            {
                dispOn = !dispOn;
            }

            if (dispOn)
            {
                if (!m_LevelEntry)
                {
                    shapeOff = 6;
                }
            }
            else
            {
                if (m_LevelEntry)
                {
                    shapeOff = 6;
                }

            }

            // During arrive, the steady frame uses offset 6 and the animated pass uses offset 0.
            if (m_Arrive)
            {
                shapeOn = 0;
                shapeOff = 6;
            }

            if (m_Locked)
            {
                aFinal = 0.3f;
            }

            alphaColor.A = (byte)(255f * aFinal);

            float sizeMult = 2.5f;
            // Entries draw their notation at twice the size of pickups.
            if (m_LevelEntry)
            {
                sizeMult = 5.0f;
            }

            {
                Vector2 thePos = m_Position;

                // The steady notation is skipped during arrive, when the animated pass below draws
                // instead.
                if (!m_Arrive)
                foreach (NotationEntry e in m_NoteRef.NotationList)
                {
                    sink.AddBucketQuad(thePos + e.Offset, m_Direction, e.Size * sizeMult, e.Notation + shapeOff, alphaColor);
                }

                if (m_Arrive)
                {
                    // For an entry, alpha rises with progress while sink.TheY falls from 10 to 0.
                    // For a pickup, alpha falls while TheY rises from 0 to 10. TheY is reset to 0
                    // afterwards so it does not carry into later draws.
                    float animVal = m_ArriveTimer.Progress();
                    float parVal = animVal;
                    if (m_LevelEntry)
                    {
                        parVal = 1.0f - animVal;
                    }
                    else
                    {
                        animVal = 1.0f - animVal;
                    }

                    alphaColor.A = (byte)((255f * aFinal) * animVal);
                    sink.TheY = parVal * 10f;
                    foreach (NotationEntry e in m_NoteRef.NotationList)
                    {
                        sink.AddBucketQuad(thePos + e.Offset, m_Direction, e.Size * sizeMult, e.Notation + shapeOn, alphaColor);
                    }
                    sink.TheY = 0f;
                }


                base.Draw(sink);
            }
        }

        bool m_Triggered;
        bool m_Locked;
        bool m_LockedTriggered;
        waveroom.WaveEntityLevelTriggerDef m_Definition;
        SongNote m_NoteRef;
        bool m_Cleared;
        int m_RestartCount;

        bool m_LevelEntry;

        bool m_AlphaOverride;
        float m_AlphaOverrideValue;
        LorvoTec.Timer m_TriggerTimer;

        WaveEmitter m_Emitter;

        LorvoTec.Timer m_PingTimer;

        bool m_Arrive;
        bool m_ForceState;
        LorvoTec.Timer m_ArriveTimer;
    }
}
