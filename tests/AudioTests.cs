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
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        [Fact]
        public void PlaceholderBanksPlayThroughTheAudioManager()
        {
            // No sound card here: unless ALSOFT_CONF is set, let OpenAL Soft write to a WAV file
            // (before MonoGame opens the device; Environment.SetEnvironmentVariable does not reach native code).
            if (Environment.GetEnvironmentVariable("ALSOFT_CONF") == null && !OperatingSystem.IsWindows())
            {
                string conf = Path.Combine(Path.GetTempPath(), "blindgirl-tests-alsoft.conf");
                File.WriteAllText(conf, "[general]\ndrivers = wave\n[wave]\nfile = " + Path.Combine(Path.GetTempPath(), "blindgirl-tests.wav") + "\n");
                setenv("ALSOFT_CONF", conf, 1);
            }

            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "blindgirl.sln")))
                dir = Path.GetDirectoryName(dir);
            ContentTool.XactWriter.Build(Path.Combine(dir, "001_blindgirl2", "Content", "Audio", "AudioProject.xact"),
                Path.Combine(AppContext.BaseDirectory, "AudioTest", "Audio"));

            AudioManager audio = AudioManager.GetInstance();
            audio.Initialise("AudioTest\\Audio\\", "AudioProject.xgs");    // relative to the program, as GameMain passes it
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
            audio.Update(0.016f);

            Assert.True(note.IsPlaying);
            audio.StopMusic();
        }
    }
}
