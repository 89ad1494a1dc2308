/*
 * Maps positions between world, texture and tile space, parses note descriptions, and drives song
 * playback for each player. PlayerContext owns two SongContext instances, for player indices 0 and
 * 1, and both share one SaveData. A SongContext loads SongNote entries from a property document
 * and builds a playable list filtered by the save data. Its Update then advances a timer, switches
 * audio cues as elapsed time crosses note boundaries, and fades out replaced cues through FadeSlot
 * entries. Load must come before StartSong, and Update must run every frame for notes to change
 * and fades to finish.
 */
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace blindgirl.Game
{
	class WaveSpace
	{
		/// <summary>
		/// Example: Width 10, Height 5, TileSize 32 and WorldSize (20,10) give world-to-texture
		/// (16,16), texture-to-world (1/16,1/16), world-to-tile (0.5,0.5) and tile-to-world (2,2).
		/// </summary>
		public WaveSpace(int Width, int Height, int TileSize, Vector2 WorldTranslation, Vector2 WorldSize)
		{
			m_WorldTranslation = WorldTranslation;

			m_WorldSize = WorldSize;

			Vector2 Texture = new Vector2((float)(Width * TileSize), (float)(Height*TileSize));
			Vector2 Tile = new Vector2((float)Width , (float)(Height ));

			m_WorldToTexture = new Vector2(1.0f / WorldSize.X, 1.0f / WorldSize.Y) * Texture;
			m_TextureToWorld = new Vector2(1.0f / m_WorldToTexture.X, 1.0f / m_WorldToTexture.Y);

			m_WorldToTile = new Vector2(1.0f / WorldSize.X, 1.0f / WorldSize.Y) * Tile;
			m_TileToWorld = new Vector2(1.0f / m_WorldToTile.X, 1.0f / m_WorldToTile.Y);
			
		}

		public Vector2 WorldToTexutre(Vector2 Pos)
		{
			Vector2 v1 = Pos - m_WorldTranslation;
			return m_WorldToTexture * v1;
		}

		public Vector2 TextureToWorld(Vector2 Pos)
		{
			Vector2 v1 = m_TextureToWorld * Pos;
			return m_WorldTranslation + v1;
		}

		public Vector2 WorldToTile(Vector2 Pos)
		{
			Vector2 v1 = Pos - m_WorldTranslation;
			return m_WorldToTile * v1;
		}

		public Vector2 TileToWorld(Vector2 Pos)
		{
			Vector2 v1 = m_TileToWorld * Pos;
			return m_WorldTranslation + v1;
		}

		public Vector2 TileToWorldSize(Vector2 Size)
		{
			return m_TileToWorld * Size;
		}

		public Vector2 Centre
		{
			get{return m_WorldTranslation + m_WorldSize * 0.5f;}
		}

		private Vector2 m_WorldTranslation;
		private Vector2 m_WorldToTexture;
		private Vector2 m_TextureToWorld;

		private Vector2 m_WorldToTile;
		private Vector2 m_TileToWorld;

		private Vector2 m_WorldSize;
	}

	/// <summary>
	/// The offset constructor makes a quarter-size entry, and the plain constructor makes a
	/// full-size entry at the origin.
	/// </summary>
	public struct NotationEntry
	{
		public NotationEntry(int note, Vector2 offset)
		{
			Offset = offset;
			Notation = note;
			Size = 0.25f;
		}

		public NotationEntry(int note)
		{
			Notation = note;
			Offset = new Vector2(0.0f, 0.0f);
			Size = 1.0f;
		}

		public Vector2 Offset;
		public int Notation;
		public float Size;
	}
	
	public class SongNote
	{
		public SongNote()
		{
			NotationList = new List<NotationEntry>();
		}

		/// <summary>
		/// Without a Cue child the cue names stay null and the pitch comes from the default "C2",
		/// which is 0.
		/// </summary>
		public void LoadNote(PropertyNode Parent, int PlayerIndex)
		{
			String NoteString = "C2" ;

			PropertyNode Child = Parent.FindChildByName("Cue");

			if(Child != null)
			{
			NoteString = Child.GetString();
				// For example, "F#3" yields "song_FS3" for player 0, "song2_FS3" for player 1 and
				// "sound_FS3".
				string nstr = NoteString.Replace('#', 'S');
				if(PlayerIndex == 1) {
					NoteCue = "song2_" + nstr;
				}
				else {
					NoteCue = "song_" + nstr;
				}
				SoundCue = "sound_" + nstr;
			}
		
			Child = Parent.FindChildByName("Duration");

			if(Child != null)
			{
				Duration = Child.GetFloat();
			}

			int m;
			CueToPitch(NoteString, out Pitch, out m);

			// Adding 0.1 before truncating absorbs float error, so 1.95 gives 2 while 0.85 gives
			// 0. Values outside 1 to 4, including a missing Duration, add no entry. The duration
			// is still unscaled here, because LoadSong applies Scale afterwards.
			int Dur = (int)(Duration + 0.1f);

			switch(Dur)
			{
				case 1:NotationList.Add(new NotationEntry(24));break;
				case 2:NotationList.Add(new NotationEntry(25));break;
				case 3:
						NotationList.Add(new NotationEntry(25));
						NotationList.Add(new NotationEntry(23, new Vector2(1.0f, 0.0f)));
						break;
				case 4:NotationList.Add(new NotationEntry(26));break;
			}

			if(m == 1)
			{
				NotationList.Add(new NotationEntry(22, new Vector2(-1.2f, -0.2f)));
			}
		}

		/// <summary>
		/// Pitch counts steps from C2: the letter gives C=0 through B=6, plus seven for each octave
		/// above 2. "F#3" gives 3 + (3-2)*7 = 10 with Modifier 1. A sharp sets only Modifier, and
		/// an unknown letter counts as 0.
		/// </summary>
		void CueToPitch(String Note, out int Pitch, out int Modifier)
		{
			Modifier = 0;
			Pitch = 0;
			switch(Note[0])
			{
			case 'C':Pitch = 0;break;
			case 'D':Pitch = 1;break;
			case 'E':Pitch = 2;break;
			case 'F':Pitch = 3;break;
			case 'G':Pitch = 4;break;
			case 'A':Pitch = 5;break;
			case 'B':Pitch = 6;break;
			}

			int index = 1;

			if(Note[1] == '#')
			{
				Modifier = 1;
				index = 2;
			}

			int OctaveOffset = int.Parse(Note.Substring(index));
			OctaveOffset = OctaveOffset - 2;
			OctaveOffset = OctaveOffset * 7;

			Pitch = Pitch + OctaveOffset;
		}

		public String			NoteCue;
		public String			SoundCue;
		public float			Duration;
		public List<NotationEntry> NotationList;
		public int				Pitch;
	}

	/// <summary>
	/// SongContext.Update lowers this cue's volume as the timer progresses and stops the cue once
	/// the timer is finished.
	/// </summary>
	class FadeSlot
	{
		public FadeSlot(Microsoft.Xna.Framework.Audio.Cue cue, float time)
		{
			FadeCue = cue;
			Time = new Timer(time);
		}

		public Microsoft.Xna.Framework.Audio.Cue	FadeCue;
		public Timer		Time;
	}
	
	public class PlayerContext
	{
		public PlayerContext(SaveData SaveData)
		{
			m_PlayerSong = new SongContext[2];
			m_PlayerSong[0] = new SongContext(0,SaveData);
			m_PlayerSong[1] = new SongContext(1,SaveData);
		}

		public SongContext GetSongContext(int PlayerIndex)
		{
			return m_PlayerSong[PlayerIndex];
		}

		public void SetSongEnabled(bool flag)
		{
			m_PlayerSong[0].SetSongEnabled(flag);
			m_PlayerSong[1].SetSongEnabled(flag);
		}

		public void SetHub(bool Hub)
		{
			m_InHub = Hub;
		}

		public bool InHub()
		{
			return m_InHub;
		}

		public void Load()
		{
			m_PlayerSong[0].Load();
			m_PlayerSong[1].Load();
		}

		public void SetNotSinging()
		{
			m_PlayerSong[0].SetNotSinging();
			m_PlayerSong[1].SetNotSinging();
		}

		bool		m_InHub;
		SongContext[]	m_PlayerSong;

		Vector2		m_Position;

		float		m_TotalDuration;
    }

	/// <summary>
	/// The state goes NotSinging, then InSong after StartSong, then InTimeOut when the song ends or
	/// is stopped, and back to NotSinging once the song timer finishes.
	/// </summary>
	public class SongContext
	{
		public SongContext(int Index, SaveData SaveData)
		{
			m_PlayerIndex=Index;
			m_SongEnabled = true;
			m_SaveData = SaveData;
			m_State = PlayerState.NotSinging;
			m_Position = new Vector2(0.0f, 0.0f);

			m_SongTimer = new Timer(0.001f);
			m_SongVolume = 0.0f;

			m_StopAtNote = -1;

			m_Notes = new List<SongNote>();
			m_CurrentSong = new List<SongNote>();
			m_Fades = new List<FadeSlot>();
		}

		public void SetSongEnabled(bool flag)
		{
			m_SongEnabled = flag;
		}

		public bool HasAllNotes()
		{
			return m_SaveData.HasAllNotes();
		}

		/// <summary>
		/// Returns 0 if any of notes 1 to 11 is missing, and 1 if those are held but HasAllNotes is
		/// false. Otherwise it returns 3 when none of notes 1 to 22 has a restart, and 2 when any
		/// has.
		/// </summary>
		public int CompleteStatus()
		{
			bool AllNotes = true;

			for (int i=1; i < 12; ++i)
			{
				if(!m_SaveData.HasNote(i))
				{
					AllNotes = false;
				}
			}

			if(!AllNotes)
			{
				return 0;
			}

			if(!m_SaveData.HasAllNotes())
			{
				return 1;
			}

			bool RestartNone = true;

			for (int i=1; i <23; ++i)
			{
				if(m_SaveData.NoteRestartCount(i) > 0)
				{
					RestartNone=false;
				}
			}

			if(RestartNone)
				return 3;


			return 2;
		}


		public bool IsSinging()
		{
			return m_State == PlayerState.InSong;
		}

		public void Load()
		{
			String filename = "Data\\song_desc";
			if(m_PlayerIndex == 1) {
				filename = "Data\\song2_desc";
			}
			PropertyDoc Doc = PropertyDocCache.GetInstance().PropertyDoc(filename);

			LoadSong(Doc.GetRoot());
		}

		/// <summary>
		/// Player 0 counts every loaded note, while other players use the save data's count.
		/// GetCountTagMax returns the loaded count for both.
		/// </summary>
		public int GetCountTag()
		{
			if(m_PlayerIndex == 0)
				return m_Notes.Count;

			return m_SaveData.NoteCount();
		}

		public int GetCountTagMax()
		{
			if(m_PlayerIndex == 0)
				return m_Notes.Count;

			return m_Notes.Count;
		}

		/// <summary>
		/// Note durations are multiplied by the optional Scale, which defaults to 1, and
		/// m_TotalDuration sums the scaled values.
		/// </summary>
		public void LoadSong(PropertyNode Parent)
		{
			float Scale = 1.0f;
			PropertyNode Child = Parent.FindChildByName("Scale");

			if(Child != null)
			{
				Scale = Child.GetFloat();
			}

			m_TotalDuration = 0.0f;

			foreach(PropertyNode Node in Parent.Children())
			{
				if(Node.GetName() == "Note")
				{
					SongNote note = new SongNote();
					note.LoadNote(Node, m_PlayerIndex);
					note.Duration *= Scale;

					m_Notes.Add(note);

					m_TotalDuration += note.Duration;
				}
			}
		}

		/// <summary>
		/// Takes a 1-based note number.
		/// </summary>
		public SongNote GetSongNote(int i)
		{
			return m_Notes[i-1];
		}

		public void SetStopNote(int Note)
		{
			m_StopAtNote = Note;
		}

		/// <summary>
		/// Starts only from NotSinging; an empty filtered song leaves the state unchanged. The
		/// timer spans every loaded note, so a shorter filtered song ends when NoteFromTime reaches
		/// its count.
		/// </summary>
		public void StartSong()
		{	
			if(!ValidSongControl())
			{
				return;
			}

			if(m_State == PlayerState.NotSinging)
			{
				m_StopAtNote = -1;

				CreateCurrentSong();

				if(m_CurrentSong.Count == 0)
					return;
			
				m_CurrentNoteIndex = 0;

				PlayNote(0);

				m_SongTimer = new Timer(m_TotalDuration);

				m_State = PlayerState.InSong;
			}
		}

		/// <summary>
		/// Player 0 needs only the enabled flag; other players also need at least one note in the
		/// global save data.
		/// </summary>
		public bool ValidSongControl()
		{
			return ((GameMain.Inst.SaveData.NoteCount()>0 || m_PlayerIndex == 0) && m_SongEnabled);
		}

		/// <summary>
		/// The previous cue fades out over 0.1 s while the new one starts at full NoteVolume.
		/// </summary>
		void PlayNote(int i)
		{
			FadeAndStopCurrent();
	
			m_CurrentCue = AudioManager.GetInstance().GetFXCue(m_CurrentSong[i].NoteCue);

			m_CurrentCue.SetVariable("NoteVolume", 100.0f);
			
			m_CurrentCue.Play();
			
			m_CurrentNoteIndex = i;
		}

		/// <summary>
		/// This is a 1-based position within the filtered current song, not within the full note
		/// list.
		/// </summary>
		public int GetCurrentNoteID()
		{
			return m_CurrentNoteIndex+1;
		}

		/// <summary>
		/// A note is kept for players other than 0 only when the save data holds its 1-based
		/// position in the full list.
		/// </summary>
		void CreateCurrentSong()
		{
			m_CurrentSong.Clear();

			foreach(SongNote Note in m_Notes)
			{
                if(m_SaveData.HasNote(m_Notes.IndexOf(Note)+1) || m_PlayerIndex == 0)
                    m_CurrentSong.Add(Note);
			}
		}

		void FadeAndStop(Microsoft.Xna.Framework.Audio.Cue cue)
		{
			if(cue != null)
			{
				m_Fades.Add(new FadeSlot(cue, 0.1f));
			}
		}

		void FadeAndStopCurrent()
		{
			FadeAndStop(m_CurrentCue);
			// Clearing the reference stops a later call from queuing the same cue for a second
			// fade.
			m_CurrentCue = null;
		}

        public void StopSong()
        {
            if (m_State == PlayerState.InSong)
            {
                m_State = PlayerState.InTimeOut;
                FadeAndStopCurrent();
			}
		}

		/// <summary>
		/// Durations 1, 2, 1: Time 2.5 gives 1, exactly 1 gives 0, and past 4 gives 3, the count,
		/// which Update treats as the song's end.
		/// </summary>
		public int NoteFromTime(float Time)
		{
			float TotalTime = 0.0f;

			for(int i=0, s = m_CurrentSong.Count; i < s; ++i)
			{
				TotalTime += m_CurrentSong[i].Duration;

				if(Time <= TotalTime)
				{
					return i;
				}
			}

			return m_CurrentSong.Count;
		}

		public int NoteFromCurrentTime()
		{
			return NoteFromTime(m_SongTimer.TimeElapsed());
		}

		public float Volume()
		{
			return m_SongVolume;
		}

		//Gets the song progress from beginning to end.
		public float LinearSongProgress()
		{
			m_SongTimer.Progress();

			float t = m_SongTimer.TimeElapsed();

			float p = 0.0f;

			float n = 0.0f;

			// Each note gets an equal share regardless of its length. Durations 1 and 3 at time 2:
			// 0.5 + (2-1)/3 * 0.5 ≈ 0.667.
			float linaerProgress = 1.0f / m_Notes.Count;

			for(int i=0; i < m_Notes.Count; ++i)
			{
				float lastD = n;
				n += m_Notes[i].Duration;

				if(t < n)
				{
					float lerp = (t - lastD)/ m_Notes[i].Duration;
					return p + lerp * linaerProgress;
				}

				p+=linaerProgress;
			}

			return 1.0f;
		}

		public float SongProgress()
		{
			return m_SongTimer.Progress();
		}

		public void SetNotSinging()
		{
			m_State = PlayerState.NotSinging;
			m_SongVolume = 0.0f;

			m_SongTimer = new Timer(m_TotalDuration);

			// Advancing by the whole duration makes the new timer start at its end instead of at
			// zero.
			m_SongTimer.Update(m_TotalDuration);
		}

		public void Update(float fDeltaTime, Vector2 Pos, Vector4 Amp)
		{
			m_SongTimer.Update(fDeltaTime);

			float elapsedTime = m_SongTimer.TimeElapsed();

			float TargetSongVol = 0.0f;

			switch(m_State)
			{
				case PlayerState.InSong:
					TargetSongVol = 1.0f;

					int NoteIndex = NoteFromTime(elapsedTime);

					// Reaching the stop note, an index into the current song, ends the song before
					// that note plays; the default -1 never matches.
					if(NoteIndex == m_CurrentSong.Count || m_SongTimer.IsFinished() || m_StopAtNote == NoteIndex)
					{
						TargetSongVol = 0.0f;
						m_State = PlayerState.InTimeOut;
					}
					else if (m_CurrentNoteIndex != NoteIndex)
					{
						PlayNote(NoteIndex);
					}
					break;
				case PlayerState.InTimeOut:

					if(m_SongTimer.IsFinished())
					{
						m_State = PlayerState.NotSinging;
					}
					break;
				default:
					break;
			}

			
			float NoteDiff = TargetSongVol - m_SongVolume;
			// Example: from 0 toward 1 at dt 0.016, the volume rises by 0.08.
			m_SongVolume = m_SongVolume + NoteDiff * 5.0f *fDeltaTime; // Lerp factor

			// Lowering both the count and the position after a removal keeps the next slot from
			// being skipped. Unfinished fades get NoteVolume 100*(1-progress), which is 50 at half
			// progress.
			for (int i=m_Fades.Count, p=0; p < i; ++p)
			{
				if(m_Fades[p].Time.IsFinished())
				{
					m_Fades[p].FadeCue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
					m_Fades.RemoveAt(p);
					--i;
					--p;
				}
				else
				{
					m_Fades[p].Time.Update(fDeltaTime);
					m_Fades[p].FadeCue.SetVariable("NoteVolume", 100.0f * (1.0f - m_Fades[p].Time.Progress()));
				}
			}
		}

		PlayerState		m_State;
		Timer			m_SongTimer;
		
		Microsoft.Xna.Framework.Audio.Cue		m_CurrentCue;
		int				m_CurrentNoteIndex;
		
		float			m_SongVolume;

		bool			m_SongEnabled;

		SaveData        m_SaveData;

        List<SongNote>  m_Notes;
		List<SongNote>  m_CurrentSong;

		List<FadeSlot>	m_Fades;

		Vector2			m_Position;

		float			m_TotalDuration;
		int				m_PlayerIndex;

		private int		m_StopAtNote;
    }
}
