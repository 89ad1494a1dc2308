/*
 * Drives the player character: each frame `Update` reads the master gamepad, moves and collides
 * the girl, and turns stick and button input into footstep and singing wave emitters registered
 * with the world. It then forwards her position and the emitter amplitudes to the `PlayerContext`.
 * Holding X outside the hub for three seconds starts a scream exit that fades her out and
 * schedules a fresh `GameStateRoom`. `Draw` uses time accumulated by `Update` to advance the
 * sprite and tail animations, and also draws the floating sleep letters kept by a `ZEntrySystem`.
 * The same file holds the saved profile settings (volumes, colour-blind mode, vibration) behind
 * static `GameProfile` accessors, plus the pooled particle list behind the sleep letters.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using LorvoTec;
using LorvoTec.Collision;
using LorvoTec.Reuse;
using blindgirl.GameStates;

namespace blindgirl.Game 
{
    /// <summary>
    /// Call order matters: `Init` must run before `Update`, because collision and exit use
    /// `m_World`, and `Shutdown` clears `m_World` again. `Update` gathers frame time that only the
    /// next `Draw` consumes.
    /// </summary>
    internal class EntityPlayer : Entity
    {
        private static float MaxSingAmplitudeStart = 5.0f;
        private static float MaxSingAmplitudeEnd = 15.0f;
        private static float MaxFootStepAmplitude = 2.0f;

        /// <summary>
        /// Static, so it is shared across instances; every new player resets it to false in the
        /// constructor.
        /// </summary>
        public static bool Immune = false;

        public EntityPlayer(PlayerContext context)
        {
            TriggerExitExternal = false;
            // Exposed read-only through `CameraHeight`.
            m_CameraHeight = 35.0f;
            m_Random = new Random();
            m_Context = context;
            EntityPlayer.Immune = false;
            m_CommitFinished = false;
            m_Active = true;
            m_ExitMusicStart = false;
            // Footstep emitter (red). Its amplitude is rewritten every moving frame, and it is
            // reported as the X component of the event data.
            m_EmitterSteps = new WaveEmitter();
            m_EmitterSteps.Enabled = true;
            m_EmitterSteps.Amplitude = 5.0f;
            m_EmitterSteps.Position = new Vector2(100, 100);
            m_EmitterSteps.Col = new Vector4(1, 0, 0, 1);
            m_AnimState = PlayerAnimState.Default;

            // Singing and scream emitter (green while singing). It is disabled at the start of
            // each singing block and re-enabled only while the voice is audible, and is reported
            // as the Y component of the event data.
            m_EmitterGen = new WaveEmitter();
            m_EmitterGen.Enabled = true;
            m_EmitterGen.Amplitude = 1;
            m_EmitterGen.Position = new Vector2(100, 100);
            m_EmitterGen.Col = new Vector4(0, 1, 0, 1); ;

            m_ZSystem = new ZEntrySystem();
            // The sleep letters drift slowly upward with very little sideways wobble and are drawn
            // with the Q draw type.
            m_ZSystem.SetStaticVel(new Vector2(0, 0.3f));
            m_ZSystem.SetXNoiseScale(0.01f);
            m_ZSystem.SetDrawType((int)EntityDrawType.Q);
            // The first letter appears 0.1 s after idling starts; later ones are spaced 0.8 s
            // apart, set in `UpdatePlayer`.
            m_ZTimer = new Timer(0.1f);
            m_MakeZs = false;

            m_Position = new Vector2(0, 0);
            m_StepTimer = new Timer(1.0f);
            m_Velocity = new Vector2(0, 0);
            m_TimeAcc = 0;
            m_TimeAccStep = 0;
            m_FrameTimeAcc = 0;
            m_OldSetpVal = 0;
            m_OldSetpDiff = 0;
            m_TimeAccDebug = 0;

            m_TriggerExit = false;
            m_Tired = 0;

            m_Turn = 0;
            m_TurnDir = -1;
            // The first idle animation fires after 5 s without input; later waits come from
            // `ResetIdleTimer`.
            m_IdleTimer = new Timer(5.0f);
            m_IdleTime = 0.0f;
            m_SuicideTimer = new Timer(3.0f);
            
            m_Direction = new Vector2(0, 1);
            m_TailL = new BgTail();
            m_TailR = new BgTail();

            m_FrameFrac = 0;
            
            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_map");
            m_PlayerAnimDB = new PlayerAnimDB(sheet);

            sheet = TextureManager.GetInstance().Sheet("Textures/blindgirl/girl_tail_left");
            // The number of horizontal frames in the left tail sheet sets where `m_TailFrameFrac`
            // wraps, and the right tail is drawn with the same frame index.
            m_TailFrames = sheet.WidthCount;
            m_TailFrameFrac = 0;
        }


        public void SetActive(bool Active)
        {
            m_Active = Active;
        }


        /// <summary>
        /// After the base reset moves the entity, the tails must be rebuilt at the new position, or
        /// they would stretch from wherever they were before.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            ResetTails();
        }

        
        public void ResetTails()
        {
            // Each tail is laid out as a one-unit segment hanging straight down from a point half
            // a unit to one side of the body.
            Vector2 v = Position + new Vector2(0.5f, 0.0f);
            m_TailL.SetUp(v, v + new Vector2(0.0f, -1.0f));

            v = Position + new Vector2(-0.5f, 0.0f);
            m_TailR.SetUp(v, v + new Vector2(0.0f, -1.0f));

        }


        /// <summary>
        /// `m_Random.Next(10)` returns 0 to 9, so values 6 to 9 (four in ten) pick `Idle` and 0 to
        /// 5 (six in ten) pick `Blink`. Either one plays for 1 s, and `UpdatePlayer` then returns
        /// `m_IdleState` to `Default`.
        /// </summary>
        private void PlayIdle()
        {
            m_PlayIdleTimer = new Timer(1.0f);

            int rand = m_Random.Next(10);

            if (rand > 5)
            {
                m_IdleState = PlayerAnimState.Idle;
            }
            else
            {
                m_IdleState = PlayerAnimState.Blink;
            }
        }
        

        /// <summary>
        /// Any input that counts as activity stops the sleep letters and restarts the idle wait at
        /// 4 + `Next(10)`, which gives a whole number of seconds from 4 to 13.
        /// </summary>
        private void ResetIdleTimer()
        {
            m_MakeZs = false;
            m_IdleTime = 0.0f;
            m_IdleTimer = new Timer(4+m_Random.Next(10));
        }


        public override void Init(GameWorld World)
        {
            m_World = World;
            // Both emitters are registered with the world here and unregistered in `Shutdown`, so
            // the two calls must stay paired.
            World.RegisterEmitter(m_EmitterSteps);
            World.RegisterEmitter(m_EmitterGen);
            base.Init(World);
        }


        public override void Shutdown(GameWorld World)
        {
            World.UnregisterEmitter(m_EmitterSteps);
            World.UnregisterEmitter(m_EmitterGen);
            // Returns every live sleep letter to the shared pool before the world reference is
            // dropped.
            m_ZSystem.Shutdown();
            m_World = null;
        }

        /// <summary>
        /// Runs only until the exit scream is triggered. It handles idling, movement with footstep
        /// sound and rumble, collision push-out, and singing, in that order, and settles
        /// `m_AnimState` for `Draw`.
        /// </summary>
        private void UpdatePlayer(InputPlayer state, float fDeltaTime)
        {

            m_IdleTime += fDeltaTime;
            m_ZSystem.Update(fDeltaTime);

            Vector2 stick = state.CurState.ThumbSticks.Left;
            PlayerAnimState LastState = m_AnimState;

            // While the HUD overlay is up, the stick is treated as centred, so the player neither
            // moves nor turns.
            if (GameMain.Inst.Overlay.IsActive())
            {
                stick = new Vector2(0, 0);
            }

            // Only stick X beyond ±0.1 changes the facing target. The last direction is kept
            // otherwise, so `m_Turn` keeps easing toward it.
            if (stick.X > 0.1f)
            {
                m_TurnDir = 1.0f;
            }
            else if (stick.X < -0.1f)
            {
                m_TurnDir = -1.0f;
            }

            // At 5 units per second, a full swing of `m_Turn` between 0 and 1 takes 0.2 s. The
            // value stays in [0,1] and drives the sprite and tail mirroring.
            m_Turn += m_TurnDir * fDeltaTime * 5.0f;
            m_Turn = MathHelper.Clamp(m_Turn, 0.0f, 1.0f);

            float length = stick.Length();
            { // moving!
                float sensitivity = 0.2f;
                m_EmitterSteps.Amplitude = 0.0f;
                // The step phase is sampled before `m_TimeAccStep` advances this frame, so
                // footsteps follow a sine whose phase speed depends on stick deflection.
                float setp = (float)Math.Sin(m_TimeAccStep); // step value.
                m_MoveState = 0;
                // The default animation is whatever idle sub-state is playing; walking, running or
                // singing overwrite it later in the frame.
                m_AnimState = m_IdleState;

                m_IdleTimer.Update(fDeltaTime);

                // An idle animation starts only when none is already playing. Starting one also
                // switches on the sleep letters, which keep spawning until `ResetIdleTimer` is
                // called.
                if (m_IdleTimer.IsFinished() && m_IdleState == PlayerAnimState.Default)
                {
                    PlayIdle();
                    m_MakeZs = true;
                }

                if (m_MakeZs)
                {
                    m_ZTimer.Update(fDeltaTime);

                    if (m_ZTimer.IsFinished())
                    {
                        m_ZTimer = new Timer(0.8f);
                        float xps = (float)m_Random.NextDouble()*2-1;
                        // X is random in [-1,1] and Y is 1 + (1-|x|)*0.5, so letters spawn on an
                        // arc: 1.5 above the player at the centre and 1.0 at the edges.
                        Vector2 dir = new Vector2(xps, 1.0f+(1.0f-Math.Abs(xps))*0.5f);
                        
                        m_ZSystem.AddZEntry(m_Position+dir);


                    }
                }


                // `m_PlayIdleTimer` is created by `PlayIdle`, the only place that sets a
                // non-default idle state, so it exists whenever this branch runs.
                if (m_IdleState != PlayerAnimState.Default)
                {
                    m_PlayIdleTimer.Update(fDeltaTime);

                    if (m_PlayIdleTimer.IsFinished())
                    {
                        m_IdleState = PlayerAnimState.Default;
                        m_IdleTimer = new Timer(5.0f); 
                    }
                }



                // A deflection above 0.2 counts as movement, and moving cancels any song with a
                // cough.
                if (length > sensitivity)
                {
                    ResetIdleTimer();
                    if (m_Context.IsSinging())
                    {
                        m_Context.StopSong();

                        AudioManager.GetInstance().PlayFXCue("cough");

                    }
                    m_Direction = stick;

                    // The stick length is above 0.2 here; the guard only keeps `Normalize` away
                    // from a zero vector.
                    if(m_Direction.LengthSquared() > 0.00001f)
                        m_Direction.Normalize();

                    m_AnimState = PlayerAnimState.Walk;
                    m_MoveState = 1;
        
                    // Above 0.7 deflection the state becomes run (`m_MoveState` 2); otherwise it
                    // is walk (1).
                    if(length > 0.7f)
                    {
                        m_MoveState = 2;
                        m_AnimState = PlayerAnimState.Run;
                    }

                    // Speed is 4 world units per second per unit of stick deflection.
                    m_Velocity = stick * 4;
                    m_Position = m_Position + m_Velocity * fDeltaTime;
                    m_EmitterSteps.Position = m_Position;
                    m_StepTimer.Update(fDeltaTime);

                    // Maps deflection from the (0.2, 1] range onto (0, 1]. For example, length 0.6
                    // gives mov 0.5, so stepssecond = 5 + 20*0.5 = 15 radians per second.
                    float mov = (length - sensitivity) / (1 - sensitivity);
                    float stepssecond = 5 + (20) * mov;

                    // This makes the animation sync fabulously!
                    m_StepPerSec = stepssecond / 6.28318f;

                    m_TimeAccStep = m_TimeAccStep + fDeltaTime * stepssecond;

                    // The difference turns from positive to negative only at the crest of the
                    // sine, so the step sound, trigger flag, volume and left rumble fire once per
                    // cycle. Volume runs from 50 at the lightest push to 100 at full deflection.
                    float diff = setp - m_OldSetpVal;
                    if (diff < 0 && m_OldSetpDiff > 0)
                    {
                        AudioManager.GetInstance().PlayFX("Step");
                        m_StepTrigger = true;

                        AudioManager.GetInstance().SetVariable("StepVolume", (0.5f+0.5f*mov)*100);

                        // play HARD if stepping very hard.
                        InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.05f + mov * 0.1f);
                    }
                    m_Tired += mov * 0.3f * fDeltaTime;
                    m_OldSetpVal = setp;
                    m_OldSetpDiff = diff;

                    m_EmitterSteps.Enabled = true;
                    // The footstep wave is signed: it swings between ±2*mov². At mov 0.5 that is
                    // ±0.5.
                    m_EmitterSteps.Amplitude = MaxFootStepAmplitude*mov*mov*setp;
                }

            } { // anim tired.
                m_Tired -= fDeltaTime*0.05f;
            }

            { // Collision.
                // The body is a unit circle. Each contact found against it pushes the position out
                // by normal times depth, applied one after another over the list from a single
                // query.
                Circle2D circ = new Circle2D(m_Position, 1);
                m_CollisionList.Clear();
                m_World.CollisionWorld.Collide(circ, this, m_CollisionList);
                foreach(Collision2D col in m_CollisionList)
                {
                    m_Position = m_Position + col.Normal*col.Depth;


                    // Power is how directly the facing points into the surface, with negative
                    // values clamped to 0. A head-on wall gives 1 and a right-side rumble of 0.5.
                    float power = -Vector2.Dot(col.Normal, m_Direction);
                    if (power < 0)
                    {
                        power = 0.0f;
                    }

                    InputManager.GetInstance().RumbleHubMaster().Right.AddRumble(0.5f*power);

                }
            }

            { // singing!



                m_EmitterGen.Enabled = false;

                // A press starts a song only when the movement block above left `m_MoveState` at
                // 0, so the song cannot begin while the stick is past 0.2.
                if (state.JustPressed(Buttons.A))
                {
                    ResetIdleTimer();
                    if (m_MoveState == 0)
                    {
                        m_Context.StartSong();
                    }
                }
                if (m_Context.IsSinging() )                
                {
                    m_AnimState = PlayerAnimState.Sing;
                    ResetIdleTimer();

                }

                // Below 0.02 the voice is treated as silent: the emitter stays disabled and the
                // oscillation phase restarts from 0.
                float vol = m_Context.Volume();
                if (vol > 0.02f )
                {
                    m_EmitterGen.Position = m_Position + new Vector2(0, 0.1f);
                    m_TimeAcc += fDeltaTime;
                    float analog = (float)Math.Sin(m_TimeAcc*30);

                    float progress = GameMain.Inst.SaveData.Progress();
                    // Interpolates the peak from 5 at zero save progress to 15 at full progress.
                    // For example, progress 0.5 gives 10, and a volume of 0.8 then gives 8.
                    float MaxAmplitude = (1 - progress) * MaxSingAmplitudeStart + progress * MaxSingAmplitudeEnd;

                    MaxAmplitude *= vol;

                    // A 30 rad/s sine makes the wave oscillate at about 4.8 Hz between
                    // ±MaxAmplitude.
                    m_EmitterGen.Amplitude = (analog * MaxAmplitude);
                    m_EmitterGen.Enabled = true;

                    m_EmitterGen.Col = new Vector4(0, 1, 0, 1);
                }
                else
                {
                    m_TimeAcc = 0;
                }


                // The context receives the position as its AI target every frame the player is
                // controllable.
                m_Context.AITarget = m_Position;

                // anim change :(
                if (m_AnimState != LastState)
                {
                    // Any change of animation restarts its frames from zero, so the new clip does
                    // not begin partway through.
                    m_FrameFrac = 0;
                }


            }
        }

        /// <summary>
        /// Runs once because of the `m_TriggerExit` guard. Setting the static `TriggerExitExternal`
        /// as well keeps `Update` calling here each frame, and those later calls do nothing.
        /// </summary>
        private void TriggerExit()
        {
            // start scream.
            if (!m_TriggerExit)
            {
                m_TriggerExit = true;
                TriggerExitExternal = true;
                // The 5 s exit timer drives the fade in `Draw`, the 2 s scream wave in `Update`,
                // and the automatic `CommitExit`.
                m_ExitTimer = new Timer(5.0f);
                m_World.CameraOffsetState.SetZoomOut(5.0f);
                m_Context.StopSong();
                // Besides stopping the current song, singing is disabled in the shared context so
                // it cannot restart during the exit.
                GameMain.Inst.PlayerContext.SetSongEnabled(false);
                m_MoveState = 0;

                AudioManager.GetInstance().PlayFX("scream_girl");
            }
        }


        public Vector2 Velocity
        {
            get
            {
                return m_Velocity;
            }
        }


        /// <summary>
        /// Event data carries the footstep amplitude in X and the voice or scream amplitude in Y,
        /// and is sent with the position to `PlayerContext.Update`.
        /// </summary>
        public override void Update(float fDeltaTime)
        {
            if (!m_Active)
            {
                return;
            }

            Vector4 eventdata = new Vector4(0,0,0,0);
            m_StepTrigger = false;

            InputPlayer state = InputManager.GetInstance().DirectPadStateMaster();

            if(!m_TriggerExit)
            {
                // Once the exit has started, movement, collision and singing stop, and the player
                // stays where she was.
                UpdatePlayer(state, fDeltaTime);
                if (m_EmitterSteps.Enabled)
                {
                    eventdata.X = m_EmitterSteps.Amplitude;
                }
            }

            // The static flag lets code outside this entity start the scream exit.
            if (TriggerExitExternal)
            {
                TriggerExit();
            }

            m_SuicideCountdown = false;
            // X must be held continuously outside the hub; releasing it, or entering the hub,
            // resets the countdown to 3 s.
            if (!m_TriggerExit && state.CurState.IsButtonDown(Buttons.X) && !m_Context.InHub())
            {    
                ResetIdleTimer();

                m_SuicideCountdown = true;

                // start suicide timer.
                m_SuicideTimer.Update(fDeltaTime);


                // (3-x)*10 = 30, 20, 10
                int testValue = (int)m_SuicideTimer.TimeLeft();

                // `m_LastTickCount` starts at 3, so the first tick plays as soon as the time left
                // truncates to 2. That first tick has pitch 10, and the following ticks rise to 20
                // and then 30.
                if (m_LastTickCount != testValue)
                {
                    m_LastTickCount = testValue;

                    // tick tick 
                    Cue cue = AudioManager.GetInstance().PlayFXCue("SuicideTimer");
                    cue.SetVariable("Pitch", ((3-testValue)*10)); 
                }

                if (m_SuicideTimer.IsFinished())
                {
                    TriggerExit();
                }
            }
            else
            {
                // Resetting the countdown here means any interruption restarts the full three
                // seconds.
                m_SuicideTimer = new Timer(3.0f);
                m_LastTickCount = 3;
            }

            if (m_TriggerExit)
            {
                m_AnimState = PlayerAnimState.Scream;

                m_EmitterGen.Position = m_Position + new Vector2(0,0.5f);

                // For the first 2 s of the exit, the emitter produces a blue wave at the fixed
                // starting sing amplitude of 5, whatever the save progress.
                if (m_ExitTimer.TimeElapsed() < 2.0f)
                {
                    m_TimeAccDebug += fDeltaTime;
                    float analog = (float)Math.Sin(m_TimeAccDebug * 30);

                    float maxAmplitude = MaxSingAmplitudeStart;

                    m_EmitterGen.Amplitude = (analog * maxAmplitude);
                    m_EmitterGen.Enabled = true;

                    m_EmitterGen.Col = new Vector4(0.1f, 0.2f, 1, 1);
                }
                m_ExitTimer.Update(fDeltaTime);
                if (m_ExitTimer.Progress() > 0.7f && !m_ExitMusicStart)
                {
                    m_ExitMusicStart = true;
                }
                // Pressing X again skips the rest of the 5 s scream; `CommitExit` ignores repeat
                // calls.
                if (m_ExitTimer.IsFinished() || state.JustPressed(Buttons.X) )
                {
                    CommitExit();
                }


            }
            


            if (m_EmitterGen.Enabled)
            {
                eventdata.Y = m_EmitterGen.Amplitude;
            }

            m_Context.Update(fDeltaTime, m_Position, eventdata);

            // Time accumulates here until `Draw` uses it to advance the frames, so several updates
            // between draws all count.
            m_FrameTimeAcc += fDeltaTime;
            UpdateTails(fDeltaTime);

            base.Update(fDeltaTime);
        }


        private void UpdateTails(float fTime)
        {
            // Fixed tail anchor offsets from the body centre, scaled by 1.5.
            Vector2 lv = new Vector2(0.453125f, 0.609375f) * 1.5f;
            Vector2 rv = new Vector2((float)(-0.6875), 0.0f) * 1.5f;
            // The X offset is multiplied by (m_Turn-0.5)*2, which runs from -1 to 1. Turning
            // therefore mirrors each anchor to the other side of the body.
            Vector2 v = Position +  lv * new Vector2((m_Turn - 0.5f) * 2.0f, 1.0f);

            m_TailL.Anchor = v;
            m_TailL.Update(fTime);

            v = Position +  rv * new Vector2((m_Turn - 0.5f) * 2.0f, 1.0f);

            m_TailR.Anchor = v;
            m_TailR.Update(fTime);

        }


        /// <summary>
        /// The `m_CommitFinished` guard makes sure the room request is scheduled only once.
        /// </summary>
        private void CommitExit()
        {
            if (!m_CommitFinished)
            {
                m_CommitFinished = true;

                // Unless a restart of the same room was requested, the next level is cleared.
                if (!GameStateRoom.RestartRoom)
                {
                    GameStateRoom.NextLevel = null;
                }

                GameStateStackRequest req = new GameStateStackRequest();
                req.State = new GameStateRoom();
                req.Action = GameStateAction.AddState_with_Transition;
                // The overlay transition depends on the flag: a room swap for a restart, otherwise
                // a menu swap.
                GameMain.Inst.Overlay.ScheduleState(req, GameStateRoom.RestartRoom? HudOverlayState.StateRoomSwop : HudOverlayState.StateMenuSwop);
            }
        }


        public override void Draw(EntityDraw sink)
        {
            if (!m_Active)
            {
                return;
            }

            // The sleep letters are drawn before the visibility checks, so they appear in both the
            // normal and the bloom pass.
            m_ZSystem.Draw(sink, new Vector4(1,1,1,1));

            float Alpha = 1.0f;

            if (m_TriggerExit)
            {
                float time = m_ExitTimer.TimeElapsed();

                // Over the first 2 s of the exit, the normal pass fades from 1 to 0 while the
                // bloom pass fades from 0 to 1. Outside the exit, nothing of the player is drawn
                // in bloom.
                time *= 0.5f;
                time = MathHelper.Clamp(time, 0, 1);
                if (!sink.Bloom)
                {
                    Alpha = 1 - time;
                }
                else
                {
                    Alpha = time;
                }

            }
            else if (sink.Bloom)
            {
                return;
            }


            EntityDraw2DBucket bucket = sink.GetBucket((int)EntityDrawType.GirlAnim);
            bucket.UseLocalMatrix = true;
            // An `m_Turn` of 0 rotates the sprite by π and an `m_Turn` of 1 leaves it unrotated,
            // which matches the turn direction set from the stick.
            Matrix m = Matrix.CreateRotationZ((1- m_Turn) * 3.14159f);
            bucket.LocalMatrix = m;



            PlayerAnimDBState state = m_PlayerAnimDB.State(m_AnimState);
            float r = state.FramesPerSecond;

            // Walking and running tie the frame rate to step frequency. For example, 2.39 steps/s
            // times the clip rate times 0.25 keeps the legs in time with the footstep sound.
            if (m_AnimState == PlayerAnimState.Run || m_AnimState == PlayerAnimState.Walk)
            {
                r = m_StepPerSec * state.FramesPerSecond * 0.25f;
            }                
            m_FrameFrac = m_FrameFrac + m_FrameTimeAcc * r;

            m_TailFrameFrac = m_TailFrameFrac + m_FrameTimeAcc * 10.0f;

            m_FrameTimeAcc = 0;
            
            // Wraps the fractional frame back into the clip's range. A large time jump may take
            // several loop passes.
            while (m_FrameFrac > state.FrameCount)
            {
                m_FrameFrac = m_FrameFrac - state.FrameCount;
            }

            while (m_TailFrameFrac > m_TailFrames)
            {
                m_TailFrameFrac = m_TailFrameFrac - m_TailFrames;
            }

            int anim = (int)m_FrameFrac;
            // The frame index is an offset into the clip's row of the sprite sheet.
            anim = anim + state.RowFrame;

            Color Col = new Color(new Vector4(1, 1, 1, Alpha));

            Vector2 dir = new Vector2(0, 1);
            bool allowturn = true;
            // While walking or running, the sprite faces the movement direction rotated by
            // `MatrixHelp.Left2D`, the bucket rotation is cleared, and the tails are not drawn.
            if (m_MoveState > 0)
            {
                dir = MatrixHelp.Left2D(m_Direction);
                bucket.LocalMatrix = Matrix.Identity;
                allowturn = false;
            }
            sink.AddEntity(0, anim, m_Position, dir, 1.5f, Col); 


            if (allowturn)
            {
                m = Matrix.CreateRotationZ(m_Turn * 3.14159f);
                bucket = sink.GetBucket((int)EntityDrawType.GirlTailL);
                bucket.UseLocalMatrix = true;
                bucket.LocalMatrix = m;

                bucket = sink.GetBucket((int)EntityDrawType.GirlTailR);
                bucket.UseLocalMatrix = true;
                bucket.LocalMatrix = m;
                
                Vector2 LeftDir = -m_TailL.Direction;
                Vector2 RightDir = -m_TailR.Direction;

                // The X scale runs from 1 at `m_Turn` 0 to -1 at `m_Turn` 1, which flips both tail
                // quads horizontally while turning.
                float scale = 1.0f - m_Turn*2;
                LeftDir.X = LeftDir.X * scale;
                RightDir.X = RightDir.X * scale;

                sink.AddBucketQuad(m_TailL.Anchor, LeftDir, 1.5f, (int)EntityDrawType.GirlTailL, Col,(int)m_TailFrameFrac);
                sink.AddBucketQuad(m_TailR.Anchor, RightDir, 1.5f, (int)EntityDrawType.GirlTailR, Col,(int)m_TailFrameFrac);
            }


            // Draws a pie that sweeps as the hold-X timer runs. At progress 0 the direction is
            // (0,-1), and it turns a full circle by the end.
            if (m_SuicideCountdown)
            {

                float fProgress = m_SuicideTimer.Progress();

                float A = (float)Math.Sin(fProgress * 2 * 3.14f);
                float B = (float)Math.Cos(fProgress * 2 * 3.14f);
                
                Vector2 pieDir = new Vector2(A, -B);
                sink.SetPieDirection(pieDir);
                sink.AddBucketQuad(Position, new Vector2(0,1), 2.5f, (int)EntityDrawType.TimeToScream, Color.Blue);
            }
            base.Draw(sink);
        }


        public float CameraHeight
        {
            get
            {
                return m_CameraHeight;
            }
        }

        private PlayerContext m_Context;
        private PlayerAnimDB m_PlayerAnimDB;

        public bool m_StepTrigger;

        private WaveEmitter m_EmitterSteps;
        private WaveEmitter m_EmitterGen;

        private float m_CameraHeight;

        float m_WalkSpeed;

        Timer m_StepTimer;
        Timer m_IdleTimer;

        Timer m_ZTimer;
        bool m_MakeZs;


        bool m_Active;
        PlayerAnimState m_AnimState;

        ZEntrySystem m_ZSystem;

        private float m_TimeAccStep;

        private float m_TimeAcc;
        private float m_TimeAccDebug;

        private float m_FrameTimeAcc;
        private float m_FrameFrac;

        private bool m_CommitFinished;
        private bool m_ExitMusicStart;

        private float m_OldSetpVal;
        private float m_OldSetpDiff;
        private float m_Tired;
        private int m_MoveState; // 0 = idle, 1 = walk 2 = run.

        private float m_Turn;
        private float m_TurnDir;

        private Random m_Random;

        public float m_IdleTime;

        Timer m_PlayIdleTimer;
        PlayerAnimState m_IdleState;

        float m_TailFrameFrac;
        float m_TailFrames;


        private Vector2 m_Direction;

        bool m_TriggerExit;

        Timer m_SuicideTimer;
        bool m_SuicideCountdown;
        public static bool TriggerExitExternal;
        
        Timer m_ExitTimer;
        
        int m_LastTickCount;

        BgTail m_TailL;
        BgTail m_TailR;

        float m_StepPerSec;

        List<Collision2D> m_CollisionList = new List<Collision2D>();

        private Vector2 m_Velocity;

    } // EntityPlayer


    /// <summary>
    /// Saved user settings. `Save` writes four values; `CompetenceLevel` is not written, so after a
    /// profile load it keeps the `Reset` value of 1.
    /// </summary>
    public class GameProfileData
    {
        public GameProfileData()
        {
            Reset();
        }

        public void Reset()
        {
            MusicVolume = 0.5f;
            SfxVolume = 0.5f;
            ColorBlind = 0;
            Vibration = true;
            CompetenceLevel = 1;
        }

        public void Save(PropertyNode Parent)
        {
            Parent.AddFloatChild("SfxVolume", SfxVolume);
            Parent.AddFloatChild("MusicVolume", MusicVolume);
            Parent.AddIntChild("ColorBlind", ColorBlind);
            Parent.AddBoolChild("Vibration", Vibration);
        }

        /// <summary>
        /// Each key is read only if present; missing keys leave the current value untouched.
        /// </summary>
        public void Load(PropertyNode Parent)
        {
            PropertyNode Child = Parent.FindChildByName("SfxVolume");
            if (Child != null)
            {
                SfxVolume = Child.GetFloat();
            }
            Child = Parent.FindChildByName("MusicVolume");
            if (Child != null)
            {
                MusicVolume = Child.GetFloat();
            }
            Child = Parent.FindChildByName("ColorBlind");
            if (Child != null)
            {
                ColorBlind = Child.GetInt();
            }
            Child = Parent.FindChildByName("Vibration");
            if (Child != null)
            {
                Vibration = Child.GetBool();
            }
        }

        public float MusicVolume;
        public float SfxVolume;
        public int CompetenceLevel;
        public int ColorBlind;
        public bool Vibration;

    }

    /// <summary>
    /// `m_Data` is static but is assigned in the instance constructor, so `GetInstance` (or `new`)
    /// must run before any static accessor is used. Each new instance replaces the data with
    /// defaults.
    /// </summary>
    internal class GameProfile
    {

        private static GameProfileData m_Data;


        public static GameProfile GetInstance()
        {
            if (Inst == null)
            {
                Inst = new GameProfile();
            }
            return Inst;
        }


        public GameProfile()
        {
            m_Data = new GameProfileData();
            
 
            CBNames[0] = "Off";
            CBNames[1] = "Protanopia";
            CBNames[2] = "Deuteranopia";
            CBNames[3] = "Tritanopia";
        }

        /// <summary>
        /// Display names indexed by the `ColorBlind` value, which `ChangeColourBlind` keeps in the
        /// range 0 to 3.
        /// </summary>
        public static string[] CBNames = new string[4];


        private static GameProfile Inst=null;

        private static bool m_SecondBest = false;

        private static bool m_BlueOyster = false;



        // reset all the factory defaults.
        public static void ResetDefaults()
        {
            // Defaults are reapplied to the audio and input systems right away through
            // `CommitAllValues`.
            m_Data.Reset();
            CommitAllValues();
        }



        // Audio
        //////////////////////////////////


        public static float MusicVol()
        {
            return m_Data.MusicVolume;
        }

        public static float SfxVol()
        {
            return m_Data.SfxVolume;
        }

        

        ///////////////////////////


        /// COMpetence... LEvel!

        public static int CompetenceLevel()
        {

            return m_Data.CompetenceLevel;
        }
        


        /// <summary>
        /// Steps the mode by c and clamps it, without wrapping: 3 + 1 stays 3, and 0 - 1 stays 0.
        /// </summary>
        public static void ChangeColourBlind(int c)
        {
            m_Data.ColorBlind += c;
            m_Data.ColorBlind = (m_Data.ColorBlind < 0 )? 0: m_Data.ColorBlind;
            m_Data.ColorBlind = (m_Data.ColorBlind > 3) ? 3 : m_Data.ColorBlind;
        }

        
        public static int ColourBlind()
        {
            return m_Data.ColorBlind;
        }


        public static void SetVibration(bool flag)
        {
            m_Data.Vibration = flag;
            InputManager.GetInstance().SetVibration(flag);
        }



        public static bool Vibration()
        {
            return m_Data.Vibration;
        }



        // Methods for changing volume levels... moved from main settings list.
        public static void ChangeMusicVol(float Change)
        {
            // The volume is clamped to [0,1] before being pushed to the audio manager. For
            // example, 0.95 + 0.1 becomes 1.0.
            m_Data.MusicVolume += Change;


            if (m_Data.MusicVolume > 1.0f)
            {
                m_Data.MusicVolume = 1.0f;
            }

            if (m_Data.MusicVolume < 0.0f)
            {
                m_Data.MusicVolume = 0.0f;
            }

            AudioManager.GetInstance().SetMusicVolume(m_Data.MusicVolume);
        }


        public static void ChangeSfxVol(float Change)
        {
            m_Data.SfxVolume += Change;

            if (m_Data.SfxVolume > 1.0f)
            {
                m_Data.SfxVolume = 1.0f;
            }

            if (m_Data.SfxVolume < 0.0f)
            {
                m_Data.SfxVolume = 0.0f;
            }

            AudioManager.GetInstance().SetDefaultVolume(m_Data.SfxVolume);
        }

        /// <summary>
        /// A change of 0 reapplies the stored volumes through the same clamp-and-push path, then
        /// applies vibration.
        /// </summary>
        private static void CommitAllValues()
        {
            ChangeMusicVol(0);
            ChangeSfxVol(0);
            InputManager.GetInstance().SetVibration(m_Data.Vibration);
        }


        // switch to serialising a block of data at a time:

        public void Save(PropertyNode node)
        {
            m_Data.Save(node);
        }


        public void Load(PropertyNode node)
        {
            // Resetting first means keys absent from the node end up with their default values
            // instead of leftovers from a previous load.
            m_Data.Reset();
            m_Data.Load(node);

            // make sure system audio is set to latest load.
            CommitAllValues();
        }

    }

    class ZEntry
    {
        public Vector2 Pos;
        public float Life;
        public float LifeMax;
        public float fSeed;

        /// <summary>
        /// (LifeMax-Life)/0.2 starts at 0 when a letter spawns and rises quickly, while
        /// Life/LifeMax falls to 0 at expiry. With LifeMax 3, Life 2.9 gives 0.5*0.967 ≈ 0.48 and
        /// Life 2.5 gives 2.5*0.833 ≈ 2.08.
        /// </summary>
        public float Alpha
        {
            get 
            {
                float ret = (LifeMax - Life) / 0.2f;
                ret = ret * Life / LifeMax;
                return ret;
            }
        }
    }

    class ZEntrySystem
    {
        /// <summary>
        /// One pool is shared by every `ZEntrySystem`, so entries must go back through `Release`
        /// when they expire or on shutdown.
        /// </summary>
        private static PoolAllocator<ZEntry> ZEntryAllocator = new PoolAllocator<ZEntry>(64, 32);
        private static Noise ZNoise = new Noise();

        public ZEntrySystem()
        {
            m_ZList = new List<ZEntry>();
            m_ZListRemove = new List<ZEntry>();
            m_Scale = 1.0f;
            m_XNoiseScale = 0.3f;
            m_StaticVel = new Vector2(0, 1.0f);
            m_DrawType = (int)EntityDrawType.Z;
        }


        public void SetStaticVel(Vector2 vel)
        {
            m_StaticVel = vel;
        }

        public void SetXNoiseScale(float ns)
        {
            m_XNoiseScale = ns;
        }

        public void SetDrawType(int t)
        {
            m_DrawType = t;
        }

        /// <summary>
        /// Each entry drifts at the fixed velocity and loses life. Expired ones are collected first
        /// and removed after the loop, because the list cannot change while it is being enumerated.
        /// </summary>
        public void Update(float fTime)
        {
            foreach (ZEntry zentry in m_ZList)
            {
                Vector2 vel = m_StaticVel;

                zentry.Pos = zentry.Pos + vel * fTime;

                zentry.Life = zentry.Life - fTime;

                if (zentry.Life < 0)
                {
                    m_ZListRemove.Add(zentry);
                }
            }


            foreach (ZEntry rzentry in m_ZListRemove)
            {
                m_ZList.Remove(rzentry);

                ZEntryAllocator.Release(rzentry);
            }

            m_ZListRemove.Clear();
        }


        public void Shutdown()
        {
            foreach (ZEntry zentry in m_ZList)
            {
                ZEntryAllocator.Release(zentry);
            }

            m_ZList.Clear();

        }


        public void AddZEntry(Vector2 Position)
        {
            ZEntry zentry = ZEntryAllocator.Allocate();

            zentry.Pos = Position;
            zentry.Life = 3.0f;
            zentry.LifeMax = 3.0f;
            // The seed comes from noise at the spawn position, giving each letter its own wobble
            // phase.
            zentry.fSeed = Math.Abs(ZNoise.Sample(1000 + Position.X * 3.14f + Position.Y) * 6.28f);
            m_ZList.Add(zentry);

        }


        public void Draw(EntityDraw Sink, Vector4 col)
        {
            foreach (ZEntry zentry in m_ZList)
            {
                col.W = zentry.Alpha;

                {
                    // The X wobble is noise over twice the remaining life, scaled by
                    // `m_XNoiseScale`. The quad size shrinks from 0.4 at spawn to 0.1 at expiry as
                    // Life falls from 3 to 0.
                    Sink.AddBucketQuad(zentry.Pos + new Vector2(ZNoise.Sample(zentry.Life * 2 + zentry.fSeed) * m_XNoiseScale, 0), 
            new Vector2(0.0f, 1.0f), 0.1f + 0.1f * zentry.Life, 
                        m_DrawType, new Color(col));
                }
            }
            
        }
        
        private List<ZEntry> m_ZList;
        private List<ZEntry> m_ZListRemove;
        int m_DrawType;

        Vector2 m_StaticVel;
        float m_Scale;
        float m_XNoiseScale;
    }

}
