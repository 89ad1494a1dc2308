/*
 * Loads poem text from the Data\poem property document into named parts, each a list of line
 * strings, and PoemDelivery plays one part back a few lines at a time. SetPart resets the line
 * counter and builds the first page immediately, so line count, fade and sustain should be set
 * before calling it. Each page gets a fade-in, sustain and fade-out timer whose value is exposed
 * as Alpha. Update moves to the next page whenever that timer finishes.
 */
using LorvoTec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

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

        public void Load(PropertyNode Parent )
        {
            Name = Parent.GetName();

            foreach (PropertyNode child in Parent.Children())
            {
                List.Add(child.GetString());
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

            foreach (PropertyNode child in root.Children())
            {
                PoemPart part = new PoemPart();

                part.Load(child);

                m_Parts.Add(part);
            }
        }

        /// <summary>
        /// Searches linearly and returns the first part with a matching name, or null if none
        /// matches.
        /// </summary>
        public PoemPart FindPart(string name)
        {
            foreach (PoemPart p in m_Parts)
            {
                if (p.Name == name)
                {
                    return p;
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
            // Short timer used until SetPart builds the first page.
            m_Timer = new TimerASR(0.1f, 0.1f, 0.1f);
            m_LineCount = 2;
            m_Format = new LorvoTec.StringFormat();

            m_FadeTime = 0.5f;


            m_Sustain = 0;
        }


        public void SetSustain(float s)
        {
            m_Sustain = s;
        }

        public void SetFade(float T)
        {
            m_FadeTime = T;
        }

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

        public float Alpha
        {
            get
            {
                return m_Timer.Value();
            }
        }

        public void NextPart()
        {
            m_Format.Reset();
            if (m_Part == null)
            {
                return;
            }

            // Once every line has been used, the format stays empty and the timer is left
            // finished, so later calls from Update show nothing new.
            if (m_Counter >= m_Part.List.Count)
            {
                return;
            }

            // Add the next formatted lines
            int i;
            // Takes up to m_LineCount lines, each followed by a newline, and fewer when the part
            // runs out.
            for (i = 0; i < m_LineCount; ++i)
            {
                if (m_Counter < m_Part.List.Count)
                {
                    m_Format.AddFormatString(m_Part.List[m_Counter]);
                    ++m_Counter;

                    m_Format.AddFormatChar('\n');
                }
            }


            // Calc new time 
            float fSustainTime = m_Format.c_str().Length;
            // Sustain grows with text length at ten characters per second: a 38-character page
            // holds for 3.8 s plus m_Sustain, between fades of m_FadeTime each.
            fSustainTime /= 10.0f;

            fSustainTime += m_Sustain;

            m_Timer = new TimerASR(m_FadeTime, fSustainTime, m_FadeTime);

        }

        public void ForceOut()
        {
            m_Timer.ForceRelease();
            // Marks every line as used so no page follows the release, and IsFinished turns true
            // once the timer ends.
            m_Counter = m_Part.List.Count;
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
        /// Returns the live format, which NextPart resets and refills, while FillFormat hands out a
        /// copy instead.
        /// </summary>
        public LorvoTec.StringFormat Format()
        {
            return m_Format;
        }

        public void FillFormat( LorvoTec.StringFormat format )
        {
            format.CopyFrom(m_Format);
        }

        public bool IsFinished()
        {
            // Requires SetPart to have been called, since it reads m_Part's list.
            return (m_Timer.IsFinished() && m_Counter == m_Part.List.Count);
        }

    }
}
