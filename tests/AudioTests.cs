/*
 * Drives the AudioManager singleton against the game's built audio banks. Initialise names the
 * engine file and comes before LoadBanks; volumes, pitch and global variables are then set. Music
 * starts and effects play, then each listed cue must be found. A note is played and cue variables
 * are set, and after one update the note must still be playing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using LorvoTec;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace blindgirl.Tests
{
    public class AudioTests
    {
        [Fact]
        public void PlaceholderBanksPlayThroughTheAudioManager()
        {
            AudioManager audio = AudioManager.GetInstance();
            audio.Initialise("Content\\Audio\\", "AudioProject.xgs");    // the game's built banks, as GameMain opens them
            audio.LoadBanks();
            audio.SetMusicVolume(0.5f);
            audio.SetDefaultVolume(1.0f);
            audio.SetMusicPitch(0);
            audio.SetVariable("StepVolume", 75);
            audio.SetVariable("WheelVolume", 75);

            audio.StartMusic("bgstart");
            audio.PlayFX("breakstart");
            foreach (string name in new[] { "MenuSel", "MenuActivate", "Negative", "TickYes", "TickNo", "door", "PlayerSwitch",
                "cough", "Step", "WStep", "wheel", "wheel_water", "scream_girl", "SuicideTimer", "Break", "beast_charge",
                "beast_wake", "beast_scream", "trapped_loop01", "trapped_loop04", "song_C2", "song2_CS3", "sound_B5" })
                Assert.NotNull(audio.GetFXCue(name));
            Cue note = audio.GetFXCue("song_A4");
            note.SetVariable("NoteVolume", 100);
            note.Play();
            audio.PlayFXCue("SuicideTimer").SetVariable("Pitch", 20);
            audio.GetFXCue("trapped_loop02").SetVariable("Dist", 4000);
            // One update of 0.016 s runs after the plays and variable changes, before IsPlaying is
            // checked.
            audio.Update(0.016f);

            Assert.True(note.IsPlaying);
            audio.StopMusic();
        }
    }
}
