/*
 * Stores message-of-the-day entries as Highscore records whose Gamer field marks the kind: "motd",
 * "motw" or "motm". AddMessage collects messages, dropping repeats by timestamp and applying
 * "purge" requests, and SaveData and LoadData move the raw list to and from text lines. CalcData
 * drops expired entries and publishes the survivors through a double buffer, so Current reflects
 * the list only as of the last CalcData call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace LorvoTec
{
    // Class for doing all things Message of the Day.
    public class HighscoreMOTD
    {
        // Collection of all MOTD messages.
        List<Highscore> m_Messages;
        HighscoreListBuffered m_Buffer;

        public HighscoreMOTD()
        {
            m_Messages = new List<Highscore>(32);
            m_Buffer = new HighscoreListBuffered(32);
        }

        // Local node has added this message which needs to be
        //: put on net.
        public void AddMessage(Highscore msg)
        {
            // A purge removes that gamer's entries dated at or before the purge time and keeps
            // later ones; the purge message itself is not stored.
            if(msg.Message == "purge")
            {
                List<Highscore> keep = new List<Highscore>();
                foreach (Highscore entry in m_Messages)
                {
                    if (msg.Gamer == entry.Gamer)
                    {
                        if (msg.When < entry.When)
                        {
                            keep.Add(entry);
                        }
                    }
                    else
                    {
                        keep.Add(entry);
                    }
                }

                m_Messages.Clear();
                foreach (Highscore entry in keep)
                {
                    m_Messages.Add(entry);
                }
            }
            else
            {
                // Has a network node sent this message to me before?
                foreach (Highscore entry in m_Messages)
                {
                    // Duplicates are matched on timestamp alone, so two different messages with
                    // the same When keep only the first.
                    if (msg.When == entry.When)
                    {
                        return; // Yes so drop it.
                    }
                }

                m_Messages.Add(msg);
            }
        }

        // Dump all Message of the Days.
        public List<Highscore> Current()
        {
            // Newly added or loaded messages appear here only after CalcData runs.
            return m_Buffer.Current;
        }

        // Save out offline
        public void SaveData(StreamWriter sw,StringFormat format)
        {
            foreach (Highscore entry in m_Messages)
            {
                entry.Encode(format);
                sw.WriteLine(format.c_str());
            }
        }

        // Load in from offline.
        public void LoadData(StreamReader sr)
        {
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if (line == "")
                    return; //End of data.

                Highscore hs = new Highscore();
                // Lines that fail to decode are skipped, and loaded entries are appended without a
                // duplicate check.
                if (hs.Decode(line) == true)
                {
                    m_Messages.Add(hs);
                }
            }
        }

        // Called to recalculate the data list.
        public void CalcData()
        {
            m_Buffer.Write.Clear();

            // The cutoffs count back from now: 2 days for motd, 7 for motw and 30 for motm. For
            // example, a motw posted 5 days ago is kept, while a motd posted 3 days ago is
            // dropped.
            DateTime When = DateTime.Now;
            When = When.Subtract(TimeSpan.FromDays(2));

            DateTime WWhen = DateTime.Now;
            WWhen = WWhen.Subtract(TimeSpan.FromDays(7));

            DateTime MWhen = DateTime.Now;
            MWhen = MWhen.Subtract(TimeSpan.FromDays(30));

            // Filter out all MOTDs that have expired.
            foreach (Highscore entry in m_Messages)
            {
                // Entries whose Gamer is none of the three kinds match no branch and are dropped.
                if (entry.Gamer == "motm")
                {
                    if (entry.When > MWhen)
                    {
                        m_Buffer.Write.Add(entry);
                    }
                    continue;
                }

                if (entry.Gamer == "motw")
                {
                    if (entry.When > WWhen)
                    {
                        m_Buffer.Write.Add(entry);
                    }
                    continue;
                }

                if (entry.Gamer == "motd")
                {
                    if (entry.When > When)
                    {
                        m_Buffer.Write.Add(entry);
                    }
                    continue;
                }

            }

            // Put them back.
            m_Messages.Clear();
            // The survivors replace the stored list, so expired entries are gone for good and are
            // not saved later.
            foreach (Highscore entry in m_Buffer.Write)
            {
                m_Messages.Add(entry);
            }

            // Dump Buffers.
            m_Buffer.FlipBuffers();
        }
    }
}
