/*
 * Chains full-screen GPU passes over pairs of render targets. Each SlabUnit holds two targets: a
 * pass draws into Target and reads the previous result from Texture, and Swap exchanges them after
 * each pass. SlabProcess runs its SlabOps in the order they were added. Each op binds its result
 * unit's Target, draws its input unit's Texture through an effect and then swaps, so a later op
 * that reads that unit sees the new image.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Gpu
{
    public class SlabUnit
    {
        /// <summary>
        /// Written by the next pass; m_Next holds the last finished pass and is what Texture
        /// returns.
        /// </summary>
        RenderTarget2D m_Current;
        RenderTarget2D m_Next;

        public SlabUnit(GraphicsDevice device, int Width, int Height, SurfaceFormat format)
        {
            // PreserveContents keeps each target's pixels while other targets are bound, which the
            // ping-pong reads depend on.
            m_Current = new RenderTarget2D(device, Width, Height, false, format, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            m_Next = new RenderTarget2D(device, Width, Height, false, format, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
        }

        public void Swap()
        {
            RenderTarget2D temp = m_Current;
            m_Current = m_Next;
            m_Next = temp;
        }

        public Texture2D Texture { get { return m_Next; } }
        public RenderTarget2D Target { get { return m_Current; } }
    }

    public class SlabProcess
    {
        List<SlabOp> m_Slabs;
        GraphicsDevice m_Device;
        SpriteBatch m_Batch;

        public SlabProcess(GraphicsDevice device)
        {
            m_Slabs = new List<SlabOp>();
            m_Batch = new SpriteBatch(device);
            m_Device = device;
        }

        public void AddSlabOp(SlabOp op)
        {
            m_Slabs.Add(op);
        }

        /// <summary>
        /// Adds the same instance Repeats times, so every entry shares one state: a JustOnce op
        /// added with 5 repeats runs only on its first entry and is skipped from then on.
        /// </summary>
        public void AddSlabOp(SlabOp op, int Repeats)
        {
            for (int i = 0; i < Repeats; i++)
                m_Slabs.Add(op);
        }

        public void Execute()
        {
            // Ops run in list order; an op whose single JustOnce run is done is skipped every
            // time.
            foreach (SlabOp slab in m_Slabs)
            {
                if (slab.CanExecute)
                    slab.Process(m_Device, m_Batch);
            }
        }
    }

    public class SlabOp
    {
        SlabUnit m_Result;
        SlabUnit m_Input;

        bool m_JustOnce;
        bool m_CanExecute;

        protected Effect m_Effect;

        public SlabOp(SlabUnit From, SlabUnit To, Effect fx)
        {
            // Taken from the input unit; for example 256 by 128 gives TextureResolution (256, 128,
            // 0.00390625, 0.0078125), with the texel size in the last two components.
            float width = From.Target.Width;
            float height = From.Target.Height;

            m_CanExecute = true;
            m_JustOnce = false;

            m_Effect = fx;
            // A null effect is allowed here, as SlabOpClear passes one, and the parameter is set
            // only if the effect declares it.
            if( m_Effect != null)
            {
                EffectParameter param = fx.Parameters["TextureResolution"];
                if (param != null)
                    param.SetValue(new Vector4(width, height, 1.0f/width, 1.0f/height));
            }


            m_Result = To;
            m_Input = From;
        }

        public Effect Effect { get { return m_Effect; } }
        public bool JustOnce { set { m_JustOnce = value; } }
        public bool CanExecute { get { return m_CanExecute; } }

        /// <summary>
        /// The swap after drawing is what makes the new output visible as m_Result.Texture to the
        /// next op.
        /// </summary>
        public void Process(GraphicsDevice Device, SpriteBatch Batch)
        {
            Device.SetRenderTarget(m_Result.Target);

            DoProcess(Device, Batch);

            m_Result.Swap();

            if (m_JustOnce)
                m_CanExecute = false;
        }

        protected virtual void DoProcess(GraphicsDevice Device, SpriteBatch Batch)
        {
            // Opaque blending overwrites the target instead of mixing with what it held.
            Batch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, m_Effect);

            // Draw a quad the size of the render target, using the image, and do the blur effect on top
            Texture2D texture = m_Input.Texture;

            // Source and destination rectangles share the input's size at the origin, so the image
            // is copied one texel per pixel without scaling.
            Rectangle rect = new Rectangle(0, 0, texture.Width, texture.Height);

            Batch.Draw(texture, rect, rect, Color.White);

            Batch.End();
        }
    }


    class SlabOpClear : SlabOp
    {
        Color m_Colour;

        /// <summary>
        /// Uses the same unit as input and result. Device.Clear fills only the currently bound
        /// Target, and the swap then exposes the cleared surface as Texture.
        /// </summary>
        public SlabOpClear( SlabUnit To, Color col) : base(To, To, null)
        {
            m_Colour = col;
        }
        
        protected override void DoProcess(GraphicsDevice Device, SpriteBatch Batch)
        {
            Device.Clear(m_Colour);
        }
    }

    public class SlabOp2 : SlabOp
    {
        EffectParameter m_TexParam;
        SlabUnit m_Input2;

        public SlabOp2(SlabUnit From, SlabUnit From2, SlabUnit To, Effect fx) : base(From, To, fx)
        {
            m_Input2 = From2;
            // Looked up once; unlike the base class, this requires a non-null effect.
            m_TexParam = m_Effect.Parameters["SecondTexture"];
        }

        protected override void DoProcess(GraphicsDevice Device, SpriteBatch Batch)
        {
            // set second texture as param
            m_TexParam.SetValue(m_Input2.Texture);

            base.DoProcess(Device, Batch);
        }
    }
}
