/*
 * Estimates which way a wave of a chosen colour is coming from, for a sensor placed in the game
 * world. DirectionalSensor is a do-nothing base that holds the result, a unit Direction and a
 * Magnitude. DirectionalSensorBuffer places four samplers on the ±Y and ±X axes around a position.
 * It takes the peak colour-weighted value from each sampler's buffer and turns those peaks into a
 * smoothed direction. DirectionalSensorGrad and DirectionalSensorAcc run that base update first
 * and then may overwrite the direction, one from the axis gradient and one from the player
 * history. Callers register samplers with Init, move them with SetPosition, call Update each frame
 * and unregister with Shutdown.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using LorvoTec;
using LorvoTec.Reuse;

namespace blindgirl.Game
{
    class DirectionalSensor
    { 
        /// <summary>
        /// Weight vector for the dot product that reduces each sampled Vector4 to one scalar. A
        /// zero colour gives zero readings and leaves the direction unchanged.
        /// </summary>
        protected Vector4 m_WaveColour;
        protected float m_Magnitude;
        protected Vector2 m_Direction;

        public DirectionalSensor()
        {
            // Points along +Y until a subclass Update finds a signal.
            m_Direction = new Vector2(0, 1);
        }

        public Vector4 WaveColour { set { m_WaveColour = value; } }
        public Vector2 Direction { get {return m_Direction; }}
        public float Magnitude { get { return m_Magnitude; } }

        public virtual void SetPosition(Vector2 pos) { }
        public virtual void Update(float fTime) { }
        public virtual void Init(GameWorld world) { } 
        public virtual void Shutdown(GameWorld world) { }

    }

    class DirectionalSensorBuffer : DirectionalSensor
    {
        /// <summary>
        /// Offset from the sensor position to each sampler: 1 here and 0.8 in
        /// DirectionalSensorGrad.
        /// </summary>
        protected float m_SamplerDistnace ;
        /// <summary>
        /// Smoothed direction sum. It decays by 0.98 per Update and gains the weighted direction on
        /// each call, so a single frame's reading cannot flip the result.
        /// </summary>
        protected Vector2 m_DirectionAcc;        
        /// <summary>
        /// Shared by every instance and built by the first constructor. Index 0 is +Y, 1 is -Y, 2
        /// is +X and 3 is -X, and DirectionalSensorGrad reads samplers by these indices.
        /// </summary>
        protected static Vector2[] SensorDirections;
        protected List<WaveSamplerBuffered> m_Samplers;
        /// <summary>
        /// Per-axis peak hold: it rises at once to a higher reading and otherwise decays in Update.
        /// </summary>
        protected float[] m_MaxValues;

        public DirectionalSensorBuffer()
        {
            if(SensorDirections == null)
            {
                CreateDirections();
            }
            m_SamplerDistnace = 1;
            int BufferSize = 32;
            m_Samplers = new List<WaveSamplerBuffered>();
            // One sampler per entry of SensorDirections, in the same order.
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));

            m_MaxValues = new float[4];
            for (int i = 0; i < 4; i++)
            {
                m_MaxValues[i] = 0.0f;
            }

            m_DirectionAcc = new Vector2(0, 0);

        }

        private void CreateDirections()
        {
            SensorDirections = new Vector2[4];
            SensorDirections[0] = new Vector2(0.0f, 1.0f);
            SensorDirections[1] = new Vector2(0.0f, -1.0f);
            SensorDirections[2] = new Vector2(1.0f, 0.0f);
            SensorDirections[3] = new Vector2(-1.0f, 0.0f);
        }

        /// <summary>
        /// Returns the largest absolute dot product between any buffered sample and the wave
        /// colour, so negative readings count by their size. An empty buffer gives 0.
        /// </summary>
        protected float CalculateMaxValue(WaveSamplerBuffered sampler)
        {
            int size = sampler.BufferSize;
            Vector4[] buffer = sampler.Buffer;

            float fMax = 0.0f;
            for(int i = 0; i < size; i++)
            {
                float fValue = Vector4.Dot(buffer[i], m_WaveColour);
                fValue = Math.Abs(fValue);
                if(fMax < fValue)
                {
                    fMax = fValue;
                }
            }

            return fMax;
        }


        /// <summary>
        /// Example: pos (10, 5) with distance 1 puts the samplers at (10, 6), (10, 4), (11, 5) and
        /// (9, 5).
        /// </summary>
        public override void SetPosition(Vector2 pos)
        {
            for (int i = 0; i < 4; i++)
            {                
                m_Samplers[i].SamplePos = pos + SensorDirections[i] * m_SamplerDistnace;                
            }
        }

        public override void Update(float fTime)
        {
          
            float mags = 0.0f;
            Vector2 dir = new Vector2(0.0f, 0.0f);

            // Each axis reads its peak before the peak decays, so this call uses the undecayed
            // value.
            for (int i = 0; i < 4; i++)
            {
                float fValue = CalculateMaxValue(m_Samplers[i]);
                if (m_MaxValues[i] < fValue)
                {
                    m_MaxValues[i] = fValue;
                }

                float val = m_MaxValues[i];
                dir += SensorDirections[i] * val;
                mags += val;
                // Decay scales with frame time. At fTime 0.016 the peak keeps 92% per call, and at
                // fTime 0.2 it drops to zero in one call.
                m_MaxValues[i] -= m_MaxValues[i] * 5.0f * fTime;
            }

            // Weighted average of the axis vectors. Peaks of 0.6 up and 0.2 right give dir (0.25,
            // 0.75) and mags 0.8.
            if (mags > 0.0001f)
            {
                dir /= mags;
            }
            else
            {
                dir = new Vector2(0, 0);
            }

            m_DirectionAcc *= 0.98f;
            // dir * mags is the unnormalised sum, so a stronger signal turns the accumulator
            // faster. The 15 * fTime factor makes the rate depend on frame time.
            m_DirectionAcc += dir * mags * 15.0f * fTime;
            float lenAcc = m_DirectionAcc.Length();
            // Below this length the previous Direction is kept instead of normalising a near-zero
            // vector.
            if (lenAcc > 0.001f)
            {
                dir = m_DirectionAcc;
                dir.Normalize();
                m_Direction = dir;
            }

            // Magnitude is the sum of the four held peaks, not a vector length.
            m_Magnitude = mags;
        }

        /// <summary>
        /// Pair this with Shutdown on the same world so the four samplers are unregistered again.
        /// </summary>
        public override void Init(GameWorld world)
        {
            foreach(WaveSampler sampler in m_Samplers)
            {
                world.RegisterSampler(sampler);
            }
        }

        public override void Shutdown(GameWorld world)
        {
            foreach (WaveSampler sampler in m_Samplers)
            {
                world.UnregisterSampler(sampler);
            }
        }

    }

    /// <summary>
    /// Replaces the accumulated direction with the direction of the difference between opposite
    /// samplers' current readings. Those readings are not peak-held, and the samplers sit closer,
    /// at 0.8.
    /// </summary>
    class DirectionalSensorGrad : DirectionalSensorBuffer
    {


        public DirectionalSensorGrad()
        {
            m_SamplerDistnace = 0.8f;
        }

        public override void Update(float fTime)
        {
            base.Update(fTime);

            // Recomputed from the current buffers instead of read from m_MaxValues, so the
            // gradient has no hold or decay.
            float u = CalculateMaxValue(m_Samplers[0]);
            float d = CalculateMaxValue(m_Samplers[1]);
            float l = CalculateMaxValue(m_Samplers[3]);
            float r = CalculateMaxValue(m_Samplers[2]);

            // Example: u 0.5, d 0.1, l 0 and r 0.3 give (0.375, 0.5), normalised to (0.6, 0.8).
            // Dividing by the distance only affects the threshold test, and a near-zero gradient
            // keeps the direction from base.Update.
            Vector2 grad = new Vector2(r -l, u - d) / m_SamplerDistnace;
            float fGradMag = grad.Length();         
            if (fGradMag > 0.0001f)
            {
                grad.Normalize();
                m_Direction = grad;
            }


        }

    }

    /// <summary>
    /// Points the sensor at a position taken from the player history. The history query is chosen
    /// by how strong buffer element 0 of each sampler is, and the base direction stands when that
    /// signal is negligible.
    /// </summary>
    class DirectionalSensorAcc : DirectionalSensorBuffer
    {
        
        private Vector2 m_Position;
        /// <summary>
        /// Per-axis peak hold of buffer element 0 only, with the same time-based decay as
        /// m_MaxValues.
        /// </summary>
        float[] m_AccValues;
        /// <summary>
        /// Last direction seen with a live history amplitude. It stays zero until the first such
        /// reading.
        /// </summary>
        Vector2 m_LastKnownDir;

        public DirectionalSensorAcc() : base()
        {
            m_DirectionAcc = new Vector2(0, 0);
            m_AccValues = new float[4];
            for (int i = 0; i < 4; i++)
            {
                m_AccValues[i] = 0.0f;
            }
        }

        public override void SetPosition(Vector2 pos)
        {
            base.SetPosition(pos);
            m_Position = pos;
        }

       
        public override void Update(float fTime)
        {
            base.Update(fTime);

            for (int i = 0; i < 4; i++)
            {
                float fValue = Vector4.Dot(m_Samplers[i].Buffer[0], m_WaveColour);
                fValue = Math.Abs(fValue);
                if (m_AccValues[i] < fValue)
                {
                    m_AccValues[i] = fValue;
                }

                m_AccValues[i] -= m_AccValues[i] * 5.0f * fTime;
            }

            float fTotal = 0.0f;
            for (int i = 0; i < 4; i++)
            {
                fTotal += m_AccValues[i];
            }
            fTotal /= 4.0f;

            if (fTotal > 0.001f)
            {
                // Stronger signals pass a smaller argument. An average of 0.02 gives 1 - 0.3 =
                // 0.7, squared 0.49, passed as 0.196. Averages of 1/15 or more pass 0, and the
                // weakest pass up to 0.4.
                float mul = 1.0f - fTotal*15.0f;
                mul = MathHelper.Clamp(mul, 0.0f, 1.0f);
                mul *= mul;
                PlayerHistoryItem val = GameMain.Inst.PlayerContext.GetPlayerHistoryInterp(mul * 0.4f);
                float v = Vector4.Dot(val.Amplitude, m_WaveColour);
                
                // Unit vector from the sensor toward the history position. It is left unnormalised
                // when the two points nearly coincide.
                Vector2 dir = val.Pos - m_Position;
                float mag = dir.Length();
                if (mag > 0.0001f)
                {
                    dir = dir / mag;
                }

                // A live amplitude snaps the direction to the history position. Otherwise the
                // direction is nudged toward the remembered one by 4 times the base Magnitude,
                // then renormalised.
                if (v > 0.01f)
                {
                    m_LastKnownDir = dir;
                    m_Direction = dir;
                }
                else
                {
                    m_Direction += m_LastKnownDir * m_Magnitude * 4.0f;
                }
                if (m_Direction.LengthSquared() > 0.0001f)
                {
                    m_Direction.Normalize();
                }

            }

        }
    }
}
