/*
 * Loads poem text from a property document and shows it a few lines at a time with timed fades. It
 * also defines small thread commands for profile save, profile load and room initialisation.
 * PoemContent.Load reads each child of the document root into a PoemPart, which is a name plus its
 * child strings, and FindPart picks one by name. PoemDelivery takes a part, fills its text format
 * with the next chunk of lines and gives each chunk a TimerASR whose middle argument grows with
 * the chunk's character count. Update moves on whenever that timer finishes, and Alpha exposes the
 * timer value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using LorvoTec;
using LorvoTec.Reuse;


namespace blindgirl.Game
{
    public class PoemPart
    {
        public string Name;
        public List<string> List;

        public PoemPart()
        {
            List = new List<string>();
        }

        /// <summary>
        /// Name comes from the node itself, and each child adds one string in document order.
        /// Loading twice appends to List.
        /// </summary>
        public void Load(PropertyNode Parent)
        {
            Name = Parent.GetName();
            foreach (PropertyNode node in Parent.Children())
            {
                List.Add(node.GetString());
            }
        }

    }

    public class PoemContent
    {
        List<PoemPart> m_Parts;

        public PoemContent()
        {
            m_Parts = new List<PoemPart>();
        }

        public void Load()
        {
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc("Data\\poem");
            PropertyNode root = doc.GetRoot();
            foreach (PropertyNode node in root.Children())
            {
                PoemPart part = new PoemPart();
                part.Load(node);
                m_Parts.Add(part);
            }
        }

        /// <summary>
        /// Linear search that returns the first part with that name, or null when none matches.
        /// </summary>
        public PoemPart FindPart(string name)
        {
            foreach (PoemPart part in m_Parts)
            {
                if (part.Name == name)
                {
                    return part;
                }
            }
            return null;
        }
    }

    class PoemDelivery
    {
        TimerASR m_Timer;
        PoemPart m_Part;
        int m_Counter;
        LorvoTec.StringFormat m_Format;
        int m_LineCount;
        float m_FadeTime;
        float m_Sustain;

        public PoemDelivery()
        {
            // Placeholder timer, with 0.1 for each argument, until SetPart builds a real one.
            m_Timer = new TimerASR(0.1f, 0.1f, 0.1f);
            m_LineCount = 2;
            m_Format = new LorvoTec.StringFormat();
            m_FadeTime = 0.5f;
            m_Sustain = 0.0f;
        }

        public void SetSustain(float s)
        {
            m_Sustain = s;
        }

        public void SetFade(float T)
        {
            m_FadeTime = T;
        }

        /// <summary>
        /// Restarts at the first line and builds the first chunk at once. SetSustain, SetFade and
        /// SetLineCount must therefore be called before this to affect that chunk.
        /// </summary>
        public void SetPart(PoemPart part)
        {
            m_Part = part;
            m_Counter = 0;
            NextPart();
        }

        public void SetLineCount(int Lines)
        {
            m_LineCount = Lines;
        }


        public void NextPart()
        {
            m_Format.Reset();
            if (m_Part == null)
            {
                return;
            }

            // Once every line is used, the format stays empty and the finished timer is kept, so
            // each later Update just resets the empty format again.
            if (m_Counter < m_Part.List.Count)
            {
                for (int i = 0; i < m_LineCount; i++)
                {
                    if (m_Counter < m_Part.List.Count)
                    {
                        m_Format.AddFormatString(m_Part.List[m_Counter++]);
                        m_Format.AddFormatChar('\n');
                    }
                }

                // The length includes the added newlines. Two 19-character lines make 40
                // characters, giving 4 plus the sustain, with m_FadeTime passed on either side.
                float duration = (float)m_Format.c_str().Length;
                duration /= 10.0f;
                duration += m_Sustain;
                m_Timer = new TimerASR(m_FadeTime, duration, m_FadeTime);
            }
        }

        /// <summary>
        /// Acts on the current chunk's timer. The next chunk loads only once that timer reports
        /// finished in Update.
        /// </summary>
        public void ForceOut()
        {
            m_Timer.ForceRelease();
        }


        public void Update(float fTime)
        {
            if (m_Part == null)
            {
                return;
            }

            m_Timer.Update(fTime);

            if (m_Timer.IsFinished())
            {
                NextPart();
            }
        }

        /// <summary>
        /// Returns the live object that NextPart resets and refills, whereas FillFormat copies it.
        /// </summary>
        public LorvoTec.StringFormat Format() { return m_Format; }
        public void FillFormat(LorvoTec.StringFormat format)
        {
            format.CopyFrom(m_Format);
        }

        /// <summary>
        /// True only after the last chunk's timer has finished.
        /// </summary>
        public bool IsFinished()
        {
            return m_Timer.IsFinished() && m_Counter == m_Part.List.Count;
        }

        public float Alpha { get { return m_Timer.Value(); } }
    }

    public class ThreadCommandSaveData : ThreadCommand
    {
        StorageConsumer m_Consumer;
        string m_FileName;
        public ThreadCommandSaveData(string FileName, StorageConsumer consumer)
        {
            m_Consumer = consumer;
            m_FileName = FileName;
        }

        public override void Execute()
        {
            int idx = InputManager.GetInstance().MasterIndex();
            StorageManager.GetInstance().ProfileSaveStorage(idx, m_FileName, m_Consumer);
            base.Execute();
        }
    }


    public class ThreadCommandLoadData : ThreadCommand
    {
        StorageConsumer m_Consumer;
        string m_FileName;
        public ThreadCommandLoadData(string FileName, StorageConsumer consumer)
        {
            m_Consumer = consumer;
            m_FileName = FileName;
        }

        public override void Execute()
        {
            int idx = InputManager.GetInstance().MasterIndex();
            StorageManager.GetInstance().ProfileLoadStorage(idx, m_FileName, m_Consumer);
            // Loaded is set after the load call returns and before base.Execute.
            GameMain.Inst.Loaded = true;
            base.Execute();
        }
    }

    class ThreadCommandRoomInit : ThreadCommand
    {
        GameWorld m_World;

        public GameWorld World { get { return m_World; } }

        public ThreadCommandRoomInit(GameWorld World)
        {
            m_World = World;
        }

        public override void Execute()
        {
            // The world is initialised inside Execute, and World lets the issuer retrieve it
            // afterwards.
            m_World.Init();
            base.Execute();
        }
    }

}
