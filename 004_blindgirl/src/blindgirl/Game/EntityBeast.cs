/*
 * Drives a sensor-steered creature that sleeps, wakes and charges, and draws it as body, eye and
 * pupil sprites plus floating Z effects. Each Update reads a direction and magnitude from the
 * directional sensor and forces a chase when the player's AI target comes close. A three-state
 * machine then picks a target velocity, eye offset and eye fade. Motion is smoothed, map
 * collisions are resolved, and the collision circle and sensor are moved to the new position.
 * Reset reads the definition that Init casts, and it adds the collision shape that Shutdown
 * removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using LorvoTec;
using LorvoTec.Collision;
using LorvoTec.Game2D;
using waveroom;

/*
 * Noise the beast
 */

namespace blindgirl.Game
{
    class EntityBeast : LorvoTec.Game2D.Entity
    {
        public EntityBeast()
        {
            m_State = BeastState.Sleeping;

            m_Alpha = 0;

            // Both timers are advanced a full second past their 0.1 s length, so they count as
            // elapsed from the first frame. A sleeping beast therefore starts with its eyes fading
            // rather than tracking.
            m_MemoryTimer = new Timer(0.1f);
            m_MemoryTimer.Update(1);
            m_InhibitTimer = new Timer(0.1f);
            m_InhibitTimer.Update(1);

            m_Noise = new Noise();

            // Create sensor
            m_Sensor = new DirectionalSensorAcc();

            // Create z emitters
            m_ZSystem = new ZEntrySystem();

            // This timer is not pre-advanced, so the first Z appears only after 0.1 s of emission
            // being requested.
            m_ZTimer = new Timer(0.1f);

            m_EyeFrameFrac = 0;
            m_PupilFrameFrac = 0;
            m_BodyFrameFrac = 0;

            m_DrawEye = (int)Textures.BeastEye;
            m_DrawEyeCentre = (int)Textures.BeastPupil;

        }

        public override void Reset()
        {
            base.Reset();

            // Get the properties
            m_Sensor.WaveColour = m_Definition.WaveColour;
            m_Sensor.SetPosition(m_Position);

            // If red, the use a different pupil colour
            if (m_Definition.WaveColour.Y > 0.2f)
            {
                m_DrawEye = (int)Textures.BeastEyeRed;
                m_DrawEyeCentre = (int)Textures.BeastPupilRed;
            }

            // Create collision information
            m_CollisionShape = new LorvoTec.Collision.CollisionDynamic2D(CollisionDynamic2DType.CIRCLE);
            m_CollisionShape.Body = this; // back reference, careful

            // Frames
            SpriteSheet sheet = TextureManager.GetInstance().Sheet("Textures/beast_body_map");
            m_BodyFrames = sheet.WidthCount;

            sheet = TextureManager.GetInstance().Sheet("Textures/beast_eye_map");
            m_EyeFrames = sheet.WidthCount;

            sheet = TextureManager.GetInstance().Sheet("Textures/beast_pupil_map");
            m_PupilFrames = sheet.WidthCount;

            // Random start frames within each strip keep several beasts from animating in step.
            m_EyeFrameFrac = m_EyeFrames * (float)ms_Random.NextDouble();
            m_BodyFrameFrac = m_BodyFrames * (float)ms_Random.NextDouble();
            m_PupilFrameFrac = m_PupilFrames * (float)ms_Random.NextDouble();

            m_World.CollisionWorld.AddDynamic(m_CollisionShape);
            
        }


        public override void Init(GameWorld World)
        {

            // Reset and Draw read m_Definition, so this cast must happen before either of them
            // runs. The cast throws if m_Def is not a beast definition.
            m_Definition = (waveroom.WaveEntityBeastDef)m_Def;

            m_Sensor.Init(World);

            base.Init(World);
         }


        public override void Shutdown(GameWorld World)
        {

            m_ZSystem.Shutdown();

            m_Sensor.Shutdown(World);

            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);
            m_World = null;
        }


        public override void Update(float fTime)
        {
            m_TimeAcc += fTime;

            // Update sensor
            m_Sensor.Update(fTime);
            m_Direction = m_Sensor.Direction;
            float mag = m_Sensor.Magnitude;

            // Take into account distance from player
            Vector2 delta = GameMain.Inst.PlayerContext.AITarget - m_Position;
            // This is a squared distance. The catch test below fires within about 2.12 units (the
            // square root of 4.5), and m_Proximity keeps the squared value.
            float dist = delta.LengthSquared();
            if (dist > 0.0001f)
            {
                delta.Normalize();
            }
            // Catching the player: the sound and rumble play only once, guarded by
            // TriggerExitExternal, and a room restart is requested. mag is forced to 0.5, which is
            // above every threshold below, so the beast wakes and, once Moving, charges at top
            // speed 6.
            if (dist < 4.5f && !EntityPlayer.Immune)
            {
                if (!EntityPlayer.TriggerExitExternal)
                {
                    AudioManager.GetInstance().PlayFX("beast_charge");
                    LorvoTec.InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.8f);
                }

                if (!EntityPlayer.TriggerExitExternal)
                {
                    GameStates.GameStateRoom.RestartRoom = true;
                }
                EntityPlayer.TriggerExitExternal = true;
                mag = 0.5f;

                // Blends the sensor direction with the unit vector toward the player, then
                // renormalises. The length check skips normalising when the two vectors cancel.
                m_Direction += delta;
                if (m_Direction.LengthSquared() > 0.0001f )
                {
                    m_Direction.Normalize();
                }
                 
            }            
            m_Proximity = dist;
            if (dist > 16.0f)
            {
                dist = 16.0f;
            }
            dist = (float)Math.Sqrt(dist);
            

