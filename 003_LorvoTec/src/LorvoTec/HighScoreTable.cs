using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Storage;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LorvoTec
{
    // Structure for an entry in a high score table.
    public class HighScoreTableEntry
    {
        public string Name;
        public int Score;
        public int Data;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to rebuild entries.
        /// </summary>
        public HighScoreTableEntry()
        {
            Name = "";
            Score = 0;
            Data = 0;
        }
    };

    // Base class for a StorageManager to talk to.
    // Instead of direct file access with StorageManager
    // (as it may not be handling data at that time)
    // use these derived classes to direct StorageManager
    // to use this classes data loading and saving methods.
    public class StorageConsumer
    {
        /// <summary>
        /// The base load and save do nothing; derived classes supply the file format.
        /// </summary>
        public virtual void LoadData(FileStream InputFile)
        {
        }

        public virtual void SaveData(FileStream OutputFile)
        {
        }
    }

    public class HighScoreTableSimple : StorageConsumer
    {
        private List<HighScoreTableEntry> m_Table;
        private string m_Name;
        private string m_FileName;
        private string m_DefaultDoc;

        public string Name
        {
            get { return m_Name; }
        }

        public HighScoreTableSimple(string TheName,string DefaultDoc)
        {
            m_Name = TheName;
            // For example, "Race" gives the file "RaceHiScores.xml".
            m_FileName = TheName + "HiScores.xml";
            m_Table = new List<HighScoreTableEntry>();
            m_DefaultDoc = DefaultDoc;

            ResetTable();
        }

        public void ResetTable()
        {
            m_Table.Clear();

            // Load table from a default config file.
            PropertyDoc doc = PropertyDocCache.GetInstance().PropertyDoc(m_DefaultDoc);
            PropertyNode root = doc.GetRoot();
            // Reads Entry1 to Entry10. Missing entries are skipped, so the table may hold fewer
            // than ten.
            for (int i = 0; i < 10; i++)
            {
                PropertyNode entryRoot = root.FindChildByName("Entry" + (i + 1));

                if (entryRoot != null)
                {
                    HighScoreTableEntry hse = new HighScoreTableEntry();

                    // These defaults apply when Name or Score is absent. For example, Entry3 with
                    // no Score gets 30000.
                    hse.Name = "AAA";
                    hse.Score = 10000 * (i + 1);

                    PropertyNode child = entryRoot.FindChildByName("Name");
                    if (child != null)
                    {
                        hse.Name = child.GetString();
                    }
                    child = entryRoot.FindChildByName("Score");
                    if (child != null)
                    {
                        hse.Score = child.GetInt();
                    }

                    m_Table.Add(hse);
                }
            }

            // Pretty essential to sort and crop. Personally, I would have preferred
            // some deserialization callback to be made automatically.
            SortAndCrop(10);
        }

        public int Count()
        {
            return m_Table.Count;
        }

        public HighScoreTableEntry Entry(int index)
        {
            return m_Table[index];
        }

        /// <summary>
        /// Returns the entry ranked just above the given one. The first entry returns itself. An
        /// entry that is not in the table returns the last entry. The match is by reference.
        /// </summary>
        public HighScoreTableEntry EntryBefore(HighScoreTableEntry entry)
        {
            HighScoreTableEntry hstLast = entry;
            foreach (HighScoreTableEntry ent in m_Table)
            {
                if (ent == entry)
                    break;

                hstLast = ent;
            }
            return hstLast;

        }

        public HighScoreTableEntry InsertScore(string Name, int Score)
        {
            HighScoreTableEntry newEntry = new HighScoreTableEntry();
            newEntry.Name = Name;
            newEntry.Score = Score;
            m_Table.Add(newEntry);
            // Cropping to 11 on a full table of 10 removes nothing, so the returned entry is still
            // in the table. The table only goes back to 10 on the next Load or ResetTable.
            SortAndCrop(11);
            return newEntry;
        }

        public void SortAndCrop(int MaxEntries)
        {
            // List.Sort is not stable, so entries with equal scores may swap order.
            m_Table.Sort(CompareEntriesByScore);

            // Remove unwanted entries;
            while (m_Table.Count > MaxEntries)
            {
                // Each pass removes the first surplus entry, which has the lowest kept rank.
                // MaxEntries must not be negative, or RemoveAt throws.
                m_Table.RemoveAt(MaxEntries);
            }
        }

        public void Save()
        {
            StorageManager.GetInstance().SaveStorage(m_FileName, this);
        }

        public void Load()
        {
            StorageManager.GetInstance().LoadStorage(m_FileName,this);

            // This is a really good idea.
            SortAndCrop(10);
        }

        // Used for table sorting.
        private static int CompareEntriesByScore(HighScoreTableEntry x, HighScoreTableEntry y)
        {
            // A smaller score returning 1 sorts the table highest first.
            if (x.Score < y.Score)
                return 1;
            if (x.Score > y.Score)
                return -1;

            return 0;
        }

        // Use XmlSerializer to load a high score table from a Xml file.
        public override void LoadData(FileStream InputFile)
        {
            // Using XmlSerializer Deserialize Xml file data.
            XmlSerializer xmlDeserializer = new XmlSerializer(typeof(List<HighScoreTableEntry>));
            XmlReaderSettings settings = new XmlReaderSettings();
            // Any DTD in the file makes the reader throw, and no external references are resolved.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(InputFile, settings))
            {
                // Replaces the whole list rather than merging with it.
                m_Table = (List<HighScoreTableEntry>)xmlDeserializer.Deserialize(reader);
            }

            base.LoadData(InputFile);
        }

        // Use XmlSerializer to save a high score table to a Xml file.
        public override void SaveData(FileStream OutputFile)
        {
            // Serialize Highscore table using xmlSerializer.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<HighScoreTableEntry>));
            xmlSerializer.Serialize(OutputFile, m_Table);

            base.SaveData(OutputFile);
        }
    }
}
