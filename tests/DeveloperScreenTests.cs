using System;
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace blindgirl.Tests
{
    // The two developer screens no code starts: each is reached only by its class name, through the game's
    // GameTypeProvider, and run through the GameStateStack as GameMain runs it.
    public class DeveloperScreenTests
    {
        // What GameMain.Initialize sets up that the stack and these two screens use, in its order. The render
        // targets are made again after the textures, as GameMain does: on Mesa llvmpipe the multisampled
        // RenderBuffer made first never resolves (its texture and colour renderbuffer get the same GL name).
        static TestGame.Host StartHost()
        {
            TestGame.Host host = new TestGame.Host();
            // The stack gets the GameTypeProvider here, which CreateState below needs to make a
            // state from its class name.
            GameStateStack.GetInstance().Initialise(host.Graphics, host.Content, new GameTypeProvider(), new GameEventProvider());
            TextureManager.GetInstance().Initialise(host.Content);
            FontManager.GetInstance().Initialise(host.Content);
            Game.GroundTypes.Ground.Init();
            PlayerProfileManager.GetInstance().Init(null);
            // The 1280 width here is the row stride the shots are indexed by below.
            RenderTargetManager.GetInstance().Initialise(host.Graphics, 1280, 720);
            AudioManager.GetInstance().Initialise("Content\\Audio\\", "AudioProject.xgs");
            return host;
        }

        static void EndHost(TestGame.Host host)
        {
            ShaderManager.GetInstance().Initialise(null, null);   // no effects, textures or fonts of this device left cached
            TextureManager.GetInstance().Initialise(null);
            FontManager.GetInstance().Initialise(null);
            host.Dispose();
        }

        // Push the state created by name, run frames as GameMain's Update and Draw do, then pop it. Each frame's
        // picture is the RenderBuffer the stack drew into (GameMain copies it to the screen).
        static Color[][] RunScreen(string className, int frames)
        {
            GameStateStack stack = GameStateStack.GetInstance();
            GameStateStackRequest request = new GameStateStackRequest();
            request.State = stack.CreateState(className);
            request.Action = GameStateAction.Push;
            // The push is only queued; it is the loop's first stack.Update that runs it.
            stack.AddCommand(request);

            RenderTarget2D target = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);
            Color[][] shots = new Color[frames][];
            for (int i = 0; i < frames; i++)
            {
                stack.Update(1f / 60f);
                InputManager.GetInstance().Update();

                target.GraphicsDevice.SetRenderTarget(target);
                // Cleared black each frame, so every pixel the screen leaves undrawn reads Black.
                target.GraphicsDevice.Clear(Color.Black);
                stack.Draw();
                target.GraphicsDevice.SetRenderTarget(null);

                shots[i] = new Color[target.Width * target.Height];
                // Read back only after the target is unbound from the device.
                target.GetData(shots[i]);
            }

            request = new GameStateStackRequest();
            request.Action = GameStateAction.Pop;
            stack.AddCommand(request);
            // One more Update carries out the queued pop, so the next screen starts on a stack
            // without this one.
            stack.Update(1f / 60f);
            return shots;
        }

        [Fact]
        public void EditorScreenDrawsTheFieldMapOfANewRoom()
        {
            TestGame.Host host = StartHost();
            try
            {
                Color[] shot = RunScreen("blindgirl.GameStates.GameStateEditor", 2)[1];
                // Valid only while the render buffer is 1280 wide.
                Func<int, int, Color> at = (x, y) => shot[y * 1280 + x];

                // a new room: 16 x 16 open tiles of 32, a white 512 x 512 floor edged dark, in the middle of the screen
                Assert.Equal(Color.White, at(640, 360));
                // The floor spans 512 pixels centred on (640, 360): 640 - 256 = 384 and 360 - 256
                // = 104, so x 384..895, y 104..615.
                Assert.Equal(Color.White, at(384 + 4, 104 + 4));
                Assert.Equal(Color.White, at(384 + 507, 104 + 507));
                // White at 4 in from the edge but black at 1 and 2 in: the dark edge is two to
                // four pixels wide.
                Assert.Equal(Color.Black, at(384 + 1, 104 + 200));
                Assert.Equal(Color.Black, at(384 + 200, 104 + 510));
                // Left of the floor, so still the black of the clear.
                Assert.Equal(Color.Black, at(300, 360));
            }
            finally
            {
                EndHost(host);
            }
        }

        [Fact]
        public void FluidScreenCarriesItsTextOnAMovingFlow()
        {
            TestGame.Host host = StartHost();
            try
            {
                Color[][] shots = RunScreen("blindgirl.GameStates.GameStateMain", 3);

                // the 512 x 512 view at the top left: the lines of text (y 200 and on) in white dye over the tint of the
                // flow seeded from the noise (red from x, blue from y); two frames on, the flow has carried the text
                Func<Color[], int, int, Func<Color, int, bool>, int> count = (shot, y0, y1, test) =>
                {
                    int n = 0;
                    for (int y = y0; y < y1; y++)
                        for (int x = 0; x < 512; x++)
                            if (test(shot[y * 1280 + x], y * 1280 + x))
                                n++;
                    return n;
                };
                Func<Color, bool> white = c => c.R > 200 && c.G > 200 && c.B > 200;

                // Rows 0..149 lie above the text; at least 20000 of their 512 x 150 = 76800 pixels
                // must show the noise tint (red unlike blue).
                Assert.Equal(0, count(shots[0], 0, 150, (c, i) => white(c)));
                Assert.InRange(count(shots[0], 0, 150, (c, i) => c.R != c.B), 20000, 512 * 150);
                Assert.InRange(count(shots[0], 150, 512, (c, i) => white(c)), 2000, 20000);
                Assert.InRange(count(shots[2], 150, 512, (c, i) => white(c)), 2000, 20000);
                // The flat index i is the same pixel in both shots, so these are pixels white now
                // that were not white two frames earlier.
                Assert.InRange(count(shots[2], 150, 512, (c, i) => white(c) && !white(shots[0][i])), 50, 20000);
            }
            finally
            {
                EndHost(host);
            }
        }
    }
}
