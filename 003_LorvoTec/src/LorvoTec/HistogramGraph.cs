/*
 * Keeps a fixed-size ring buffer of float samples and draws them as a line graph inside a white
 * frame, using the Debug line drawer. AddValue overwrites the oldest slot and moves the write
 * position forward. Draw therefore starts at that position and plots samples from oldest to
 * newest, left to right. Clear fills every slot with one value, for example to reset the graph to
 * a baseline.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public class HistogramGraph
    {
        public HistogramGraph(int MaxValues)
        {
            m_Values = new float[MaxValues];
            m_CurrentWritePos = 0;
            m_MaxValues = MaxValues;

        }

        public void Clear(float Value)
        {
            for (int i = 0; i < m_MaxValues; i++)
            {
                m_Values[i] = Value;
            }
        }

        /// <summary>
        /// Steps forward with wrap-around: with 4 slots, position 3 returns 0 and position 1
        /// returns 2.
        /// </summary>
        public int IncPos(int Pos)
        {
            return ((Pos >= m_MaxValues - 1) ? 0 : (Pos + 1));
        }

        /// <summary>
        /// Steps backward with wrap-around: position 0 returns the last slot, m_MaxValues - 1.
        /// </summary>
        public int DecPos(int Pos)
        {
            return ((Pos == 0) ? (m_MaxValues - 1) : (Pos - 1));
        }

        public void AddValue(float Val)
        {
            m_Values[m_CurrentWritePos] = Val;
            m_CurrentWritePos = IncPos(m_CurrentWritePos);
        }

        public void Draw(Vector2 Origin, Vector2 Scale, float MaxValue)
        {
            float ThisX = Origin.X;
            // DeltaX spreads all slots across the width: with Scale.X 200 and 100 slots, samples
            // are 2 units apart. Step maps MaxValue to the full height Scale.Y.
            float DeltaX = Scale.X / m_MaxValues;
            float Step = Scale.Y / MaxValue;

            int Pos = m_CurrentWritePos;

            // Screen Y grows downward, so the scaled value is subtracted from Origin.Y, which
            // makes Origin the bottom-left corner of the graph.
            float Data = m_Values[Pos] * Step;
            Vector2 ThisPoint = new Vector2(ThisX, Origin.Y - Data);

            Pos = IncPos(Pos);

            // The walk stops on returning to the write position, so each slot is visited once and
            // m_MaxValues - 1 segments are drawn.
            while (Pos != m_CurrentWritePos)
            {
                ThisX += DeltaX;
                Data = m_Values[Pos] * Step;
                Vector2 NextPoint = new Vector2(ThisX, Origin.Y - Data);

                Debug.GetInstance().AddLine2D(ThisPoint, NextPoint, Color.AliceBlue);
                ThisPoint = NextPoint;

                Pos = IncPos(Pos);
            }

            Vector2 BL = Origin;
            Vector2 TL = BL - new Vector2(0.0f, Scale.Y);
            Vector2 TR = TL + new Vector2(Scale.X, 0.0f);
            Vector2 BR = BL + new Vector2(Scale.X, 0.0f);

            Debug.GetInstance().AddLine2D(BL, TL, Color.White);
            Debug.GetInstance().AddLine2D(TL, TR, Color.White);
            Debug.GetInstance().AddLine2D(TR, BR, Color.White);
            Debug.GetInstance().AddLine2D(BR, BL, Color.White);
        }

        /// <summary>
        /// Ring storage; once the buffer fills, m_CurrentWritePos also marks the oldest sample.
        /// </summary>
        float[] m_Values;
        int m_MaxValues;
        int m_CurrentWritePos;
    }
}
