/*
 * Defines units of work with a volatile finished flag that one thread can poll while another runs
 * Execute; the subclass initialises a requested game state and marks the request before reporting
 * completion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public class ThreadCommand
    {
        /// <summary>
        /// Volatile so that a polling thread sees the write made by the executing thread.
        /// </summary>
        volatile bool m_Finished;

        public ThreadCommand()
        {
            m_Finished = false;
        }

        public void SetFinished(bool Flag)
        {
            m_Finished = Flag;
        }

        public bool IsFinished()
        {
            return m_Finished;
        }

        public virtual void Execute()
        {
            m_Finished = true;
        }
    };


    public class ThreadCommandStateInit : ThreadCommand
    {
        public GameStateStackRequest m_Request;
        public GraphicsDeviceManager m_Graphics;
        public ContentManager m_Content;

        public ThreadCommandStateInit()
        {
        }

        /// <summary>
        /// Calls base.Execute last, so the command reports finished only after Initialise returns
        /// and Initialised is set; with a null State it finishes without initialising anything.
        /// </summary>
        public override void Execute()
        {
            if (m_Request.State != null)
            {
                m_Request.State.Initialise(m_Graphics, m_Content);
                m_Request.Initialised = true;
            }

            base.Execute();
        }
    }
}
