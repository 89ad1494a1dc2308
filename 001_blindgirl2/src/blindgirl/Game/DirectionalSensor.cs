/*
 * Works out which way, and how strongly, nearby waves are coming from, using four samplers placed
 * up, down, right and left of a position. The base DirectionalSensor only holds the outputs
 * (Direction, Magnitude), a colour mask and empty virtual hooks. DirectionalSensorBuffer registers
 * its samplers with the GameWorld in Init and removes them in Shutdown. Each frame it needs
 * SetPosition before Update, and WaveColour set before SetPosition, because that is when the mask
 * reaches the samplers. The Grad subclass replaces the smoothed direction with a left/right and
 * up/down difference; the Acc subclass steers toward targets found in the world's target history.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using LorvoTec;

namespace blindgirl.Game
{
    class DirectionalSensor
    {
        protected Vector4 m_WaveColour;
        protected float m_Magnitude;
        protected Vector2 m_Direction;

        /// <summary>
        /// Direction starts as the unit vector (0,1), so readers get a usable direction before any
        /// Update has run.
        /// </summary>
        public DirectionalSensor()
        {
            m_Direction = new Vector2(0,1);
        }
        /// <summary>
        /// Write-only; the value only reaches the samplers on the next SetPosition call.
        /// </summary>
        public Vector4 WaveColour
        {
            set
            {
                m_WaveColour = value;
            }
        }
        public Vector2 Direction
        {
            get
            {
                return m_Direction;
            }
        }
        public float Magnitude
        {
            get
            {
                return m_Magnitude;
            }
        }
        public virtual void SetPosition(Vector2 pos)
        {
        }

        public virtual void Update(float fTime, GameWorld World)
        {
        }
        public virtual void Init(GameWorld world)
        {
        }
        public virtual void Shutdown(GameWorld world)
        {

        }
    }
    class DirectionalSensorBuffer : DirectionalSensor
    {
        /// <summary>
        /// Offset from the sensor position to each sampler: 1.0 here, 0.8 in DirectionalSensorGrad.
        /// </summary>
        protected float m_SamplerDistnace;
        /// <summary>
        /// Low-pass accumulator; m_Direction is its normalised value whenever its length is above
        /// 0.001.
        /// </summary>
        protected Vector2 m_DirectionAcc;
        protected List<WaveSamplerBuffered> m_Samplers;
        /// <summary>
        /// Per-direction peak hold: it rises at once to a louder reading, then decays each Update.
        /// </summary>
        protected float[] m_MaxValues;

        /// <summary>
        /// Static, so every instance shares one table; the first constructor fills it. Index i
        /// matches m_Samplers[i].
        /// </summary>
        protected static Vector2[] SensorDirections;

        public DirectionalSensorBuffer():base()
        {
            if (SensorDirections == null)
            {
                CreateDirections();
            }

            m_SamplerDistnace = 1.0f;

            // Each of the four samplers keeps 32 samples; their list order must match
            // SensorDirections (up, down, right, left).
            int BufferSize = 32;
            m_Samplers = new List<WaveSamplerBuffered>();
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));
            m_Samplers.Add(new WaveSamplerBuffered(BufferSize));

            m_MaxValues = new float[4];
            

            for (int i = 0; i < 4; ++i)
            {
                m_MaxValues[i] = 0.0f;
            }

            m_DirectionAcc = new Vector2(0,0);

        }

        private void CreateDirections()
        {
            SensorDirections = new Vector2[4];

            SensorDirections[0] = new Vector2(0,1);    // up
            SensorDirections[1] = new Vector2(0,-1);   // down
            SensorDirections[2] = new Vector2(1,0);    // right
            SensorDirections[3] = new Vector2(-1,0);   // left
        }

        /// <summary>
        /// Returns the largest absolute X component in the sampler's buffer, ignoring Y, Z and W;
        /// an all-zero buffer gives 0.
        /// </summary>
        protected float CalculateMaxValue(WaveSamplerBuffered sampler)
        {
            int BufferSize = sampler.BufferSize;
            Vector4[] values = sampler.Buffer;

            float maxValue = 0;
            for (int i = 0; i < BufferSize; ++i )
            {
                float value = values[i].X;
                value = Math.Abs(value);
                if (maxValue < value)
                {
                    maxValue = value;
                }
            }
            return maxValue;
        }
        public override void SetPosition(Vector2 pos)
        {
            
            for (int i = 0; i < 4; ++i)
            {
                // With pos (10,10) and distance 1, the up sampler sits at (10,11) and the left one
                // at (9,10).
                m_Samplers[i].SamplePos = pos + SensorDirections[i]*m_SamplerDistnace;
                m_Samplers[i].SampleMask = m_WaveColour;
            }
        }

        public override void Update(float fTime, GameWorld World)
        {
            
            float accValue = 0;
            Vector2 directionAvg = new Vector2(0, 0);

            for (int i = 0; i < 4; ++i)
            {
                
                float value = CalculateMaxValue(m_Samplers[i]);
                if (m_MaxValues[i] < value)
                {
                    m_MaxValues[i] = value;
                }
                float maxValue = m_MaxValues[i];

                // Weights each axis by its held peak, so louder sides pull the average toward
                // them.
                directionAvg += SensorDirections[i] * maxValue;
                accValue += maxValue;

                // Decays after the peak is used: each frame keeps (1 - 5*fTime) of it, about 0.917
                // at 60 fps.
                m_MaxValues[i] -= m_MaxValues[i] * 5.0f * fTime;

            }

            // Dividing by the sum keeps the length at most 1. For example, up 0.2 and right 0.2
            // give (0.2,0.2)/0.4 = (0.5,0.5). The threshold avoids dividing by a near-zero total.
            if (accValue > 0.0001f)
            {
                directionAvg = directionAvg / accValue;
            }
            else
            {
                directionAvg = new Vector2(0, 0); ;
            }
            // lowpass
            m_DirectionAcc = m_DirectionAcc * 0.98f;
            // integrate
            m_DirectionAcc = m_DirectionAcc + directionAvg*(accValue*15.0f)*fTime;

            // normalise
            float lenAcc = m_DirectionAcc.Length();


            // When the accumulator has almost died away, m_Direction keeps its last value instead
            // of jumping.
            if(lenAcc>0.001f)
            {
                directionAvg = m_DirectionAcc;
                directionAvg.Normalize();
                m_Direction = directionAvg;
            }

            // Magnitude is the plain sum of the four held peaks, not normalised.
            m_Magnitude = accValue;
        }
        /// <summary>
        /// The samplers are registered with the world so it can fill their buffers; Shutdown must
        /// undo this with the same list.
        /// </summary>
        public override void Init(GameWorld world)
        {
            foreach (WaveSamplerBuffered sampler in m_Samplers)
            {
                world.RegisterSampler(sampler);
            }
        }
        public override void Shutdown(GameWorld world)
        {
            foreach (WaveSamplerBuffered sampler in m_Samplers)
            {
                world.UnregisterSampler(sampler);
            }
        }
    }

    class DirectionalSensorGrad : DirectionalSensorBuffer
    {

        /// <summary>
        /// The closer spacing of 0.8 narrows the difference between opposite samplers.
        /// </summary>
        public DirectionalSensorGrad():base()
        {
            m_SamplerDistnace = 0.8f;
        }
        public override void Update(float fTime, GameWorld World)
        {
            // Runs the base update first, so Magnitude and m_DirectionAcc keep updating; the base
            // direction is then overwritten here when a gradient exists.
            base.Update(fTime, World);
            // cal max values
            float valueUp = CalculateMaxValue(m_Samplers[0]);
            float valueDown = CalculateMaxValue(m_Samplers[1]);
            float valueRight = CalculateMaxValue(m_Samplers[2]);
            float valueLeft = CalculateMaxValue(m_Samplers[3]);
            Vector2 direction;
            // Uses the current buffer maxima, not the decaying peaks. For example, right 0.6, left
            // 0.2, up 0.1 and down 0.1 give (0.4,0), which becomes (1,0).
            direction.X = valueRight - valueLeft;
            direction.Y = valueUp - valueDown;
            
            // Scaling does not change the normalised result; it only shifts the length that is
            // tested against 0.0001.
            direction /= this.m_SamplerDistnace;

            float len = direction.Length();
            if (len > 0.0001f)
            {
                direction.Normalize();
                m_Direction = direction;
            }

        }
    }
    class DirectionalSensorAcc : DirectionalSensorBuffer
    {
        /// <summary>
        /// Kept from SetPosition so Update can search for targets around the sensor.
        /// </summary>
        private Vector2 m_Position;

        /// <summary>
        /// Peak hold of the newest-slot sample per direction, with the same 5*fTime decay as the
        /// base peaks.
        /// </summary>
        private float[] m_AccValues;
        /// <summary>
        /// Direction to the last target found; it is a zero vector until a target is found.
        /// </summary>
        private Vector2 m_LastKnownDir;

        public DirectionalSensorAcc()
            : base()
        {
            m_DirectionAcc = new Vector2(0, 0);

            m_AccValues = new float[4];

            for (int i = 0; i < 4; ++i)
            {
                m_AccValues[i] = 0.0f;
            }
        }
        public override void SetPosition(Vector2 pos)
        {
            base.SetPosition(pos);
            m_Position = pos;
        }

        public override void Update(float fTime, GameWorld World)
        {
            base.Update(fTime, World);

            for (int i = 0; i < 4; ++i)
            {
                float value = m_Samplers[i].Buffer[0].X;
                value = Math.Abs(value);

                if (m_AccValues[i] < value)
                {
                    m_AccValues[i] = value;
                }

                m_AccValues[i] -= m_AccValues[i] * 5.0f * fTime;
            }

            float avgValue = 0;
            for (int i = 0; i < 4; ++i)
            {
                avgValue += m_AccValues[i];

            }
            avgValue /= 4.0f;


            if (avgValue > 0.001f)
            {
                // Louder surroundings shrink the value passed to the target search. For example,
                // avg 0.02 gives 1-0.3 = 0.7, squared 0.49, times 0.4 = 0.196. Any avg of 1/15 or
                // more gives 0.
                float fixedValue = 1f - avgValue * 15.0f;
                fixedValue = MathHelper.Clamp(fixedValue, 0, 1);
                fixedValue *= fixedValue;

                Vector2 samplePos;
                bool bSample = World.TargetHistory.SampleClosestTarget(m_Position, m_WaveColour, fixedValue*0.4f, out samplePos);

                if (bSample)
                {
                    Vector2 direction;
                    direction = samplePos - m_Position;
                    float len = direction.Length();
                    // If the target lies at the sensor position, the tiny vector is stored
                    // unnormalised.
                    if(len>0.0001f)
                    {
                        direction = direction / len;
                    }
                    m_LastKnownDir = direction;
                    m_Direction = direction;
                }
                else
                {

                    // With no target, the current direction is nudged toward the last known one in
                    // proportion to the base Magnitude.
                    m_Direction += m_LastKnownDir*(m_Magnitude*4);

                }

                if(m_Direction.LengthSquared()>0.0001f)
                {
                    m_Direction.Normalize();
                }

            }
        }


    }
}
