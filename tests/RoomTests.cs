using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using blindgirl.Game;
using blindgirl.GameStates;
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using waveroom;
using Xunit;

namespace blindgirl.Tests
{
    // The game itself (GameMain, booted by its first frame), run a frame at a time as its platform loop does it, for
    // the room tests: the wave field, the samplers' readback and the worker-thread room inits all run as in the game.
    public class RoomGame : IDisposable
    {
        public GameMain Main;

        /// <summary>
        /// MonoGame's internal runner of work queued for the game's own thread; Frame calls it
        /// after each tick as the platform loop does.
        /// </summary>
        static readonly MethodInfo ms_RunQueued = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.Static | BindingFlags.NonPublic);

        public RoomGame()
        {
            // A fresh folder per fixture, so saves start empty and never touch another run's
            // files.
            StorageDevice.RootPath = Path.Combine(Path.GetTempPath(), "blindgirl-roomtests-" + Path.GetRandomFileName());
            Main = new GameMain();
            // The first frame boots the game.
            Main.RunOneFrame();

            // the logo's pre-cache loads on worker 1 (its GPU work queued for this thread), holding the caches' locks
            ThreadCommand preCached = new ThreadCommand();
            // Worker 1 runs its commands in order, so this one finishes only after the pre-cache
            // queued before it.
            ThreadManager.GetInstance().AddCommand(preCached, 1);
            // The queued GPU work must run on this thread meanwhile, or the worker waits on it and
            // this loop never ends.
            while (!preCached.IsFinished())
                ms_RunQueued.Invoke(null, null);
        }

        // one pass of the platform loop: the game's tick, then the GPU work its worker threads queued
        public void Frame()
        {
            Main.RunOneFrame();
            ms_RunQueued.Invoke(null, null);
        }

        public void Dispose()
        {
            // One game serves every room test, so input is reset before the game goes.
            InputManager.GetInstance().Reset();
            Main.Dispose();
            GameMain.Inst = null;
        }

        // the room pushed as the overlay pushes it, clearing the stack (once any overlay has played out)
        internal GameStateRoom Enter(string level, int noteID)
        {
            // An active overlay would push its own state over the room; up to 300 frames are given
            // for it to finish.
            FramesUntil(() => !GameMain.Inst.Overlay.IsActive(), 300);
            // The new GameStateRoom reads these statics, so they are set before it is made.
            GameStateRoom.NextLevel = level;
            GameStateRoom.NoteID = noteID;
            GameStateStackRequest request = new GameStateStackRequest();
            request.State = new GameStateRoom();
            request.Action = GameStateAction.PushRemoveAll;
            GameStateStack.GetInstance().AddCommand(request);
            // The request is carried out on this frame; the room's world is built from then on.
            Frame();
            return (GameStateRoom)request.State;
        }

        public void FramesUntil(Func<bool> done, int max)
        {
            // Stops as soon as done holds; still false after max frames fails the test.
            for (int i = 0; i < max && !done(); i++)
                Frame();
            Assert.True(done());
        }

        internal static GameWorldBG2 WorldOf(GameStateRoom room)
        {
            return (GameWorldBG2)Get(room, "m_World");
        }

        public static System.Collections.IList States()
        {
            return (System.Collections.IList)Get(GameStateStack.GetInstance(), "m_States");
        }

        // the state on top of the stack
        public static GameState Top()
        {
            // Throws if the stack is empty.
            return (GameState)States()[States().Count - 1];
        }

        public static object Get(object o, string name)
        {
            // GetField does not return a base class's private fields, so each type up the chain is
            // asked in turn.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                    return f.GetValue(o);
            }
            // A renamed or removed field fails the test here by name rather than with a null.
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static void Set(object o, string name, object value)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (f != null)
                {
                    f.SetValue(o, value);
                    return;
                }
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        // The pads that play, as Start would claim them (the first is the master); slot 4 is the keyboard's
        public static void Pads(params int[] slots)
        {
            InputManager input = InputManager.GetInstance();
            // Reset first, so only the slots given here are active and in the remap.
            input.Reset();
            Array inputs = (Array)Get(input, "m_Inputs");
            List<int> remap = (List<int>)Get(input, "m_ActiveTeamRemap");
            foreach (int slot in slots)
            {
                InputPlayer p = (InputPlayer)inputs.GetValue(slot);
                p.Active = true;
                inputs.SetValue(p, slot);
                remap.Add(slot);
            }
            // The first slot given becomes the master, and its profile is the active one.
            Set(input, "m_MasterInput", slots[0]);
            Set(input, "m_KeyboardActive", true);
            PlayerProfileManager.GetInstance().Profile(slots[0]).SetActive(true);
        }

