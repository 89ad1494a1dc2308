using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    // Main control a push/pop stack for game states
    // The main loop calls the Update(time) then Draw function of the GameStateStack.
    // The GameStateStack Update calls all the Update(time)'s of the states in the stack, and also handles
    // the push/pop of states.
   
    public class GameStateStack
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        private static GameStateStack StackInst;

        GraphicsDeviceManager m_Graphics;
        ContentManager m_Content;
        TypeProvider m_TypeProvider;
        CustomEventProvider m_EventProvider;
        /// <summary>
        /// Threaded init commands still running. Update moves at most one finished command per
        /// frame into m_PendingStates.
        /// </summary>
        List<ThreadCommandStateInit> m_PendingInitList;

        bool m_AdvGraphics;
        bool m_RequestExit;

        List<GameState> m_States;
        /// <summary>
        /// Requests are applied in queue order at the start of the next Update, then cleared.
        /// </summary>
        List<GameStateStackRequest> m_PendingStates;

        // Properties
        public bool AdvGraphics { get { return m_AdvGraphics; } set { m_AdvGraphics = value; } }
        public bool RequestExit { get { return m_RequestExit; } set { m_RequestExit = value; } }

        // Get direct to the one instance of this singleton.
        public static GameStateStack GetInstance()
        {
            if (StackInst == null)
                StackInst = new GameStateStack();
            return StackInst;
        }

        // Initialise
        private GameStateStack()
        {
            m_States = new List<GameState>(4);
            m_PendingStates = new List<GameStateStackRequest>(4);
            // Default provider, so CreateState works before Initialise. Initialise replaces it.
            m_TypeProvider = new TypeProvider();
            m_AdvGraphics = true;
            m_RequestExit = false;

            m_PendingInitList = new List<ThreadCommandStateInit>();

        }

        /// <summary>
        /// Returns null when no type of that name is found. The cast throws if the type is not a
        /// GameState.
        /// </summary>
        public GameState CreateState(string classname)
        {
            Type t = m_TypeProvider.FindType(classname);
            if (t == null)
                return null;
            return (GameState)Activator.CreateInstance(t);
        }

        public object CreateObject(string classname)
        {
            Type t = m_TypeProvider.FindType(classname);
            if (t == null)
                return null;

            return Activator.CreateInstance(t);
        }

        public void TriggerEvent(string eventName)
        {
            // Does nothing until Initialise has supplied a provider.
            if (m_EventProvider != null)
                m_EventProvider.Trigger(eventName);
        }

        // At the start of the game 
        public void Initialise(GraphicsDeviceManager gfx, ContentManager Content, TypeProvider Tp, CustomEventProvider prov)
        {
            m_Graphics = gfx;
            m_Content = Content;
            m_TypeProvider = Tp;
            m_EventProvider = prov;

            // Render targets are sized 1280 by 720 here. Each manager needs the graphics device,
            // so this must run after it exists.
            RenderTargetManager.GetInstance().Initialise(gfx, 1280, 720);
            ShaderManager.GetInstance().Initialise(Content, gfx.GraphicsDevice);
            Debug.GetInstance().Init(gfx.GraphicsDevice, Content);
        }

        // Add a gamestate request to a list to be performed at the beginning of the update next frame
        public void AddCommand(GameStateStackRequest req)
        {
            // Cleared so that Update always calls State.Initialise for a queued push.
            req.Initialised = false;

            m_PendingStates.Add(req);
        }

        /// <summary>
        /// Shuts down and clears every state at once, then runs the state's init on a ThreadManager
        /// worker. Until it finishes, the stack is empty, so Draw draws nothing.
        /// </summary>
        public void AddThreadedCommand(GameStateStackRequest req)
        {
            foreach (GameState state in m_States)
                state.Shutdown();

            m_States.Clear();

            req.Initialised = false;

            // In background...
            {
                ThreadCommandStateInit cmd = new ThreadCommandStateInit();
                cmd.m_Content = m_Content;
                cmd.m_Graphics = m_Graphics;
                cmd.m_Request = req;

                ThreadManager.GetInstance().AddCommand(cmd);

                m_PendingInitList.Add(cmd);
            }
        }

        public bool IsTop(GameState CheckState)
        {
            // Requires a non-empty stack.
            return m_States[m_States.Count - 1] == CheckState;
        }

        // Call the update function of all states on the stack with the time elapsed since last frame.
        public void Update(float fDeltaTime)
        {
            // The input error goes to the top state every frame while its flag stays set. The
            // storage flag below is cleared after one notification.
            if (InputManager.GetInstance().TriggerError && m_States.Count > 0)
                m_States[m_States.Count - 1].OnInputManagerError();

            if (StorageManager.GetInstance().TriggerError)
            {
                StorageManager.GetInstance().TriggerError = false;
                if (m_States.Count > 0)
                    m_States[m_States.Count - 1].OnStorageManagerError();
            }

            AudioManager.GetInstance().Update(fDeltaTime);
            GameProgress.GetInstance().SetUpdateTrial();

            Debug.GetInstance().Update(fDeltaTime);

            // has a thread started to initialise? and then finished
            foreach(ThreadCommandStateInit cmd in m_PendingInitList)
            {
                // The break keeps the list unchanged while it is being enumerated, so at most one
                // finished init is queued per frame.
                if(cmd.IsFinished())
                {
                    m_PendingStates.Add(cmd.m_Request);
                    m_PendingInitList.Remove(cmd);
                    break;
                }
            }


            // Check all pending state changes...
            foreach (GameStateStackRequest Request in m_PendingStates)
            {
                // A Pop queued after a Push in the same frame removes that pushed state, because
                // requests apply in order.
                switch (Request.Action)
                {
                    case GameStateAction.Push:
                        // Initialise runs before the state joins the stack, so its first Update
                        // sees it ready.
                        if (!Request.Initialised)
                            Request.State.Initialise(m_Graphics, m_Content); 
                        
                        m_States.Add(Request.State);
                        Debug.GetInstance().AddText("Push: " + Request.State.ToString());
                        break;

                    case GameStateAction.PushRemoveAll:
                        // Existing states are shut down before the new state initialises.
                        foreach (GameState state in m_States)
                            state.Shutdown();

                        m_States.Clear();

                        if (!Request.Initialised)
                            Request.State.Initialise(m_Graphics, m_Content); 

                        m_States.Add(Request.State);
                        Debug.GetInstance().AddText("Push/RemoveAll: " + Request.State.ToString());
                        break;

                    case GameStateAction.Pop:
                        // A named state is removed wherever it sits. With no state given, the top
                        // is popped, which needs a non-empty stack.
                        if (Request.State != null)
                        {
                            m_States.Remove(Request.State);
                            Request.State.Shutdown();
                            Debug.GetInstance().AddText("Pop: " + Request.State.ToString());
                        }
                        else
                        {
                            m_States[m_States.Count - 1].Shutdown();
                            m_States.RemoveAt(m_States.Count - 1);
                            Debug.GetInstance().AddText("Pop Back! ");
                        }
                        break;
                }
            }

            // Requests added during the state updates below are applied next frame.
            m_PendingStates.Clear();

            // Every state on the stack updates, bottom first, not only the top one.
            foreach (GameState state in m_States)
            {
                state.Update(fDeltaTime);
            }


			// If we're waiting for something to initialise in the background, and there's nothing on the stack
			// then there's nothing to update.  on the 360 a single core should be yielded
			
			if (m_PendingInitList.Count > 0 && m_States.Count == 0)
            {
                // Sleep(1) rather than returning at once gives the core to the init thread.
                Thread.Sleep(1);
            }
        }

        public void TriggerCustomEvent(string Event)
        {
            // The literal "pop" becomes a deferred Pop of the top state. Any other name goes to
            // the event provider, which Initialise must have set.
            if (Event == "pop")
            {
                GameStateStackRequest req = new GameStateStackRequest();
                req.Action = GameStateAction.Pop;
                AddCommand(req);
            }
            else
            {
                m_EventProvider.Trigger(Event);
            }
        }

        // Call the draw function of all states on the stack, starting with the bottom one
        public void Draw()
        {
            // Lower states draw first, so states above them render over them.
            foreach (GameState state in m_States)
            {
                state.Draw();
            }

            Debug.GetInstance().Reset();
        }
    }
}
