/*
 * Decides whether a highscore update from a gamer is accepted, using an optional purge cutoff
 * date, one wipe (a gamer name plus cutoff time) and a set of banned names. Accept checks an
 * update against all three, while SetPurge, SetWipe, AddBan and RemoveBan change them. Only the
 * ban set is stored, as a versioned text file in the storage container, and Load replaces the
 * in-memory set with that file's contents.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace LorvoTec
{
    // Private class for a list of access controls for updating highscores.
    class HighscoreAccessList
    {
        /// <summary>
        /// The purge date is ignored until this flag is set.
        /// </summary>
        private bool m_PurgeEnabled;
        private DateTime m_PurgeDate;
        private Dictionary<string, int> m_BanListSet;

        private string m_WipeName;
        private DateTime m_WipeDate;

        /// <summary>
        /// Returns the live dictionary, not a copy; names are the keys, and this class always
        /// stores 0 as the value.
        /// </summary>
        public Dictionary<string, int> BanListSet
        {
            get { return m_BanListSet; }
        }

        public HighscoreAccessList()
        {
            m_PurgeEnabled = false;
            m_PurgeDate = DateTime.Now;

            m_WipeName = "";
            m_WipeDate = DateTime.Now;

            m_BanListSet = new Dictionary<string, int>(16);
        }

        // Test to see if a update can be accepted.
        public bool Accept(string Gamer,DateTime When)
        {
            // Updates dated strictly before the purge date are refused: with a purge on the 10th,
            // an update from the 9th fails and one from the 10th passes.
            if(m_PurgeEnabled)
            {
                if (When < m_PurgeDate)
                    return false;
            }

            // Only the latest wipe is checked; an update for that gamer dated before the wipe time
            // is refused.
            if (Gamer == m_WipeName)
            {
                if (When < m_WipeDate)
                    return false;
            }

            if (m_BanListSet.ContainsKey(Gamer))
            {
                return false;
            }

            return true;
        }

        // Request a purge. All pritr scors are removed.
        public void SetPurge(DateTime PurgeDate)
        {
            // Once a purge is enabled, its date only moves later: purging on the 12th and then on
            // the 5th keeps the 12th.
            if (m_PurgeEnabled)
            {
                if (PurgeDate < m_PurgeDate)
                    return;
            }

            m_PurgeEnabled = true;
            m_PurgeDate = PurgeDate;
        }

        // Set a wipe, remove all scors for a gamer.
        public void SetWipe(string Name, DateTime WipeTime)
        {
            // Replaces any earlier wipe, so the previous gamer's wipe is no longer enforced.
            m_WipeName = Name;
            m_WipeDate = WipeTime;
        }

        // Ban a gamer. All scores by gamer will be rejected.
        public void AddBan(string Gamer)
        {
            if (!m_BanListSet.ContainsKey(Gamer))
            {
                m_BanListSet.Add(Gamer, 0);
            }
        }

        // Allow a gamer to update highscores again.
        public void RemoveBan(string Gamer)
        {
            if (m_BanListSet.ContainsKey(Gamer))
            {
                m_BanListSet.Remove(Gamer);
            }
        }

        /// <summary>
        /// Writes only the ban set: a version line "1", one name per line, then a blank line that
        /// LoadFormat1 treats as end of data. Errors are caught and reported to the trace and Debug
        /// output.
        /// </summary>
        public void Save()
        {
            try
            {
                // Open handle to the data container.
                StorageContainer container = StorageManager.GetInstance().GetStorageContainer();

                // Find file path.
                string AccessControlFile = Path.Combine(container.Path, "banlist.dat");

                // Open Stream for writing data.
                using (StreamWriter sw = new StreamWriter(AccessControlFile))
                {
                    sw.WriteLine("1");

                    foreach (KeyValuePair<string, int> kvp in m_BanListSet)
                    {
                        sw.WriteLine(kvp.Key);
                    }

                    sw.WriteLine();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HighscoreComponent.HostType, ex.Message));
                Debug.GetInstance().AddText("HSC.E: " + ex.Message);
            }
        }

        public void Load()
        {
            // Clearing first means a missing file or an unknown version line leaves no bans
            // loaded.
            m_BanListSet.Clear();
            try
            {
                StorageContainer container = StorageManager.GetInstance().GetStorageContainer();

                // Find file path.
                string AccessControlFile = Path.Combine(container.Path, "banlist.dat");
                if (File.Exists(AccessControlFile))
                {
                    using (StreamReader sr = new StreamReader(AccessControlFile))
                    {
                        string Version = sr.ReadLine();
                        if (Version == "1")
                        {
                            LoadFormat1(sr);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(String.Format("{0}: {1}", HighscoreComponent.HostType, ex.Message));
                Debug.GetInstance().AddText("HSC.E: " + ex.Message);
            }
        }

        private void LoadFormat1(StreamReader sr)
        {
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                if (line == "")
                    return; //End of data.

                // A name repeated in the file makes Dictionary.Add throw; Load's catch reports the
                // error and keeps the names read before it.
                m_BanListSet.Add(line, 0);
            }
        }
    }
}
