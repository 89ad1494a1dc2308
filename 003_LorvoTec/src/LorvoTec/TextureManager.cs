/*
 * Caches textures and sprite sheets by name, loading each one through a ContentManager the first
 * time it is asked for. Texture and Sheet take a shared lock and search the matching list. On a
 * miss they load the asset and append an entry, so later requests return the same object.
 * Initialise must run before the first request because it supplies the ContentManager; it also
 * clears both caches and loads a fallback texture. A failed texture load returns that fallback,
 * while a failed sheet load returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using LorvoTec;

namespace LorvoTec
{
    public class TextureManager
    {
        static TextureManager Inst = null;

        /// <summary>
        /// Fallback handed out when a texture fails to load; it stays null if "Dummy" itself cannot
        /// be loaded.
        /// </summary>
        Texture2D m_DefaultDummy = null;
        List<TextureEntry> m_TextureList;
        List<SpriteSheetEntry> m_SpriteSheetList;

        ContentManager m_Content = null;

        /// <summary>
        /// One lock guards both lists inside Texture and Sheet; direct calls to Find and FindSheet
        /// do not take it.
        /// </summary>
        Object m_LockObject;

        /* singleton */
        public static TextureManager GetInstance()
        {
            if (Inst == null)
                Inst = new TextureManager();
            return Inst;
        }

        private TextureManager()
        {
            m_TextureList = new List<TextureEntry>(8);
            m_SpriteSheetList = new List<SpriteSheetEntry>(8);
            m_LockObject = new Object();
        }

        /* load the dummy texture to fall back on in case something goes wrong */
        public void Initialise(ContentManager Content)
        {
            // Clearing drops all cached entries, so every name is loaded again through the new
            // ContentManager on its next use.
            m_TextureList.Clear();
            m_SpriteSheetList.Clear();
            m_Content = Content;
            // A load failure is swallowed, and m_DefaultDummy keeps its previous value, which is
            // null on the first call.
            try
            {
                m_DefaultDummy = m_Content.Load<Texture2D>("Dummy");
            }
            catch (Exception)
            {
            }
        }

        /* find the texture by name */
        public Texture2D Find(string name)
        {
            // Linear search by exact name, returning the first match or null.
            foreach (var Entry in m_TextureList)
            {
                if (Entry.Name == name)
                    return Entry.Texture;
            }
            return null;
        }

        /* find the sprite sheet by name */
        public SpriteSheet FindSheet(string name)
        {
            foreach (var Entry in m_SpriteSheetList)
            {
                if (Entry.Name == name)
                    return Entry.Sheet;
            }
            return null;
        }

        /* load the texture and add it to the managed list */
        Texture2D LoadTexture(string name)
        {
            Debug.GetInstance().AddText("Load Texture: " + name);
            
            Texture2D Tex = null;
            try 
            { 
                Tex = m_Content.Load<Texture2D>(name); 
            }
            catch (Exception e)
            {
                Debug.GetInstance().AddText("Load Texture exception: " + e.Message);
            }
            // A null from a failed load is replaced by the fallback, and the entry is recorded
            // either way.
            if (Tex == null)
                Tex = m_DefaultDummy;

            TextureEntry Entry = new TextureEntry();
            Entry.Name = name;
            Entry.Texture = Tex;
            m_TextureList.Add(Entry);
            return Tex;
        }

        /* load the sprite sheet and add it to the managed list */
        SpriteSheet LoadSheet(string name)
        {
            Debug.GetInstance().AddText("Load Sheet: " + name);
            SpriteSheet Sheet = null;

            try
            {
                Sheet = m_Content.Load<SpriteSheet>(name);
            }
            catch (Exception e)
            {
                Debug.GetInstance().AddText("Load Sheet exception: " + e.Message);
            }

            // There is no fallback sheet, so after a failed load the recorded entry holds null and
            // null is returned.
            SpriteSheetEntry Entry = new SpriteSheetEntry();
            Entry.Name = name;
            Entry.Sheet = Sheet;
            m_SpriteSheetList.Add(Entry);
            return Sheet;
        }

        /* return a texture by name - loading it if it's not loaded already */
        public Texture2D Texture(string name)
        {
            // Search and load happen under one lock, so two threads asking for the same new name
            // through this method cannot both load and add it.
            lock (m_LockObject)
            {
                Texture2D Tex = Find(name);
                if (Tex == null)
                    return LoadTexture(name);
                return Tex;
            }
        }

        /* return a sheet by name - loading it if it's not loaded already */
        public SpriteSheet Sheet(string name)
        {
            lock (m_LockObject)
            {
                SpriteSheet Sheet = FindSheet(name);
                if (Sheet == null)
                    return LoadSheet(name);
                return Sheet;
            }
        }

        /* dump a file of C# calls to aid pre-caching of resources */
        void DumpPreCacheFile()
        {
            // Writes one call per cached name so that a later run can request them all up front;
            // any failure while writing is swallowed, leaving no file or a partial one.
            try
            {
                string documentsPath = @"C:\Users\devuser\Documents\";
                string outputPath = System.IO.Path.Combine(documentsPath, "TextureCache.txt");

                using (System.IO.StreamWriter file = new System.IO.StreamWriter(outputPath))
                {
                    foreach (var Entry in m_TextureList)
                    {
                        string Line = "TextureManager.GetInstance().Texture(\"" + Entry.Name + "\");";
                        // Doubles backslashes so asset paths stay valid inside the generated C#
                        // string literals; for example, Fonts\Main is written as Fonts\\Main.
                        Line = Line.Replace(@"\", @"\\");
                        file.WriteLine(Line);
                    }

                    // Sheet names are written after all texture names, each as a call to Sheet.
                    foreach (var Entry in m_SpriteSheetList)
                    {
                        string Line = "TextureManager.GetInstance().Sheet(\"" + Entry.Name + "\");";
                        Line = Line.Replace(@"\", @"\\");
                        file.WriteLine(Line);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
