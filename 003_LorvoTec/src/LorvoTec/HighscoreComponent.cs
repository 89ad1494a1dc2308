/*
 * Keeps a best-first table of scores for each category, plus message entries, and loads it from
 * and saves it to one text file in the storage container. Worker threads call DoLoadFromDisk,
 * which feeds decoded lines through Insert, and DoSynchToDisk, which writes the master lists back;
 * both run under m_LockObject. Insert marks the categories it changed and sets m_Dirty. Once a
 * frame, Update copies each changed master list into its buffer and flips it, so Scores gives the
 * game a list separate from the one being edited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Storage;

namespace LorvoTec
{
    public delegate void HighscoresChanged(HighscoreComponent sender, Highscore highestScore);

    // Shared highscore table: best scores per category (Highscore.MaxCategory), plus
    // the message-of-the-day entries, kept in a file in the global storage container.
    // Disk access runs on worker threads (ThreadCommandHSCLoad/Synch, ThreadCommandStorageUpdate);
    // Update() on the main thread publishes the changes.
    public class HighscoreComponent
    {
        public static string HostType = "HSC";
        /// <summary>
        /// Set by the constructor, so it refers to the most recently built instance.
        /// </summary>
        public static HighscoreComponent Global = null;

        public const int MaxScores = 100;                   // kept per category
        const string FileName = "highscores.dat";

        List<Highscore>[] m_Scores;                         // master lists, best first (lock m_LockObject)
        HighscoreListBuffered[] m_Buffers;                  // what the game reads
        bool[] m_CategoryChanged;                          // set by Insert (lock m_LockObject)
        HighscoreMOTD m_MOTD;
        HighscoreAccessList m_AccessList;
        StringFormat m_Format;

        Object m_LockObject;
        /// <summary>
        /// Volatile because Update reads it without the lock, as a cheap check each frame.
        /// </summary>
        volatile bool m_Dirty;

        public HighscoreComponent()
        {
            m_Scores = new List<Highscore>[Highscore.MaxCategory];
            m_Buffers = new HighscoreListBuffered[Highscore.MaxCategory];
            m_CategoryChanged = new bool[Highscore.MaxCategory];
            for (int i = 0; i < Highscore.MaxCategory; i++)
            {
                // One slot above MaxScores, because Insert adds an entry before trimming the last
                // one.
                m_Scores[i] = new List<Highscore>(MaxScores + 1);
                m_Buffers[i] = new HighscoreListBuffered(MaxScores + 1);
            }

            m_MOTD = new HighscoreMOTD();
            m_AccessList = new HighscoreAccessList();
            m_Format = new StringFormat();
            m_LockObject = new Object();

            Global = this;
        }

        // Scores of a category, best first, as of the last Update().
        public List<Highscore> Scores(int Category)
        {
            return m_Buffers[Category].Current;
        }

        // Main thread, once a frame: publish what changed.
        public void Update()
        {
            // A flag set just after this check is picked up on the next frame.
            if (!m_Dirty)
                return;

            lock (m_LockObject)
            {
                // Cleared while the lock is held, so no Insert can run between clearing it and
                // reading the category flags.
                m_Dirty = false;

                for (int i = 0; i < Highscore.MaxCategory; i++)
                {
                    if (!m_CategoryChanged[i])
                        continue;

                    List<Highscore> write = m_Buffers[i].Write;
                    write.Clear();
                    write.AddRange(m_Scores[i]);
                    m_Buffers[i].FlipBuffers();

                    m_CategoryChanged[i] = false;
                }

                // Runs on every published change, including message-only inserts that set m_Dirty
                // without flagging any category.
                m_MOTD.CalcData();
            }
        }

        // Merge the saved scores into the table (worker thread).
        public void DoLoadFromDisk()
        {
            try
            {
                StorageContainer container = StorageManager.GetInstance().GetStorageContainer();
                if (container == null)
                    return;

                // Loaded before any line is decoded, since Insert checks it to reject entries.
                m_AccessList.Load();

                string HighscoreFile = Path.Combine(container.Path, FileName);
                if (!File.Exists(HighscoreFile))
                    return;

                using (StreamReader sr = new StreamReader(HighscoreFile))
                {
                    string Version = sr.ReadLine();
                    // A file with any other first line is ignored, and the table stays as it is.
                    if (Version != "1")
                        return;

                    lock (m_LockObject)
                    {
                        // Entries merge into what is already held. Lines that fail Decode are
                        // skipped, and an empty line stops reading, which matches the blank line
                        // DoSynchToDisk writes last.
                        while (!sr.EndOfStream)
                        {
                            string line = sr.ReadLine();
                            if (line == "")
                                break; //End of data.

                            Highscore hs = new Highscore();
                            if (hs.Decode(line))
                                Insert(hs);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so a missing or broken file leaves the table
                // unchanged or only partly merged.
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HostType, ex.Message));
                Debug.GetInstance().AddText("HSC.E: " + ex.Message);
            }
        }

        // Write the table back to the storage container (worker thread).
        public void DoSynchToDisk()
        {
            try
            {
                StorageContainer container = StorageManager.GetInstance().GetStorageContainer();
                if (container == null)
                    return;

                string HighscoreFile = Path.Combine(container.Path, FileName);

                // The lock covers the whole write, so Insert cannot change a list while it is
                // being enumerated, and m_Format is not reused concurrently.
                lock (m_LockObject)
                {
                    using (StreamWriter sw = new StreamWriter(HighscoreFile))
                    {
                        // The layout is a version line, then each category's entries best first,
                        // then the message data, then a blank terminator line.
                        sw.WriteLine("1");

                        for (int i = 0; i < Highscore.MaxCategory; i++)
                        {
                            foreach (Highscore entry in m_Scores[i])
                            {
                                entry.Encode(m_Format);
                                sw.WriteLine(m_Format.c_str());
                            }
                        }

                        m_MOTD.SaveData(sw, m_Format);

                        sw.WriteLine();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HostType, ex.Message));
                Debug.GetInstance().AddText("HSC.E: " + ex.Message);
            }
        }

        // Put an entry in its place, best first; drops repeats, banned gamers and bad categories.
        // Caller holds m_LockObject.
        void Insert(Highscore score)
        {
            // Message entries skip the category and access checks and flag no category, only
            // m_Dirty.
            if (score.Gamer == "motd" || score.Gamer == "motw" || score.Gamer == "motm")
            {
                m_MOTD.AddMessage(score);
                m_Dirty = true;
                return;
            }

            if (score.Category < 0 || score.Category >= Highscore.MaxCategory)
                return;

            if (!m_AccessList.Accept(score.Gamer, score.When))
                return;

            List<Highscore> list = m_Scores[score.Category];

            // index ends at the first entry with a strictly lower score, so a tie goes below
            // existing equal scores. For example, scores 900, 500, 500, 200 and a new 500 give
            // index 3.
            int index = list.Count;
            for (int i = 0; i < list.Count; i++)
            {
                Highscore entry = list[i];
                // Duplicates are matched on When, Gamer and Score together, so the same score from
                // another time is kept as a separate entry.
                if (entry.When == score.When && entry.Gamer == score.Gamer && entry.Score == score.Score)
                    return; // Already have it.

                if (index == list.Count && score.Score > entry.Score)
                    index = i;
            }

            // If the list is full and the new score beats none of its entries, index is 100 and
            // the entry is dropped.
            if (index >= MaxScores)
                return;

            list.Insert(index, score);
            // Beating entry 50 of a full list inserts at 50, which makes 101 entries, so the last
            // one is removed.
            if (list.Count > MaxScores)
                list.RemoveAt(list.Count - 1);

            m_CategoryChanged[score.Category] = true;
            m_Dirty = true;
        }
    }
}
