/*
 * A single shared cache of sprite fonts. Fonts are registered by enum ID with an empty name, or
 * loaded on demand by content name and stored under that name with InvalidID. ID lookups only
 * match entries that have an empty name. Initialise must run before any name lookup, because
 * loading goes through the stored ContentManager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LorvoTec
{
	public class FontManager
	{
		private static FontManager Inst;
		private List<FontEntry> m_FontList;
		private ContentManager m_Content;

		public static FontManager GetInstance()
		{
			if (Inst == null)
			{
				Inst = new FontManager();
			}

			return Inst;
		}

		private FontManager()
		{
			m_FontList = new List<FontEntry>(8);
		}

		public void Initialise(ContentManager cont)
		{
			// Clearing drops both registered and name-loaded fonts, so AddFont calls must come
			// after this one.
			m_FontList.Clear();
			m_Content = cont;
		}

		public void AddFont(FontEnum ID, SpriteFont font)
		{
			for (int i=0; i < m_FontList.Count; i++)
			{
				if (m_FontList[i].ID == ID)
				{
					// An entry with a name was loaded by name, so it is skipped here. Re-adding an
					// ID replaces that entry's font in place instead of adding a duplicate.
					if (m_FontList[i].Name == "")
					{
						FontEntry u = m_FontList[i];
						u.Font = font;
						m_FontList[i] = u;

						return;
					}
				}
			}

			FontEntry fe = new FontEntry();
			fe.ID  = ID;
			fe.Name = "";
			fe.Font = font;
			m_FontList.Add(fe);
		}

		SpriteFont LoadFont(string name)
		{
            SpriteFont font = null;

            // On failure the exception is logged and a null font is still cached under the name.
            // Later lookups of that name then return null without trying to load again.
            try
            {
                font = m_Content.Load<SpriteFont>(name);
            }
            catch (System.Exception e)
            {
                Debug.GetInstance().AddText("Load Font exception: " + e.Message);
            }

            FontEntry fe = new FontEntry();
			fe.ID  = FontEnum.InvalidID;
			fe.Name = name;
			fe.Font = font;
			m_FontList.Add(fe);

			return font;
		}

		public SpriteFont Font(FontEnum ID)
		{
			for (int i=0; i < m_FontList.Count; i++)
			{
				if (m_FontList[i].ID == ID)
				{
					if (m_FontList[i].Name == "")
					{
						return m_FontList[i].Font;
					}
				}
			}

			return null;
		}

		public SpriteFont Font(String Name)
		{
			for (int i=0; i < m_FontList.Count; i++)
			{
				if (m_FontList[i].Name == Name)
				{
					return m_FontList[i].Font;
				}
			}

			// A name that is not cached falls through to loading, which also adds it to the list.
			return LoadFont(Name);
		}
	}
}
