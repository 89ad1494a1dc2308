/*
 * Keeps the achievement list, tracks which achievements are unlocked and how far their progress
 * counters have gone, and queues changed ones as notifications. Load reads the saved list through
 * the storage manager, which calls back into LoadData. ValidateAchievements then merges that list
 * with the definitions in the Content data file, and Save writes the result back. Most changes
 * call ScheduleSave, which queues a save command on the thread manager instead of writing
 * immediately. m_List holds the persisted achievements, and m_PendingList holds notifications
 * waiting for PopPending.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace LorvoTec
{
    public class Achievements
        :StorageConsumer
    {
        /// <summary>
        /// Created lazily on first GetInstance call; the constructor is public, so other instances
        /// can still be made beside it.
        /// </summary>
        static Achievements SingInst = null;
        public static Achievements GetInstance()
        {
            if (SingInst == null)
                SingInst = new Achievements();

            return SingInst;
        }

        List<Achievement> m_List;
        /// <summary>
        /// Holds references into m_List, and one achievement can be queued several times, once per
        /// progress report and again on unlock.
        /// </summary>
        List<Achievement> m_PendingList;

        public Achievements()
        {
            m_List = new List<Achievement>();
            m_PendingList = new List<Achievement>();
        }

        public List<Achievement> List
        {
            get
            {
                return m_List;
            }
        }

        /// <summary>
        /// Hands out notifications in the order they were queued, or null when none are waiting.
        /// </summary>
        public Achievement PopPending()
        {
            if (m_PendingList.Count > 0)
            {
                Achievement ach = m_PendingList[0];
                m_PendingList.Remove(ach);
                return ach;
            }

            return null;
        }

        /// <summary>
        /// Linear search by ID; the first match wins, and an unknown ID gives null.
        /// </summary>
        public Achievement Find(string ID)
        {
            foreach (Achievement a in m_List)
            {
                if (a.ID == ID)
                {
                    return a;
                }
            }
            return null;
        }

        public void Activate(string ID)
        {
            Achievement a = Find(ID);
            // Already unlocked achievements are skipped, so repeated calls neither requeue a
            // notification nor save again.
            if (a != null && a.Tick == false)
            {
                m_PendingList.Add(a);
                a.Tick = true;

                ScheduleSave();
            }
        }

        public void ActivateAll()
        {
            foreach (Achievement a in m_List)
            {
                // Unlocks everything without queuing any notifications.
                a.Tick = true;
            }
            ScheduleSave();
        }

        public bool AreAllActive()
        {
            foreach (Achievement a in m_List)
            {
                if (a.Tick == false)
                    return false;
            }
            return true;
        }

        public void AddProgress(string ID, int progN)
        {
            Achievement a = Find(ID);
            if (a != null && a.HasProgress && a.Tick == false)
            {
                // Example: with ProgressMax 10, Progress 8 plus 5 gives 13, which is clamped to 10
                // and unlocked. Below the maximum, a notification is queued only when Progress mod
                // ProgressReport is 1, so a ProgressReport of 5 reports at 1, 6 and 11. A step
                // that jumps past those values reports nothing.
                a.Progress += progN;
                if (a.Progress >= a.ProgressMax)
                {
                    a.Progress = a.ProgressMax;
                    Activate(a.ID);
                }
                else if (a.Progress % a.ProgressReport == 1)
                {
                    // message on 1 & every N (to avoid spamming)
                    m_PendingList.Add(a);

                    // Progress that queues no notification is not saved here; it is written by a
                    // later save.
                    ScheduleSave();
                }
            }
        }

        public void ValidateAchievements()
        {
            // Saved entries keep their Tick and Progress, but their descriptive fields and scoring
            // are replaced by the file definition. IDs missing from the file are dropped, and new
            // file IDs are added unlocked or not as loaded.
            List<Achievement> achievementsFromFile = new List<Achievement>();

            {
                PropertyDoc doc = new PropertyDoc();
                doc.Load(Path.Combine(AppContext.BaseDirectory, "Content", "Data", "Achievements.xml"));

                PropertyNode root = doc.GetRoot();
                foreach (PropertyNode n in root.Children())
                {
                    Achievement ach = new Achievement();

                    ach.Load(n);

                    achievementsFromFile.Add(ach);

                    {
                        Achievement a = Find(ach.ID);
                        if (a == null)
                            m_List.Add(ach);
                    }
                }

                List<Achievement> removeList = new List<Achievement>();

                // fix content in save game with versions from data
                // warning !! this may get slow if num achievements increases
                foreach (Achievement ach in m_List)
                {
                    bool found = false;
                    foreach(Achievement newach in achievementsFromFile)
                    {
                        if (ach.ID == newach.ID)
                        {
                            found = true;
                            ach.Description = newach.Description;
                            ach.Name = newach.Name;
                            ach.HasProgress = newach.HasProgress;
                            ach.ProgressMax = newach.ProgressMax;
                            ach.ProgressReport = newach.ProgressReport;
                            ach.Score = newach.Score;
                            break;
                        }
                    }
                    if (found == false)
                    {
                        // Removals are collected first because removing from m_List while
                        // enumerating it would throw.
                        removeList.Add(ach);
                    }
                }

                foreach (Achievement ach in removeList)
                {
                    m_List.Remove(ach);
                }

                // Sorted ascending by Score; List.Sort is unstable, so equal scores have no
                // guaranteed order.
                m_List.Sort(CompareAch);
            }
        }

        static int CompareAch(Achievement x, Achievement y)
        {
            if (x.Score > y.Score)
                return 1;
            else if (x.Score < y.Score)
                return -1;
            else
                return 0;
        }

        public void Reset()
        {
            foreach (Achievement a in m_List)
            {
                // Clears ticks and progress but leaves queued notifications in place.
                a.Tick = false;
                a.Progress = 0;
            }
            ScheduleSave();
        }

        public void Load()
        {
            StorageManager.GetInstance().LoadStorage("Ach.xml", this);
            // Must follow LoadStorage, because LoadData replaces m_List wholesale and the merge
            // needs that loaded list.
            ValidateAchievements();

            // explicit save to create cache
            Save();
        }
        public void ScheduleSave()
        {
            ThreadCommandAchievementsSave saveCommand = new ThreadCommandAchievementsSave();
            ThreadManager.GetInstance().AddCommand(saveCommand);
        }
        public void Save()
        {
            // Writes synchronously through the storage manager, unlike ScheduleSave.
            StorageManager.GetInstance().SaveStorage("Ach.xml", this);
        }

        #region StorageConsumer
        public override void LoadData(FileStream InputFile)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Achievement>));

            m_List = (List<Achievement>)(serializer.Deserialize(InputFile));

            base.LoadData(InputFile);
        }

        public override void SaveData(FileStream OutputFile)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Achievement>));

            serializer.Serialize(OutputFile, m_List);
            base.SaveData(OutputFile);
        }
        #endregion
    }
}
