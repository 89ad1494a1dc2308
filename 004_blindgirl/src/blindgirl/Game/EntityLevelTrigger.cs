using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using blindgirl.Game;
using blindgirl.GameStates;
using LorvoTec;
using waveroom;

namespace blindgirl.Game
{
	/// <summary>
	/// Level trigger. When the player comes close it either queues the level in Def.LevelName (an
	/// entry portal) or, when LevelName is null, collects this note and completes the level (an
	/// exit).
	/// </summary>
	class EntityLevelTrigger : EntityProp
	{
		bool m_Triggered;

		bool m_Locked;
		bool m_LockedTriggered;

		WaveEntityLevelTriggerDef	m_Definition;

		bool						m_Cleared;

		bool						m_LevelEntry;


		bool						m_AlphaOverride;
		float						m_AlphaOverrideValue;

		Timer						m_TriggerTimer;
		WaveEmitter					m_Emitter;
		Timer						m_PingTimer;


		bool						m_Arrive;

		bool						m_ForceState;

		Timer						m_ArriveTimer;

		SongNote					m_NoteRef;

		int							m_RestartCount;


		public EntityLevelTrigger()
		{
			m_AlphaMode = PropAlphaMode.Sustain;
			m_Sensitivity = new Vector4(5, 2, 1, 0);

			m_Triggered = false;
			m_Cleared = false;

			m_AlphaOverride = false;

			m_LevelEntry = true;

			m_Emitter = null;

			m_Locked = false;

			m_Arrive = false;

			m_LockedTriggered = false;
			
			m_ForceState = false;
		}

		/// <summary>
		/// Lock and unlock level. This prevents the level opening until it is unlocked again
		/// </summary>
		/// <param name="LockeD"></param>
		public void SetLocked( bool LockeD )
        {
            m_Locked = LockeD;
        }


		public override void ReadData( SaveData Data )
		{
			m_Definition = (WaveEntityLevelTriggerDef)m_Def;
            m_NoteRef = GameMain.Inst.PlayerContext.GetSongNote(m_Definition.NoteID);

			m_Cleared = Data.HasNote( m_Definition.NoteID );

			m_RestartCount = Data.NoteRestartCount( m_Definition.NoteID );

			// A negative count is clamped so that Draw's 1/(1+count) never divides by zero and
			// never goes above 1.
			if( m_RestartCount < 0 )
			{
				m_RestartCount = 0;
			}

			// m_LevelEntry is set by Reset and is true from the constructor, so this only clears
			// an exit trigger if Reset has already run.
			if( ( m_RestartCount > 0 ) && ( m_LevelEntry == false ) )
			{
				// We've gathered the notes, reset the "cleared" flag after we've entered the level, so we can gather it again
				m_Cleared = false;
			}

			// Pass the loading on
			base.ReadData( Data );
		}


		/// <summary>
		/// Arrive into point in time Time seconds
		/// </summary>
		/// <param name="Time"></param>

		public void Arrive( float Time )
		{
			m_Arrive = true;
			m_ForceState = false;

			m_ArriveTimer = new Timer( Time );
		}


		/// <summary>
		/// Force the state of the symbol to flip 
		/// </summary>

		public void SetFoceState()
		{
			m_ForceState = true;
		}

		/// <summary>
		/// Create an undulation in the wavefield to give the player a hint
		/// </summary>

		public void Ping()
		{
			// The emitter is created and added to the field only once, then reused by every later
			// ping.
			if( m_Emitter == null )
			{
				m_Emitter = new WaveEmitter();
				m_World.Field.AddEmitter( m_Emitter );
			}
			m_Emitter.Enabled = true;
			m_Emitter.Position = Position;
			m_Emitter.Amplitude = 10.0f;
			m_Emitter.Col = new Vector4( 0.0f, 1.0f, 0.0f, 0.0f );

			Cue SoundCue = AudioManager.GetInstance().GetFXCue( m_NoteRef.SoundCue );
			SoundCue.SetVariable( "NoteVolume", 100.0f ); // %
			SoundCue.Play();

			// Update turns the emitter off when this timer ends. It is only read while m_Emitter
			// is non-null, and both are set here together.
			m_PingTimer = new Timer( 0.2f );
		}



		public override void Reset()
		{
			base.Reset();
			WaveEntityLevelTriggerDef Def = (WaveEntityLevelTriggerDef)m_Def;


			// WORK OUT WHAT THE DIRECTION VECTOR SHOULD BE
			// FROM THE ENTITY'S ROTATION CENTRE
			float tRad = Def.Rotation;
			// Degrees to radians. Sin gives X and Cos gives Y, so 0 degrees points along +Y and 90
			// degrees gives (1, 0).
			tRad = tRad * 3.14159f / 180.0f;
			m_Direction.X = (float)Math.Sin(tRad);
			m_Direction.Y = (float)Math.Cos(tRad);

			// Are we pointing in to a level ( we are not the exit mechanism )
			m_LevelEntry = !(Def.LevelName == null );
		}

