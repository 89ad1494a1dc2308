/*
 * Holds two highscore lists so one can be filled while the other is read. Callers fill Write, then
 * FlipBuffers makes it Current, and the old Current becomes the next Write.
 */
using System;
using System.Collections.Generic;

namespace LorvoTec
{
    // Double buffered list.
    class HighscoreListBuffered
    {
        List<Highscore> m_Buffer0;
        List<Highscore> m_Buffer1;
        List<Highscore> m_Current;

        public HighscoreListBuffered(int MaxItems)
        {
            m_Buffer0 = new List<Highscore>(MaxItems);
            m_Buffer1 = new List<Highscore>(MaxItems);
            m_Current = m_Buffer0; // Set current to buffer 0.
        }

        // Get the current readonly buffer.
        public List<Highscore> Current
        {
            get { return m_Current; }
        }

        // Get the other buffer to write to.
        public List<Highscore> Write
        {
            get 
            {
                if (m_Current == m_Buffer0)
                    return m_Buffer1;

                return m_Buffer0; 
            }
        }

        public void FlipBuffers()
        {
            m_Current = Write;
        }

        /// <summary>
        /// Empties both lists but does not change which one is Current.
        /// </summary>
        public void Clear()
        {
            m_Buffer0.Clear();
            m_Buffer1.Clear();
        }
    }
}
