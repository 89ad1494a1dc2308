/*
 * Runs a 512-by-512 GPU fluid simulation and displays its result. DoInit builds the simulation and
 * loads the effect used to seed it. On frames where the simulation reports First, Draw fills its
 * slab with a noise texture drawn through that effect plus some text, and fills its visual slab
 * with the same text. Every frame Draw then steps the simulation, copies its view slab into the
 * shared render buffer, and finishes with debug and base drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using LorvoTec;
using LorvoTec.Gpu;
using LorvoTec.Collision;



namespace blindgirl.GameStates
{
    class GameStateMain : GameStateBase
    {
        private SpriteBatch m_SpriteBatch;

        private FluidSim m_Sim;
        private Effect m_Effect;


        public GameStateMain()
            : base()
        {
        }

        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);

            int dim = 512;

            m_Sim = new FluidSim(m_Graphics.GraphicsDevice, dim);


            m_Effect = ShaderManager.GetInstance().Shader("GPGPU\\FluidInitTex");

            float w = dim;
            float h = dim;
            var TextureResolution = m_Effect.Parameters["TextureResolution"];
            // The parameter is checked because the effect may not declare it. For dim 512 it gets
            // (512, 512, 1/512, 1/512), the texture size and texel size.
            if (TextureResolution != null) TextureResolution.SetValue(new Vector4(w, h, 1 / w, 1 / h));

        }


        /// <param name="fDeltaTime"></param>
        public override void Update(float fDeltaTime)
        {
            base.Update(fDeltaTime);

        }


        public override void Draw()
        {
            // set the render target and clear the buffer
            if (m_Sim.First)
            {
                m_Graphics.GraphicsDevice.SetRenderTarget(m_Sim.Slab.Target);
                m_Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);


                Texture2D tex = TextureManager.GetInstance().Texture("Textures\\noise");

                // Immediate mode is needed so the effect pass applied next stays in force for the
                // following draw, instead of being overridden by the batch at End.
                m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);

                m_Effect.CurrentTechnique.Passes[0].Apply();

                Rectangle srcRect = new Rectangle( 0 , 0, tex.Width, tex.Height );
                Rectangle targetRect = new Rectangle(0, 0, m_Sim.Slab.Target.Width, m_Sim.Slab.Target.Height);

                m_SpriteBatch.Draw(tex, targetRect, srcRect, Microsoft.Xna.Framework.Color.Black);

                SpriteFont font = FontManager.GetInstance().Font("Fonts/PoemText");
                m_SpriteBatch.DrawString(font, "The quick brown fox", new Vector2(10, 200), Color.White);
                m_SpriteBatch.DrawString(font, "Girl prower ", new Vector2(10, 300), Color.White);
                m_SpriteBatch.DrawString(font, "some thing some thing some TRTEWTR", new Vector2(50, 400), Color.White);

                m_SpriteBatch.End();

                m_Sim.Slab.Swap();

                // The visual slab gets the text alone, drawn with default sprite settings and no
                // custom effect.
                m_Graphics.GraphicsDevice.SetRenderTarget(m_Sim.VisualSlab.Target);
                m_Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Black);

                m_SpriteBatch.Begin();

                m_SpriteBatch.DrawString(font, "The quick brown fox", new Vector2(10, 200), Color.White);
                m_SpriteBatch.DrawString(font, "Girl prower ", new Vector2(10, 300), Color.White);
                m_SpriteBatch.DrawString(font, "some thing some thing some TRTEWTR", new Vector2(50, 400), Color.White);

                m_SpriteBatch.End();

                m_Sim.VisualSlab.Swap();

                m_Graphics.GraphicsDevice.SetRenderTarget(null);

            }


            // Runs every frame, whether or not the seeding above happened.
            m_Sim.Simulate();


            // Now copy it to a target
            RenderTarget2D target = RenderTargetManager.GetInstance().Target(RT.RenderBuffer);

            m_Graphics.GraphicsDevice.SetRenderTarget(target);

            Texture2D finalTex = m_Sim.ViewSlab.Texture;

            m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            Rectangle src = new Rectangle(0, 0, finalTex.Width, finalTex.Height);
            // Source and destination are the same rectangle, so the view texture is copied
            // unscaled into the top-left of the render buffer.
            m_SpriteBatch.Draw(finalTex, src, src, new Color(255, 255, 255, 255));

            m_SpriteBatch.End();

            Debug.GetInstance().Draw2D(m_Graphics.GraphicsDevice);

            // super draw
            base.Draw();
        }
    }
}
