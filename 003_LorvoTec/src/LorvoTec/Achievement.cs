/*
 * Holds one achievement's state, with defaults set in the constructor that Load then overwrites
 * from a PropertyNode tree. Each child node Load reads is optional, so a definition can give only
 * the fields it needs. All fields are plain get/set storage with no checks. Score is a public
 * field rather than a property, but Load fills it the same way.
 */
using System;
using System.Text;

namespace LorvoTec
{
    public class Achievement
    {
        public bool Tick
        {
            get { return m_Tick; }
            set { m_Tick = value; }
        }
        bool m_Tick;

        public bool HasProgress
        {
            get { return m_HasProgress; }
            set { m_HasProgress = value; }
        }
        bool m_HasProgress;  

        public int Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }
        int m_Value;

        public int Progress
        {
            get { return m_Progress; }
            set{ m_Progress = value; }
        }
        int m_Progress;

        public int ProgressMax
        {
            get { return m_ProgressMax; }
            set { m_ProgressMax = value; }
        }
        int m_ProgressMax;

        public int ProgressReport
        {
            get { return m_ProgressReport; }
            set { m_ProgressReport = value; }
        }
        int m_ProgressReport;

        public string Name 
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        string m_Name;

        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        string m_ID;

        public string Description
        {
            get { return m_Description; }
            set { m_Description = value; }
        }
        string m_Description;

        public int Score;

        public Achievement()
        {
            m_Tick = false;
            m_Value = 0;
            m_Name = "";
            m_ID = "";
            m_Description = "";
            m_HasProgress = false;
            m_Progress = 0;
            // These two 10s remain in force when a definition has no Progress or ProgressReport
            // child.
            m_ProgressMax = 10;
            m_ProgressReport = 10;
        }

        /// <summary>
        /// Load looks up each child by exact name, and a missing child leaves the field as it was.
        /// Calling Load on a fresh object therefore keeps the constructor defaults, while calling
        /// it again keeps values from the earlier load.
        /// </summary>
        public void Load(PropertyNode Parent)
        {
            PropertyNode Current = Parent.FindChildByName("Name");

            if (Current != null)
            {
                m_Name = Current.GetString();
            }

            Current = Parent.FindChildByName("ID");

            if (Current != null)
            {
                m_ID = Current.GetString();
            }

            Current = Parent.FindChildByName("Description");

            if (Current != null)
            {
                m_Description = Current.GetString();
            }

            Current = Parent.FindChildByName("Value");

            if (Current != null)
            {
                m_Value = Current.GetInt();
            }

            // The "Progress" child sets the maximum, not the current count, and it also switches
            // HasProgress on. The Progress property itself is never read from the node here.
            Current = Parent.FindChildByName("Progress");

            if (Current != null)
            {
                m_ProgressMax = Current.GetInt();
                m_HasProgress = true;
            }

            Current = Parent.FindChildByName("ProgressReport");

            if (Current != null)
            {
                m_ProgressReport = Current.GetInt();
            }

            // The stored key is "SortScore", but it fills the Score field.
            Current = Parent.FindChildByName("SortScore");

            if (Current != null)
            {
                Score = Current.GetInt();
            }
        }
    }
}
