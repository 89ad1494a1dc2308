/*
 * Loads PropertyDoc assets on first request through an XNA ContentManager and keeps each one under
 * its name, so later requests reuse the loaded object. A single shared instance is created on the
 * first GetInstance call. Initalise must be given the ContentManager before any doc is loaded.
 * PropertyDoc holds a lock while it searches and loads. DumpPreCacheFile writes one PropertyDoc
 * call per cached name to a text file.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System;
using System.Collections.Generic;
using System.IO;

namespace LorvoTec
{
    public class PropertyDocCache
    {
        private static PropertyDocCache Inst;
        ContentManager m_Content;

        /// <summary>
        /// The instance is created on the first call.
        /// </summary>
        public static PropertyDocCache GetInstance()
        {
            if (Inst == null)
            {
                Inst = new PropertyDocCache();
            }
            return Inst;
        }

        /// <summary>
        /// Entries are kept in load order and searched linearly.
        /// </summary>
        private List<PropertyDocCacheEntry> m_DocList;
        private object m_LockObject;

        private PropertyDocCache()
        {
            m_DocList = new List<PropertyDocCacheEntry>();
            m_LockObject = new object();
        }

        public void Initalise(ContentManager Content)
        {
            m_Content = Content;
        }

        /// <summary>
        /// Searches for an exact name match and returns null when none is found; Find itself takes
        /// no lock.
        /// </summary>
        public PropertyDoc Find(string name)
        {
            foreach (PropertyDocCacheEntry Entry in m_DocList)
            {
                if (Entry.Name == name)
                {
                    return Entry.Doc;
                }
            }
            return null;
        }

        /// <summary>
        /// Lookup and load happen under one lock, so two threads asking for the same name load it
        /// only once.
        /// </summary>
        public PropertyDoc PropertyDoc(string Name)
        {
            // ensure there's one thread in here at once
            lock (m_LockObject)
            {
                PropertyDoc Prop = Find(Name);

                if (Prop == null)
                {
                    return LoadPropertyDoc(Name);
                }

                return Prop;
            }
        }

        /// <summary>
        /// If Content.Load throws, the entry is never added, so the next request for that name
        /// tries again.
        /// </summary>
        private PropertyDoc LoadPropertyDoc(string name)
        {
            PropertyDocCacheEntry NewItem;
            NewItem.Name = name;
            NewItem.Doc = m_Content.Load<PropertyDoc>(name);

            m_DocList.Add(NewItem);
            Debug.GetInstance().AddText("Loaded Doc: " + name);
            return NewItem.Doc;
        }

        private void DumpPreCacheFile()
        {

            try
            {
                string fileName = Path.Combine("C:\\Users\\devuser\\Documents\\", "PropertyDocCache.txt");

                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    string Line1 = "";

                    foreach (PropertyDocCacheEntry PropDoc in m_DocList)
                    {
                        // Produces a C# statement per name; doubling backslashes keeps it a valid
                        // literal, so a name Docs\Ship becomes PropertyDoc("Docs\\Ship");.
                        Line1 = "PropertyDocCache.GetInstance().PropertyDoc(\"" + PropDoc.Name + "\");";
                        Line1 = Line1.Replace("\\", "\\\\");
                        sw.WriteLine(Line1);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