            // Compared with the squared distance, so Z's are emitted whenever the player is within
            // about 7.07 units.
            float ProximityThreshold = 50.0f ;

            // Rate of change toward direction
            Vector2 DiretionNormal = m_Direction;
                        
            // Sensor magnitude thresholds, in order: waking from Sleeping, staying Alert, starting
            // to move, staying in motion, and the two speed steps up to 5 and 6.
            float SleepModThreshold = 0.005f;
            float AlertModThreshold = 0.001f;
            float MoveThreshold = 0.020f;
            float LowThreshold = 0.01f;
            float HighThreshold = 0.05f;
            float TopThreshold = 0.08f;

            Vector2 EyeOffset = new Vector2(0, 0);
            // Default eye fade: alpha rises at 4.5 per second and goes from zero to full in about
            // 0.22 s. A sleeping beast with an expired memory overrides this to fade out over 2 s.
            float EyeAlphaMod = 4.5f;
            bool ActivateZ = false;
            Vector2 vel = new Vector2(0,0);

            // State
            switch (m_State)
            {
                case BeastState.Sleeping:
                    {

                        // Waking resets both timers to 1 s. The inhibit timer makes the beast wait
                        // at least a second after waking before it can charge.
                        if (mag > SleepModThreshold )
                        {
                            AudioManager.GetInstance().PlayFX("beast_wake");
                            m_State = BeastState.Alert;
                            m_MemoryTimer = new Timer(1.0f);
                            m_InhibitTimer = new Timer(1.0f);
                        }

                        m_MemoryTimer.Update(fTime);
                        // The pupil target drifts back to centre as the memory timer runs. After
                        // dropping back from Alert, this drift takes the 3 s timer set there.
                        EyeOffset = (1 - m_MemoryTimer.Progress()) * DiretionNormal * 0.4f;
                        
                        // Timeout deactives eyes
                        if (m_MemoryTimer.IsFinished())
                        {
                            // Once memory has expired the eyes fade out. Z's are emitted only
                            // while the eyes are still partly visible or the player is near.
                            EyeAlphaMod = -0.5f;
                            if (m_Alpha > 0)
                            {
                                ActivateZ = true;
                            }
                        }

                        if (m_Proximity < ProximityThreshold)
                        {
                            ActivateZ = true;
                        }

                        break;
                    }

                case BeastState.Alert:
                    {

                        m_InhibitTimer.Update(fTime);
                        // A charge needs a magnitude above 0.02 and an elapsed inhibit timer.
                        if (mag > MoveThreshold && m_InhibitTimer.IsFinished() )
                        {
                            AudioManager.GetInstance().PlayFX("beast_charge");
                            LorvoTec.InputManager.GetInstance().RumbleHubMaster().Left.AddRumble(0.5f);
                            m_State = BeastState.Moving;
                            m_MemoryTimer = new Timer(1.0f);
                        }

                        m_MemoryTimer.Update(fTime);
                        // Any magnitude above 0.001 restarts the 1 s memory. A full second below
                        // that level sends the beast back to sleep with a 3 s memory for the eye
                        // drift.
                        if (mag > AlertModThreshold)
                        {
                            m_MemoryTimer = new Timer(1.0f);
                        }

                        if (m_MemoryTimer.IsFinished())
                        {
                            m_State = BeastState.Sleeping;
                            m_MemoryTimer = new Timer(3.0f);
                        }

                        EyeOffset = DiretionNormal * 0.4f;
                        
                        break;
                    }

                case BeastState.Moving:
                    {
                        // Top speed constant
                        float topSpeed = 2;
                        // Speed steps are 2 by default, 5 above 0.05 and 6 above 0.08. For
                        // example, mag 0.06 gives vel equal to m_Direction scaled by 5.
                        if (mag > HighThreshold)
                        {
                            topSpeed = 5;
                        }
                        if (mag > TopThreshold)
                        {
                            topSpeed = 6;
                        }
            
                        vel = m_Direction * topSpeed;

                        // Decay magnatude 
                        if (mag > LowThreshold)
                        {
                            m_MemoryTimer = new Timer(1.0f);
                        }

                        m_MemoryTimer.Update(fTime);
                        // The beast returns to Alert after 1 s below 0.01. The memory timer stays
                        // expired and the inhibit timer is not reset. In Alert, a magnitude above
                        // 0.02 can restart the charge at once, and a frame at or below 0.001 sends
                        // the beast straight to sleep.
                        if (m_MemoryTimer.IsFinished())
                        {
                            m_State = BeastState.Alert;
                        }

                        EyeOffset = DiretionNormal * 0.4f;
         
                        break;
                    }

            }



