using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using LorvoTec;
using Microsoft.Xna.Framework.Audio;

namespace blindgirl.Game
{
	/// <summary>
	/// The offset constructor is meant for small satellite symbols (size 0.25). A centred entry
	/// uses size 1.
	/// </summary>
	public struct NotationEntry
	{
		public Vector2	Offset;
		public int Notation;
		public float Size;

		public NotationEntry( int note, Vector2 offset )
		{
			Offset = offset;
			Notation = note;
			Size = 0.25f;
		}
		public NotationEntry( int note )
		{
			Notation = note;
			Offset = new Vector2( 0.0f, 0.0f );
			Size = 1.0f;
		}
	}

	public class SongNote
	{
		public string		NoteCue;
		public string		SoundCue;

		public float		Duration;

		// VISUAL APPEARANCE
		public List<NotationEntry>		NotationList;


		// ACTUAL NOTE ON A SCALE
		public int						Pitch;

		// NOTE -> CUE -> PITCH : CUE -> MUSIC -> VISUAL


		public SongNote()
		{
			NotationList = new List<NotationEntry>();
		}


		/// <summary>
		/// Initialise a note from XML data
		/// </summary>
		/// <param name="Parent"></param>

		public void LoadNote( PropertyNode Parent )
		{
			// "C2" is used only for the pitch when there is no Cue node. NoteCue and SoundCue then
			// stay null.
			string CueString = "C2";
			PropertyNode cue = Parent.FindChildByName( "Cue" );
			if( cue != null )
			{
				CueString = cue.GetString();
				// Make it safe for a string replacment - avoid # symbol
				string newString = CueString.Replace( '#', 'S' );
				NoteCue = "song_" + newString;
				SoundCue = "sound_" + newString;
			}

			cue = Parent.FindChildByName( "Duration" );
			if( cue != null )
			{
				Duration = cue.GetFloat();
			}

			int Modifier;
			CueToPitch( CueString, out Pitch, out Modifier );


			// Duration to Notation Mappings
			// Not all notes are as straight forward as this
			int iContinuation = (int)( Duration + 0.1f );
			switch( iContinuation )
			{
				case 1:
					NotationList.Add( new NotationEntry( 16 ) );
					break;
				case 2:
					NotationList.Add( new NotationEntry( 17 ) );
					break;
				case 3:
					NotationList.Add( new NotationEntry( 17 ) );
					NotationList.Add( new NotationEntry( 15, new Vector2( 1.0f, 0.0f ) ) );
					break;
				case 4:
					NotationList.Add( new NotationEntry( 18 ) );
					break;
			}


			// Lets say # is another dot symbol one second subsequent
			if( Modifier == 1 )
			{
				NotationList.Add( new NotationEntry( 14, new Vector2( -1.2f, -0.2f ) ) );
			}
		}

		/// <summary>
		/// Pitch is the letter index plus (octave - 2) * 7. For example, "G3" gives 4 + 7 = 11. The
		/// string needs at least two characters and a numeric octave, or indexing or int.Parse
		/// throws. Unknown letters count as 0.
		/// </summary>
		private void CueToPitch( string Note, out int Pitch, out int Modifier )
		{
			// Modifier = 0 == natural, 1 = sharp, -1 = flat
			// Always a majors for now
			Modifier = 0;
			Pitch = 0;
			switch( Note[ 0 ] )
			{
			case 'C': Pitch = 0; break;
			case 'D': Pitch = 1; break;
			case 'E': Pitch = 2; break;
			case 'F': Pitch = 3; break;
			case 'G': Pitch = 4; break;
			case 'A': Pitch = 5; break;
			case 'B': Pitch = 6; break;
			}

			int StringOffset = 1;
			if( Note[ 1 ] == '#' )
			{
				Modifier = 1;
				StringOffset = 2;
			}

			int iOffset = int.Parse( Note.Substring( StringOffset ) );
			iOffset -= 2;
			iOffset *= 7;
			Pitch = Pitch + iOffset;
		}
	}


	class FadeSlot
	{
		public Cue		 FadeCue;
		public Timer	 Time;

		public FadeSlot( Cue cue, float time )
		{
			FadeCue = cue;
			Time = new Timer( time );
		}
	}

	public struct PlayerHistoryItem
	{
		public Vector2		Pos;
		public Vector4		Amplitude;


		/// <summary>
		/// Linear blend, where t=0 gives this item and t=1 gives Rhs.
		/// </summary>
		public PlayerHistoryItem Interp( PlayerHistoryItem Rhs, float t )
		{
			PlayerHistoryItem Ret = new PlayerHistoryItem();
			Ret.Pos = this.Pos * ( 1.0f - t ) + Rhs.Pos * t ;
			Ret.Amplitude = this.Amplitude * ( 1.0f - t ) + Rhs.Amplitude * t ;
			return Ret;
		}
	}

}
