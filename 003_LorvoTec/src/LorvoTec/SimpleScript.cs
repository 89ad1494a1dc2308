/*
 * Runs a data-driven sequence of script commands, each a SimpleScriptComm subclass created by name
 * through GameStateStack.CreateObject with a prefix prepended. SimpleScript.Update advances all
 * running commands and retires those that report Finished. It then starts at most one new command
 * per call, holding back while any unfinished command has Sync set. Commands therefore start in
 * program order and overlap unless marked Sync.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;


namespace LorvoTec
{
    public class SimpleScriptComm
    {
        public bool Finished { get { return m_Finished; } }
        public bool Sync { get { return m_Sync; } }

        public SimpleScriptComm()
        {
            m_Finished = false;
            m_Sync = false;
        }

        /// <summary>
        /// Sync stays false when the node has no Sync child.
        /// </summary>
        public virtual void Load(PropertyNode ParentNode)
        {
            PropertyNode SyncNode = ParentNode.FindChildByName("Sync");
            if (SyncNode != null)
            {
                m_Sync = SyncNode.GetBool();
            }
        }

        public virtual void Setup(SimpleScript Context)
        {
        }

        public virtual void Update(float fDeltaTime)
        {
        }

        public virtual void Cleanup()
        {
        }

        protected bool m_Finished;
        protected bool m_Sync;
    }

    public class SimpleScript
    {
        public SimpleScript(string Prefix)
        {
            m_Program = new List<SimpleScriptComm>();
            m_Active = new List<SimpleScriptComm>();
            m_RemoveActive = new List<SimpleScriptComm>();
            m_ProgramCounter = 0;
            m_ClassPrefix = Prefix;
            m_ContextData = null;
        }

        public object ContextData
        {
            get { return m_ContextData; }
            set { m_ContextData = value; }
        }

        public void Load(string name)
        {
            PropertyDoc ScriptDoc = PropertyDocCache.GetInstance().PropertyDoc(name);
            Load(ScriptDoc.GetRoot());
        }

        public void Load(PropertyNode Parent)
        {
            foreach (PropertyNode Step in Parent.Children())
            {
                PropertyNode ClassNode = Step.FindChildByName("Class");
                if (ClassNode != null)
                {
                    string BaseClass = ClassNode.GetString();
                    // The Class value is appended to the prefix given to the constructor. Steps
                    // with no Class child, or whose object cannot be created, are skipped; an
                    // object that is not a SimpleScriptComm makes the cast throw.
                    string FullClass = m_ClassPrefix + BaseClass;

                    SimpleScriptComm Script = (SimpleScriptComm)GameStateStack.GetInstance().CreateObject(FullClass);
                    if (Script != null)
                    {
                        Script.Load(Step);
                        m_Program.Add(Script);
                    }
                }
            }
        }

        public void Update(float fDeltaTime)
        {
            bool bRun = true;
            // Finished commands are gathered in m_RemoveActive and removed after the loop, since
            // removing from m_Active while enumerating it would throw.
            foreach (SimpleScriptComm Script in m_Active)
            {
                Script.Update(fDeltaTime);
                if (Script.Finished)
                {
                    m_RemoveActive.Add(Script);
                }
                else
                {
                    if (Script.Sync)
                    {
                        bRun = false;
                    }
                }
            }
            foreach (SimpleScriptComm Script in m_RemoveActive)
            {
                Script.Cleanup();
                m_Active.Remove(Script);
            }
            m_RemoveActive.Clear();
            // Example with program A (Sync), B, C. The first call starts A, and while A is
            // unfinished nothing else starts. The call that sees A finish removes it and starts B,
            // and the next call starts C alongside B. A new command's first Update comes on the
            // call after its Setup.
            if (bRun)
            {
                if (m_ProgramCounter < m_Program.Count)
                {
                    SimpleScriptComm Temp = m_Program[m_ProgramCounter];
                    m_ProgramCounter++;
                    Temp.Setup(this);
                    m_Active.Add(Temp);
                }
            }
        }

        string m_ClassPrefix;
        int m_ProgramCounter;
        List<SimpleScriptComm> m_Program;
        List<SimpleScriptComm> m_Active;
        List<SimpleScriptComm> m_RemoveActive;
        object m_ContextData;
    }
}
