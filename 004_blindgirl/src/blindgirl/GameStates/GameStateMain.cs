/*
 * Runs the GPU fluid simulation. While m_Sim.First is true, Draw seeds the simulation slab with a
 * noise texture through the FluidInitTex shader and writes the same three text lines into both the
 * simulation and visual slabs. It then steps the simulation once per Draw and copies the view slab
 * into RT.ZERO. Update adds nothing to the base class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using LorvoTec;
using LorvoTec.Gpu;

using blindgirl.Game;

using blindgirl.Game.Object;
using LorvoTec.Hud;

namespace blindgirl.GameStates
{
    class GameStateMain : GameStateBase
    {
        SpriteBatch m_SpriteBatch;

        FluidSim m_Sim;

        Effect m_Effect;

        public GameStateMain()
            : base()
        {
        }


        protected override void DoInit()
        {
            m_SpriteBatch = new SpriteBatch(m_Graphics.GraphicsDevice);
            
            // The map size sets both the FluidSim size and the shader's TextureResolution.
            int MapSize = 512;

		    m_Sim = new FluidSim(m_Graphics.GraphicsDevice, MapSize);
            m_Effect = ShaderManager.GetInstance().Shader("GPGPU\\FluidInitTex");

            float x = MapSize;
            float y = MapSize;

		    // The parameter is set only if the shader declares it. For 512 the value is (512, 512,
		    // 1/512, 1/512), so the shader gets both the size and the texel step.
		    EffectParameter tr = m_Effect.Parameters["TextureResolution"];
            if (tr != null)
            {
                tr.SetValue(new Vector4(x, y, 1.0f / x, 1.0f / y));
            }
        }


        public override void Update(float fDeltaTime)
        {
            base.Update(fDeltaTime);
        }

        public override void Draw()
        {
            if (m_Sim.First == true)
		    {
			    m_Graphics.GraphicsDevice.SetRenderTarget(0, m_Sim.Slab.Target);
                m_Graphics.GraphicsDevice.Clear(Color.Black);

			    Texture2D Background = TextureManager.GetInstance().Texture("Textures\\noise");

			    m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
			    m_Effect.Begin();
                m_Effect.CurrentTechnique.Passes[0].Begin();

                Rectangle Rect = new Rectangle(0, 0, Background.Width, Background.Height);
                Rectangle DestRect = new Rectangle(0, 0, m_Sim.Slab.Target.Width, m_Sim.Slab.Target.Height);
			    // The noise is stretched from its own size to the slab target's size and drawn
			    // with a black tint inside the FluidInitTex pass; the text follows in the same
			    // pass.
			    m_SpriteBatch.Draw(Background, DestRect, Rect, Color.Black);

                SpriteFont font = FontManager.GetInstance().Font("Fonts/PoemText");

                m_SpriteBatch.DrawString(font, "The quick brown fox", new Vector2(10.0f, 200.0f), Color.White );
                m_SpriteBatch.DrawString(font, "Girl prower ", new Vector2(10.0f, 300.0f), Color.White );
                m_SpriteBatch.DrawString(font, "some thing some thing some TRTEWTR", new Vector2(50.0f, 400.0f), Color.White );

			    m_Effect.CurrentTechnique.Passes[0].End();
			    m_Effect.End();
			    m_SpriteBatch.End();
			
			    // Swap is called after each slab is written.
			    m_Sim.Slab.Swap();
			
			    m_Graphics.GraphicsDevice.SetRenderTarget(0, m_Sim.VisualSlab.Target);
                m_Graphics.GraphicsDevice.Clear(Color.Black);

			    m_SpriteBatch.Begin();

                m_SpriteBatch.DrawString(font, "The quick brown fox", new Vector2(10.0f, 200.0f), Color.White );
                m_SpriteBatch.DrawString(font, "Girl prower ", new Vector2(10.0f, 300.0f), Color.White );
                m_SpriteBatch.DrawString(font, "some thing some thing some TRTEWTR", new Vector2(50.0f, 400.0f), Color.White );


                m_SpriteBatch.End();

			    m_Sim.VisualSlab.Swap();

			    // The target goes back to the back buffer (null) once seeding ends.
			    m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
		    }

		    // The simulation advances once per Draw call, not per Update.
		    m_Sim.Simulate();

            RenderTarget2D RTZero = RenderTargetManager.GetInstance().Target(RT.ZERO);
            m_Graphics.GraphicsDevice.SetRenderTarget(0, RTZero);
		    Texture2D Texture = m_Sim.ViewSlab.Texture;

		    m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
            Rectangle TexRect = new Rectangle(0, 0, Texture.Width, Texture.Height);

            // The view slab is drawn 1:1 at its own size into RT.ZERO with no blending.
            m_SpriteBatch.Draw(Texture, TexRect, TexRect, new Color((byte)255, (byte)255, (byte)255, (byte)255));
            
            m_SpriteBatch.End();

            Debug.GetInstance().Draw2D(m_Graphics.GraphicsDevice);
            
            base.Draw();
        }
    }
}
