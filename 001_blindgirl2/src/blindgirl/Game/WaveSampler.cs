/*
 * Reads single texels of a GPU wave texture back to the CPU for many probe points at once. Each
 * WaveSampler is given one pixel slot in a 16x16 grid, and Sample copies the texel under every
 * sampler's position into its slot of a small two-float target. Sample then rotates four such
 * targets and reads back the one drawn three calls earlier. Once a sampler has been drawn enough
 * times, the two floats read for it go into SampleResult and its ProcessData hook runs, which
 * WaveSamplerBuffered uses to keep a result history.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using LorvoTec;

namespace blindgirl.Game
{
    /// <summary>
    /// Probe state shared with WaveSamplerComposite: SamplePos and SampleMask are inputs, SampleID
    /// is the slot index given by AddSampler, SampleCount counts draws, and SampleResult holds the
    /// latest read-back pair with Z and W set to zero.
    /// </summary>
    class WaveSampler
    {
        public WaveSampler()
        {
            SampleCount = 0;
            SampleID = 0;
            SamplePos = new Vector2(0.0f, 0.0f);
            SampleResult = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            // The default mask is nonzero only in X; Sample passes it to the shader as the draw
            // colour.
            SampleMask = new Vector4(1.0f, 0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Sample calls this after each new SampleResult; the base does nothing.
        /// </summary>
        public virtual void ProcessData()
        { 
        }

        public Vector2 SamplePos;
        public Vector4 SampleResult;
        public Vector4 SampleMask;
        public int SampleCount;
        public int SampleID;
    }

    class WaveSamplerBuffered : WaveSampler
    {
        /// <summary>
        /// BufferSize must be at least 1, because ProcessData always writes index 0.
        /// </summary>
        public WaveSamplerBuffered(int BufferSize)
        {
            m_Buffer = new Vector4[BufferSize];
            m_BufferSize = BufferSize;
        }

        /// <summary>
        /// Shifts every entry one place towards the end, dropping the oldest, then stores the
        /// newest at index 0, so [a, b, c] with a new result r becomes [r, a, b]. Walking from the
        /// end downwards moves each value before it is overwritten.
        /// </summary>
        public override void ProcessData()
        {
            for (int i = m_BufferSize - 1; i > 0; i--)
            {
                m_Buffer[i] = m_Buffer[i-1];
            }

            m_Buffer[0] = SampleResult;
        }

        public int BufferSize { get { return m_BufferSize; } }
        /// <summary>
        /// Returns the live array, so holders of it see later shifts.
        /// </summary>
        public Vector4[] Buffer { get { return m_Buffer; } }

        private int m_BufferSize;
        private Vector4[] m_Buffer;
    }

    /// <summary>
    /// One pixel of the 16x16 readback grid; Active marks it as held by a sampler.
    /// </summary>
    class WaveSamplerSlot
    {
        public Rectangle DestRect;
        public bool Active;
    }

    class WaveSamplerComposite
    {
        /// <summary>
        /// TargetRes squared gives 256 slots, and each Vector2 pixel holds two floats, which sizes
        /// the readback buffer and its indexing.
        /// </summary>
        const int TargetRes = 16;
        const int TargetCount = 4;
        const SurfaceFormat TargetFormat = SurfaceFormat.Vector2;
        const int TargetSizeInBytes = 8;
        const int DataSizeInFloats = 2;

        public WaveSamplerComposite(GraphicsDevice device, WaveSpace space)
        {
            m_SamplerState = new SamplerState();
            m_SamplerState.Filter = TextureFilter.Point;

            m_Space = space;
            m_GraphicsDevice = device;
            m_Samplers = new List<WaveSampler>();

            // m_UsedTarget records whether a target has been drawn into, so readback skips targets
            // that have never been drawn.
            m_UsedTarget = new bool[TargetCount];
            m_SamplerTarget = new RenderTarget2D[TargetCount];
            for (int j = 0; j < TargetCount; j++)
            {
                // no multisampling: MonoGame renders nothing into a target asked for 1 sample
                m_SamplerTarget[j] = new RenderTarget2D(m_GraphicsDevice, TargetRes, TargetRes, false, TargetFormat, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
                m_UsedTarget[j] = false;
            }

            m_TargetData = new float[TargetRes * TargetRes * DataSizeInFloats];
            m_FloatEffect = ShaderManager.GetInstance().Shader("Shaders/FloatSpriteOut");
            m_FloatEffect.Parameters["ColourFloat"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            // The resolution and its reciprocal give (16, 16, 0.0625, 0.0625).
            Vector4 TextureResData = new Vector4((float)TargetRes, (float)TargetRes, 1.0f / (float)TargetRes, 1.0f / (float)TargetRes);
            m_FloatEffect.Parameters["TextureResolution"].SetValue(TextureResData);

            m_Slots = new List<WaveSamplerSlot>();

            // Slots are added row by row, so the slot index is y * 16 + x, matching the readback
            // indexing in Sample.
            for (int i = 0; i < TargetRes; i++)
            {
                for (int l = 0; l < TargetRes; l++)
                {
                    WaveSamplerSlot slot = new WaveSamplerSlot();
                    slot.DestRect = new Rectangle(l, i, 1, 1);
                    slot.Active = false;
                    m_Slots.Add(slot);
                }
            }
        }

        /// <summary>
        /// Gives the sampler the first free slot and resets its count so readback waits for fresh
        /// draws; when all 256 slots are taken, the sampler is not added and its SampleID is left
        /// unchanged.
        /// </summary>
        public void AddSampler(WaveSampler samp)
        {
            //assign a slot to the sampler


            for (int i = 0; i < m_Slots.Count; i++)
            {
                if (m_Slots[i].Active == false)
                {
                    m_Slots[i].Active = true;
                    samp.SampleID = i;
                    samp.SampleCount = 0;
                    m_Samplers.Add(samp);
                    return;
                }
            }
        }

        /// <summary>
        /// The slot is freed only for a registered sampler, so a second call for the same sampler
        /// does nothing; the freed slot goes to the next AddSampler.
        /// </summary>
        public void RemoveSampler(WaveSampler samp)
        {
            bool found = false;
            foreach (WaveSampler s in m_Samplers)
            {
                if (s == samp)
                {
                    found = true;
                    break;
                }
            }

            if (found)
                m_Samplers.Remove(samp);
            else
                return; // this sampler is not added!

            m_Slots[samp.SampleID].Active = false;

        }

        /// <summary>
        /// After Sample this is the oldest target, the one just read back, not the one just drawn.
        /// </summary>
        public Texture2D DebugTexture
        {
            get
            {
                return m_SamplerTarget[0];
            }
        }

        /// <summary>
        /// Call once per step with the texture to probe; results lag the draws, since readback
        /// comes from a target drawn three calls earlier.
        /// </summary>
        public void Sample(Texture2D tex, SpriteBatch batch)
        {
            m_GraphicsDevice.SetRenderTarget(m_SamplerTarget[0]);
            // Clearing first leaves unused slots at zero.
            m_GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 0.0f, 0);
            m_UsedTarget[0] = true;

            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            m_FloatEffect.CurrentTechnique.Passes[0].Apply();
            m_GraphicsDevice.SamplerStates[0] = m_SamplerState;
            m_GraphicsDevice.SamplerStates[1] = m_SamplerState;
            m_GraphicsDevice.SamplerStates[2] = m_SamplerState;

            foreach (WaveSampler samp in m_Samplers)
            {
                Rectangle dst = m_Slots[samp.SampleID].DestRect;
                // The position is converted and truncated to one source texel, which is drawn into
                // the sampler's one-pixel slot.
                Vector2 v2 = m_Space.WorldToTexutre(samp.SamplePos);
                Rectangle src = new Rectangle((int)v2.X, (int)v2.Y, 1, 1);

                Vector4 mask = samp.SampleMask * 0.01f; // adjust precision
                batch.Draw(tex, dst, src, new Color(mask));

                // Counts draws; the readback below checks this count to know whether the target it
                // reads already contained this sampler.
                samp.SampleCount++;
            } // foreach
            batch.End();

            m_GraphicsDevice.SetRenderTarget(null);
            // all samples fetch to target[0], sample is valid

            // now save the data out and run the pipeline
            
            
            // flip targets along one
            RenderTarget2D last = m_SamplerTarget[0];
            bool wasUsed = m_UsedTarget[0];
            // Rotates the ring left by one: with A, B, C, D and A just drawn, the order becomes B,
            // C, D, A, so A reaches index 0 again three calls later.
            for (int i = 0; i < 3; i++)
            {
                m_SamplerTarget[i] = m_SamplerTarget[i + 1];
                m_UsedTarget[i] = m_UsedTarget[i + 1];
            }
            m_SamplerTarget[3] = last;
            m_UsedTarget[3] = wasUsed;

   
            // On the fourth call, target 0 is the one drawn on the first call and the first with
            // its flag set; the earlier calls read nothing.
            if (m_UsedTarget[0])
            { // extract results
                m_SamplerTarget[0].GetData<float>(m_TargetData);
            }

            foreach (WaveSampler samp in m_Samplers)
            {
                // More than four draws guarantees that the sampler was present in the target read,
                // which was drawn three calls earlier; a new sampler, or one in a reused slot,
                // gets no result until then.
                if (samp.SampleCount > TargetCount)
                {
                    // extract result data
                    Rectangle dst = m_Slots[samp.SampleID].DestRect;
                    // Slot (3, 2) gives (3 + 2 * 16) * 2 = 70, so X and Y come from floats 70 and
                    // 71.
                    int i = (dst.X + dst.Y * TargetRes) * DataSizeInFloats; // 2 floats per pixel
                    samp.SampleResult.X = m_TargetData[i];
                    samp.SampleResult.Y = m_TargetData[i+1];
                    samp.SampleResult.Z = 0.0f;
                    samp.SampleResult.W = 0.0f;

                    samp.ProcessData();
                }
            } // foreach
           
        }

        private GraphicsDevice m_GraphicsDevice;
        private WaveSpace m_Space;
        private RenderTarget2D[] m_SamplerTarget;
        private bool[] m_UsedTarget;

        private Effect m_FloatEffect;

        private SamplerState m_SamplerState;

        private float[] m_TargetData;

        private List<WaveSampler> m_Samplers;
        private List<WaveSamplerSlot> m_Slots;
    }
}
