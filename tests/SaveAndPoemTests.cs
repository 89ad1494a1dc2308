/*
 * Checks two things. First, a save written through a SaveConsumer under a temporary storage root
 * comes back on a later load with its notes, play time and profile options. Second, the intro
 * poem's delivery shows its lines two at a time and can be faded out early. The save test changes
 * static storage settings and singleton state, and restores them in its finally block. The poem
 * tests build a TestGame.Host only so that content can load, then drive a PoemDelivery frame by
 * frame with fixed 0.05 s steps.
 */
using System.Collections.Generic;
using System.IO;
using blindgirl.Game;
using LorvoTec;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace blindgirl.Tests
{
    // "Press Start" continues the saved game: savedata2.xml through the engine's profile storage, and the intro poem.
    public class SaveAndPoemTests
    {
        /// <summary>
        /// Zero-based profile index, so 3 is the fourth slot.
        /// </summary>
        const int KeyboardSlot = 3;

        [Fact]
        public void SaveWrittenThroughTheConsumerIsReadBackOnTheNextStart()
        {
            // The static root and storage flags are kept here so that the finally block can put
            // them back for other tests.
            string oldRoot = StorageDevice.RootPath;
            bool oldProfile = StorageManager.HasProfileStorage, oldGlobal = StorageManager.HasGlobalStorage;
            // A random folder per run, so a save left by an earlier run cannot make the first load
            // below succeed.
            StorageDevice.RootPath = Path.Combine(Path.GetTempPath(), "blindgirl-savetests-" + Path.GetRandomFileName());
            try
            {
                // as GameMain sets up before a save is read (GameProfile.Load commits volumes and vibration)
                GameProgress.SetTitle("blindgirl", "bg");
                StorageManager.HasProfileStorage = true;
                StorageManager.HasGlobalStorage = false;
                PlayerProfileManager.GetInstance().Init(null);
                InputManager.GetInstance();
                AudioManager.GetInstance().Initialise("Content\\Audio\\", "AudioProject.xgs");
                AudioManager.GetInstance().LoadBanks();
                GameProfile.GetInstance();
                // Options start from defaults, so the values read back later are known: music at
                // 0.3 after -0.2 and sfx at 0.8 after +0.3 mean both defaults are expected to be
                // 0.5.
                GameProfile.ResetDefaults();

                // Start on the keyboard claims slot 4; InputActivated makes it the storage unit
                PlayerProfileManager.GetInstance().Profile(KeyboardSlot).SetActive(true);
                PlayerProfileManager.GetInstance().Update();
                StorageManager storage = new StorageManager();
                storage.Init();
                storage.SetDefaultUnit(KeyboardSlot);
                storage.Update();
                // Profile loads and saves below need the manager to have reached OK after one
                // Update.
                Assert.Equal(StorageState.OK, storage.State);

                // a first start finds no save: the new game stands
                SaveConsumer first = new SaveConsumer();
                first.m_Data = new SaveData();
                storage.ProfileLoadStorage(KeyboardSlot, "savedata2.xml", first);
                // With no file yet, the consumer stays unloaded and its fresh SaveData keeps no
                // notes.
                Assert.False(first.m_Loaded);
                Assert.Equal(0, first.m_Data.NoteCount());

                // progress and options saved as ThreadCommandSaveData does
                first.m_Data.AddNote(1, 0);
                first.m_Data.AddNote(2, 3);
                first.m_Data.AddNote(5, 1);
                first.m_Data.AddPlayTime(754.25f);
                GameProfile.ChangeMusicVol(-0.2f);
                GameProfile.ChangeSfxVol(0.3f);
                GameProfile.ChangeColourBlind(2);
                GameProfile.SetVibration(false);
                storage.ProfileSaveStorage(KeyboardSlot, "savedata2.xml", first);
                Assert.True(File.Exists(Path.Combine(StorageDevice.RootPath, "blindgirl", "savedata2.xml")));

                // the next start: defaults again, then the load
                GameProfile.ResetDefaults();
                SaveConsumer next = new SaveConsumer();
                next.m_Data = new SaveData();
                storage.ProfileLoadStorage(KeyboardSlot, "savedata2.xml", next);

                Assert.True(next.m_Loaded);
                Assert.Equal(3, next.m_Data.NoteCount());
                Assert.Equal(0, next.m_Data.NoteRestartCount(1));
                Assert.Equal(3, next.m_Data.NoteRestartCount(2));
                Assert.Equal(1, next.m_Data.NoteRestartCount(5));
                Assert.False(next.m_Data.HasNote(3));
                // Notes {1, 2, 5} are expected to give 3, the first gap, not 6.
                Assert.Equal(3, next.m_Data.NextNote());
                // 754.25 is exactly representable as a float, so exact equality holds after the
                // round trip.
                Assert.Equal(754.25f, next.m_Data.PlayTime);
                // Compared to four decimal places because the volumes are sums of floats.
                Assert.Equal(0.3f, GameProfile.MusicVol(), 4);
                Assert.Equal(0.8f, GameProfile.SfxVol(), 4);
                Assert.Equal(3, GameProfile.ColourBlind());
                Assert.False(GameProfile.Vibration());
            }
            finally
            {
                GameProfile.ResetDefaults();
                // Deactivating the slot keeps later tests from finding the keyboard profile
                // active.
                PlayerProfileManager.GetInstance().Profile(KeyboardSlot).SetActive(false);
                StorageManager.HasProfileStorage = oldProfile;
                StorageManager.HasGlobalStorage = oldGlobal;
                // The temporary folder is deleted while RootPath still points at it, before the
                // old root is restored.
                if (Directory.Exists(StorageDevice.RootPath))
                    Directory.Delete(StorageDevice.RootPath, true);
                StorageDevice.RootPath = oldRoot;
            }
        }

        // the intro poem, set up as the intro cut-scene does
        static PoemDelivery IntroDelivery(TestGame.Host host, out PoemPart part)
        {
            // The property cache needs the host's content manager before the poem can load.
            PropertyDocCache.GetInstance().Initalise(host.Content);
            PoemContent poem = new PoemContent();
            poem.Load();
            part = poem.FindPart("intro1");
            PoemDelivery delivery = new PoemDelivery();
            // Fade 0.5 s and sustain 2.0 s: at 0.05 s a frame, a fade takes 10 updates.
            delivery.SetFade(0.5f);
            delivery.SetPart(part);
            delivery.SetSustain(2.0f);
            return delivery;
        }

        [Fact]
        public void PoemDeliveryShowsThePartTwoLinesAtATimeAndFinishes()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                PoemPart part;
                PoemDelivery delivery = IntroDelivery(host, out part);
                Assert.True(part.List.Count > 2);

                List<string> expected = new List<string>();
                // Expected pages are pairs of lines, each followed by a newline; an odd last line
                // stands alone, so 5 lines give "l0\nl1\n", "l2\nl3\n", "l4\n".
                for (int i = 0; i < part.List.Count; i += 2)
                    expected.Add(part.List[i] + "\n" + (i + 1 < part.List.Count ? part.List[i + 1] + "\n" : ""));

                List<string> shown = new List<string>();
                string last = null;
                int frames = 0;
                // 20000 frames is 1000 s of game time, so a delivery that never finishes fails the
                // test instead of hanging it.
                while (!delivery.IsFinished() && frames < 20000)
                {
                    string text = delivery.Format().c_str().ToString();
                    // A page is recorded once when it first appears, even though it stays for many
                    // frames; empty text between pages is skipped.
                    if (text != last && text != "")
                        shown.Add(text);
                    last = text;
                    delivery.Update(1f / 20f);
                    ++frames;
                }

                Assert.Equal(expected, shown);
                Assert.True(delivery.IsFinished());
                Assert.Equal("", delivery.Format().c_str().ToString());
            }
        }

        [Fact]
        public void SkippingThePoemFadesItOutAndFinishes()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                PoemPart part;
                PoemDelivery delivery = IntroDelivery(host, out part);
                string first = delivery.Format().c_str().ToString();
                // 20 frames of 0.05 s is 1.0 s, past the 0.5 s fade-in, so alpha is expected at
                // full.
                for (int i = 0; i < 20; i++)
                    delivery.Update(1f / 20f);
                Assert.Equal(1.0f, delivery.Alpha);

                // A in the cut-scene: the lines fade out over the fade time and the poem is done
                delivery.ForceOut();
                int frames = 0;
                while (!delivery.IsFinished() && frames < 100)
                {
                    // During the forced fade-out the first page stays in place; only its alpha
                    // drops.
                    Assert.Equal(first, delivery.Format().c_str().ToString());
                    delivery.Update(1f / 20f);
                    ++frames;
                }
                Assert.True(delivery.IsFinished());
                // 0.5 s at 0.05 s is 10 updates; up to 12 are allowed for float accumulation.
                Assert.InRange(frames, 10, 12);
            }
        }
    }
}
