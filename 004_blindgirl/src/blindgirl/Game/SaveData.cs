/*
 * Keeps the collected notes and the total play time, and moves them to and from an XML property
 * document together with the shared GameProfile instance. Each note ID is stored once, with the
 * lowest restart count seen for it. SaveConsumer passes the storage stream to ReadData or
 * WriteData and then to its base class. Its m_Data starts null, so it must be assigned before
 * either call.
 */
using System;
using System.Collections.Generic;
using LorvoTec;

using System.Xml;
using System.IO;

namespace blindgirl.Game
{
	class NoteEntry
	{
		public int NoteID;
		public int RestartCount;

		public NoteEntry()
		{
			NoteID = 0;
			RestartCount = 0;
		}

		public void Save( PropertyNode Parent )
		{
			Parent.AddIntChild("NoteID", NoteID);
			Parent.AddIntChild("RestartCount", RestartCount);
		}

		/// <summary>
		/// A missing child leaves its field unchanged, so an absent value stays 0.
		/// </summary>
		public void Load( PropertyNode Parent )
		{
			PropertyNode child;

			child = Parent.FindChildByName("NoteID");
			if( child != null )
			{
				NoteID = child.GetInt();
			}

			child = Parent.FindChildByName("RestartCount");
			if( child != null )
			{
				RestartCount = child.GetInt();
			}
		}
	}

	public class SaveData
	{
		public const int MaxNotes = 22;

		List<NoteEntry> m_Notes;
		float m_PlayTime;

		public SaveData()
		{
			m_Notes = new List<NoteEntry>();
			m_Notes.Clear();
			m_PlayTime = 0;
		}

		public void FillNotes()
		{
		}

		public void NewGame()
		{
			m_Notes.Clear();
			m_PlayTime = 0;
		}

		public void AddPlayTime( float time )
		{
			// Time stops adding up once all MaxNotes notes are held, so the saved time freezes at
			// completion.
			if( !HasAllNotes() )
			{
				m_PlayTime += time;
			}
		}

		public float PlayTime
		{
			get { return m_PlayTime; }
		}

		public void ReadData( FileStream InputFile )
		{
			XmlTextReader XmlReader = new XmlTextReader(InputFile);
			XmlReader.XmlResolver = null;
			PropertyDoc Doc = new PropertyDoc();
			Doc.DoLoad(XmlReader);
			PropertyNode Parent = Doc.GetRoot();

			// Each section is optional, and a missing one keeps the current value. Every child of
			// Notes is read as a note, whatever its name.
			PropertyNode profile = Parent.FindChildByName("Profile");
			if( profile != null )
			{
				GameProfile.GetInstance().Load(profile);
			}

			PropertyNode notes = Parent.FindChildByName("Notes");
			if( notes != null )
			{
				m_Notes.Clear();
				foreach( PropertyNode node in notes.Children() )
				{
					NoteEntry entry = new NoteEntry();
					entry.Load(node);
					m_Notes.Add(entry);
				}
			}

			PropertyNode time = Parent.FindChildByName("PlayTime");
			if( time != null )
			{
				m_PlayTime = time.GetFloat();
			}
		}

		public void WriteData( FileStream OutputFile )
		{
			// Root holds Notes, Profile and PlayTime, the names that ReadData looks up.
			PropertyNode parent = new PropertyNode();
			parent.SetName("Root");

			PropertyNode Notes = new PropertyNode();
			Notes.SetName("Notes");
			parent.AddChild(Notes);

			foreach( NoteEntry note in m_Notes )
			{
				PropertyNode child = new PropertyNode();
				child.SetName("Note");
				note.Save(child);
				Notes.AddChild(child);
			}

			PropertyNode profile = new PropertyNode();
			profile.SetName("Profile");
			parent.AddChild(profile);
			GameProfile.GetInstance().Save(profile);

			parent.AddFloatChild("PlayTime", m_PlayTime);

			XmlTextWriter Writer = new XmlTextWriter(OutputFile, null);
			PropertyDoc doc = new PropertyDoc();
			doc.SetRoot(parent);
			doc.DoSave(Writer);
			Writer.Flush();
			Writer.Close();
		}

		/// <summary>
		/// Returns true for a new note or a lower count. For example, an entry at 3 drops to 1 on
		/// AddNote(id, 1), but stays 3 on AddNote(id, 5), which returns false.
		/// </summary>
		public bool AddNote( int i, int RestartCount )
		{
			foreach( NoteEntry entry in m_Notes )
			{
				if( entry.NoteID == i )
				{
					if( RestartCount < entry.RestartCount )
					{
						entry.RestartCount = RestartCount;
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

		public bool HasNote( int id )
		{
			foreach( NoteEntry entry in m_Notes )
			{
				if( entry.NoteID == id )
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A missing note gives -1, so the result is false.
		/// </summary>
		public bool IsNoteFull( int id )
		{
			return NoteRestartCount(id) == 0;
		}

		public int NoteRestartCount( int id )
		{
			foreach( NoteEntry entry in m_Notes )
			{
				if( entry.NoteID == id )
				{
					return entry.RestartCount;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the lowest unheld ID from 1 to MaxNotes, or 0 when all are held. For example,
		/// holding 1, 2 and 4 gives 3.
		/// </summary>
		public int NextNote()
		{
			for( int i=1; i<=MaxNotes; ++i )
			{
				if( !HasNote(i) )
				{
					return i;
				}
			}

			return 0;
		}

		public bool HasAllNotes()
		{
			return m_Notes.Count == MaxNotes;
		}

		/// <summary>
		/// For example, 11 of 22 notes gives 0.5.
		/// </summary>
		public float Progress()
		{
			return ((float)m_Notes.Count)/((float)SaveData.MaxNotes);
		}
	}

	public class SaveConsumer : StorageConsumer
	{
		public SaveData m_Data;
		public bool m_Loaded = false;

		public SaveConsumer()
		{
			m_Data = null;
			m_Loaded = false;
		}

		public override void LoadData( FileStream InputFile )
		{
			m_Data.ReadData(InputFile);
			// This is set only after ReadData returns without throwing.
			m_Loaded = true;
			base.LoadData(InputFile);
		}

		public override void SaveData( FileStream OutputFile )
		{
			m_Data.WriteData(OutputFile);
			base.SaveData(OutputFile);
		}
	}
}