        // the keys held down from the next frame on, as the platform's key events leave them for Keyboard.GetState
        public static void Press(params Keys[] keys)
        {
            FieldInfo field = typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic);
            List<Keys> down = (List<Keys>)field.GetValue(null);
            // The list may not exist before any key event; it is made so the keys can be set.
            if (down == null)
                field.SetValue(null, down = new List<Keys>());
            // Replaces the held set: Press() with no keys releases everything.
            down.Clear();
            down.AddRange(keys);
        }
    }

    public class RoomTests : IClassFixture<RoomGame>
    {
        RoomGame m_Game;

        public RoomTests(RoomGame game)
        {
            m_Game = game;
        }

        static Vector2 Tile(GameWorld world, float x, float y)
        {
            return world.Space.TileToWorld(new Vector2(x, y));
        }

        // a room of level01 as GameStateRoom builds it (the doom room added, coloured walls spawned)
        static GameWorldBG2 World(int roomID)
        {
            WaveLevel level = new WaveLevel();
            level.Load(PropertyDocCache.GetInstance().PropertyDoc("Data/Levels/level01").GetRoot());
            level.GenerateProceduralEntityDefs();
            WaveRoom room = level.GetRoomByID(roomID);
            GameWorldBG2 world = new GameWorldBG2();
            // The player is not immune, so the beast's touch counts.
            EntityPlayerBG.Immune = false;
            // The players come in at the room's first exit.
            world.SetInit(level, room, GameMain.Inst.GraphicsDevice, room.Exits[0], 1, 0);
            world.Init();
            return world;
        }

        static List<T> Entities<T>(GameWorld world)
        {
            List<T> found = new List<T>();
            foreach (object e in (System.Collections.IList)RoomGame.Get(RoomGame.Get(world, "m_Entities"), "m_EntityList"))
                if (e is T)
                    found.Add((T)e);
            return found;
        }

        // a frame of the room: GameStateRoom updates the world, then draws it, which steps its entities and waves
        static void Step(GameWorld world, int count)
        {
            for (int i = 0; i < count; i++)
            {
                world.Update(GameMain.TimeStep);
                // Entities and waves step in DrawSim, so a frame without it would leave them
                // still.
                world.DrawSim();
            }
        }

        static void StepUntil(GameWorld world, Func<bool> done, int max)
        {
            for (int i = 0; i < max && !done(); i++)
                Step(world, 1);
            Assert.True(done());
        }

        [Fact]
        public void Level01HoldsTheRoomFeaturesAsTheLoaderReadsThem()
        {
            WaveLevel level = new WaveLevel();
            level.Load(PropertyDocCache.GetInstance().PropertyDoc("Data/Levels/level01").GetRoot());
            level.GenerateProceduralEntityDefs();
            WaveRoom first = level.GetRoomByID(1), second = level.GetRoomByID(2);

            // the girl starts at Begin, the boy at Begin2
            WaveRoomExit start;
            Assert.Same(first, level.GetStartPoint(out start));
            // Tile coordinates X, Y.
            Assert.Equal(new[] { 6, 7 }, new[] { start.X, start.Y });
            Assert.Same(first, level.GetStartPoint(out start, true));
            Assert.Equal(new[] { 6, 8 }, new[] { start.X, start.Y });

            // a double door between the rooms, both ways: whoever goes through one, the other comes through its pair
            Assert.Same(second, level.GetLinkFrom(1, 10, 7).To);
            Assert.True(level.HasRealLinkFrom(1, 10, 7));
            Assert.True(level.HasRealLinkFrom(2, 1, 8));
            WaveRoomExit pair = level.GetPairedExit(second, second.Exits[0]);
            Assert.Equal(new[] { 1, 8 }, new[] { pair.X, pair.Y });

            // the note's exit, the beast and its pit in the second room
            Assert.Contains(second.Exits, e => e.Type == WaveRoomExitType.End && e.X == 4 && e.Y == 11);
            Assert.IsType<WaveEntityBeastDef>(Assert.Single(second.EntityDefs));
            Assert.Equal(9, second.GetTile(3, 6));

            // each coloured wall tile stands a breakable wall of its colour in its place
            List<WaveEntityBreakableWallDef> walls = first.EntityDefs.ConvertAll(d => (WaveEntityBreakableWallDef)d);
            Assert.Equal(new[] { new Vector2(8.5f, 6.5f), new Vector2(8.5f, 8.5f), new Vector2(8.5f, 9.5f) }, walls.ConvertAll(w => w.TilePosition));
            Assert.Equal(new[] { new Vector4(100, 0, 0, 0), new Vector4(0, 25, 0, 0), new Vector4(0, 0, 100, 0) }, walls.ConvertAll(w => w.WaveColour));

            // a def copied from another carries what it holds: a wall its colour and ground, a portal its level and note
            WaveEntityBreakableWallDef wallCopy = new WaveEntityBreakableWallDef();
            wallCopy.CopyData(walls[2]);
            Assert.Equal(new object[] { walls[2].GroundTile, walls[2].WaveColour }, new object[] { wallCopy.GroundTile, wallCopy.WaveColour });
            WaveLevel hub = new WaveLevel();
            hub.Load(PropertyDocCache.GetInstance().PropertyDoc("Data/Levels/hub").GetRoot());
            WaveEntityLevelTriggerDef portal = (WaveEntityLevelTriggerDef)hub.Rooms[0].EntityDefs.Find(d => d is WaveEntityLevelTriggerDef);
            WaveEntityLevelTriggerDef portalCopy = new WaveEntityLevelTriggerDef();
            portalCopy.CopyData(portal);
            Assert.Equal(new object[] { "level01", 1 }, new object[] { portalCopy.LevelName, portalCopy.NoteID });

            // a link is one way unless it says otherwise: then its far end is no door back
            PropertyDoc oneWay = new PropertyDoc();
            oneWay.DoLoad(new System.Xml.XmlTextReader(new StringReader("<Level>\n<Rooms>\n<Room>\n<ID>1</ID>\n<Exits>\n<Exit>\n<Type>link</Type>\n<X>3</X>\n<Y>4</Y>\n</Exit>\n</Exits>\n</Room>\n"
                + "<Room>\n<ID>2</ID>\n<Exits>\n<Exit>\n<X>5</X>\n<Y>6</Y>\n</Exit>\n</Exits>\n</Room>\n</Rooms>\n<RoomLinks>\n<Link>\n<FromID>1</FromID>\n<ToID>2</ToID>\n"
                + "<FromExit>\n<X>3</X>\n<Y>4</Y>\n</FromExit>\n<ToExit>\n<X>5</X>\n<Y>6</Y>\n</ToExit>\n</Link>\n</RoomLinks>\n</Level>\n")));
            // Loading again replaces the links, leaving one, with no type on its far exit.
            level.Load(oneWay.GetRoot());     // over level01's: only its own link stays
            Assert.Single(level.RoomLinks);
            Assert.True(level.HasRealLinkFrom(1, 3, 4));
            Assert.False(level.HasRealLinkFrom(2, 5, 6));
        }

        [Fact]
        public void SongsHoldTheirNotesAndTheSavedNotesGiveTheCompletionStage()
        {
            SaveData save = GameMain.Inst.SaveData;
            save.NewGame();
            try
            {
                SongContext girl = new SongContext(0, save), boy = new SongContext(1, save);
                girl.Load();
                boy.Load();

                // the girl sings the whole song; the boy only the notes found, so nothing before the first
                Assert.Equal(22, girl.GetCountTag());
                boy.StartSong();
                // With no notes found the boy has nothing to sing, so starting the song does
                // nothing.
                Assert.False(boy.IsSinging());

                save.AddNote(5, 1);
                save.AddNote(3, 0);
                boy.StartSong();
                // Notes are sung in number order, 3 before 5, though 5 was added first.
                Assert.True(boy.IsSinging());
                Assert.Equal(2, boy.GetCountTag());
                Assert.StartsWith("song2_", boy.GetSongNote(5).NoteCue);
                float first = boy.GetSongNote(3).Duration, second = boy.GetSongNote(5).Duration;
                // Halfway through the second note's length is index 1; past both lengths is index
                // 2, the count, which ends the song.
                Assert.Equal(1, boy.NoteFromTime(first + second / 2));          // note 3, then note 5
                Assert.Equal(2, boy.NoteFromTime(first + second + 0.01f));      // and then it is over
                boy.Update(first + second + 0.01f, Vector2.Zero, Vector4.Zero);
                Assert.False(boy.IsSinging());

                // stage: 0 until notes 1-11, 1 until all 22, then 2 if any took a restart, 3 if none did
                Assert.Equal(0, girl.CompleteStatus());
                for (int i = 1; i <= 11; i++)
                    save.AddNote(i, 1);
                Assert.Equal(1, girl.CompleteStatus());
                for (int i = 12; i <= 22; i++)
                    save.AddNote(i, 1);
                Assert.Equal(2, girl.CompleteStatus());
                for (int i = 1; i <= 22; i++)
                    save.AddNote(i, 0);     // each found again without a restart
                Assert.Equal(3, girl.CompleteStatus());
            }
            finally
            {
                save.NewGame();
            }
        }

        [Fact]
        public void BreakableWallBuildsUpUnderItsOwnColourDecaysInSilenceAndBreaks()
        {
            GameWorldBG2 world = World(1);
            try
            {
                // level01's first room: the red, green and blue walls one above another in the wall across it
                List<EntityBreakableWall> walls = Entities<EntityBreakableWall>(world);
                Func<EntityBreakableWall, bool> blocks = wall =>
                {
                    List<LorvoTec.Collision.Collision2D> hits = new List<LorvoTec.Collision.Collision2D>();
                    // A circle of radius 1 centred 2.5 left of the wall hits something only while
                    // the wall stands there.
                    world.CollisionWorld.Collide(new LorvoTec.Collision.Circle2D(wall.Position - new Vector2(2.5f, 0), 1), world, hits);
                    return hits.Count > 0;
                };
                Func<EntityBreakableWall, float> built = wall => (float)RoomGame.Get(wall, "m_Accumulator");

                // footsteps beside the red wall: their red waves pass into its red tile, where its sampler reads
                // them back, until it breaks and no longer blocks the way; the green wall by it hears nothing
                WaveEmitter steps = new WaveEmitter { Enabled = true, Col = new Vector4(1, 0, 0, 1), Position = Tile(world, 7.5f, 6.5f) };
                world.RegisterEmitter(steps);
                Assert.True(blocks(walls[0]));
                // The loop ends as soon as the wall stops blocking, or fails after 300 frames.
                for (int i = 0; i < 300 && blocks(walls[0]); i++)
                {
                    // A varying amplitude keeps sending waves, where a constant one would send
                    // none after the first.
                    steps.Amplitude = 2.0f * (float)Math.Sin(i * 0.5);
                    Step(world, 1);
                }
                Assert.False(blocks(walls[0]));
                Assert.True(blocks(walls[1]));
                Assert.Equal(0, built(walls[1]));

                // the rule, on the blue wall: sound builds it up, silence takes off 0.4 a second, 0.9 breaks it
                WaveSampler sampler = (WaveSampler)((System.Collections.IList)RoomGame.Get(walls[2], "m_Samplers"))[0];
                sampler.SampleResult.X = 1;
                walls[2].Update(0.5f);
                // One second of sound per second: 0.5 s at full volume builds 0.5.
                Assert.Equal(0.5f, built(walls[2]), 3);
                sampler.SampleResult.X = 0;
                walls[2].Update(0.5f);
                // Silence for 0.5 s takes off 0.4 × 0.5 = 0.2, leaving 0.3.
                Assert.Equal(0.3f, built(walls[2]), 3);
                sampler.SampleResult.X = -1;
                walls[2].Update(0.5f);
                // A negative sample counts as sound too: 0.3 + 0.5 = 0.8, still under 0.9.
                Assert.True(blocks(walls[2]));
                walls[2].Update(0.2f);
                // Another 0.2 s brings it to 1.0, past 0.9, and the wall breaks.
                Assert.False(blocks(walls[2]));
            }
            finally
            {
                world.Shutdown();
            }
        }

        [Fact]
        public void BeastSleepsWakesOnSoundChargesAtItFallsInThePitAndCatchesOnTouch()
        {
            // The keyboard's slot is the only pad, so player 0's song can be started.
            RoomGame.Pads(3);
            GameWorldBG2 world = World(2);
            try
            {
                // level01's second room: the beast where it sleeps, the girl a step in from the door, the pit between them
                EntityBeast beast = Entities<EntityBeast>(world)[0];
                EntityPlayer girl = world.GetPlayer(0);
                Func<BeastState> state = () => (BeastState)RoomGame.Get(beast, "m_State");
                girl.Position = Tile(world, 2.5f, 7.5f);

                // 20 silent frames: a sleeping beast stays asleep without sound.
                Step(world, 20);
                Assert.Equal(BeastState.Sleeping, state());

                // her song reaches it: it wakes, listens, then charges straight at her and falls in the pit
                GameMain.Inst.PlayerContext.GetSongContext(0).StartSong();
                StepUntil(world, () => state() != BeastState.Sleeping, 400);
                Assert.Equal(BeastState.Alert, state());
                StepUntil(world, () => state() != BeastState.Alert, 300);
                Assert.Equal(BeastState.Moving, state());
                StepUntil(world, () => state() != BeastState.Moving, 400);
                Assert.Equal(BeastState.InPit, state());
                Assert.True(world.TestPit(beast.Position));

                // touching a player restarts the room
                Assert.False(GameStateRoom.RestartRoom);
                // 1.5 units from the beast is close enough to count as touching.
                girl.Position = beast.Position + new Vector2(1.5f, 0);
                Step(world, 1);
                Assert.True(GameStateRoom.RestartRoom);
                Assert.True(EntityPlayerBG.TriggerExitExternal);

                // a gradient sensor turns to the louder side too: here the sound is on its right
                DirectionalSensorGrad grad = new DirectionalSensorGrad();
                grad.SetPosition(Vector2.Zero);
                ((List<WaveSamplerBuffered>)RoomGame.Get(grad, "m_Samplers")).Find(s => s.SamplePos.X > 0).Buffer[0].X = 1;
                grad.Update(GameMain.TimeStep, world);
                Assert.Equal(new Vector2(1, 0), grad.Direction);
            }
            finally
            {
                // The fixture is shared, so every static changed here is put back even on failure.
                GameStateRoom.RestartRoom = false;
                EntityPlayerBG.TriggerExitExternal = false;
                world.Shutdown();
                GameMain.Inst.PlayerContext.SetNotSinging();
                InputManager.GetInstance().Reset();
                RoomGame.Press();
            }
        }

        [Fact]
        public void PlayingARoomWalksSingsGoesThroughTheDoorAndBackAndGivesUpToTheHub()
        {
            SaveData save = GameMain.Inst.SaveData;
            // A found note gives the controlled player a song to sing.
            save.AddNote(2, 0);
            RoomGame.Pads(3);
            try
            {
                // X held as the room comes in counts down its 3 seconds, as any hold of X does
                RoomGame.Press(Keys.X);
                GameStateRoom room = m_Game.Enter("Data/Levels/level01", 1);
                GameWorldBG2 world = RoomGame.WorldOf(room);
                Assert.Equal(1, world.Room.ID);
                EntityPlayer player = world.Player;
                // Which player the keyboard controls decides which song context is checked.
                int index = world.GetPlayer(0) == player ? 0 : 1;
                m_Game.Frame();
                Assert.True(GameMain.Inst.PlayerContext.GetSongContext(index).ValidSongControl());
                RoomGame.Press();

                // A while standing sings the song so far; walking (the D-pad) stops it with a cough
                m_Game.Frame();
                RoomGame.Press(Keys.A);
                m_Game.Frame();
                Assert.True(GameMain.Inst.PlayerContext.GetSongContext(index).IsSinging());
                Vector2 from = player.Position;
                RoomGame.Press(Keys.Right);
                m_Game.Frame();
                m_Game.Frame();
                Assert.False(GameMain.Inst.PlayerContext.GetSongContext(index).IsSinging());
                Assert.True(player.Position.X > from.X);
                RoomGame.Press();

                // into the door: the room behind it comes in (made on a worker thread), the players at its doors
                player.Position = Tile(world, 10.5f, 7.5f);
                m_Game.FramesUntil(() => RoomGame.WorldOf(room) != world, 300);
                world = RoomGame.WorldOf(room);
                Assert.Equal(2, world.Room.ID);
                Assert.Equal(Tile(world, 1.5f, 7.5f), world.Player.Position);               // at its far side,
                Assert.Equal(Tile(world, 1.5f, 8.5f), world.GetPlayer(1 - index).Position); // the other at its pair's

                // and back through the door, once away from it
                Vector2 door = world.Player.Position;
                // A door sends the player back only after they have left it, so the player moves
                // away for one frame first.
                world.Player.Position = door + new Vector2(8, 0);
                m_Game.Frame();
                world.Player.Position = door;
                m_Game.FramesUntil(() => RoomGame.WorldOf(room) != world, 300);
                world = RoomGame.WorldOf(room);
                Assert.Equal(1, world.Room.ID);

                // holding X for 3 seconds gives up: a scream, then (X again) back to the hub
                GameMain.TimeStep = 0.25f;
                RoomGame.Press(Keys.X);
                for (int i = 0; i < 14; i++)
                    m_Game.Frame();
                Assert.False(GameMain.Inst.PlayerContext.GetSongContext(index).ValidSongControl());
                RoomGame.Press();
                m_Game.Frame();
                RoomGame.Press(Keys.X);
                m_Game.Frame();
                RoomGame.Press();
                Assert.True(GameMain.Inst.Overlay.IsActive());
                // The hub replaces the room as the only state once the overlay has played out.
                m_Game.FramesUntil(() => RoomGame.States().Count == 1 && RoomGame.States()[0] != room, 300);
                Assert.True(GameMain.Inst.PlayerContext.InHub());
            }
            finally
            {
                // The game's step is put back to 1/60 s for the other tests.
                GameMain.TimeStep = 1f / 60f;
                save.NewGame();
                InputManager.GetInstance().Reset();
                RoomGame.Press();
            }
        }

        [Fact]
        public void CollectingTheNoteSavesItWithItsRestartsAndComesBackToTheHub()
        {
            SaveData save = GameMain.Inst.SaveData;
            save.NewGame();
            RoomGame.Pads(3);
            try
            {
                // the room started again where the player came in, as after the beast: the restart is counted
                GameStateRoom.RestartRoom = true;
                GameStateRoom.RestartRoomID = 2;
                GameStateRoom.RestartExit = new WaveRoomExit { X = 1, Y = 7 };
                GameStateRoom.RestartCount = 0;
                GameStateRoom room = m_Game.Enter("Data/Levels/level01", 1);
                GameWorldBG2 world = RoomGame.WorldOf(room);
                Assert.Equal(2, world.Room.ID);
                Assert.Equal(1, GameStateRoom.RestartCount);

                // from the door onto the note, walked at the game's own step, the other player left on the paired door:
                // saved with its restart, the level-complete overlay, back to the hub
                EntityPlayer other = world.GetPlayer(world.GetPlayer(0) == world.Player ? 1 : 0);
                Vector2 door = other.Position;
                RoomGame.Press(Keys.Right, Keys.Down);
                // Walks down and right until below tile row 11.3, then left onto the note's exit
                // at (4, 11).
                m_Game.FramesUntil(() => world.Space.WorldToTile(world.Player.Position).Y > 11.3f, 1000);
                RoomGame.Press(Keys.Left);
                m_Game.FramesUntil(() => save.HasNote(1) || RoomGame.WorldOf(room) != world, 1000);
                Assert.Same(world, RoomGame.WorldOf(room));
                // The other player must not have moved while this one walked.
                Assert.Equal(door, other.Position);
                Assert.True(save.HasNote(1));
                RoomGame.Press();
                Assert.Equal(1, save.NoteRestartCount(1));
                Assert.Equal("level1outro", GameStateRoom.NextHubPoem);
                Assert.Equal(HudOverlayState.LevelComplete, ((HudOverlayStateEntry)RoomGame.Get(GameMain.Inst.Overlay, "m_Current")).StateType);
                m_Game.FramesUntil(() => RoomGame.States().Count == 1 && RoomGame.States()[0] != room, 300);

                // the hub tells the level's outro, and shows its portal collected, with the restart
                GameStateRoom hub = (GameStateRoom)RoomGame.States()[0];
                Assert.True(GameMain.Inst.PlayerContext.InHub());
                Assert.Equal("level1outro", ((PoemPart)RoomGame.Get(hub, "m_PoemPart")).Name);
                EntityLevelTrigger portal = Entities<EntityLevelTrigger>(RoomGame.WorldOf(hub)).Find(e => e.NoteID == 1);
                Assert.True((bool)RoomGame.Get(portal, "m_Cleared"));
                Assert.Equal(1, (int)RoomGame.Get(portal, "m_RestartCount"));
            }
            finally
            {
                GameMain.TimeStep = 1f / 60f;
                GameStateRoom.RestartRoom = false;
                save.NewGame();
                InputManager.GetInstance().Reset();
                RoomGame.Press();
            }
        }

        [Fact]
        public void YSwapsThePlayerAndASecondControllerSplitsTheScreen()
        {
            SaveData save = GameMain.Inst.SaveData;
            // Note 1 found, so the boy has a song to sing.
            save.AddNote(1, 0);     // so the boy has a song to sing
            RoomGame.Pads(3);
            try
            {
                GameStateRoom room = m_Game.Enter("Data/Levels/level01", 1);
                GameWorldBG2 world = RoomGame.WorldOf(room);
                Func<int, bool> plays = i => (bool)RoomGame.Get(world.GetPlayer(i), "m_InputActive");
                int active = (int)RoomGame.Get(room, "m_CurrentActivePlayer");

                // one controller: Y hands it to the other player
                m_Game.Frame();
                // Y held over two frames, then released.
                RoomGame.Press(Keys.Y);
                m_Game.Frame();
                m_Game.Frame();
                RoomGame.Press();
                Assert.Equal(1 - active, (int)RoomGame.Get(room, "m_CurrentActivePlayer"));
                Assert.True(plays(1 - active));
                Assert.False(plays(active));

                // a second controller: both play, each on their own pad with their own sing HUD, and with the
                // two far apart the screen splits between them along a line
                RoomGame.Pads(3, 0);
                // Tile columns 1.5 and 14.5, far enough apart for the screen to split.
                world.GetPlayer(0).Position = Tile(world, 1.5f, 7.5f);
                world.GetPlayer(1).Position = Tile(world, 14.5f, 7.5f);
                m_Game.Frame();
                m_Game.Frame();
                Assert.True((bool)RoomGame.Get(room, "m_SplitScreen"));
                Assert.True(plays(0) && plays(1));
                Assert.Equal(new[] { 1, 0 }, new[] { (int)RoomGame.Get(world.GetPlayer(0), "m_PadIndex"), (int)RoomGame.Get(world.GetPlayer(1), "m_PadIndex") });
                LorvoTec.Hud.HudGroupUtil[] sing = (LorvoTec.Hud.HudGroupUtil[])RoomGame.Get(room, "m_SingGroup");
                Assert.True(sing[0].Enabled && sing[1].Enabled);
                Color[] across = new Color[5];     // the picture's middle, across the line
                // Five pixels across the picture's middle: the centre one is on the line, bright
                // with equal red and blue; the outer two are dark.
                RenderTargetManager.GetInstance().Target(RT.RenderBuffer).GetData(0, new Rectangle(638, 360, 5, 1), across, 0, 5);
                Assert.True(across[2].R > 0x40 && across[2].R == across[2].B);
                Assert.True(across[0].R < 0x10 && across[4].R < 0x10);
            }
            finally
            {
                // m_LastActivePlayer is static and outlives the room, so it goes back to 1, as the
                // other room tests start with it.
                typeof(GameStateRoom).GetField("m_LastActivePlayer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1);
                save.NewGame();
                InputManager.GetInstance().Reset();
                RoomGame.Press();
            }
        }
    }
}
