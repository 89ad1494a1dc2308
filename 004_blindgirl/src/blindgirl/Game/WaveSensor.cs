/*
 * Tracks the direction of a wave signal around a point by sampling a texture with four
 * WaveMonitors placed 8 units out along +Y, -Y, +X and -X. The caller sets m_Position and calls
 * Sample each frame. Sample turns the peak-held monitor readings into a smoothed unit m_Direction
 * and a scalar m_ValueDir, and Debug_Draw shows the position and direction as lines.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using LorvoTec;
using LorvoTec.Reuse;


namespace blindgirl.Game
{
    class WaveSensor
    {
        public Vector2 m_Position;
        WaveMonitor[] m_Monitors;
        Vector2[] m_Directions;
        /// <summary>
        /// Per-axis peak hold. It decays by 1% per Sample call, regardless of frame time.
        /// </summary>
        float [] m_MaxValues;
        public Vector2 m_Direction;
        public float m_ValueDir;
        Vector2 m_DirectionAcc;
	

        public WaveSensor(GraphicsDeviceManager gfx)
        {
            m_Monitors = new WaveMonitor[4];
            m_Directions = new Vector2[4];
            m_MaxValues = new float[4];
            m_Direction = new Vector2(1.0f, 0.0f);
            for(int i=0;i<4;i++)
            {
                m_MaxValues[i] = 0.0f;
                m_Monitors[i] = new WaveMonitor(gfx);
                m_Monitors[i].Initialise();
            }
            m_Directions[0] = new Vector2(0.0f, 1.0f);
            m_Directions[1] = new Vector2(0.0f, -1.0f);
            m_Directions[2] = new Vector2(1.0f, 0.0f);
            m_Directions[3] = new Vector2(-1.0f, 0.0f);
        }

        public void Initalise()
        {
            
        }

        public void Sample(Texture2D tex)
        {
            float mag = 0.0f;
            Vector2 dir = new Vector2 (0.0f, 0.0f);
            for(int i=0;i<4;i++)
            {
                // MaxValueReal is read before the monitor is moved and sampled, so each call uses
                // the reading from the previous Sample.
                if(m_MaxValues[i] < m_Monitors[i].MaxValueReal)
                {
                    m_MaxValues[i] = m_Monitors[i].MaxValueReal;
                }

                m_Monitors[i].Position = m_Position + m_Directions[i] * 8.0f;
                m_Monitors[i].Sample(tex);

                float val = m_MaxValues[i];
                dir += m_Directions[i] * val;
                mag += val;
                m_MaxValues[i] -= m_MaxValues[i] * 0.01f;
            }

            if(mag > 0.0001f)
            {
                dir /= mag;
            }

            m_DirectionAcc *= 0.98f;
            // The accumulator gain has no frame-time factor, so how fast it turns depends on how
            // often Sample runs.
            m_DirectionAcc += dir * mag;
            float lenAcc = m_DirectionAcc.Length();
            if(lenAcc > 0.001f)
            {
                dir = m_DirectionAcc;
                dir.Normalize();
                m_Direction = dir;
            }

            // Example: direction (1, 0), mag 0.5 and a +X peak of 0.3. Only +X has a positive dot,
            // giving 5 + 0.3 * 10 = 8. With mag at 0.1 or less the result is 0.
            float relativeVal = 0.0f;
            for(int i=0;i<4;i++)
            {
                float dot = Vector2.Dot(m_Direction, m_Directions[i]);
                if(dot < 0.0f)
                {
                    dot = 0.0f;
                }
                float fMove = 0.0f;
                if(lenAcc > 0.001f)
                {
                    fMove = 5.0f;
                }
                if(mag > 0.1f)
                {
                    relativeVal += dot * (fMove + m_MaxValues[i] * 10.0f);
                }
            }

            m_ValueDir = relativeVal;
        }

        public void Debug_Draw(SpriteBatch batch)
        {
            Vector2 hor = new Vector2(5.0f, 0.0f);
            Vector2 ver = new Vector2(0.0f, 5.0f);
            Debug.GetInstance().AddLine2D(m_Position - hor, m_Position + hor, Color.White);
            Debug.GetInstance().AddLine2D(m_Position - ver, m_Position + ver, Color.White);
            // A 16-unit yellow line shows m_Direction from the centre of a white cross 10 units
            // wide.
            Debug.GetInstance().AddLine2D(m_Position, m_Position + m_Direction * 16.0f, Color.Yellow);

        }

    }
}
