using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Xunit;

namespace blindgirl.Tests
{
    public class EffectTests
    {
        const int N = 16;

        [Fact]
        public void WaveEffectStepSpreadsAPulseAndStopsAtADarkMapTexel()
        {
            // Pack the game's WaveEffect as the content build does; load it as GameStateLogo's WaveField does.
            // Needs a display: CI runs the tests under xvfb-run.
            string dir = TestGame.RepoDir;
            string xnb = Path.Combine(AppContext.BaseDirectory, "EffectTest", "Shaders", "WaveEffect.xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(xnb));
            // Packed from the .glsl source on every run, so the test uses the current shader.
            ContentTool.EffectPacker.Build(Path.Combine(dir, "001_blindgirl2", "Content", "Shaders", "WaveEffect.glsl"), xnb);

            using (var game = new TestGame.Host())
            {
                GraphicsDevice device = game.GraphicsDevice;
                Effect wave = new ContentManager(game.Services, "EffectTest").Load<Effect>("Shaders\\WaveEffect");

                // a pulse at (9,8) beside a wall at x = 10 (the map is dark there)
                var map = new Texture2D(device, N, N);
                var mapData = new Color[N * N];
                for (int i = 0; i < mapData.Length; i++)
                    mapData[i] = i % N == 10 ? Color.Black : Color.White;
                map.SetData(mapData);

                // Half floats keep negative values, which the wave can take.
                var previous = new RenderTarget2D(device, N, N, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                var current = new RenderTarget2D(device, N, N, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                var next = new RenderTarget2D(device, N, N, false, SurfaceFormat.HalfVector4, DepthFormat.None);
                var texels = new HalfVector4[N * N];
                texels[8 * N + 9] = new HalfVector4(0.5f, 0.5f, 0, 0);
                previous.SetData(texels);
                // The same array is reused: only (9,8) changes, so every other texel stays zero in
                // both frames.
                texels[8 * N + 9] = new HalfVector4(1, 1, 0, 0);
                current.SetData(texels);

                // X, Y, Z, W rows, one channel per component: green is damped by half
                Vector4[] integration = { new Vector4(2), new Vector4(1), new Vector4(0.25f), new Vector4(1, 0.5f, 1, 1) };
                var point = new SamplerState { Filter = TextureFilter.Point, AddressU = TextureAddressMode.Clamp, AddressV = TextureAddressMode.Clamp };
                var batch = new SpriteBatch(device);

                device.SetRenderTarget(next);
                batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
                wave.Parameters["PreviousTexture"].SetValue(previous);
                wave.Parameters["MapTexture"].SetValue(map);
                // One texel is 1/16 in texture coordinates.
                wave.Parameters["WaveIntegrationTexture"].SetValue(new Vector4(1.0f / N, 1.0f / N, 0.5f, 0));
                wave.Parameters["WaveIntegrationParams"].SetValue(integration);
                wave.CurrentTechnique.Passes[0].Apply();
                // Point sampling with clamping on all three samplers, so every texel reads its
                // neighbours unblended and the edges repeat instead of wrapping.
                device.SamplerStates[0] = point;
                device.SamplerStates[1] = point;
                device.SamplerStates[2] = point;
                // The current field is drawn over the whole N x N target, so the step runs once
                // for each texel of next.
                batch.Draw(current, new Rectangle(0, 0, N, N), Color.White);
                batch.End();
                device.SetRenderTarget(null);

                next.GetData(texels);
                Func<int, int, Vector4> at = (x, y) => texels[y * N + x].ToVector4();

                // next = W * (X * current - Y * previous + Z * laplacian)
                Assert.Equal(new Vector4(0.5f, 0.25f, 0, 0), at(9, 8));     // 2 - 0.5 - 0.25 * 4
                // A neighbour has zero in both frames, and its laplacian is 1 from the pulse: 0.25
                // * 1 = 0.25, with green halved to 0.125.
                Assert.Equal(new Vector4(0.25f, 0.125f, 0, 0), at(8, 8));   // the pulse spreads
                Assert.Equal(new Vector4(0.25f, 0.125f, 0, 0), at(9, 7));
                Assert.Equal(new Vector4(0.25f, 0.125f, 0, 0), at(9, 9));
                // Dark in the map, so the step leaves zero there.
                Assert.Equal(Vector4.Zero, at(10, 8));                      // and stops at the wall
                // One step only reaches the direct neighbours, so texels two away stay zero.
                Assert.Equal(Vector4.Zero, at(11, 8));
                Assert.Equal(Vector4.Zero, at(7, 8));
            }
        }

        [Fact]
        public void WaveSamplersReadTheFieldBackWeightedByTheirMask()
        {
            // The game's readback (WaveSamplerComposite through FloatSpriteOut, packed from source) decides what
            // appears (EntityProp), which walls break and when the beast wakes. Each mask goes to the GPU as a
            // colour x 0.01; the sampler must get mask . wave back at its own texel.
            string dir = TestGame.RepoDir;
            string xnb = Path.Combine(AppContext.BaseDirectory, "EffectTest", "Shaders", "FloatSpriteOut.xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(xnb));
            ContentTool.EffectPacker.Build(Path.Combine(dir, "001_blindgirl2", "Content", "Shaders", "FloatSpriteOut.glsl"), xnb);

            using (var game = new TestGame.Host())
            {
                GraphicsDevice device = game.GraphicsDevice;
                LorvoTec.ShaderManager.GetInstance().Initialise(new ContentManager(game.Services, "EffectTest"), device);

                // an N x N field over the room GameWorld makes; every other texel 9 so a wrong texel shows
                var space = new Game.WaveSpace(N, N, 1, new Vector2(-32, 32), new Vector2(64, -64));
                var texels = new HalfVector4[N * N];
                for (int i = 0; i < texels.Length; i++)
                    texels[i] = new HalfVector4(9, 9, 9, 9);
                texels[5 * N + 3] = new HalfVector4(0.5f, -0.25f, 0.125f, 0);
                texels[12 * N + 10] = new HalfVector4(0.25f, 0.5f, -0.5f, 0);
                var field = new Texture2D(device, N, N, false, SurfaceFormat.HalfVector4);
                field.SetData(texels);

                var composite = new Game.WaveSamplerComposite(device, space);
                // the composite sets its own copy: the next caller gets the effect as loaded
                Effect another = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/FloatSpriteOut");
                // Still zero in a fresh fetch: the composite's settings did not go into the effect
                // the manager hands out.
                Assert.Equal(Vector4.Zero, another.Parameters["TextureResolution"].GetValueVector4());
                Func<int, int, Vector4, Game.WaveSampler> sampler = (x, y, mask) =>
                {
                    // The + 0.5 puts the sample at the texel centre.
                    var s = new Game.WaveSampler { SamplePos = space.TextureToWorld(new Vector2(x + 0.5f, y + 0.5f)), SampleMask = mask };
                    composite.AddSampler(s);
                    return s;
                };
                var prop = sampler(3, 5, new Vector4(1, 1, 1, 0));         // EntityProp
                var note = sampler(3, 5, new Vector4(5, 2, 1, 0));         // EntityLevelTrigger
                // 100 x 0.01 goes up as a colour of 1.0.
                var weakWall = sampler(10, 12, new Vector4(100, 0, 0, 0)); // breakable walls
                var toughWall = sampler(10, 12, new Vector4(0, 0, 1, 0));

                var batch = new SpriteBatch(device);
                for (int i = 0; i < 5; i++)     // results come through a ring of four targets
                    composite.Sample(field, batch);
                LorvoTec.ShaderManager.GetInstance().Initialise(null, null);   // no effects of this device left cached

                // Mask . wave: 0.5 - 0.25 + 0.125 = 0.375.
                Assert.Equal(0.375, prop.SampleResult.X, 4);
                // 5 * 0.5 - 2 * 0.25 + 0.125 = 2.5 - 0.5 + 0.125 = 2.125.
                Assert.Equal(2.125, note.SampleResult.X, 4);
                // 100 * 0.25 = 25, from the texel at (10, 12).
                Assert.Equal(25.0, weakWall.SampleResult.X, 4);
                // Only the blue channel, -0.5, is picked up.
                Assert.Equal(-0.5, toughWall.SampleResult.X, 4);
            }
        }
    }
}
