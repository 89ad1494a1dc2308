/*
 * Runs a feedback filter on the GPU by ping-ponging two render targets: each frame the echo shader
 * reads last frame's result along with the current wave field and wave map, and writes a new
 * result that other code reads through GetTexture. Initialise must run before DrawSim, because it
 * creates the targets and looks up the shader and its parameters. GetTexture returns null until
 * DrawSim has run once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LorvoTec;

namespace blindgirl.Game
{
	class EnvironmentEcho
	{
		GraphicsDevice m_GraphicsDevice;

		public int m_Width, m_Height;


		int iPrev, iCurr;

		bool m_First;
		

		Effect			m_EchoEffect;
		EffectParameter m_WaveTextureParam;
		EffectParameter m_MapTextureParam;
		EffectParameter m_EchoParams;

		// CURRENT TEXTURE - CHANGED DURING FRAME
		Texture2D	m_CurrentTexture;



		/// <summary>
		/// PreserveContents lets the previous frame's output survive while the other target is
		/// being rendered.
		/// </summary>
		RenderTarget2D[] m_Target;


		public EnvironmentEcho( GraphicsDevice gfx )
		{
			m_GraphicsDevice = gfx;


			m_First = true;

			m_Target = new RenderTarget2D[2];
		}


		public void Initialise( int Width, int Height )
		{
			// LOAD SHADERS AND SET UP EFFECTS
			m_Width = Width;
			m_Height = Height;

			for( int i = 0; i<2; i++ )
			{
				m_Target[i] = new RenderTarget2D( m_GraphicsDevice, 
					m_Width, m_Height, 1, SurfaceFormat.HalfVector4, RenderTargetUsage.PreserveContents );
			}


			iPrev = 0;
			iCurr = 1;

			m_EchoEffect = ShaderManager.GetInstance().Shader( "Shaders/EchoEffect" );
			m_WaveTextureParam = m_EchoEffect.Parameters[ "WaveTexture" ];
			m_MapTextureParam = m_EchoEffect.Parameters[ "MapTexture" ];
			m_EchoParams = m_EchoEffect.Parameters[ "EchoParams" ];

		}


		// Run the filter on the initialised rendertargets in a sim stage (sprite draws here)
		// WaveField is the current wavefield of the world

		public void DrawSim( Texture2D WaveField, Texture2D WaveMap, float fTime, 
			SpriteBatch Batch )
		{
			// Save previous stat
			m_GraphicsDevice.RenderState.DepthBufferEnable = false;
			// The depth-stencil buffer is detached while drawing into the targets and put back at
			// the end.
			DepthStencilBuffer StoredDepth = m_GraphicsDevice.DepthStencilBuffer;		
			m_GraphicsDevice.DepthStencilBuffer = null;


			// Both targets are cleared to black on the first frame, so the feedback starts from
			// black.
			if( m_First )
			{
				m_First = false;

				m_GraphicsDevice.SetRenderTarget( 0, m_Target[iCurr] );
				m_GraphicsDevice.Clear( ClearOptions.Target, Color.Black, 0.0f, 0 );

				m_GraphicsDevice.SetRenderTarget( 0, m_Target[iPrev] );
				m_GraphicsDevice.Clear( ClearOptions.Target, Color.Black, 0.0f, 0 );

				m_GraphicsDevice.SetRenderTarget( 0, null );
			}


			// Swap the targets around
			int iTemp = iPrev;
			// After the swap, iPrev is the target written last frame and iCurr is the one written
			// now. For example, with iPrev 0 and iCurr 1 on entry, the shader reads target 1 and
			// writes target 0.
			iPrev = iCurr;
			iCurr = iTemp;

			// Take the old texture and blend it with the wave field for this frame
			Texture2D otherTexture = m_Target[ iPrev ].GetTexture();

			m_GraphicsDevice.SetRenderTarget( 0, m_Target[ iCurr ] );

			Batch.Begin( SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None );

			m_WaveTextureParam.SetValue( WaveField );
			m_MapTextureParam.SetValue( WaveMap );


			// Size of one texel in UV units, e.g. 1/256 for a 256-wide target, passed in
			// EchoParams x and y with the frame time in z.
			Vector2 PixelOffset = new Vector2( 1.0f / m_Target[ iPrev ].Width, 1.0f / m_Target[ iPrev ].Height );


			m_EchoParams.SetValue( new Vector4( PixelOffset.X, PixelOffset.Y, fTime, 0.0f ) );

			m_EchoEffect.Begin();
			m_EchoEffect.CurrentTechnique.Passes[ 0 ].Begin();

			Rectangle Dst = new Rectangle( 0, 0, m_Target[ iCurr ].Width, m_Target[ iCurr ].Height );
			Batch.Draw( otherTexture, Dst, null, Color.White );

			m_EchoEffect.CurrentTechnique.Passes[ 0 ].End();
			m_EchoEffect.End();

			Batch.End();


			// Restore state
			m_GraphicsDevice.SetRenderTarget( 0, null );
			m_GraphicsDevice.DepthStencilBuffer = StoredDepth;

			m_CurrentTexture = m_Target[ iCurr ].GetTexture();
		}



		public Texture2D GetTexture()
		{
			return m_CurrentTexture;
		}
	}
}
