/*
 * A lazily created single instance that loads Effect assets by name through the ContentManager
 * given to Initialise and caches them in a list. Each caller gets a clone, so it can set
 * parameters without touching the cached Effect or other callers' copies. Initialise must run
 * before the first Shader call, because loading uses m_Content.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using LorvoTec;

namespace LorvoTec
{
	public class ShaderManager  
	{
		private static ShaderManager Inst = null;
		
		private List<ShaderEntry> m_ShaderList;
		
		private ContentManager m_Content;
		private GraphicsDevice m_Device;

		private object m_LockObject;
		
		public static ShaderManager GetInstance()
		{
			if (Inst == null)
				Inst = new ShaderManager();
							
			return Inst;
		}
		
		private ShaderManager()
		{
			m_ShaderList = new List<ShaderEntry>(8);
			m_LockObject = new Object();
		}
		
		public void Initialise(ContentManager Content, GraphicsDevice device)
		{
			// Dropping the cached entries here ties the cache to the newly supplied content
			// manager.
			m_ShaderList.Clear();
			m_Content = Content;
			m_Device = device;
		}
		
		public Effect Find(string name)
		{
			foreach (ShaderEntry ent in m_ShaderList)
			{
				if (ent.Name == name)
					return ent.Shader;
			}
			
			return null;
		}
		
		private Effect LoadShader(string name)
		{						
			Debug.GetInstance().AddText("Load Shader: " + name);
			
			Effect Result = null;
			try
			{
			    Result = m_Content.Load<Effect>(name);
			}
			catch (Exception e)
			{
				// A failed load is logged and still recorded under its name, with a null Effect.
				Debug.GetInstance().AddText("Load Shader exception: " + e.Message);
			}
			
			ShaderEntry ent = new ShaderEntry();
			ent.Name = name;
			ent.Shader = Result;
		    m_ShaderList.Add(ent);
			
			return Result;		
		}
		
		public Effect Shader(string name)
		{		
			Effect Result, Shader;	
			
			// The lock keeps two callers from loading or adding the same name at once.
			lock (m_LockObject)
			{					
				Shader = Find(name);
				if (Shader == null)
				{
					Result = LoadShader(name);
					if (Result != null)
						Result = Result.Clone();
				}
				else
				{
					Result = Shader.Clone();
				}
			}
			
			return Result;
	    }
	}
}
