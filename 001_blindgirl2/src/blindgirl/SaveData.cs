/*
 * Game progress stored as XML through LorvoTec property documents. It holds the collected notes,
 * each with its best restart count, the total play time, and the player profile saved alongside
 * them. SaveConsumer connects a SaveData to the storage system, reading it on load and writing it
 * on save. Note queries scan the list linearly by ID.
 */
using System;
using System.Collections.Generic;

namespace blindgirl
{
    /// <summary>
    /// One collected note. Load leaves a field at its current value when the matching child node is
    /// missing.
    /// </summary>
    class NoteEntry
    {
        public int NoteID;
        public int RestartCount;

        public NoteEntry()
        {
            NoteID = 0;
            RestartCount = 0;
        }

        public void Save(LorvoTec.PropertyNode Parent)
        {
            Parent.AddIntChild("NoteID", NoteID);
            Parent.AddIntChild("RestartCount", RestartCount);
        }

        public void Load(LorvoTec.PropertyNode Parent)
        {
            LorvoTec.PropertyNode node = Parent.FindChildByName("NoteID");
            if (node != null)
            {
                NoteID = node.GetInt();
            }
            node = Parent.FindChildByName("RestartCount");
            if (node != null)
            {
                RestartCount = node.GetInt();
            }
        }
    }
    
    public class SaveData
    {
        /// <summary>
        /// Sets the ID range 1..22 that NextNote searches, and the count that HasAllNotes and
        /// Progress compare against.
        /// </summary>
        public const int MaxNotes = 22;

        public SaveData()
        {
            m_Notes = new System.Collections.Generic.List<NoteEntry>();
            m_Notes.Clear();
            m_PlayTime = 0f;
        }

        public void FillNotes()
        {
        }

        public void NewGame()
        {
            m_Notes.Clear();
            m_PlayTime = 0f;
        }

        public void AddPlayTime(float time)
        {
            // Play time stops accumulating once the list holds MaxNotes entries.
            if (!HasAllNotes())
            {
                m_PlayTime += time;
            }
        }

        public float PlayTime
        {
            get
            {
                return m_PlayTime;
            }
        }

        /// <summary>
        /// Each section is optional: a missing Profile, Notes or PlayTime node leaves that part as
        /// it was. A present Notes node replaces the whole list, and every child under it becomes
        /// an entry whatever its name.
        /// </summary>
        public void ReadData(System.IO.Stream InputFile)
        {
            System.Xml.XmlReader r = System.Xml.XmlReader.Create(InputFile);

            LorvoTec.PropertyDoc doc = new LorvoTec.PropertyDoc();
            doc.DoLoad(r);
            LorvoTec.PropertyNode root = doc.GetRoot();


            LorvoTec.PropertyNode child = root.FindChildByName("Profile");
            if (child != null)
            {
                GameProfile.GetInstance().Load(child);
            }

            LorvoTec.PropertyNode child2 = root.FindChildByName("Notes");
            if (child2 != null)
            {
                m_Notes.Clear();

                foreach (LorvoTec.PropertyNode node in child2.Children())
                {
                    NoteEntry newN = new NoteEntry();
                    newN.Load(node);
                    m_Notes.Add(newN);
                }
            }

            LorvoTec.PropertyNode child3 = root.FindChildByName("PlayTime");
            if (child3 != null)
            {
                m_PlayTime = child3.GetFloat();
            }
        }

        /// <summary>
        /// Writes Notes, then Profile, then PlayTime under a Root node, indented with four spaces.
        /// The writer is flushed and closed before the method returns.
        /// </summary>
        public void WriteData(System.IO.Stream OutputFile)
        {
            LorvoTec.PropertyNode root = new LorvoTec.PropertyNode();
            root.SetName("Root");

            LorvoTec.PropertyNode notes = new LorvoTec.PropertyNode();
            notes.SetName("Notes");
            root.AddChild(notes);
            foreach (NoteEntry note in m_Notes)
            {
                LorvoTec.PropertyNode thisNote = new LorvoTec.PropertyNode();
                thisNote.SetName("Note");
                note.Save(thisNote);

                notes.AddChild(thisNote);
            }

            LorvoTec.PropertyNode profile = new LorvoTec.PropertyNode();
            profile.SetName("Profile");
            root.AddChild(profile);
            GameProfile.GetInstance().Save(profile);

            root.AddFloatChild("PlayTime", m_PlayTime);

            System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("    ");

            System.Xml.XmlWriter w = System.Xml.XmlWriter.Create(OutputFile, settings);

            LorvoTec.PropertyDoc doc = new LorvoTec.PropertyDoc();
            doc.SetRoot(root);
            doc.DoSave(w);

            w.Flush();
            w.Close();
        }

        // True if something was recorded
        public bool AddNote(int i, int RestartCount)
        {
            foreach (NoteEntry e in m_Notes)
            {
                if (e.NoteID == i)
                {
                    if (RestartCount < e.RestartCount)
                    {
                        e.RestartCount = RestartCount;
                        return true;
                    }
                    return false;
                }
            }

            NoteEntry newEntry = new NoteEntry();
            newEntry.NoteID = i;
            newEntry.RestartCount = RestartCount;

            m_Notes.Add(newEntry);

            return true;
        }

        public int NoteCount()
        {
            return m_Notes.Count;
        }

        public bool HasNote(int id)
        {
            foreach (NoteEntry ent in m_Notes)
            {
                if (ent.NoteID == id)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A note counts as full only when it is stored with zero restarts. An absent note gives
        /// -1, so it is not full.
        /// </summary>
        public bool IsNoteFull(int id)
        {
            return NoteRestartCount(id) == 0;
        }

        public int NoteRestartCount(int id)
        {
            foreach (NoteEntry ent in m_Notes)
            {
                if (ent.NoteID == id)
                {
                    return ent.RestartCount;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the lowest ID in 1..22 not yet collected, or 0 when every one is held.
        /// </summary>
        public int NextNote()
        {
            for (int i = 1; i <= MaxNotes; i++)
            {
                if (!HasNote(i))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Compares the count rather than the IDs, which relies on AddNote never adding a duplicate
        /// ID.
        /// </summary>
        public bool HasAllNotes()
        {
            return m_Notes.Count == (MaxNotes);
        }

        /// <summary>
        /// The fraction of notes collected; for example, 11 notes gives 0.5.
        /// </summary>
        public float Progress()
        {
            return m_Notes.Count / (float)MaxNotes;
        }

        List<NoteEntry> m_Notes;
        float m_PlayTime;
    }

    /// <summary>
    /// m_Data must be assigned before the storage system calls LoadData or SaveData. m_Loaded
    /// records that a load has completed.
    /// </summary>
    public class SaveConsumer : LorvoTec.StorageConsumer
    {
        public SaveConsumer()
        {
            m_Data = null;
            m_Loaded = false;
        }

        //StorageConsumer

        public override void LoadData(System.IO.Stream InputFile)
        {
            // The stream is read into the data before m_Loaded is set and the base LoadData is
            // called.
            m_Data.ReadData(InputFile);
            m_Loaded = true;
            base.LoadData(InputFile);
        }

        public override void SaveData(System.IO.Stream OutputFile)
        {
            m_Data.WriteData(OutputFile);
            base.SaveData(OutputFile);
        }



        public SaveData m_Data;
        public bool m_Loaded;
    }
}