		public override void Init( GameWorld World )
		{
            base.Init( World );
        }

		public override void Shutdown( GameWorld World )
		{
			m_World = null;
			base.Shutdown( World );
		}

		public override void Update( float fTime )
		{
			if( m_Emitter != null )
			{
				m_PingTimer.Update( fTime );
				if( m_PingTimer.IsFinished() )
				{
					m_Emitter.Enabled = false;
				}
			}


			// Check if we're close enough
            if ((Position - m_World.Player.Position).LengthSquared() < 2.0f && m_Triggered == false)
            {
				if( m_Locked == false )
				{
					m_Triggered = true;

					// Set up a delay for triggering, to let particles for note gathering play
					if( !GameMain.Inst.PlayerContext.InHub() )
					{
						m_World.CameraOffsetState.SetZoomOut( 5.0f );
					}

					// The default delay is 0.1 s. An uncleared exit note replaces it below with
					// 1.0 s, after starting a 1.5 s arrive.
					m_TriggerTimer = new Timer( 0.1f );

					EntityPlayer.Immune = true;

					WaveEntityLevelTriggerDef Def = (WaveEntityLevelTriggerDef)m_Def;
					if( ( Def.LevelName == null ) && ( m_Cleared == false ) )
					{
						Ping();
						Arrive( 1.5f );


						m_TriggerTimer = new Timer( 1.0f ); // wait for it but a bit more

					}
				}
				else
				{
					// LockedTriggered raises the room flag only once per trigger.
					if( m_LockedTriggered == false )
					{
						m_LockedTriggered = true;
						GameStateRoom.LockedNoteTriggered = true;
					}
				}
            }


			if( m_Triggered == true )
			{
				m_TriggerTimer.Update( fTime );
				if( m_TriggerTimer.IsFinished() )
				{
					// Set it to a time far beyond us ever leaving
					m_TriggerTimer = new Timer( 10000.0f );
					CommitTrigger();

					// The last note is an exception as it will still load the room, but we don't want the note to hear it disappear
					// bit of a hack..
					if( m_Definition.LevelName == null )
					{
						AudioManager.GetInstance().StartMusic( "success_jingle" );
					}
				}

				// While we're in the collection zone, attract the player
				// Should be too much to resist!
				m_World.AddAttractor( Position, 250.0f );
			}


			if( m_Arrive == true )
			{
				m_ArriveTimer.Update( fTime );
				if( m_ArriveTimer.IsFinished() == true )
				{
					// When the arrive ends, an entry portal pings again and an exit flips its
					// symbol state.
					if( m_LevelEntry )
					{
						Ping();
					}
					else
					{
						m_ForceState = true;
					}
					m_Arrive = false;
				}
			}


			base.Update( fTime );
		}


		void CommitTrigger()
		{
			WaveEntityLevelTriggerDef Def = (WaveEntityLevelTriggerDef)m_Def;
			HudOverlayState OverlayState = HudOverlayState.LevelEnter;

			if( Def.LevelName != null )
			{
				// String from waveroom part 
				string LevelName = "Data/Levels/" + Def.LevelName;

				// REALLY these should be in the state stack, using the request stuff.
				GameStateRoom.NextLevel = LevelName;
				GameStateRoom.NoteID = Def.NoteID;
			}
			else
			{
				// Clear the next level, and  signal the hub to display the "song part outro" poem
				GameStateRoom.NextLevel = null;
				GameStateRoom.NoteID = 0;

				// Game complete?
				{
					OverlayState = HudOverlayState.LevelComplete;

					// This is read before AddNote, so the check below can tell whether this very
					// note completed the set.
					bool bHasAllNotes = GameMain.Inst.PlayerContext.HasAllNotes();

					// Unlock the upgrades
					bool bUnlocked = GameMain.Inst.SaveData.AddNote( Def.NoteID, GameStateRoom.RestartCount );
					GameMain.Inst.SaveGame();

					// If we managed to unlock something new
					if( bUnlocked )
					{
                        GameMain.Inst.PlayerContext.SetSongEnabled(false);

						int iNotes = GameMain.Inst.SaveData.NoteCount();
						// For example, 3 notes saved gives "note3outro".
						string poemName = "note" + iNotes.ToString() + "outro";
						GameStateRoom.NextHubPoem = poemName;

						GameStateRoom.AchievedNoteID = Def.NoteID;

						GameStateRoom.RestartRoom = false;
					}

					// If we've just got the last note
					if( !bHasAllNotes && GameMain.Inst.PlayerContext.HasAllNotes() )
					{
						// This is triggered when we go back to the hub and play a bit of the song
						GameStateRoom.FinalPlaySong = true;
					}
				}
			}

			// OverlayState is only LevelEnter or LevelComplete in this method, so the next room is
			// always scheduled.
			if( OverlayState != HudOverlayState.GameComplete )
			{
				// Start next note
				GameStateStackRequest Request = new GameStateStackRequest();
				Request.State = new GameStateRoom();
				Request.Action = GameStateAction.Replace;

				GameMain.Inst.Overlay.ScheduleState( Request, OverlayState ); 			
			}
		}


