/*
 * Keeps a scrolling buffer of text lines and draws them as an on-screen overlay that hides a few
 * seconds after the last line was added. AddText shifts every line up one slot and puts the new
 * one last. Update advances the idle timer, and Draw fades the block out near the end of that
 * time. SetFont must be called before Draw, which uses the font and its measured line height.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace LorvoTec
{
    public class TextConsole
    {
        public TextConsole()
        {
            m_Lines = new string[MaxLines];
            for (uint i = 1; i < MaxLines; ++i)
            {
                m_Lines[i] = "";
            }
            m_TimeAcc = 0.0f;
            m_Active = true;
            m_IgnoreTime = false;
        }

        public void AddText(string Line)
        {
            // While inactive, new lines are dropped and the idle timer is not reset.
            if (m_Active)
            {
                for (uint i = 1; i < MaxLines; ++i)
                {
                    m_Lines[i - 1] = m_Lines[i];
                }
                m_Lines[MaxLines - 1] = Line;
                m_TimeAcc = 0;
            }
        }

        public void Update(float fTime)
        {
            if(!m_IgnoreTime)
            {
                m_TimeAcc += fTime;
            }
        }

        public void Draw(SpriteBatch BatchSink)
        {
            if (m_Active)
            {
                // Nothing is drawn once 5 seconds pass after the last AddText; IgnoreTime stops
                // the timer so the text stays up.
                if (m_TimeAcc > TimeMax)
                {
                    return;
                }
                float Alpha = 1.0f;
                if (m_TimeAcc > (TimeMax-FadeTime))
                {
                    // Linear fade over the last second: at 4.5 seconds idle, Alpha is (5 - 4.5) /
                    // 1 = 0.5.
                    Alpha = (TimeMax - m_TimeAcc) / FadeTime;
                }

                float fYOffset = 50.0f;

                // Slot 0 is never drawn, so at most 34 lines show, from y = 50 downward. Empty
                // slots draw nothing but still take a line.
                for (uint i = 1; i < MaxLines; ++i)
                {
                    if (m_Lines[i].Length > 0)
                    {
                        BatchSink.DrawString(m_Font, m_Lines[i], new Vector2(50, fYOffset), Color.White * Alpha);
                    }
                    fYOffset += m_FontHeight;
                }
            }
        }

        public void SetFont(SpriteFont font)
        {
            m_Font = font;
            Vector2 v = m_Font.MeasureString("A");
            m_FontHeight = v.Y;
        }

        public bool Active
        {
            get { return m_Active; }
            set { m_Active = value; }
        }

        public bool IgnoreTime
        {
            set { m_IgnoreTime = value; }
        }

        // Statics
        // How many lines stay in the buffer
        const uint MaxLines = 35;
        // How long the text stays visible after the last line was added
        const float TimeMax = 5.0f;
        // How long each the line should fade out over at the end of it's time
        const float FadeTime = 1.0f;

        SpriteFont m_Font;
        float m_FontHeight;
        float m_TimeAcc;
        string[] m_Lines;
        bool m_Active;
        bool m_IgnoreTime;
    }
}
