/*
 * Drives the engine's services end to end. Each test sets one up through its own calls, runs it,
 * then checks the files it wrote to storage, the pixels it drew or the values it returned. Many
 * services are singletons shared across tests, so the tests put back what they change, such as
 * trial mode, debug text and input, in finally blocks. Work handed to worker 0 is awaited with
 * RunOnWorker, and a bare ThreadCommand acts as a barrier for whatever was queued before it.
 * Drawing tests render into a RenderTarget2D through Draw and index the read-back pixels as y *
 * width + x.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using LorvoTec;
using LorvoTec.Collision;
using LorvoTec.Renderable;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace blindgirl.Tests
{
    // The engine services a caller may use though the game does not (ENGINE.md §3), each through its own calls.
    // Saves go through the engine's storage singleton, on its global container in a temp folder: the storage root
    // (a container is reopened under it at each commit) and a game's default unit are put back after each test.
    public class EngineServiceTests : IDisposable
    {
        /// <summary>
        /// Static, so every test of this class in one run shares the same randomly named folder
        /// under the system temp directory.
        /// </summary>
        static readonly string ms_Root = Path.Combine(Path.GetTempPath(), "blindgirl-tests-" + Path.GetRandomFileName());
        /// <summary>
        /// The private default-unit field, reached by reflection so each instance can record its
        /// value before the constructor changes it.
        /// </summary>
        static readonly FieldInfo ms_DefaultUnit = typeof(StorageManager).GetField("m_PlayerIndex", BindingFlags.NonPublic | BindingFlags.Instance);
        /// <summary>
        /// Field initialisers run before the constructor body, so these two fields hold the root
        /// and unit as they were before this test set its own; Dispose writes them back.
        /// </summary>
        readonly string m_Root = StorageDevice.RootPath;
        readonly int m_DefaultUnit = (int)ms_DefaultUnit.GetValue(StorageManager.GetInstance());

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so this constructor
        /// and Dispose bracket every test.
        /// </summary>
        public EngineServiceTests()
        {
            StorageDevice.RootPath = ms_Root;
            StorageManager.GetInstance().SetDefaultUnit(-1);
        }

        public void Dispose()
        {
            StorageDevice.RootPath = m_Root;
            StorageManager.GetInstance().SetDefaultUnit(m_DefaultUnit);
        }

        // the global container's folder
        static string StorageFolder()
        {
            StorageManager manager = StorageManager.GetInstance();
            // The global unit may not exist yet if nothing earlier has initialised storage.
            if (manager.StorageUnit(-1) == null)
            {
                // The storage flags are static, so they are set around this one Init and then
                // restored, and other code still sees the values it had.
                bool global = StorageManager.HasGlobalStorage, profile = StorageManager.HasProfileStorage;
                StorageManager.HasGlobalStorage = true;
                StorageManager.HasProfileStorage = false;
                manager.Init();
                StorageManager.HasGlobalStorage = global;
                StorageManager.HasProfileStorage = profile;
            }
            StorageUnit unit = manager.StorageUnit(-1);
            // A unit that is OK commits, so its container reopens under the current root; a unit
            // in any other state is updated instead.
            if (unit.State == StorageState.OK)
                unit.CommitContainer();     // under this test's root
            else
                unit.Update();
            // The folder the tests then write to or delete from directly.
            return manager.GetStorageContainer().Path;
        }

        // Commands run in order on worker 0: when this one is done so is every command queued before it
        static void RunOnWorker(ThreadCommand command)
        {
            ThreadManager.GetInstance().AddCommand(command);
            // SpinUntil gives up after 30000 ms and returns false, which fails the test with the
            // message instead of hanging.
            Assert.True(SpinWait.SpinUntil(command.IsFinished, 30000), "worker 0 is busy");
        }

        static Color[] Draw(RenderTarget2D target, Action draw)
        {
            target.GraphicsDevice.SetRenderTarget(target);
            // Clearing to black first lets the tests treat black as nothing drawn.
            target.GraphicsDevice.Clear(Color.Black);
            draw();
            // The target is unbound before GetData; the array then holds Width * Height colours,
            // row by row.
            target.GraphicsDevice.SetRenderTarget(null);
            Color[] pixels = new Color[target.Width * target.Height];
            target.GetData(pixels);
            return pixels;
        }

        static void Near(Color expected, Color actual, int tolerance = 3)
        {
            // Alpha is not compared; the default tolerance of 3 absorbs rounding in lit or blended
            // values.
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, "expected " + expected + ", got " + actual);
        }

        [Fact]
        public void AchievementsLoadFromTheContentFolderUnlockAndComeBackFromStorage()
        {
            string folder = StorageFolder();
            // Waits for anything already queued on worker 0, such as an earlier save, so no late
            // write of Ach.xml can follow the delete.
            RunOnWorker(new ThreadCommand());
            File.Delete(Path.Combine(folder, "Ach.xml"));

            // With no save present, the singleton takes the list and its order from the content
            // data.
            Achievements achievements = Achievements.GetInstance();
            achievements.Load();
            Assert.Equal(new[] { "FirstSong", "AllNotes" }, achievements.List.Select(a => a.ID));

            achievements.Activate("FirstSong");
            // A second Activate of the same ID leaves only one pending entry, as the next two pops
            // show.
            achievements.Activate("FirstSong");
            Assert.Equal("FirstSong", achievements.PopPending().ID);
            Assert.Null(achievements.PopPending());
            RunOnWorker(new ThreadCommand());       // after ThreadCommandAchievementsSave

            // A new instance rather than the singleton, so Load has to read the saved file back
            // instead of finding the tick already in memory.
            Achievements loaded = new Achievements();
            loaded.Load();
            Assert.True(loaded.Find("FirstSong").Tick);
            Assert.False(loaded.Find("AllNotes").Tick);
        }

        [Fact]
        public void AchievementsTakeTicksFromTheSaveAndTheRestFromTheDataAndReportProgressEveryN()
        {
            string folder = StorageFolder();
            RunOnWorker(new ThreadCommand());
            // a save made with an older data file: FirstSong ticked, another achievement since dropped
            var saved = new List<Achievement>
            {
                new Achievement { ID = "FirstSong", Tick = true, Description = "old", Score = 9 },
                new Achievement { ID = "Dropped" },
            };
            // The save is written with XmlSerializer over List<Achievement>; its Description and
            // Score differ from the data to show which side each value is taken from.
            using (FileStream file = File.Create(Path.Combine(folder, "Ach.xml")))
                new XmlSerializer(typeof(List<Achievement>)).Serialize(file, saved);

            Achievements achievements = new Achievements();
            achievements.Load();
            // Dropped is in the save but not in the list, so the entries come from the data and
            // only the ticks come from the save.
            Assert.Equal(new[] { "FirstSong", "AllNotes" }, achievements.List.Select(a => a.ID));   // by SortScore
            Assert.True(achievements.Find("FirstSong").Tick);
            Assert.Equal("Sing a song to the dark", achievements.Find("FirstSong").Description);

            // AllNotes counts to 22, reported on the first and then every 5th
            foreach (int n in new[] { 1, 1, 4, 3, 20 })
                achievements.AddProgress("AllNotes", n);
            Achievement allNotes = achievements.Find("AllNotes");
            Assert.Same(allNotes, achievements.PopPending());       // 1
            Assert.Same(allNotes, achievements.PopPending());       // 6
            Assert.Same(allNotes, achievements.PopPending());       // 22 (of 29): unlocked
            Assert.Null(achievements.PopPending());
            Assert.True(allNotes.Tick);
            Assert.Equal(22, allNotes.Progress);
            // Lets whatever the unlock put on worker 0 finish while this test's storage root is
            // still set.
            RunOnWorker(new ThreadCommand());
        }

        class RecordedEvents : CustomEventProvider
        {
            /// <summary>
            /// Every name passed to Trigger, in call order, so the test can check exactly which
            /// events were raised.
            /// </summary>
            public List<string> Events = new List<string>();

            public override void Trigger(string EventName)
            {
                Events.Add(EventName);
            }
        }

        [Fact]
        public void GameProgressFollowsTheBillingStandInAndSavesUnlocksOnlyOncePaid()
        {
            string file = Path.Combine(StorageFolder(), "GameProgress2.xml");
            // File.Delete does nothing when the file is missing; clearing it means the later
            // File.Exists checks are about this test's saves only.
            File.Delete(file);
            RecordedEvents events = new RecordedEvents();

            using (TestGame.Host host = new TestGame.Host())
            {
                // The recorder is handed in as the event provider, so trial changes show up in
                // events.Events.
                GameStateStack.GetInstance().Initialise(host.Graphics, host.Content, new TypeProvider(), events);
                GameProgress progress = GameProgress.GetInstance();
                progress.SetUpdateTrial();
                Assert.True(progress.IsTrial() && progress.IsDemo());       // the stand-in never bills

                // The two entries differ in their third argument and their events; the checks
                // below show Level2 open in trial and Level3 not.
                progress.AddContent("Level2", false, true, "beat1", "Beat level 1");
                progress.AddContent("Level3", false, false, "beat2", "Beat level 2");
                progress.TriggerEvent("beat1");                 // no unlocks in trial
                progress.UnlockItem("Level3");                  // nor saves
                // The barrier lets any queued save finish; the missing file shows that neither
                // call queued one.
                RunOnWorker(new ThreadCommand());
                Assert.False(File.Exists(file));
                Assert.True(progress.IsItemAvailable("Level2"));    // available in trial
                Assert.False(progress.IsItemAvailable("Level3"));

                try
                {
                    Guide.SimulateTrialMode = false;
                    progress.SetUpdateTrial();
                    // A single TrialModeChange shows that the first SetUpdateTrial call, made
                    // while still in trial, raised nothing.
                    Assert.Equal(new[] { "TrialModeChange" }, events.Events);
                    Assert.False(progress.IsTrial() || progress.IsDemo());
                    Assert.DoesNotContain("TRIAL", progress.GetVersion());
                    // Out of trial, Level2 is not available before its event fires, though it was
                    // available in trial.
                    Assert.False(progress.IsItemAvailable("Level2"));

                    // Once out of trial, beat1 queues a save, as the file appearing after the
                    // barrier shows.
                    progress.TriggerEvent("beat1");
                    RunOnWorker(new ThreadCommand());           // after ThreadCommandGameProgress
                    Assert.True(File.Exists(file));

                    progress.AddContent("Extra", true, true, "", "");
                    // Load reads the saved progress back; the test expects both levels available
                    // afterwards and Extra, added only after the save, gone.
                    progress.Load();
                    Assert.True(progress.IsItemAvailable("Level2") && progress.IsItemAvailable("Level3"));
                    Assert.Null(progress.FindItem("Extra"));
                }
                finally
                {
                    // Restores simulated trial on the shared Guide and re-reads it, so the
                    // singleton leaves this test in trial again.
                    Guide.SimulateTrialMode = true;
                    progress.SetUpdateTrial();
                }
            }
        }

        [Fact]
        public void HighScoreTableRanksANewScoreAndSavesTheTopTen()
        {
            File.Delete(Path.Combine(StorageFolder(), "LocalHiScores.xml"));
            // The table reads its defaults through the document cache, which is given a content
            // manager rooted at Content.
            PropertyDocCache.GetInstance().Initalise(new ContentManager(new GameServiceContainer(), "Content"));

            HighScoreTableSimple table = new HighScoreTableSimple("Local", "Data\\HighScores");
            Assert.Equal(10, table.Count());
            // With no save, the ten entries come from the data, highest first.
            Assert.Equal(10000, table.Entry(0).Score);

            // 5500 lands at index 5, just below 6000, and InsertScore returns the stored entry
            // itself.
            HighScoreTableEntry entry = table.InsertScore("Girl", 5500);
            Assert.Same(entry, table.Entry(5));
            Assert.Equal(6000, table.EntryBefore(entry).Score);
            table.Save();

            HighScoreTableSimple loaded = new HighScoreTableSimple("Local", "Data\\HighScores");
            loaded.Load();
            Assert.Equal(10, loaded.Count());
            Assert.Equal("Girl", loaded.Entry(5).Name);
            // The table stays at ten entries, so the insert pushes the lowest default out.
            Assert.Equal(2000, loaded.Entry(9).Score);          // 1000 has dropped off
        }

        [Fact]
        public void GlobalHighscoresLoadRankedWithoutRepeatsOrBannedGamersAndSaveBack()
        {
            string folder = StorageFolder();
            StringFormat format = new StringFormat();
            DateTime now = DateTime.Now;
            // All lines share one StringFormat; each call's text is copied out with ToString
            // before the next Encode overwrites it.
            Func<string, long, int, DateTime, string> line = (gamer, score, category, when) =>
            {
                new Highscore { When = when, Gamer = gamer, Score = score, Category = category, Message = "hi" }.Encode(format);
                return format.c_str().ToString();
            };
            new Highscore { When = now, Gamer = "Di", Score = 200, Category = 2, Message = "well; done" }.Encode(format);
            string said = format.c_str().ToString();            // the separator inside a message
            File.WriteAllLines(Path.Combine(folder, "banlist.dat"), new[] { "1", "Cheat", "" });
            File.WriteAllLines(Path.Combine(folder, "highscores.dat"), new[]
            {
                "1",
                line("Ann", 500, 0, now), line("Bob", 900, 0, now), line("Ann", 500, 0, now), line("Cheat", 9999, 0, now),
                line("Cy", 300, 1, now), said,
                line("motd", 0, 0, now), line("motd", 0, 0, now.AddDays(-3)),     // a message of the day expires
                "",
            });

            HighscoreComponent scores = new HighscoreComponent();
            // The load runs on worker 0, and RunOnWorker waits for it to finish before the checks.
            RunOnWorker(new ThreadCommandHSCLoad());
            Assert.Empty(scores.Scores(0));                     // published by Update
            scores.Update();
            Assert.Equal(new[] { "Bob", "Ann" }, scores.Scores(0).Select(s => s.Gamer));
            Assert.Equal("Cy", Assert.Single(scores.Scores(1)).Gamer);
            // The message comes back whole even though it contains the separator.
            Assert.Equal("well; done", Assert.Single(scores.Scores(2)).Message);

            // The file written back holds the first line, the ranked scores, the surviving message
            // of the day and a trailing empty line; the repeat, the banned entry and the expired
            // message are gone.
            RunOnWorker(new ThreadCommandHSCSynch());
            Assert.Equal(new[] { "1", line("Bob", 900, 0, now), line("Ann", 500, 0, now), line("Cy", 300, 1, now), said, line("motd", 0, 0, now), "" },
                File.ReadAllLines(Path.Combine(folder, "highscores.dat")));
        }

        [Fact]
        public void HudTextClonesWithItsPulse()
        {
            LorvoTec.Hud.HudText text = new LorvoTec.Hud.HudText { Pulse = true, PulseAmplitude = 0.25f, PulseFrequency = 3 };
            // Clone returns object, hence the cast; the pulse settings are expected to come over
            // with it.
            LorvoTec.Hud.HudText copy = (LorvoTec.Hud.HudText)text.Clone();
            Assert.True(copy.Pulse);
            Assert.Equal(0.25f, copy.PulseAmplitude);
            Assert.Equal(3f, copy.PulseFrequency);
        }

        [Fact]
        public void ParticleSystemLoadsItsDefinitionEmitsAndDrawsBillboardsThatDie()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                GraphicsDevice device = host.GraphicsDevice;
                ParticleDef def = new ParticleDef();
                // The definition is a PropertyDoc loaded through content and read from its root.
                def.Load(host.Content.Load<PropertyDoc>("Data/Particles/Rising").GetRoot());
                ParticleSystem system = new ParticleSystem(def);
                system.Init(device, host.Content, false);
                RenderableParticleSystem particles = new RenderableParticleSystem(system);

                Matrix camera = Matrix.CreateWorld(new Vector3(0, 0, 5), Vector3.Forward, Vector3.Up);
                // view is the inverse of the camera's world matrix; the sink also gets that world
                // matrix itself as viewInv.
                RenderableSink sink = new RenderableSink { device = device, view = Matrix.Invert(camera), viewInv = camera };
                sink.viewproj = sink.view * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);
                RenderTarget2D target = new RenderTarget2D(device, 64, 64);

                // 10 a second: two particles, risen a quarter (to y 28 of 64), half a unit across
                particles.Update(0.25f);
                Color[] pixels = Draw(target, () => particles.Render(sink));
                // Index row * 64 + column. The centre column at row 28 is lit, while 12 rows lower
                // and 22 columns to the left stay black, outside the two particles.
                Assert.True(pixels[28 * 64 + 32].R > 200);
                Assert.Equal(Color.Black, pixels[40 * 64 + 32]);
                Assert.Equal(Color.Black, pixels[28 * 64 + 10]);

                // A further 2.5 s takes every particle past LifeMax of 2, so nothing is left to
                // draw.
                particles.Update(2.5f);                         // past LifeMax (2): all gone
                pixels = Draw(target, () => particles.Render(sink));
                Assert.All(pixels, p => Assert.Equal(Color.Black, p));
            }
        }

        [Fact]
        public void ModelsDrawThroughASinkLitByEachKindOfLight()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                GraphicsDevice device = host.GraphicsDevice;
                // A plain white texture makes the drawn colour DiffuseColour times the lighting:
                // (255, 128, 64) when unlit.
                RenderMaterial material = new RenderMaterial(new RenderShader(host.Content.Load<Effect>("Lighting")));
                Texture2D white = new Texture2D(device, 1, 1);
                white.SetData(new[] { Color.White });
                material.SetTexture("DiffuseMap", white);
                material.SetConstant("DiffuseColour", new Vector4(1, 0.5f, 0.25f, 1));

                RenderModelManager models = new RenderModelManager(host.Graphics);
                models.Initialise(host.Content);
                // One model comes from content and one is built in code, so both paths go through
                // the same material and sink.
                models.AddModel("placeholder", RenderModel.Load(host.Content, "Models/Placeholder", material));
                RenderModel cube = new RenderModel(material);
                cube.CreateCube(host.Graphics, 1);              // HelpStart
                models.AddModel("cube", cube);

                RenderSink sink = new RenderSink();
                // Draw only queues onto the sink; the pixels below come from sink.Draw, which
                // draws the queued models on each call until Reset.
                models.FindModel("placeholder").Draw(sink, Matrix.CreateTranslation(-1, 0, 0));
                models.FindModel("cube").Draw(sink, Matrix.CreateTranslation(1, 0, 0));

                Vector3 eye = new Vector3(0, 0, 5);
                Matrix viewProj = Matrix.CreateLookAt(eye, Vector3.Zero, Vector3.Up) * Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1, 0.1f, 100);
                // A depth buffer is needed for the depth test that DepthStencilState.Default turns
                // on.
                RenderTarget2D target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
                Func<Light, Color[]> draw = light => Draw(target, () =>
                {
                    device.BlendState = BlendState.Opaque;
                    device.DepthStencilState = DepthStencilState.Default;
                    device.RasterizerState = RasterizerState.CullNone;  // HelpStart's cube winds its faces anticlockwise
                    sink.Draw(host.Graphics, viewProj, eye, light);
                });
                // Row 32, columns 15 and 49: the centres of the models at x -1 and x 1.
                const int Placeholder = 32 * 64 + 15, Cube = 32 * 64 + 49;

                // facing the light: half of it plus the hemisphere half way between bottom (0) and top (0.5)
                Light sun = new Light();
                // Half of the direct light plus a hemisphere term of 0.25 gives 0.75, and 0.75 *
                // (255, 128, 64) is about (191, 96, 48).
                sun.CreateDirectional(Vector3.Forward, new Vector3(0.5f), new Vector3(0.5f), Vector3.Zero);
                Color[] pixels = draw(sun);
                Near(new Color(191, 96, 48), pixels[Placeholder]);
                Near(new Color(191, 96, 48), pixels[Cube]);

                // a unit from the cube's face, fading out at 1.5: a third; the placeholder is out of its reach
                Light lamp = new Light();
                // The lamp is 1 from the face with a range of 1.5, so 1 - 1 / 1.5 = 1/3, and (255,
                // 128, 64) / 3 is about (85, 43, 21); the tolerance is widened to 6 for this
                // check.
                lamp.CreatePoint(new Vector3(1, 0, 1.5f), 1.5f, Vector3.One);
                pixels = draw(lamp);
                Assert.Equal(Color.Black, pixels[Placeholder]);
                Near(new Color(85, 43, 21), pixels[Cube], 6);

                // A default Light is treated as no light, giving the full diffuse colour.
                pixels = draw(new Light());                     // none: unlit
                Near(new Color(255, 128, 64), pixels[Placeholder]);
                Near(new Color(255, 128, 64), pixels[Cube]);

                sink.Reset();
                // After Reset the queue is empty, so the frame stays black.
                Assert.All(draw(new Light()), p => Assert.Equal(Color.Black, p));
            }
        }

        [Fact]
        public void DebugConsoleDrawsTextAnd2DAnd3DLinesAndFadesTheText()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                GraphicsDevice device = host.GraphicsDevice;
                Debug debug = Debug.GetInstance();
                // Debug is a singleton: it is initialised and reset here, then reset again in
                // finally, so no text or lines carry over into other tests.
                debug.Init(device, host.Content);
                debug.SetFont(host.Content.Load<SpriteFont>("Fonts/DebugFont"));
                debug.Reset();
                SpriteBatch batch = new SpriteBatch(device);
                RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
                Func<Color[]> draw = () => Draw(target, () =>
                {
                    batch.Begin();
                    debug.Draw(batch);
                    batch.End();
                    // The orthographic box maps -1..1 onto the 1280 x 720 target, so y 0.5 lands
                    // on row 720 * (1 - 0.5) / 2 = 180.
                    debug.DrawPrims(device, Matrix.CreateOrthographicOffCenter(-1, 1, -1, 1, -1, 1));
                    debug.Draw2D(device);
                });
                // the brightest grey: the console's text (the lines are coloured)
                Func<Color[], int> text = pixels => pixels.Where(p => p.R == p.G && p.G == p.B).Max(p => p.R);

                try
                {
                    debug.Active = true;
                    debug.AddText("Hello");
                    debug.AddLine2D(new Vector2(100, 600), new Vector2(1200, 600), Color.Red);
                    debug.AddLine(new Vector3(-0.8f, 0.5f, 0), new Vector3(0.8f, 0.5f, 0), Color.Lime);   // y 180
                    Color[] pixels = draw();
                    Assert.Equal(255, text(pixels));
                    // Column 640 in rows 598 to 602: every 1280th pixel from that start, five of
                    // them, so the line may sit up to two rows off.
                    Assert.Contains(Color.Red, pixels.Skip(598 * 1280 + 640).Where((p, i) => i % 1280 == 0).Take(5));
                    Assert.Contains(Color.Lime, pixels.Skip(178 * 1280 + 640).Where((p, i) => i % 1280 == 0).Take(5));

                    // 4.5 s into a 5 s life is half way through the fade, so the text is at about
                    // half brightness.
                    debug.Update(4.5f);                         // fading over its last second
                    Assert.InRange(text(draw()), 110, 145);
                    debug.Update(1);                            // gone after 5 s
                    Assert.Equal(0, text(draw()));
                }
                finally
                {
                    debug.Active = false;
                    debug.Reset();
                }
            }
        }

        [Fact]
        public void HistogramGraphsAndWindow2DDrawWhereTheyArePut()
        {
            using (TestGame.Host host = new TestGame.Host())
            {
                GraphicsDevice device = host.GraphicsDevice;
                Debug.GetInstance().Init(device, host.Content);
                Debug.GetInstance().Reset();
                // The graph reaches the screen through Debug's 2D layer, so Debug and the shader
                // manager are both set up with this host.
                ShaderManager.GetInstance().Initialise(host.Content, device);
                RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
                Texture2D white = new Texture2D(device, 1, 1);
                white.SetData(new[] { Color.White });

                // four values, oldest first 0 0 0 5, across 200 x 200 (to 10) from (100, 300): the last rises at x 200 to 250
                HistogramGraph graph = new HistogramGraph(4);
                graph.Clear(0);
                graph.AddValue(5);
                // Draw only queues the graph; it appears when Debug.Draw2D runs inside the render
                // below.
                graph.Draw(new Vector2(100, 300), new Vector2(200, 200), 10);
                HistogramGraphDraw lines = new HistogramGraphDraw();
                lines.Init(device);
                for (int i = 0; i < 4096; i++)                  // as many lines as it draws in a frame
                    lines.AddLine(new Vector3(-0.8f, -0.5f, 0), new Vector3(0.8f, -0.5f, 0), Color.Red);     // y 540

                // a window over (600, 100) to (800, 300): what lies within draws at its place, the rest not at all
                Window2D window = new Window2D();
                // The viewport set in the render below matches this rectangle.
                window.SetSize(new Vector2(600, 100), new Vector2(200, 200));
                window.Init(device);

                Color[] pixels = Draw(target, () =>
                {
                    Debug.GetInstance().Draw2D(device);
                    lines.DrawPrims(device, Matrix.CreateOrthographicOffCenter(-1, 1, -1, 1, -1, 1));
                    device.Viewport = new Viewport(600, 100, 200, 200);
                    window.Begin();
                    window.AddSprite(white, new Vector2(650, 150), new Vector2(50, 50), null, Color.Blue);
                    // This sprite runs from x 780 to 830, across the window's right edge at 800.
                    window.AddSprite(white, new Vector2(780, 150), new Vector2(50, 50), null, Color.Blue);
                    window.End();
                });
                // Reset after drawing, so the queued graph does not reach later tests.
                Debug.GetInstance().Reset();
                ShaderManager.GetInstance().Initialise(null, null);

                // Every pixel of a 5 x 5 block centred on (x, y), so the checks do not depend on
                // exact line rasterisation.
                Func<int, int, Color[]> around = (x, y) => Enumerable.Range(-2, 5).SelectMany(dy => Enumerable.Range(-2, 5).Select(dx => pixels[(y + dy) * 1280 + x + dx])).ToArray();
                Assert.Contains(Color.White, around(200, 100));         // the frame's top
                Assert.Contains(Color.AliceBlue, around(225, 250));     // the rise
                Assert.DoesNotContain(Color.AliceBlue, around(175, 250));
                Assert.Contains(Color.Red, around(640, 540));
                Assert.Equal(Color.Blue, pixels[175 * 1280 + 675]);
                // (790, 175) lies inside both the window and the second sprite yet stays black, so
                // a sprite crossing the window's edge is not drawn at all.
                Assert.Equal(Color.Black, pixels[175 * 1280 + 790]);
            }
        }

        [Fact]
        public void CollisionFindsContactsWithSpheresSegmentsATriangleSoupAndTheFrustum()
        {
            Collision3D hit;
            Sphere unit = new Sphere(Vector3.Zero, 1);
            Assert.True(Collision3D.Collide(unit, new LineSegment(new Vector3(-2, 0.5f, 0), new Vector3(2, 0.5f, 0)), out hit));
            // The segment at height 0.5 passes through the unit sphere; the contact is at its
            // point nearest the centre, pushed down, 1 - 0.5 = 0.5 deep.
            Assert.Equal((new Vector3(0, 0.5f, 0), Vector3.Down, 0.5f), (hit.Position, hit.Normal, hit.Depth));
            Assert.False(Collision3D.Collide(unit, new LineSegment(new Vector3(-2, 2, 0), new Vector3(2, 2, 0)), out hit));
            Assert.True(Collision3D.Collide(unit, new Vector3(0, 0, 0.25f), out hit));
            // A point 0.25 from the centre along z is 0.75 inside the surface; the expected normal
            // is Forward, (0, 0, -1).
            Assert.Equal((Vector3.Forward, 0.75f), (hit.Normal, hit.Depth));
            Assert.True(Collision3D.Collide(unit, new Sphere(new Vector3(1.5f, 0, 0), 1), out hit));
            // Centres 1.5 apart with radii of 1 overlap by 0.5; the expected depth is half of
            // that, with the normal pointing back toward the unit sphere.
            Assert.Equal((new Vector3(0.5f, 0, 0), Vector3.Left, 0.25f), (hit.Position, hit.Normal, hit.Depth));

            // ground 20 x 20 at y 0, in two triangles, and a step at y 1 west of the middle
            CollisionTriSoup ground = new CollisionTriSoup();
            ground.Start();
            ground.AddTriangle(new Triangle(new Vector3(-10, 0, -10), new Vector3(10, 0, -10), new Vector3(-10, 0, 10)));
            ground.AddTriangle(new Triangle(new Vector3(10, 0, -10), new Vector3(10, 0, 10), new Vector3(-10, 0, 10)));
            ground.AddTriangle(new Triangle(new Vector3(-5, 1, -2), new Vector3(0, 1, -2), new Vector3(-5, 1, 3)));
            // Start, AddTriangle and FinaliseStructure run in that order before any query.
            ground.FinaliseStructure();
            List<Collision3D> contacts = new List<Collision3D>();
            ground.Collide(new Sphere(new Vector3(3, 0.5f, 2), 1), contacts);
            Assert.NotEmpty(contacts);
            // The centre is 0.5 above the ground with a radius of 1, so the contact is 0.5 deep
            // and points straight up; All rather than Single allows more than one contact.
            Assert.All(contacts, c => Assert.Equal((new Vector3(3, 0, 2), Vector3.Up, 0.5f), (c.Position, c.Normal, c.Depth)));
            contacts.Clear();
            // Raised to 1.5, the sphere's lowest point at 0.5 clears the ground, and the step lies
            // west of x 0.
            ground.Collide(new Sphere(new Vector3(3, 1.5f, 2), 1), contacts);
            Assert.Empty(contacts);
            Assert.True(ground.Collide(new LineSegment(new Vector3(3, 4, 2), new Vector3(3, -4, 2)), out hit));
            // For segments, Depth is the fraction along the segment: a segment from y 4 to y -4
            // meets y 0 half way.
            Assert.Equal((new Vector3(3, 0, 2), Vector3.Up, 0.5f), (hit.Position, hit.Normal, hit.Depth));
            // Ending at y 1, the segment never reaches the ground.
            Assert.False(ground.Collide(new LineSegment(new Vector3(3, 4, 2), new Vector3(3, 1, 2)), out hit));
            Assert.True(ground.Collide(new LineSegment(new Vector3(-9, 3, 0), new Vector3(9, -3, 0)), out hit));    // the step, then the ground
            // The line y = 3 - (x + 9) / 3 is at y 1 when x = -3, inside the step's triangle,
            // before it reaches the ground at x 0; the nearest hit is the one returned.
            Assert.Equal((-3, 1), (Math.Round(hit.Position.X, 4), Math.Round(hit.Position.Y, 4)));

            // circles of radius 1, 1.5 apart; then one out past the world's far corner
            CollisionWorld2D world = new CollisionWorld2D(10, 10, new Box2D(Vector2.Zero, new Vector2(10, 10)));
            CollisionDynamic2D other = new CollisionDynamic2D(CollisionDynamic2DType.Circle) { Circle = new Circle2D(new Vector2(5, 5), 1), Body = "other" };
            world.AddDynamic(other);
            List<Collision2D> contacts2D = new List<Collision2D>();
            world.Collide(new Circle2D(new Vector2(6.5f, 5), 1), "me", contacts2D);
            // Centres 1.5 apart with radii of 1 give 2 - 1.5 = 0.5 deep, with the normal along +x
            // from the other circle to this one.
            Assert.Equal((Vector2.UnitX, 0.5f), (Assert.Single(contacts2D).Normal, contacts2D[0].Depth));
            other.Circle.Origin = new Vector2(10.5f, 9.5f);
            // After Origin moves, the world is told with RepositionDynamic before the next query.
            world.RepositionDynamic(other);
            contacts2D.Clear();
            world.Collide(new Circle2D(new Vector2(9.5f, 9.5f), 1), "me", contacts2D);
            // The centres are now 1 apart, so the depth is 2 - 1 = 1, even though the other
            // circle's centre is outside the world box.
            Assert.Equal(1, Assert.Single(contacts2D).Depth);

            // a camera at z 10 looking down -z, 90 degrees, 1 to 100
            Frustum frustum = new Frustum();
            frustum.SetFrustum(MathHelper.PiOver2, 1, 1, 100, Matrix.CreateWorld(new Vector3(0, 0, 10), Vector3.Forward, Vector3.Up));
            Assert.True(frustum.IntersectSphere(new BoundingSphere(Vector3.Zero, 1)));
            // At distance 10 the half-width is 10, since tan 45° = 1; a centre 0.5 past the side
            // plane is about 0.35 from it, which is under the radius of 1.
            Assert.True(frustum.IntersectSphere(new BoundingSphere(new Vector3(10.5f, 0, 0), 1)));     // across a side
            // z 12 is 2 behind the camera, which is 3 behind the near plane.
            Assert.False(frustum.IntersectSphere(new BoundingSphere(new Vector3(0, 0, 12), 1)));       // behind
            // The half-height at distance 10 is 10, so y 15 lies (15 - 10) / sqrt 2, about 3.5,
            // past the top plane.
            Assert.False(frustum.IntersectSphere(new BoundingSphere(new Vector3(0, 15, 0), 1)));       // above
            // z -95 is 105 from the camera, 5 beyond the far plane at 100.
            Assert.False(frustum.IntersectSphere(new BoundingSphere(new Vector3(0, 0, -95), 1)));      // beyond far
        }

        [Fact]
        public void CameraTakesAScreenPointBackToTheWorldPointDrawnThere()
        {
            Camera camera = new Camera();                       // 60 degrees, looking down -z
            camera.Viewport = new Viewport(0, 0, 640, 480);
            // Calculate runs after the viewport is set, so the matrices use 640 x 480.
            camera.Calculate();
            // Screen to world and back again; the round trip should land on the same point to one
            // decimal place.
            Vector2 screen = camera.WorldToClip(camera.ClipToWorld(new Vector2(160, 360)));
            Assert.Equal((160, 360), (Math.Round(screen.X, 1), Math.Round(screen.Y, 1)));
        }

        [Fact]
        public void InputTeamFollowsPadsThatLeaveOrJoinAgainAndTheDPadHelperHoldsForAnyPad()
        {
            // Profiles are set up only when nothing earlier has done so.
            if (PlayerProfileManager.GetInstance().Profile(0) == null)
                PlayerProfileManager.GetInstance().Init(null);
            InputManager input = InputManager.GetInstance();
            try
            {
                // in setup pad 2 joins the keyboard's player (slot 4) and is gone before the session starts
                RoomGame.Press();
                RoomGame.Pads(3, 1);
                // m_State is private, so it is set by reflection to start in setup.
                RoomGame.Set(input, "m_State", InputManagerState.Setup);
                input.Update();
                input.StartSession(1);
                input.Update();
                // One team: pad 2 left before the session, so only the keyboard's player counts.
                Assert.Equal((InputManagerState.InSession, 1), (input.State, input.ActiveTeamCount()));

                // a session of pad 1 (not here) and the keyboard ends: the keyboard's player joins again with Start
                RoomGame.Pads(0, 3);
                input.StartSession(2);
                input.EndSession();
                RoomGame.Press(Keys.Space);
                input.Update();
                Assert.Equal((2, PlayerIndex.Four), (input.ActiveTeamCount(), input.PadState(1).Index));

                // pad 1 holds its stick up, the others are idle
                InputPlayer[] pads = (InputPlayer[])RoomGame.Get(input, "m_Inputs");
                // Writes straight into the first pad's current state: left stick fully up, no
                // buttons.
                pads[0].CurState = new GamePadState(new GamePadThumbSticks(Vector2.UnitY, Vector2.Zero), new GamePadTriggers(), new GamePadButtons(0), new GamePadDPad());
                InputHelperDPad dpad = new InputHelperDPad();
                input.TotalUpdateHelper(dpad);
                // One update with the stick up sets both the press flag and the held flag.
                Assert.True(dpad.m_Up && dpad.m_UpHeld);
            }
            finally
            {
                // Clears pressed keys and resets the shared input singleton for the tests that
                // follow.
                RoomGame.Press();
                input.Reset();
            }
        }

        [Fact]
        public void DistanceToATriangleComesFromItsFaceEdgeOrCorner()
        {
            Triangle tri = new Triangle(Vector3.Zero, Vector3.UnitX, Vector3.UnitZ);   // GetPoint(s, t) = s X + t Z
            float s, t, u;
            // (0.25, 2, 0.5) projects onto the face at s 0.25, t 0.5, and lies 2 above it: 2
            // squared is 4.
            Assert.Equal(4, Distance.SqrDistance(new Vector3(0.25f, 2, 0.5f), tri, out s, out t), 5);    // over the face
            Assert.Equal((0.25f, 0.5f), (s, t));
            // The nearest point is the corner at the origin: 1 + 1 = 2.
            Assert.Equal(2, Distance.SqrDistance(new Vector3(-1, 0, -1), tri, out s, out t), 5);        // past a corner
            Assert.Equal((0f, 0f), (s, t));
            // The nearest point is the middle of the edge s + t = 1, (0.5, 0, 0.5): 0.25 + 0.25 =
            // 0.5.
            Assert.Equal(0.5f, Distance.SqrDistance(new Vector3(1, 0, 1), tri, out s, out t), 5);       // off the long edge
            Assert.Equal((0.5f, 0.5f), (s, t));
            // The nearest point is (0.5, 0, 0) on the edge along X: 1 + 0.25 = 1.25.
            Assert.Equal(1.25f, Distance.SqrDistance(new Vector3(0.5f, 1, -0.5f), tri, out s, out t), 5);  // below edge 0
            Assert.Equal((0.5f, 0f), (s, t));

            // The vertical segment crosses y 0 a quarter of the way from y 1 to y -3, so u is
            // 0.25, and it meets the face at (0.25, 0, 0.25).
            Assert.Equal(0f, Distance.SqrDistance(new LineSegment(new Vector3(0.25f, 1, 0.25f), new Vector3(0.25f, -3, 0.25f)), tri, out u, out s, out t));
            Assert.Equal((0.25f, 0.25f, 0.25f), (u, s, t));         // through the face
            // Half way down, at y 0, the segment is 1 from (0, 0, 0.5) on the edge along Z.
            Assert.Equal(1, Distance.SqrDistance(new LineSegment(new Vector3(-1, 1, 0.5f), new Vector3(-1, -1, 0.5f)), tri, out u, out s, out t), 5);
            Assert.Equal((0.5f, 0f, 0.5f), (u, s, t));              // beside edge 1
            // The segment's start, (-0.5, 0, 0.5), is already its nearest point: 1 + 0.25 = 1.25.
            Assert.Equal(1.25f, Distance.SqrDist(new Vector3(0.5f, 0, 0), new LineSegment(new Vector3(-0.5f, 0, 0.5f), new Vector3(-0.5f, 0, 3)), out u), 5);
            Assert.Equal(0f, u);                                    // clamped to the segment's start
        }
    }
}
