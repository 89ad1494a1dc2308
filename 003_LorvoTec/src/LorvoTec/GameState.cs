using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    // Hooks that can be used to get the system to do things like create new states and trigger events.
    // Must be overridden in the main app.

    public class TypeProvider
    {
        public virtual Type FindType(string classname)
        {
            // An unqualified name is searched only in the calling assembly and mscorlib. Returns
            // null when no type matches.
            return System.Type.GetType(classname);
        }
    }

    public class CustomEventProvider
    {
        public virtual void Trigger( string EvenName)
        {
        }
    }

    // To be used as the starting point of a 'state' in the game, for example, starting a level, or having the title screen up.

    public class GameState
    {
        protected GraphicsDeviceManager m_Graphics;
        protected ContentManager m_Content;

        public GameState()
        {
        }

        /// <summary>
        /// Overrides that do not call this base method skip DoInit.
        /// </summary>
        public virtual void Initialise(GraphicsDeviceManager gfx, ContentManager Content)
        {
            m_Graphics = gfx;
            m_Content = Content;

            // Runs after both fields are stored, so DoInit overrides can use m_Graphics and
            // m_Content.
            DoInit();
        }

        public virtual void Shutdown()
        {
        }

        protected virtual void DoInit()
        {
        }

        public virtual void Update(float fDeltaTime)
        {
            
        }

        public virtual void Draw()
        {
        }

        public virtual void OnInputManagerError()
        {
        }

        public virtual void OnStorageManagerError()
        {
        }
    }
}
