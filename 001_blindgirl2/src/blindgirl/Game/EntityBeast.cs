/*
 * Drives a beast enemy that sleeps until its directional sensor picks up a wave signal, then
 * wakes, charges along the sensed direction, and can fall into a pit and stay trapped there. Init
 * binds the definition, sensor and wave emitter to the world. Reset builds the collision circle,
 * picks eye sprites from the wave colour and randomises the animation phase, so Init must run
 * before Reset. Shutdown undoes those registrations and ends the entity's use. Each Update reads
 * the sensor, runs the Sleeping/Alert/Moving/InPit state machine, eases velocity, colour, alpha
 * and eye offset, resolves collisions and advances animation; Draw renders body, eye, pupil and
 * the Z entries.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

using waveroom;
using blindgirl.GameStates;

namespace blindgirl.Game
{
    class EntityBeast : Entity
    {
        /// <summary>
        /// Spawns and draws the floating Z entries; Update adds one at the beast's position every
        /// 0.6 seconds while its add condition holds.
        /// </summary>
        ZEntrySystem m_ZSystem;

        /// <summary>
        /// Looping trapped sound, created by TestForPit when the beast falls into a pit; its Dist
        /// variable is updated on each InPit frame and Shutdown stops it.
        /// </summary>
        Cue m_TrappedCue;

        LorvoTec.Collision.CollisionDynamic2D m_CollisionShape;
        /// <summary>
        /// Reused contact buffer, cleared before each collision query in Update.
        /// </summary>
        List<LorvoTec.Collision.Collision2D> m_CollisionList = new List<LorvoTec.Collision.Collision2D>();

        WaveEntityBeastDef m_Definition;

        /// <summary>
        /// Current velocity; it is eased toward a target each frame rather than set directly.
        /// </summary>
        Vector2 m_Velocity;
        /// <summary>
        /// Shared by every beast for the random animation phases and the choice of trapped loop.
        /// </summary>
        static Random ms_Random = new Random();

        /// <summary>
        /// Measures how long the sensor has been quiet. Each state restarts it with a new timer
        /// whenever the signal passes that state's threshold, and when it finishes it drives the
        /// state drops and the Sleeping fade-out.
        /// </summary>
        LorvoTec.Timer m_MemoryTimer;
        /// <summary>
        /// Delays charging after waking: Alert cannot switch to Moving until this timer, restarted
        /// at 1 second on waking, has finished.
        /// </summary>
        LorvoTec.Timer m_InhibitTimer;

        Vector2 m_Direction;

        Vector4 m_DrawColour;

        BeastState m_State;

        LorvoTec.Noise m_Noise;
        /// <summary>
        /// Seconds accumulated over all updates; it sets the phase of the pit emitter's sine pulse.
        /// </summary>
        float m_TimeAcc;

        LorvoTec.Timer m_ZTimer;

        /// <summary>
        /// Centre of the pit tile the beast fell into; the InPit state pulls the beast toward it.
        /// </summary>
        Vector2 m_PitCentre;

        /// <summary>
        /// Pupil offset from the eye, eased toward a look direction scaled by 0.4.
        /// </summary>
        Vector2 m_EyeOffset;

        float m_Alpha;

        /// <summary>
        /// Squared distance to the player's tracked target, stored before clamping.
        /// </summary>
        float m_Proximity;

        /// <summary>
        /// Frame counts of the three sprite sheets, read in Reset.
        /// </summary>
        int m_EyeFrames;
        int m_PupilFrames;
        int m_BodyFrames;

        /// <summary>
        /// Fractional animation positions, advanced at 10 frames per second and wrapped by frame
        /// count; Draw truncates them to frame indices.
        /// </summary>
        float m_EyeFrameFrac;
        float m_PupilFrameFrac;
        float m_BodyFrameFrac;

        /// <summary>
        /// Sprite types for the eye and pupil, chosen in Reset from the wave colour.
        /// </summary>
        int m_DrawEye;
        int m_DrawEyeCentre;

        /// <summary>
        /// Starts the beast asleep and fully transparent (alpha 0), with a disabled blue emitter
        /// that only the InPit state enables.
        /// </summary>
        public EntityBeast()
        {
            m_State = BeastState.Sleeping;
            m_Alpha = 0f;
            // Both timers are advanced by a whole second against a 0.1-second length, so they
            // start past their duration instead of counting down from new.
            m_MemoryTimer = new LorvoTec.Timer(0.1f);
            m_MemoryTimer.Update(1f);

            m_InhibitTimer = new LorvoTec.Timer(0.1f);
            m_InhibitTimer.Update(1f);

            m_Noise = new LorvoTec.Noise();
            m_Sensor = new DirectionalSensorAcc();

            m_ZSystem = new ZEntrySystem();

            // Not advanced here, so Z output first needs 0.1 seconds of accumulated Z time; later
            // entries come 0.6 seconds apart.
            m_ZTimer = new LorvoTec.Timer(0.1f);

            m_EyeFrameFrac = 0f;
            m_PupilFrameFrac = 0f;
            m_BodyFrameFrac = 0f;

            m_DrawEye = (int)EntityDrawType.BeastEye;
            m_DrawEyeCentre = (int)EntityDrawType.BeastEyeCentre;

            m_Emitter = new WaveEmitter();
            m_Emitter.Enabled = false;
            m_Emitter.Amplitude = 1f;
            m_Emitter.Position = new Vector2(100f, 100f);
            m_Emitter.Col = new Vector4(0f, 0f, 1f, 1f);

            m_TrappedCue = null;
        }

        DirectionalSensor m_Sensor;
        WaveEmitter m_Emitter;

        /// <summary>
        /// Reads m_Definition and the world's collision system, so Init must already have run.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            // The sensor gets the wave colour with alpha 0, while the drawn colour starts from the
            // same colour at full opacity.
            Vector4 col = m_Definition.WaveColour;
            col.W = 0f;
            m_Sensor.WaveColour = col;
            m_DrawColour = col; m_DrawColour.W = 1f;
            m_Sensor.SetPosition(m_Position);

            // Counts how many of the green and blue channels exceed 0.2. One picks that channel's
            // eye and both pick the white eye; for example, colour (1, 0.5, 0.5) gives flag 2 and
            // the white eye. With neither, the eye already set stays.
            int flag = 0;
            if (m_Definition.WaveColour.Y > 0.2f)
            {
                m_DrawEye = (int)EntityDrawType.BeastGreenEye;
                m_DrawEyeCentre = (int)EntityDrawType.BeastGreenEyeCentre;
                ++flag;
            }
            if (m_Definition.WaveColour.Z > 0.2f)
            {
                m_DrawEye = (int)EntityDrawType.BeastBlueEye;
                m_DrawEyeCentre = (int)EntityDrawType.BeastBlueEyeCentre;
                ++flag;
            }
            if (flag == 2)
            {
                m_DrawEye = (int)EntityDrawType.BeastWhiteEye;
                m_DrawEyeCentre = (int)EntityDrawType.BeastWhiteEyeCentre;
            }


            // A new circle shape is built and added to the collision world here; Shutdown removes
            // it.
            m_CollisionShape = new LorvoTec.Collision.CollisionDynamic2D(LorvoTec.Collision.CollisionDynamic2DType.Circle);
            m_CollisionShape.Body = this;

            LorvoTec.SpriteSheet tSheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_body_map");
            m_BodyFrames = tSheet.WidthCount;

            tSheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
            m_EyeFrames = tSheet.WidthCount;

            tSheet = LorvoTec.TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
            m_PupilFrames = tSheet.WidthCount;

            // Random start phases in the range [0, frame count), so several beasts don't animate
            // in step.
            m_EyeFrameFrac = m_EyeFrames * (float)ms_Random.NextDouble();
            m_BodyFrameFrac = m_BodyFrames * (float)ms_Random.NextDouble();
            m_PupilFrameFrac = m_PupilFrames * (float)ms_Random.NextDouble();

            m_World.CollisionWorld.AddDynamic(m_CollisionShape);
        }

        /// <summary>
        /// Casts the generic definition to the beast definition, then registers the sensor and
        /// emitter before calling the base Init.
        /// </summary>
        public override void Init(GameWorld World)
        {
            m_Definition = (WaveEntityBeastDef)m_Def;

            m_Sensor.Init(World);
            World.RegisterEmitter(m_Emitter);
            
            base.Init(World);
        }

        /// <summary>
        /// Stops the trapped loop if one is playing, then releases the Z system, sensor, collision
        /// shape and emitter. m_World is cleared, so Update and Reset can't be used afterwards.
        /// </summary>
        public override void Shutdown(GameWorld World)
        {
            if (m_TrappedCue != null)
            {
                m_TrappedCue.Stop(AudioStopOptions.AsAuthored);
                m_TrappedCue = null; 
            }

            m_ZSystem.Shutdown();
            m_Sensor.Shutdown(World);
            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
            World.UnregisterEmitter(m_Emitter);
            m_World = null;
        }

        /// <summary>
        /// fTime is the frame step in seconds; every rate below scales with it.
        /// </summary>
        public override void Update(float fTime)
        {
            m_TimeAcc += fTime;

            Vector4 col = m_Definition.WaveColour;

            m_Sensor.Update(fTime, m_World);
            m_Direction = m_Sensor.Direction;
            float mag = m_Sensor.Magnitude;

            Vector2 toPlayer;
            // The returned value is a squared distance. toPlayer is normalised only when that
            // distance is not near zero, which avoids dividing by zero.
            float proximity = m_World.TargetHistory.SqDistanceToTarget(m_Position, out toPlayer);
            // memDist keeps the unclamped squared distance for the trapped cue's Dist variable.
            float memDist = proximity;

            if (proximity > 0.0001f)
            {
                toPlayer.Normalize();
            }

            // Within a squared distance of 5 (about 2.24 units) the beast catches the player. The
            // first catch plays the charge sound, rumbles the master pad (and a second pad if more
            // than one is active) and requests a room restart; TriggerExitExternal then blocks
            // repeats.
            if(proximity < 5f && !EntityPlayerBG.Immune)
            {
                if(!EntityPlayerBG.TriggerExitExternal)
                {
                    LorvoTec.AudioManager.GetInstance().PlayFX("beast_charge");
                    LorvoTec.InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.8f);
                    if (LorvoTec.InputManager.GetInstance().ActiveCount() > 1)
                    {
                        LorvoTec.InputManager.GetInstance().RumbleHub(1).Left.AddRumble(0.8f);
                    }
                }

                if (!EntityPlayerBG.TriggerExitExternal) { GameStateRoom.RestartRoom = true; }
                EntityPlayerBG.TriggerExitExternal = true;
                // Forcing the magnitude to 0.5 puts it above every threshold below, and adding
                // toPlayer bends the heading toward the player.
                mag = 0.5f;
                m_Direction += toPlayer;
                if(m_Direction.LengthSquared() > 0.0001f) {
                    m_Direction.Normalize();
                }
            }

            m_Proximity = proximity;
            if (proximity > 16) proximity = 16;
            proximity = (float)Math.Sqrt(proximity);

            // This is compared against the squared distance m_Proximity, so a sleeping beast shows
            // Z entries within about 7.07 units of the player.
            const float minDist = 50f;

            Vector2 desiredDir = m_Direction;

            // Thresholds on the sensor magnitude for waking, staying alert, charging, staying in
            // motion, and the two speed steps.
            const float wake_thresh = 0.005f;
            const float sleep_thresh = 0.001f;
            const float alert_thresh = 0.02f;

            const float trans_thresh = 0.01f;

            const float mid_thresh = 0.05f;
            const float high_thresh = 0.08f;

            Vector2 desiredEye = new Vector2(0f, 0f);
            // By default the beast fades in at 4.5 per second, going from 0 to 1 in about 0.22 s;
            // Sleeping overrides this with a slow fade-out.
            float alphaSpeed = 4.5f;
            bool addZ = false;

            Vector2 desiredVel = new Vector2(0f, 0f);

            switch (m_State)
            {
            case BeastState.Sleeping:
                // Waking restarts both timers at 1 second, so the beast must wait a second in
                // Alert before it can charge.
                if (mag > wake_thresh)
                {
                    LorvoTec.AudioManager.GetInstance().PlayFX("beast_wake");
                    m_State = BeastState.Alert;
                    m_MemoryTimer = new LorvoTec.Timer(1f);
                    m_InhibitTimer = new LorvoTec.Timer(1f);
                }

                m_MemoryTimer.Update(fTime);
                // The look offset shrinks from 0.4 toward zero as the memory timer runs out.
                desiredEye = (1f - m_MemoryTimer.Progress()) * desiredDir * 0.4f;

                // Once memory has run out, alpha falls at 0.5 per second (opaque to hidden in 2
                // s), and Z entries show while any alpha remains.
                if (m_MemoryTimer.IsFinished())
                {
                    alphaSpeed = -0.5f;
                    if (m_Alpha > 0f)
                    {
                        addZ = true;
                    }
                }


                // player proximity
                if (m_Proximity < minDist)
                {
                    addZ = true;
                }

                // Passing false means a beast that is asleep over a pit gets trapped without the
                // scream.
                TestForPit(false);
                break;

            case BeastState.Alert:
                // Any magnitude above 0.02 after the inhibit second triggers a charge: a lighter
                // rumble, then a switch to Moving with a fresh 1-second memory.
                m_InhibitTimer.Update(fTime);

                if (mag > alert_thresh && m_InhibitTimer.IsFinished())
                {
                    LorvoTec.AudioManager.GetInstance().PlayFX("beast_charge");
                    LorvoTec.InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.5f);
                    if(LorvoTec.InputManager.GetInstance().ActiveCount() > 1)
                    {
                        LorvoTec.InputManager.GetInstance().RumbleHub(1).Left.AddRumble(0.5f);
                    }
                    m_State = BeastState.Moving;
                    m_MemoryTimer = new LorvoTec.Timer(1f);
                }

                // Any signal above 0.001 restarts the memory timer. One quiet second sends the
                // beast back to Sleeping with a 3-second memory, which delays the eye recentring
                // and the fade-out.
                m_MemoryTimer.Update(fTime);
                if (mag > sleep_thresh)
                {
                    m_MemoryTimer = new LorvoTec.Timer(1f);
                }

                if (m_MemoryTimer.IsFinished())
                {
                    m_State = BeastState.Sleeping;
                    m_MemoryTimer = new LorvoTec.Timer(3f);
                }

                desiredEye = desiredDir * 0.4f;

                TestForPit(true);
                break;

            case BeastState.Moving:

                // Speed rises with signal strength: 2 by default, 5 above 0.05 and 6 above 0.08;
                // for example, a magnitude of 0.06 gives 5.
                float desSpeed = 2f;
                if (mag > mid_thresh)
                {
                    desSpeed = 5f;
                }
                if (mag > high_thresh)
                {
                    desSpeed = 6f;
                }

                desiredVel = m_Direction * desSpeed;

                // One second without signal above 0.01 drops the beast to Alert. The memory timer
                // is then already finished and the inhibit timer is not restarted. On the next
                // Alert frame the beast charges again above 0.02, stays alert above 0.001, or
                // otherwise goes back to sleep.
                if (mag > trans_thresh)
                {
                    m_MemoryTimer = new LorvoTec.Timer(1f);
                }
                m_MemoryTimer.Update(fTime);

                if (m_MemoryTimer.IsFinished())
                {
                    m_State = BeastState.Alert;
                }

                desiredEye = desiredDir * 0.4f;

                TestForPit(true);
                break;
            case BeastState.InPit:
                
                // The emitter pulses with sin(30 t), a period of about 0.21 s, at the beast's
                // position.
                float wave = (float)Math.Sin(m_TimeAcc * 30f);
                m_Emitter.Amplitude = wave;
                m_Emitter.Position = m_Position;
                m_Emitter.Enabled = true;

                Vector2 toCentre = (m_PitCentre - m_Position);

                // The pull toward the pit centre grows with distance. Because desiredVel stays
                // zero, the damping below turns this into a spring that settles on the centre. No
                // branch leaves this state.
                m_Velocity += toCentre * fTime * 2f;

                // colour
                col = new Vector4(0f, 0f, 1f, 1f);
                // m_TrappedCue is non-null here because TestForPit sets it in the same step that
                // enters InPit.
                m_TrappedCue.SetVariable("Dist", memDist);
                break;
            }

            // Eases velocity toward desiredVel at rate 4 per second; at an fTime of 0.016 it
            // closes 6.4% of the gap each frame.
            m_Velocity += (desiredVel - m_Velocity) * 4f * fTime;

            // Colour drifts toward its target at rate 1 per second, so it turns blue over a few
            // seconds once the beast is trapped.
            m_DrawColour += (col - m_DrawColour) * fTime;

            m_Alpha += fTime * alphaSpeed;
            m_Alpha = MathHelper.Clamp(m_Alpha, 0f, 1f);

            // The Z timer advances only while addZ holds and restarts at 0.6 s, so Z entries come
            // at most once per 0.6 s of such time.
            if (addZ)
            {
                m_ZTimer.Update(fTime);
                if (m_ZTimer.IsFinished())
                {
                    m_ZTimer = new LorvoTec.Timer(0.6f);
                    m_ZSystem.AddZEntry(m_Position);
                }
            }

            m_EyeOffset += (desiredEye - m_EyeOffset) * 2f * fTime;

            // position
            m_Position += m_Velocity * fTime;
            
            // collision
            LorvoTec.Collision.Circle2D circle = new LorvoTec.Collision.Circle2D(m_Position, 1f);
            // Tests a unit-radius circle; each contact pushes the beast out along its normal by
            // its depth. Afterwards the collision shape and the sensor move to the corrected
            // position.
            m_CollisionList.Clear();

            m_World.CollisionWorld.Collide(circle, this, m_CollisionList);
            foreach (LorvoTec.Collision.Collision2D coll in m_CollisionList)
            {
                m_Position += coll.Normal * coll.Depth;
            }

            m_CollisionShape.Circle.Origin = m_Position;
            m_World.CollisionWorld.RepositionDynamic(m_CollisionShape);
            m_Sensor.SetPosition(m_Position);

            // Advances all three animations at 10 frames per second and wraps each back below its
            // sheet's frame count.
            m_EyeFrameFrac += fTime * 10f;
            m_BodyFrameFrac += fTime * 10f;
            m_PupilFrameFrac += fTime * 10f;

            while (m_EyeFrameFrac > m_EyeFrames)
            {
                m_EyeFrameFrac -= m_EyeFrames;
            }

            while (m_BodyFrameFrac > m_BodyFrames)
            {
                m_BodyFrameFrac -= m_BodyFrames;
            }

            while (m_PupilFrameFrac > m_PupilFrames)
            {
                m_PupilFrameFrac -= m_PupilFrames;
            }


            m_ZSystem.Update(fTime);
        }

        /// <summary>
        /// If the current position is over a pit, this targets the centre of that tile, enters
        /// InPit and starts a random trapped loop. Scream is true only when called from Alert and
        /// Moving.
        /// </summary>
        private void TestForPit(bool Scream)
        {
            if(m_World.TestPit(m_Position))
            {
                Vector2 ti = m_World.Space.WorldToTile(m_Position);
                // Tile coordinates are truncated to whole numbers and offset by half a tile before
                // conversion back to world space; for example, tile position (3.7, 2.2) maps to
                // (3.5, 2.5).
                m_PitCentre = m_World.Space.TileToWorld(new Vector2((int)ti.X, (int)ti.Y) + new Vector2(0.5f, 0.5f));
                m_State = BeastState.InPit;
                if (Scream)
                {
                    LorvoTec.AudioManager.GetInstance().PlayFX("beast_scream");
                }
                // Next() is non-negative, so this yields 1 to 4 and selects trapped_loop01 to
                // trapped_loop04.
                int random = (ms_Random.Next() % 4) + 1;
                string loopName = "trapped_loop0" + random.ToString();
                m_TrappedCue = LorvoTec.AudioManager.GetInstance().GetFXCue(loopName);
                m_TrappedCue.Play();
            }
        }
        
        /// <summary>
        /// Draws the body at scale 1.5, the eye at scale 1 and the pupil shifted by m_EyeOffset.
        /// All three are tinted by the current colour, with m_Alpha as opacity.
        /// </summary>
        public override void Draw(EntityDraw sink)
        {
            Vector4 drawCol = m_DrawColour;
            drawCol.W = m_Alpha;
            Color col = new Color(drawCol);
            
            sink.AddBucketQuad(m_Position, new Vector2(0f, 1f), 1.5f, (int)EntityDrawType.BeastBody, col, (int)m_BodyFrameFrac);

            sink.AddBucketQuad(m_Position, new Vector2(0f, 1f), 1f, m_DrawEye, col, (int)m_EyeFrameFrac);
            sink.AddBucketQuad(m_Position + m_EyeOffset, new Vector2(0f, 1f), 1f, m_DrawEyeCentre, col, (int)m_PupilFrameFrac);
                                    
            // The Z entries share the beast's tint and opacity.
            m_ZSystem.Draw(sink, drawCol);

            base.Draw(sink);
        }
    }
}
