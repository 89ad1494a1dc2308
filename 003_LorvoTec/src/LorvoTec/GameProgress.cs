/*
 * Keeps one shared record of which content items are unlocked or still new, plus name/value
 * session strings held only in memory, and persists the item list through the storage system.
 * Items are first built by LoadInital or AddContent, and Load can then replace the whole list with
 * the one LoadData reads back. UnlockItem, UsedItem and TriggerEvent call Save, which queues the
 * single ThreadCommandGameProgress unless saving is blocked by trial mode. That command waits for
 * storage, runs DoSave and commits the containers. Trial mode and the global unlock decide both
 * what counts as available and whether saving happens at all.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

using LorvoTec;

namespace LorvoTec
{
    /// <summary>
    /// Queued work item for saving progress: the write runs between waiting for storage and
    /// committing the containers, and base.Execute runs last.
    /// </summary>
    public class ThreadCommandGameProgress : ThreadCommand
    {
        public override void Execute()
        {
            StorageManager.GetInstance().WaitForStorage();
            GameProgress.GetInstance().DoSave();
            StorageManager.GetInstance().CommitContainers();
            base.Execute();
        }
    }

    /// <summary>
    /// One unlockable item. XmlSerializer writes and reads these public fields, so renaming or
    /// removing one changes the saved file format.
    /// </summary>
    public class GameProgressItem
    {
        public string Name;
        public string Desc;
        public string DescInTrial;
        public string Trigger;
        public string TriggerDesc;
        public bool Available;
        public bool AvailableInTrial;
        public bool NewContent;
    }

    /// <summary>
    /// A name/value pair kept for the running session only; SaveData never writes these.
    /// </summary>
    public class GameProgressSessionItem
    {
        public string Name;
        public string Value;
    }

    public class GameProgress : StorageConsumer
    {
        /// <summary>
        /// Created on the first GetInstance call.
        /// </summary>
        static GameProgress Inst = null;
        List<GameProgressItem> m_List;
        List<GameProgressSessionItem> m_SessionList;
        /// <summary>
        /// One command object is reused for every Save call.
        /// </summary>
        ThreadCommandGameProgress m_SaveCommand;

        /// <summary>
        /// Static, so SetTitle can change them before the instance exists. The constructor reads
        /// m_TitleShort once to build m_Version, so a later SetTitle changes only GetTitle and
        /// GetTitleShort, not the version text.
        /// </summary>
        static string m_TitleShort = "TP";
        static string m_TitleName = "Title Project";

        bool m_TrialMode;
        bool m_GlobalUnlock;
        string m_VersionString;
        /// <summary>
        /// Base version text. LoadData appends '+' each time a save is read, and
        /// RebuildVersionString adds the trial and unlock suffixes on top of it to form
        /// m_VersionString.
        /// </summary>
        string m_Version;

        public static GameProgress GetInstance()
        {
            if (Inst == null)
                Inst = new GameProgress();
            return Inst;
        }

        private GameProgress()
        {
            m_List = new List<GameProgressItem>();
            m_SessionList = new List<GameProgressSessionItem>();
            m_SaveCommand = new ThreadCommandGameProgress();
            m_GlobalUnlock = false;
            m_Version = m_TitleShort + " v0.6";
            m_VersionString = m_Version;
            // Trial state is sampled once here; later changes are picked up only through
            // SetUpdateTrial.
            m_TrialMode = Guide.IsTrialMode;
            RebuildVersionString();
        }

        /// <summary>
        /// Rebuilt from m_Version every time so the suffixes never stack; for example, "TP v0.6" in
        /// trial with the global unlock becomes "TP v0.6 TRIAL (unlocked)".
        /// </summary>
        private void RebuildVersionString()
        {
            m_VersionString = m_Version;
            if (m_TrialMode)
                m_VersionString += " TRIAL";
            if (m_GlobalUnlock)
                m_VersionString += " (unlocked)";
        }

        /// <summary>
        /// Linear search by exact name. With duplicate names the first item in the list wins, and
        /// an unknown name gives null.
        /// </summary>
        public GameProgressItem FindItem(string Name)
        {
            foreach(GameProgressItem Item in m_List)
            {
                if (Item.Name == Name)
                    return Item;
            }

            return null;
        }

        /// <summary>
        /// Ignored in trial mode. Otherwise every item whose Trigger matches and is not yet
        /// available is unlocked, and Save is called once for each item unlocked.
        /// </summary>
        public void TriggerEvent(string Trigger)
        {
            if (IsTrial())
                return;
            
            foreach (GameProgressItem Item in m_List)
            {
                if (Item.Trigger == Trigger && Item.Available == false)
                {
                    Item.Available = true;
                    Save();
                }
            }
        }

        /// <summary>
        /// Polls the platform trial flag. Only an actual change updates the version text and raises
        /// "TrialModeChange", so repeated calls with no change do nothing.
        /// </summary>
        public void SetUpdateTrial()
        {
            bool TrialMode = Guide.IsTrialMode;
            if (TrialMode != m_TrialMode)
            {
                m_TrialMode = TrialMode;
                RebuildVersionString();
                GameStateStack.GetInstance().TriggerCustomEvent("TrialModeChange");
            }
        }

        /// <summary>
        /// One-way: nothing here clears the unlock again.
        /// </summary>
        public void SetGlobalUnlock()
        {
            m_GlobalUnlock = true;
            RebuildVersionString();
        }

        public string GetVersion()
        {
            return m_VersionString;
        }

        public static string GetTitle()
        {
            return m_TitleName;
        }

        public static string GetTitleShort()
        {
            return m_TitleShort;
        }

        public bool GlobalUnlock()
        {
            return m_GlobalUnlock;
        }

        public bool IsTrial()
        {
            return m_TrialMode;
        }

        /// <summary>
        /// True only for a trial that is not globally unlocked, whereas IsTrial ignores the unlock.
        /// </summary>
        public bool IsDemo()
        {
            return (m_TrialMode && !m_GlobalUnlock);
        }

        public static void SetTitle(string Title, string TitleShort)
        {
            m_TitleName = Title;
            m_TitleShort = TitleShort;
        }


        /// <summary>
        /// Adds an item marked as new, without checking for an existing name and without a Desc.
        /// Nothing is saved until something calls Save.
        /// </summary>
        public void AddContent(string Name, bool Available, bool AvailableInTrial, string Trigger, string TriggerDesc)
        {
            GameProgressItem Item = new GameProgressItem();
            Item.Name = Name;
            Item.Available = Available;
            Item.AvailableInTrial = AvailableInTrial;
            Item.Trigger = Trigger;
            Item.TriggerDesc = TriggerDesc;
            Item.NewContent = true;
            m_List.Add(Item);
        }

        public void UnlockItem(string Name)
        {
            GameProgressItem Item = FindItem(Name);
            if (Item != null)
            {
                Item.Available = true;
                Save();
            }
        }

        public void UsedItem(string Name)
        {
            GameProgressItem Item = FindItem(Name);
            if (Item != null)
            {
                Item.NewContent = false;
                Save();
            }
        }

        /// <summary>
        /// The global unlock makes any known item available, but an unknown name is always false.
        /// Otherwise the full game checks Available and trial checks AvailableInTrial, so an item
        /// that is available but not in trial stays hidden during a trial.
        /// </summary>
        public bool IsItemAvailable(string Name)
        {
            GameProgressItem Item = FindItem(Name);
            if (Item != null)
            {
                if (m_GlobalUnlock)
                    return true;
                return (Item.Available && !m_TrialMode) || (Item.AvailableInTrial && m_TrialMode);
            }
            return false;
        }

        /// <summary>
        /// False for unknown names. NewContent starts true, UsedItem clears it, and a loaded save
        /// can restore either value.
        /// </summary>
        public bool IsItemNew(string Name)
        {
            GameProgressItem Item = FindItem(Name);
            return Item != null && Item.NewContent;
        }

        /* load initial data from the property doc */
        public void LoadInital(string FileName)
        {
            // Each child of the document root becomes one item; nothing is cleared first, so
            // calling this twice adds every item twice.
            PropertyDoc Doc = PropertyDocCache.GetInstance().PropertyDoc(FileName);
            PropertyNode Root = Doc.GetRoot();
            foreach (PropertyNode Child in Root.Children())
            {
                LoadInitalItem(Child);
            }
        }

        /// <summary>
        /// Any field whose child node is missing keeps its default: null for strings and false for
        /// flags.
        /// </summary>
        private void LoadInitalItem(PropertyNode Parent)
        {
            GameProgressItem Item = new GameProgressItem();
            PropertyNode Child;

            Child = Parent.FindChildByName("Name");
            if (Child != null)
                Item.Name = Child.GetString();

            Child = Parent.FindChildByName("Available");
            if (Child != null)
                Item.Available = Child.GetBool();

            Child = Parent.FindChildByName("AvailableInTrial");
            if (Child != null)
                Item.AvailableInTrial = Child.GetBool();
            
            Child = Parent.FindChildByName("Trigger");
            if (Child != null)
                Item.Trigger = Child.GetString();
            
            Child = Parent.FindChildByName("TriggerDesc");
            if (Child != null)
                Item.TriggerDesc = Child.GetString();

            Child = Parent.FindChildByName("Desc");
            if (Child != null)
                Item.Desc = Child.GetString();

            Child = Parent.FindChildByName("DescInTrial");
            if (Child != null)
                Item.DescInTrial = Child.GetString();
            
            Item.NewContent = true;

            m_List.Add(Item);
        }

        /// <summary>
        /// Saving is off in trial unless the global unlock is set.
        /// </summary>
        private bool CanSave()
        {
            return (!m_TrialMode || m_GlobalUnlock);
        }

        /// <summary>
        /// Writes nothing itself: it hands the shared command to ThreadManager, and does nothing
        /// when CanSave is false.
        /// </summary>
        public void Save()
        {
            if (CanSave())
                ThreadManager.GetInstance().AddCommand(m_SaveCommand);
        }

        public void DoSave()
        {
            // The file name must match the one Load reads.
            StorageManager.GetInstance().SaveStorage("GameProgress2.xml", this);
        }

        public void Load()
        {
            StorageManager.GetInstance().LoadStorage("GameProgress2.xml", this);
        }

        /// <summary>
        /// Replaces m_List outright, so items from LoadInital or AddContent that are missing from
        /// the save are gone afterwards. The '+' on the version shows that a save was read; a
        /// second load adds another.
        /// </summary>
        public override void LoadData(FileStream InputFile)
        {
            // read the custom data
            XmlSerializer Serializer = new XmlSerializer(typeof(List<GameProgressItem>));
            XmlReaderSettings Settings = new XmlReaderSettings();
            // DTDs are refused and no external resources are resolved, so a file containing a DTD
            // makes the read throw instead of being processed.
            Settings.DtdProcessing = DtdProcessing.Prohibit;
            Settings.XmlResolver = null;
            m_List = (List<GameProgressItem>)Serializer.Deserialize(XmlReader.Create(InputFile, Settings));
            m_Version += "+";
            RebuildVersionString();
            base.LoadData(InputFile);
        }

        public override void SaveData(FileStream OutputFile)
        {
            // write out the custom data
            XmlSerializer Serializer = new XmlSerializer(typeof(List<GameProgressItem>));
            // Only m_List is written; trial state, the unlock flag and session items are not part
            // of the file.
            Serializer.Serialize(OutputFile, m_List);
            base.SaveData(OutputFile);
        }

        GameProgressSessionItem FindSessionItem(string Name)
        {
            foreach (GameProgressSessionItem Item in m_SessionList)
            {
                if (Item.Name == Name)
                    return Item;
            }

            return null;
        }

        /// <summary>
        /// A missing name returns an empty string, the same result as a name whose value was set to
        /// one.
        /// </summary>
        public string GetSessionItem(string Name)
        {
            GameProgressSessionItem Item = FindSessionItem(Name);
            if (Item != null)
                return Item.Value;
            return "";
        }

        /// <summary>
        /// Adds the pair on first use and overwrites the value afterwards, so each name appears at
        /// most once in the session list.
        /// </summary>
        public void SetSessionItem(string Name, string Value)
        {
            GameProgressSessionItem Item = FindSessionItem(Name);
            if (Item == null)
            {
                Item = new GameProgressSessionItem();
                Item.Name = Name;
                Item.Value = Value;
                m_SessionList.Add(Item);
            }
            else
            {
                Item.Value = Value;
            }
        }
    }

}
