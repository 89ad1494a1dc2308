/*
 * Drives the game's main menu, pause menu, Options screen, dialogs and trial unlock on the real
 * state stack without running the game loop. Start builds GameMain and its device by hand and
 * initialises the singleton managers; Stop empties the stack and resets the statics and
 * singletons, so every test calls it in a finally block. Press writes a fake gamepad state into
 * input index 3 and makes it the master pad. Run presses once and then updates the stack until
 * some state queues a request, which it removes and returns. Private fields are read and written
 * through RoomGame.Get and RoomGame.Set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using LorvoTec;
using LorvoTec.Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using blindgirl.Game;
using blindgirl.GameStates;
using Xunit;

namespace blindgirl.Tests
{
    // Menus, Options and dialogs: the game's own states on the real stack, hosted by GameMain itself (the states
    // read GameMain.Inst), with the master pad's buttons set the way the keyboard sets slot 4's.
    public class MenuTests
    {
        /// <summary>
        /// Stack event provider that only records each triggered name in order, so a test can
        /// compare the whole sequence fired.
        /// </summary>
        class Events : CustomEventProvider
        {
            public List<string> Fired = new List<string>();
            public override void Trigger(string EventName) { Fired.Add(EventName); }
        }

        // a disposed Game shuts MonoGame's sound down for the whole process and leaves it marked as started:
        // mark it not started, so the next sound starts it again
        static void SoundRestarts()
        {
            // The value goes through Enum.ToObject so it has the field's own enum type, which
            // SetValue requires.
            FieldInfo sound = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            sound.SetValue(null, Enum.ToObject(sound.FieldType, 0));
        }

        // GameMain with its graphics device and what its Initialize sets up for the HUD and sound; events are recorded
        static GameMain Start(Events events)
        {
            SoundRestarts();
            GameMain game = new GameMain();
            // The game is never Run, so the device is created by hand from the manager GameMain
            // registered as a service.
            GraphicsDeviceManager gfx = (GraphicsDeviceManager)game.Services.GetService(typeof(IGraphicsDeviceManager));
            ((IGraphicsDeviceManager)gfx).CreateDevice();
            // The recording provider goes to the stack here, so events triggered through it end up
            // in Fired.
            GameStateStack.GetInstance().Initialise(gfx, game.Content, new GameTypeProvider(), events);
            TextureManager.GetInstance().Initialise(game.Content);
            FontManager.GetInstance().Initialise(game.Content);
            PropertyDocCache.GetInstance().Initalise(game.Content);
            HudPage.m_Content = game.Content;
            // Profiles are singletons that outlive a test, so Init runs only when no profile 0
            // exists yet.
            if (PlayerProfileManager.GetInstance().Profile(0) == null)
                PlayerProfileManager.GetInstance().Init(null);
            AudioManager.GetInstance().Initialise("Content\\Audio\\", "AudioProject.xgs");
            AudioManager.GetInstance().LoadBanks();
            GameProfile.GetInstance();
            InputManager.GetInstance().Update();    // no error pending from before
            // This also claims index 3 as master with nothing held, so the first Run starts from a
            // clean pad.
            Press(0);
            return game;
        }

        // empty the stack (without the states' Shutdown: Options would save through the worker threads) and undo
        // what GameMain's constructor set
        static void Stop(GameMain game)
        {
            ((IList)RoomGame.Get(GameStateStack.GetInstance(), "m_States")).Clear();
            ((IList)RoomGame.Get(GameStateStack.GetInstance(), "m_PendingStates")).Clear();
            InputManager.GetInstance().Reset();
            // Press claims index 3 again, so m_MasterInput is set to -1 after it, leaving no
            // master for the next Start.
            Press(0);
            RoomGame.Set(InputManager.GetInstance(), "m_MasterInput", -1);
            GameMain.RenderColourBlind = false;
            GameMain.Inst = null;
            StorageManager.HasProfileStorage = false;
            StorageManager.HasGlobalStorage = true;
            PlayerProfile.DefaultMustHaveProfile = false;
            game.Dispose();
            // Dispose has just shut sound down, so it is marked not started again here for the
            // next test.
            SoundRestarts();
        }

        // the keyboard's slot (4) is the master pad, holding just these buttons this frame and nothing the last
        static void Press(Buttons buttons)
        {
            // Index 3 is the zero-based position of slot 4, the keyboard's.
            RoomGame.Set(InputManager.GetInstance(), "m_MasterInput", 3);
            InputPlayer[] pads = (InputPlayer[])RoomGame.Get(InputManager.GetInstance(), "m_Inputs");
            // A GamePadState keeps its D-pad apart from its buttons, so each direction bit also
            // sets its own ButtonState. For example, DPadDown gives Released, Pressed, Released,
            // Released.
            ButtonState[] dpad = new ButtonState[4];
            Buttons[] dirs = { Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };
            for (int i = 0; i < 4; i++)
                dpad[i] = (buttons & dirs[i]) != 0 ? ButtonState.Pressed : ButtonState.Released;
            // An empty previous state means every button held now reads as newly pressed.
            pads[3].PrevState = new GamePadState();
            pads[3].CurState = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(), new GamePadButtons(buttons),
                new GamePadDPad(dpad[0], dpad[1], dpad[2], dpad[3]));
        }

        // press, then run the stack's frames until a state asks it for a change (at most a second); take the requests
        static List<GameStateStackRequest> Run(Buttons buttons)
        {
            Press(buttons);
            IList pending = (IList)RoomGame.Get(GameStateStack.GetInstance(), "m_PendingStates");
            // Twenty updates of 0.05 seconds give the one second. The loop stops early once any
            // request is pending.
            for (int i = 0; i < 20 && pending.Count == 0; i++)
            {
                GameStateStack.GetInstance().Update(0.05f);
                // The release after the first update makes the press last one frame, so a menu
                // sees a single step or choice.
                Press(0);
            }
            List<GameStateStackRequest> taken = new List<GameStateStackRequest>();
            // The requests are copied out and the stack's list cleared, so the stack never applies
            // them. A requested state is pushed only if the test pushes it.
            foreach (GameStateStackRequest r in pending)
                taken.Add(r);
            pending.Clear();
            return taken;
        }

        static void Push(GameState state)
        {
            GameStateStack.GetInstance().AddCommand(new GameStateStackRequest { State = state, Action = GameStateAction.Push });
            // The zero-length update applies the queued push without moving any state's time
            // forward.
            GameStateStack.GetInstance().Update(0.0f);
        }

        static List<string> MenuTexts(GameStateMenu menu)
        {
            // The texts come from the page's "Menu" item, through its inner menu's item list and
            // each item's Text property.
            HudMenu item = (HudMenu)((HudPage)RoomGame.Get(menu, "m_Page")).FindItemByName("Menu");
            List<string> texts = new List<string>();
            foreach (object menuItem in (IList)RoomGame.Get(RoomGame.Get(item, "m_Menu"), "m_Items"))
                texts.Add((string)menuItem.GetType().GetProperty("Text").GetValue(menuItem));
            return texts;
        }

        [Fact]
        public void MenuFilesGiveTheMenusTheirItemsAndActions()
        {
            Events events = new Events();
            GameMain game = Start(events);
            try
            {
                GameStateMenu main = new GameStateMenu(true);
                Push(main);
                Assert.Equal(new[] { "Resume", "New game", "Options", "How to play", "Unlock full game", "Quit" }, MenuTexts(main));

                // Two downs from Resume reach Options, the third item. A then asks for Options to
                // be pushed.
                Run(Buttons.DPadDown);
                Run(Buttons.DPadDown);
                List<GameStateStackRequest> options = Run(Buttons.A);
                Assert.Equal(GameStateAction.Push, Assert.Single(options).Action);
                Assert.IsType<GameStateOptions>(options[0].State);

                // Five more downs leave the cursor on Quit, the last item. Quit asks to clear the
                // stack for the end titles.
                for (int i = 0; i < 5; i++)
                    Run(Buttons.DPadDown);
                List<GameStateStackRequest> quit = Run(Buttons.A);
                Assert.Equal(GameStateAction.PushRemoveAll, Assert.Single(quit).Action);
                Assert.IsType<GameStateEndTitles>(quit[0].State);

                // B and Start each ask to pop the main menu.
                Assert.Equal(GameStateAction.Pop, Assert.Single(Run(Buttons.B)).Action);
                Assert.Equal(GameStateAction.Pop, Assert.Single(Run(Buttons.Start)).Action);

                // The pause menu has no New game or Quit. Three downs from Resume reach Leave
                // level, which pops and triggers TriggerRoomExit.
                GameStateMenu pause = new GameStateMenu(false);
                Push(pause);
                Assert.Equal(new[] { "Resume", "Options", "How to play", "Leave level", "Unlock full game" }, MenuTexts(pause));
                for (int i = 0; i < 3; i++)
                    Run(Buttons.DPadDown);
                Assert.Equal(GameStateAction.Pop, Assert.Single(Run(Buttons.A)).Action);
                Assert.Equal(new[] { "TriggerRoomExit" }, events.Fired);

                // an item whose Actions are empty only denies
                PropertyDoc soonDoc = new PropertyDoc();
                // Inline menu with one item and an empty Actions list. Pressing A on it must
                // neither queue a request nor fire an event.
                soonDoc.DoLoad(new XmlTextReader(new StringReader("<Menu>\n<MenuItem>\n<Text>Soon</Text>\n<Actions />\n</MenuItem>\n</Menu>\n")));
                MenuModule soon = new MenuModule();
                soon.Load(soonDoc.GetRoot());
                Press(Buttons.A);
                soon.Update(0.05f);
                Assert.Empty((IList)RoomGame.Get(GameStateStack.GetInstance(), "m_PendingStates"));
                Assert.Equal(new[] { "TriggerRoomExit" }, events.Fired);
            }
            finally
            {
                Stop(game);
            }
        }

        [Fact]
        public void OptionsChangesReachTheProfileAndTheSave()
        {
            GameMain game = Start(new Events());
            string file = Path.Combine(Path.GetTempPath(), "blindgirl-tests-options-" + Path.GetRandomFileName());
            try
            {
                // GameProfile is static, so it is reset first so that each setting starts from its
                // default.
                GameProfile.ResetDefaults();
                GameStateOptions options = new GameStateOptions();
                Push(options);
                // Pushing Options already turns colour-blind rendering on before any input.
                Assert.True(GameMain.RenderColourBlind);

                // Each Press clears the previous state, so every entry is a fresh press with no
                // release between. One Right on the first row, one Left on the second, three
                // Rights on the third and one Left on the fourth give the values asserted below.
                foreach (Buttons b in new[] { Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadDown,
                    Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadRight, Buttons.DPadDown, Buttons.DPadLeft })
                {
                    Press(b);
                    GameStateStack.GetInstance().Update(0.05f);
                }
                Assert.Equal(0.6f, GameProfile.SfxVol(), 3);
                Assert.Equal(0.4f, GameProfile.MusicVol(), 3);
                Assert.Equal(3, GameProfile.ColourBlind());
                Assert.False(GameProfile.Vibration());
                HudPage page = (HudPage)RoomGame.Get(options, "m_Page");
                // Colour-blind setting 3 shows as "tritanopia" in the third option's value text.
                Assert.Equal("tritanopia", new HudGroupUtil(page, "option3", "value").GetFormat().c_str().ToString());

                // The settings are written to a temp file, reset, and read back through a separate
                // SaveData. This shows they travel in the save and that reading restores
                // GameProfile.
                using (FileStream s = File.Create(file))
                    GameMain.Inst.SaveData.WriteData(s);
                GameProfile.ResetDefaults();
                using (FileStream s = File.OpenRead(file))
                    new SaveData().ReadData(s);
                Assert.Equal(0.6f, GameProfile.SfxVol(), 3);
                Assert.Equal(0.4f, GameProfile.MusicVol(), 3);
                Assert.Equal(3, GameProfile.ColourBlind());
                Assert.False(GameProfile.Vibration());
            }
            finally
            {
                // Reset again so later tests in the process don't inherit the changed settings.
                GameProfile.ResetDefaults();
                File.Delete(file);
                Stop(game);
            }
        }

        [Fact]
        public void DialogsAnswerWithTheirEvents()
        {
            Events events = new Events();
            GameMain game = Start(events);
            try
            {
                // New game?: X yes, B no
                new GameEventProvider().Trigger("NewGame");
                // A fresh provider's NewGame trigger queues a dialog request, so Run with no
                // buttons collects it.
                GameStateDialog newGame = (GameStateDialog)Assert.Single(Run(0)).State;
                Push(newGame);
                HudPage page = (HudPage)RoomGame.Get(newGame, "m_HudPage");
                Assert.Equal("NewGame?", ((HudText)page.FindItemByName("Title")).Text);
                Assert.True(new HudGroupUtil(page, "YesNo", "").Enabled);
                Assert.False(new HudGroupUtil(page, "Storage", "").Enabled);
                // X answers yes by firing NewGameCommit and queues no request. B then pops the
                // dialog.
                Assert.Empty(Run(Buttons.X));
                Assert.Equal(new[] { "NewGameCommit" }, events.Fired);
                Assert.Equal(GameStateAction.Pop, Assert.Single(Run(Buttons.B)).Action);

                // cannot purchase: A ok
                new GameEventProvider().Trigger("CantShowMarket");
                // The market dialog has only an OK: A pops it.
                Push(Assert.Single(Run(0)).State);
                Assert.Equal(GameStateAction.Pop, Assert.Single(Run(Buttons.A)).Action);

                // storage lost, on top of whatever state is up: X continue without saving
                StorageManager.GetInstance().TriggerError = true;
                // A storage error makes the stack's own update put its dialog straight on top. It
                // is read from the stack, not from the pending list.
                GameStateStack.GetInstance().Update(0.05f);
                GameStateDialog storage = (GameStateDialog)RoomGame.Top();
                Assert.Equal("no storage device!", ((HudText)((HudPage)RoomGame.Get(storage, "m_HudPage")).FindItemByName("Title")).Text);
                Assert.Equal(storage, Assert.Single(Run(Buttons.X)).State);

                // controller lost: shown until the master pad is back
                RoomGame.Set(InputManager.GetInstance(), "m_State", InputManagerState.SetupError);
                // The trigger is set for one update and then cleared, so only one controller
                // dialog is raised.
                RoomGame.Set(InputManager.GetInstance(), "m_TriggerError", true);
                GameStateStack.GetInstance().Update(0.05f);
                RoomGame.Set(InputManager.GetInstance(), "m_TriggerError", false);
                GameStateDialog input = (GameStateDialog)RoomGame.Top();
                page = (HudPage)RoomGame.Get(input, "m_HudPage");
                Assert.Equal("controller disconnected!", ((HudText)page.FindItemByName("Title")).Text);
                Assert.True(new HudGroupUtil(page, "Input", "").Enabled);
                // With the input state back to Setup, the dialog queues a request naming itself on
                // the next frames.
                RoomGame.Set(InputManager.GetInstance(), "m_State", InputManagerState.Setup);
                Assert.Equal(input, Assert.Single(Run(0)).State);
            }
            finally
            {
                Stop(game);
            }
        }

        [Fact]
        public void UnlockLeavesTheGameInTrialAndOnlyTheBillingStandInsTrialOffRemovesTheDemoItems()
        {
            Events events = new Events();
            GameMain game = Start(events);
            try
            {
                GameStateMenu main = new GameStateMenu(true);
                Push(main);
                // Four downs reach Unlock full game. A queues nothing, the game stays a demo and
                // the item stays listed.
                for (int i = 0; i < 4; i++)
                    Run(Buttons.DPadDown);
                Assert.Empty(Run(Buttons.A));
                Assert.True(GameProgress.GetInstance().IsDemo());
                Assert.Contains("Unlock full game", MenuTexts(main));

                // With trial simulation off, one update fires TrialModeChange and the main menu
                // rebuilds without the unlock item.
                Guide.SimulateTrialMode = false;
                GameStateStack.GetInstance().Update(0.05f);
                Assert.Equal(new[] { "TrialModeChange" }, events.Fired);
                Assert.Equal(new[] { "Resume", "New game", "Options", "How to play", "Quit" }, MenuTexts(main));
            }
            finally
            {
                // Trial simulation is restored and GameProgress told through SetUpdateTrial, since
                // both are process-wide.
                Guide.SimulateTrialMode = true;
                GameProgress.GetInstance().SetUpdateTrial();
                Stop(game);
            }
        }
    }
}
