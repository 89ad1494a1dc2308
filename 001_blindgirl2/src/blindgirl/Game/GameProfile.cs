/*
 * Keeps the player's options (music and sound volume, colour-blind mode, vibration, competence
 * level) in one shared GameProfileData and pushes changes to the audio and input managers. All
 * data lives in static fields created by the constructor, so GetInstance or the constructor must
 * run before any static accessor is used. Load resets the data, reads the node, then commits every
 * value to the managers.
 */
using LorvoTec;
using LorvoTec.Reuse;

namespace blindgirl
{
    namespace Game
    {
        class GameProfile
        {
            private static GameProfileData m_Data;
            /// <summary>
            /// Display names indexed by the colour-blind setting; the range 0 to 3 matches the
            /// clamp in ChangeColourBlind.
            /// </summary>
            public static string[] CBNames = new string[4];
            private static GameProfile Inst = null;

            public static GameProfile GetInstance()
            {
                if (Inst == null)
                {
                    Inst = new GameProfile();
                }

                return Inst;
            }

            /// <summary>
            /// Writes static state: each construction replaces the shared data and rewrites
            /// CBNames, discarding any values loaded before it.
            /// </summary>
            public GameProfile()
            {
                m_Data = new GameProfileData();
                CBNames[0] = "off";
                CBNames[1] = "protanopia";
                CBNames[2] = "deuteranopia";
                CBNames[3] = "tritanopia";
            }

            public static void ResetDefaults()
            {
                m_Data.Reset();
                CommitAllValues();
            }

            public static float MusicVol()
            {
                return m_Data.MusicVolume;
            }

            public static float SfxVol()
            {
                return m_Data.SfxVolume;
            }

            public static int CompetenceLevel()
            {
                return m_Data.CompetenceLevel;
            }

            /// <summary>
            /// Steps the mode and clamps it to 0..3; from 2, a change of +5 gives 7 and ends at 3.
            /// Nothing is sent to other systems here.
            /// </summary>
            public static void ChangeColourBlind(int c)
            {
                m_Data.ColorBlind += c;
                m_Data.ColorBlind = m_Data.ColorBlind < 0 ? 0 : m_Data.ColorBlind;
                m_Data.ColorBlind = m_Data.ColorBlind > 3 ? 3 : m_Data.ColorBlind;
            }

            public static int ColourBlind()
            {
                return m_Data.ColorBlind;
            }

            public static void SetVibration(bool flag)
            {
                m_Data.Vibration = flag;
                LorvoTec.InputManager.GetInstance().SetVibration(flag);
            }

            public static bool Vibration()
            {
                return m_Data.Vibration;
            }

            /// <summary>
            /// Adds the change and clamps to 0..1, so 0.9 + 0.2 = 1.1 becomes 1.0, then sends the
            /// result to the audio manager.
            /// </summary>
            public static void ChangeMusicVol(float Change)
            {
                m_Data.MusicVolume += Change;
                if (m_Data.MusicVolume > 1.0f)
                {
                    m_Data.MusicVolume = 1.0f;
                }
                if (m_Data.MusicVolume < 0.0f)
                {
                    m_Data.MusicVolume = 0.0f;
                }
                LorvoTec.AudioManager.GetInstance().SetMusicVolume(m_Data.MusicVolume);
            }

            public static void ChangeSfxVol(float Change)
            {
                m_Data.SfxVolume += Change;
                if (m_Data.SfxVolume > 1.0f)
                {
                    m_Data.SfxVolume = 1.0f;
                }
                if (m_Data.SfxVolume < 0.0f)
                {
                    m_Data.SfxVolume = 0.0f;
                }

                LorvoTec.AudioManager.GetInstance().SetDefaultVolume(m_Data.SfxVolume);
            }

            /// <summary>
            /// A change of zero re-clamps the stored volumes and pushes them to the audio manager
            /// without moving them.
            /// </summary>
            private static void CommitAllValues()
            {
                ChangeMusicVol(0.0f);
                ChangeSfxVol(0.0f);
                LorvoTec.InputManager.GetInstance().SetVibration(m_Data.Vibration);
            }

            public void Save(PropertyNode node)
            {
                m_Data.Save(node);
            }

            /// <summary>
            /// Reset runs first, so the node is read over default values.
            /// </summary>
            public void Load(PropertyNode node)
            {
                m_Data.Reset();
                m_Data.Load(node);
                CommitAllValues();
            }

            private static bool m_SecondBest = false;
            private static bool m_BlueOyster = false;
        }
    }
}