            // Respond to state
            m_Velocity += (vel - m_Velocity) * 4 * fTime;
            m_Alpha += fTime * EyeAlphaMod;
            m_Alpha = MathHelper.Clamp(m_Alpha, 0, 1);

            // Emit zees
            if (ActivateZ)
            {
                // The Z timer only advances on frames that request Z's. After the first Z, each
                // new one waits 0.6 s.
                m_ZTimer.Update(fTime);
                if (m_ZTimer.IsFinished())
                {
                    m_ZTimer = new Timer(0.6f);
                    m_ZSystem.AddZEntry(m_Position);
                }
            }


            // eyes
            m_EyeOffset += (EyeOffset - m_EyeOffset) * 2 * fTime;

            
            // adjust
            m_Position += m_Velocity * fTime;

            // Collide with map
            Circle2D circle = new Circle2D(m_Position, 1.0f);
            m_CollisionList.Clear();
            // Each contact pushes the position out along its normal by its depth. Contacts are
            // applied one after another, not combined.
            m_World.CollisionWorld.Collide(circle, this, m_CollisionList);

            foreach (LorvoTec.Collision.Collision2D collision in m_CollisionList)
            {
                // move back
                m_Position += collision.Normal * collision.Depth;
            }

            // Update collision shape
            m_CollisionShape.Circle.Origin = m_Position;
            // The collision shape and the sensor follow the corrected position, so later queries
            // and the next sensing use it.
            m_World.CollisionWorld.RepositionDynamic(m_CollisionShape);

            // Update the sensors origian
            m_Sensor.SetPosition(m_Position);

            // Frames 
            m_EyeFrameFrac += fTime * 10;            
            m_BodyFrameFrac += fTime * 10;
            m_PupilFrameFrac += fTime * 10;
            while( m_EyeFrameFrac > m_EyeFrames )
            {
                m_EyeFrameFrac -= m_EyeFrames;
            }
            while( m_BodyFrameFrac > m_BodyFrames )
            {
                m_BodyFrameFrac -= m_BodyFrames;
            }
            while (m_PupilFrameFrac > m_PupilFrames)
            {
                m_PupilFrameFrac -= m_PupilFrames;
            }
            
            // Update z effects
            m_ZSystem.Update(fTime);
        }

        public override void Draw(EntityDraw sink)
        {
           // The definition colour carries the eye fade as alpha. All three layers and the Z's
           // share it, so the whole beast fades together.
           Vector4 colour = m_Definition.WaveColour;
           colour.W = m_Alpha;

           Color colourCopy = new Color(colour);
                      
           // The body is drawn at scale 1.5, then the eye, then the pupil displaced by the
           // smoothed eye offset so it looks along the sensed direction.
           sink.AddBucketQuad(
               m_Position,
               new Vector2(0, 1),
               1.5f,
               (int)Textures.BeastBody,
               colourCopy,
               (int)m_BodyFrameFrac
                );

           sink.AddBucketQuad(
               m_Position,
               new Vector2(0, 1),
               1.0f,
               m_DrawEye,
               colourCopy,
               (int)m_EyeFrameFrac
                );

           sink.AddBucketQuad(
               m_Position + m_EyeOffset,
               new Vector2(0, 1),
               1.0f,
               m_DrawEyeCentre,
               colourCopy,
               (int)m_PupilFrameFrac
                );

           // z
           m_ZSystem.Draw(sink, colour);

           base.Draw(sink);
        }

        ZEntrySystem m_ZSystem;
        
        /// <summary>
        /// Cleared and refilled each Update rather than allocated per frame.
        /// </summary>
        List<Collision2D> m_CollisionList = new List<Collision2D>();
        CollisionDynamic2D m_CollisionShape;
        waveroom.WaveEntityBeastDef m_Definition;
        Vector2 m_Velocity;

        Timer m_MemoryTimer;
        Timer m_InhibitTimer;

        Vector2 m_Direction;

        BeastState m_State;

        static System.Random ms_Random = new System.Random();


        // other properties
        LorvoTec.Noise m_Noise;

        float m_TimeAcc;

        Timer m_ZTimer;

        Vector2 m_EyeOffset;
        float m_Alpha;
        /// <summary>
        /// Squared distance to the player's AI target, taken in the last Update.
        /// </summary>
        float m_Proximity;

        int m_EyeFrames;
        int m_PupilFrames;
        int m_BodyFrames;
        float m_EyeFrameFrac;
        float m_PupilFrameFrac;
        float m_BodyFrameFrac;

        int m_DrawEye;
        int m_DrawEyeCentre;

        // Sensor
        DirectionalSensor m_Sensor;

    }

}
