/*
 * Tracks the player's song and recent movement. A 512-entry history keeps positions and
 * amplitudes, newest first. Load reads the note list from data. StartSong builds the current song
 * from the notes the save data holds and moves the state from NotSinging to InSong. Update runs
 * every frame: it records history, advances the song timer, switches cues as elapsed time crosses
 * note boundaries, eases the volume toward its target and fades replaced cues out over 0.1 seconds
 * before stopping them. StopSong, or the song running out, moves to InTimeOut, which returns to
 * NotSinging once the timer finishes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using LorvoTec;
using waveroom;
using LorvoTec.Collision;

namespace blindgirl.Game
{
    public class PlayerContext
    {
        public const int PlayerHistorySize = 512;
        PlayerHistoryItem[] m_PlayerHistory;
        Vector2 m_PlayerHistoryPos;

        bool m_InHub;

        Timer m_SongTimer;

        CurveLenPWL m_Remap;

        Cue m_CurrentCue;
        int m_CurrentNoteIndex;
        float m_SongVolume;

        PlayerState m_State;

        bool m_SongEnabled;

        public Vector2 AITarget
        {
            get
            {
                return m_Position;
            }
            set
            {
                m_Position = value;
            }
        }

        public PlayerContext(SaveData SaveData)
        {
            m_SongEnabled = true;
            m_SaveData = SaveData;
            m_State = PlayerState.NotSinging;
            m_Position = new Vector2(0, 0);    // Sensible starting positions..
            m_SongTimer = new Timer(0.001f);
            m_SongVolume = 0.0f;

            m_Notes = new List<SongNote>();
            m_CurrentSong = new List<SongNote>();
            m_Fades = new List<FadeSlot>();
            m_Remap = new CurveLenPWL(22);

            m_PlayerHistory = new PlayerHistoryItem[PlayerHistorySize];
        }

        public void SetSongEnabled(bool flag)
        {
            m_SongEnabled = flag;
        }

        /// <summary>
        /// Shifts every entry up one slot, dropping the oldest, so index 0 always holds this frame.
        /// </summary>
        void AddPlayerHistory(Vector2 Pos, Vector4 Amplitude)
        {
            for(int i=PlayerHistorySize-1;i>0;i--)
            {
                m_PlayerHistory[i] = m_PlayerHistory[i - 1];
            }

            m_PlayerHistory[0].Pos = Pos;
            m_PlayerHistory[0].Amplitude = Amplitude;
        }

        /// <summary>
        /// f runs from 0 (newest) to 1 (oldest); f = 0.5 gives x = 255.5, blending entries 255 and
        /// 256 with weight 0.5. At f = 1, x0 is clamped to 510 so x0 + 1 stays in range, and the
        /// weight becomes 1.
        /// </summary>
        public PlayerHistoryItem GetPlayerHistoryInterp(float f)
        {
            float x = (PlayerHistorySize-1)*f;
            int x0 = (int)x;
            if (x0 > PlayerHistorySize - 2)
            {
                x0 = PlayerHistorySize - 2;
            }
            float y = x - x0;

            return (m_PlayerHistory[x0]).Interp(m_PlayerHistory[x0 + 1], y);
        }

        public void SetHub(bool Hub)
        {
            m_InHub = Hub;
        }

        public bool InHub()
        {
            return m_InHub;
        }

        public bool HasAllNotes()
        {
            return m_SaveData.HasAllNotes();
        }

        public bool IsSinging()
        {
            return (m_State == PlayerState.InSong);
        }

        public void Load()
        {
            PropertyDoc PD = PropertyDocCache.GetInstance().PropertyDoc("Data\\song_desc");

            LoadSong(PD.GetRoot());
        }

        public void LoadSong(PropertyNode Parent)
        {
            // Scale, when present, multiplies every note duration; the default is 1.
            float scale = 1.0f;
            PropertyNode scale_node = Parent.FindChildByName("Scale");

            if (scale_node != null)
            {
                scale = scale_node.GetFloat();
            }

            m_TotalDuration = 0.0f;

            foreach (PropertyNode Child in Parent.Children())
            {
                if (Child.GetName() == "Note")
                {
                    SongNote Note = new SongNote();
                    Note.LoadNote(Child);
                    Note.Duration *= scale;
                    m_Notes.Add(Note);

                    m_TotalDuration += Note.Duration;
                }
            }
        }

        /// <summary>
        /// i is a 1-based note ID, matching SaveData.HasNote and GetCurrentNoteID.
        /// </summary>
        public SongNote GetSongNote(int i)
        {
            return m_Notes[i-1];
        }

        public void StartSong()
        {
            if (!ValidSongControl())
                return;

            // Ignored while InSong or InTimeOut.
            if (m_State == PlayerState.NotSinging)
            {
                CreateCurrentSong();
                if (m_CurrentSong.Count == 0)
                    return;

                m_CurrentNoteIndex = 0;
                PlayNote(0);
                // The timer spans the summed duration of all loaded notes, including notes not
                // held.
                m_SongTimer = new Timer(m_TotalDuration);
                m_State = PlayerState.InSong;
            }
        }

        public bool ValidSongControl()
        {
            return GameMain.Inst.SaveData.NoteCount() > 0 && m_SongEnabled == true;
        }

        void PlayNote(int i)
        {
            // The previous cue is handed to the fade list instead of being cut off.
            FadeAndStopCurrent();

            m_CurrentCue = AudioManager.GetInstance().GetFXCue(m_CurrentSong[i].NoteCue);
            // NoteVolume 100 is full level; Update lowers it on fading cues.
            m_CurrentCue.SetVariable("NoteVolume", 100);
            m_CurrentCue.Play();

            m_CurrentNoteIndex = i;
        }

        public int GetCurrentNoteID()
        {
            // Maps the playing entry back to its 1-based ID in the full note list.
            return m_Notes.IndexOf(m_CurrentSong[m_CurrentNoteIndex])+1;
        }

        void CreateCurrentSong()
        {
            m_CurrentSong.Clear();

            for (int i = 0; i < m_Notes.Count; i++)
            {
                // Keeps the full list's order; holding notes 1 and 3 gives a song of [note 1, note
                // 3].
                if (m_SaveData.HasNote(i + 1))
                {
                    m_CurrentSong.Add(m_Notes[i]);
                }
            }
        }

        void FadeAndStop(Cue cue)
        {
            // A null cue is ignored, so the first PlayNote has nothing to fade.
            if (cue != null)
                m_Fades.Add(new FadeSlot(cue, 0.1f));
        }

        void FadeAndStopCurrent()
        {
            FadeAndStop(m_CurrentCue);
            // Cleared so a later call cannot queue the same cue twice.
            m_CurrentCue = null;
        }
        
        public void StopSong()
        {
            if (m_State == PlayerState.InSong)
            {
                // InTimeOut blocks StartSong until the timer finishes.
                m_State = PlayerState.InTimeOut;

                FadeAndStopCurrent();
            }
        }

        /// <summary>
        /// With durations 1.0 and 0.5, time 0.8 gives 0, exactly 1.0 gives 0, 1.2 gives 1, and 2.0
        /// gives 2, the count, meaning past the end.
        /// </summary>
        public int NoteFromTime(float Time)
        {
            float accTime = 0.0f;

            for (int i = 0; i < m_CurrentSong.Count; i++)
            {
                accTime += m_CurrentSong[i].Duration;
                if (Time <= accTime)
                    return i;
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

        public float SongProgress()
        {
            return m_SongTimer.Progress();
        }

        /// <summary>
        /// Replaces the timer with a one-second timer already advanced by its full length.
        /// </summary>
        public void SetNotSinging()
        {
            m_State = PlayerState.NotSinging;
            m_SongVolume = 0.0f;

            m_SongTimer = new Timer(1.0f);
            m_SongTimer.Update(1.0f);
        }

        public void Update(float fDeltaTime, Vector2 Pos, Vector4 Amp)
        {
            // History is recorded every frame whatever the state.
            AddPlayerHistory(Pos, Amp);

            m_SongTimer.Update(fDeltaTime);

            float FinalVol = 0.0f;
            int New;
            switch (m_State)
            {
                case PlayerState.InSong:
                    FinalVol = 1.0f;

                    New = NoteFromTime(m_SongTimer.TimeElapsed());
                    // The song ends on passing the last held note or when the timer finishes,
                    // whichever comes first.
                    if (New == m_CurrentSong.Count || m_SongTimer.IsFinished())
                    {
                        FinalVol = 0.0f;
                        m_State = PlayerState.InTimeOut;
                    }
                    else
                    {
                        // A cue starts only when the note index changes, not every frame.
                        if (m_CurrentNoteIndex != New)
                        {
                            PlayNote(New);
                        }
                    }

                    break;

                case PlayerState.InTimeOut:
                    if(m_SongTimer.IsFinished())
                        m_State = PlayerState.NotSinging;
                    
                    break;
            }

            float diff = FinalVol - m_SongVolume;
            // Moves a share of 5 * dt of the remaining gap each frame; at dt = 0.02 that is 10%,
            // so from 0 toward 1 the volume reads 0.1, then 0.19.
            m_SongVolume += diff * 5.0f * fDeltaTime;

            int c = m_Fades.Count;

            // On removal both c and i step back, so the entry shifted into slot i is still
            // visited.
            for (int i = 0; i < c; i++)
            {
                if (m_Fades[i].Time.IsFinished())
                {
                    m_Fades[i].FadeCue.Stop(AudioStopOptions.Immediate);
                    m_Fades.RemoveAt(i);
                    c--;
                    i--;
                }
                else
                {
                    m_Fades[i].Time.Update(fDeltaTime);
                    // Volume falls linearly from 100 to 0 over the fade; the cue stops on the
                    // first frame after its timer finishes.
                    m_Fades[i].FadeCue.SetVariable("NoteVolume", 100.0f * (1.0f - m_Fades[i].Time.Progress()));
                }
            }
        }

        SaveData m_SaveData;

        List<SongNote> m_Notes;

        List<SongNote> m_CurrentSong;

        float m_TotalDuration;

        List<FadeSlot> m_Fades;

        Vector2 m_Position;
    }
}