		public int NoteID
		{
			get
			{
				if( m_Definition != null )
				{
					return m_Definition.NoteID;
				}
				// Returns 0 until ReadData has set m_Definition.
				return 0;
			}
		}


		public void SetAlphaOverride( float Alpha )
		{
			m_AlphaOverrideValue = Alpha;
			m_AlphaOverride = true;
		}


		/// <summary>
		/// Draw the object - colour depwnding on cleared status etc.
		/// </summary>
		/// <param name="sink"></param>
		public override void Draw( EntityDraw sink )
		{
			Vector4 UnlockedCol = new Vector4( 0.0f, 1.0f, 0.0f, 1.0f );
			Vector4 LockedCol = new Vector4( 1.0f, 0.0f, 0.0f, 1.0f );
			Vector4 Col = new Vector4( 1.0f, 1.0f, 1.0f, 1.0f );

			// PEEK IN THE ENTITY'S MEMBERS FOR THE WAVEROOM ENTITY DATA
			// AND SET SYMBOLS ETC. ACCORDINGLY
			if( ( m_Cleared && m_LevelEntry ) ||
				( m_LevelEntry == false && m_Cleared == false ) )
			{
				// Multiple times, and we've managed to not clear it before reset..
				// Start green and end up transitioning to red
				float t  = 1.0f / (1.0f + m_RestartCount );
				float rt = (1.0f - t) * 2.0f;
				rt = MathHelper.Clamp( rt, 0.0f, 1.0f );
				float gt = t * 2.0f;
				gt = MathHelper.Clamp( gt, 0.0f, 1.0f );

				Col = LockedCol * rt	 +		UnlockedCol * gt;
			}


			Color color = new Color( Col );
			
			float Alpha = MathHelper.Clamp( m_Alpha, 0.0f, 1.0f );

			if( sink.Bloom )
			{
				// Allow drawing on the other buffer within the entity buckets using already muliplied up alpha
				Alpha = MathHelper.Clamp( m_Alpha - 0.7f, 0.0f, 1.0f );
			}
			else
			{
				// when we're drawing the entry portal, make it more opaque (from afar)
				if( m_LevelEntry &&
					m_AlphaOverride == false )
				{
					Alpha = 1.0f;
				}
			}

			// The override replaces both the bloom and the entry alpha. The lock alpha below wins
			// over it.
			if( m_AlphaOverride )
			{
				Alpha = m_AlphaOverrideValue;
			}

			
			int ilockStatus = 0;
			int TransStatus = 0;

            // 6 is added to each notation index. An uncleared entry or a cleared exit gets it, and
            // m_ForceState inverts which case applies.
            bool bReverse = m_Cleared;

			if( m_ForceState )
			{
				bReverse = !bReverse;
			}

            if (bReverse)
            {
                if (m_LevelEntry == false)
                {
                    ilockStatus = 6;
                }

            }
            else
            {
                if (m_LevelEntry)
                {
                    ilockStatus = 6;
                }
            }

			// During an arrive the offset is always applied.
			if( m_Arrive )
			{
				TransStatus = 0;
				ilockStatus = 6;
			}

			if( m_Locked )
			{
				Alpha = 0.3f;
			}

			
			// This replaces the alpha that came from Col.
			color.A = (byte)( 255.0f * Alpha );
			float size = 2.5f;
			if( m_LevelEntry )
			{
				size = 5.0f;
			}

			Vector2 Pos = m_Position;
			// While arriving, only the transition symbols below are drawn.
			if( m_Arrive == false )
			{
				foreach( NotationEntry Notation in m_NoteRef.NotationList )
				{
					sink.AddBucketQuad( Pos + Notation.Offset, m_Direction, Notation.Size * size, Notation.Notation + ilockStatus, color );
				}
			}

			{
				float t, iTransStatus;

				// RETURNING INTO THE ROOM
				if( m_Arrive )
				{
					// An entry fades in as TheY falls from 10 to 0. An exit fades out as TheY
					// rises from 0 to 10.
					t = m_ArriveTimer.Progress();
					iTransStatus = t;
					if( m_LevelEntry )
					{
						iTransStatus = 1.0f - t;
					}
					else
					{
						t = 1.0f - t;
					}

					color.A = (byte)( 255.0f * Alpha * ( t ) );

					sink.TheY = iTransStatus * 10.0f;
					foreach( NotationEntry Notation in m_NoteRef.NotationList )
					{
						sink.AddBucketQuad( Pos + Notation.Offset, m_Direction, Notation.Size * size, Notation.Notation + TransStatus, color );
					}

					// Reset so that later quads are not raised.
					sink.TheY = 0.0f;
				}

				// Draw contents (timer in this case)
				base.Draw( sink );
			}
		}
	}
}
