/*
 * Samples one texel of a texture on each call, keeps the last 64 samples as a scrolling history,
 * and draws that history as a white dot trace into a 64x64 render target. Initialise must run
 * after the graphics device exists and before any other call, because it creates the sprite batch
 * and every render target. Sample reads the texel back from the GPU and passes it to UpdateBuffer.
 * UpdateBuffer shifts the history, recomputes AvgValue and MaxValueReal, rescales the trace and
 * redraws the signal view that the getters and Debug_Draw expose.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LorvoTec;

namespace blindgirl.Game
{
	internal class WaveMonitor
	{
		/// <summary>
		/// 64 is both the history length and the width and height of the signal view, so each
		/// history slot maps to one pixel column.
		/// </summary>
		const int BufferSize = 64;
		const int SizeRes = 16;
		
		private LorvoTec.Fourier m_Fourier;
		private Microsoft.Xna.Framework.GraphicsDeviceManager m_Graphics;
		private Microsoft.Xna.Framework.Graphics.SpriteBatch m_SpriteBatch;
		private Microsoft.Xna.Framework.Graphics.RenderTarget2D[] m_MonitorSampler;
		private Microsoft.Xna.Framework.Graphics.RenderTarget2D m_SignalView;
		private Microsoft.Xna.Framework.Graphics.RenderTarget2D m_FrequencyView;
		
		private Microsoft.Xna.Framework.Graphics.Texture2D m_Solid;
		
		public float[] m_AccWeights;
		public float m_Amplifier;
		private Microsoft.Xna.Framework.Graphics.Effect m_FloatEffect;
		private float m_MaxValue;
		
		public Microsoft.Xna.Framework.Vector2 Position;
		
		private float[] BufferRaw;
		public float[] Buffer;
		
		public float AvgValue;
		public float MaxValueReal;
		
		private bool m_First;
		
		/// <summary>
		/// GetData needs room for all 256 texels of a 16x16 single-float target, although only the
		/// first one is used.
		/// </summary>
		float[] rtData = new float[SizeRes * SizeRes];
		
		public WaveMonitor(Microsoft.Xna.Framework.GraphicsDeviceManager gfx)
		{
			m_Graphics = gfx;
			Position = new Microsoft.Xna.Framework.Vector2(0.0f, 0.0f);
			m_Fourier = new LorvoTec.Fourier();
			m_First = true;
			
			Buffer = new float[BufferSize];
			BufferRaw = new float[BufferSize];
			
			for (int i = 0; i < BufferSize; ++i)
			{
				Buffer[i] = 0;
				BufferRaw[i] = 0;
			}
			
			m_MonitorSampler = new RenderTarget2D[4];
			m_AccWeights = new float[BufferSize];
			m_Amplifier = 2.0f;
			m_MaxValue = 1.0f;
			AvgValue = 0.0f;
		}
		
		public Microsoft.Xna.Framework.Graphics.Texture2D GetSignalViewTexture()
		{
			return m_SignalView.GetTexture();
		}
		
		public Microsoft.Xna.Framework.Graphics.Texture2D GetFrequencyViewTexture()
		{
			return m_FrequencyView.GetTexture();
		}
		
		public void Initialise()
		{
			m_SpriteBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch(m_Graphics.GraphicsDevice);
			
			for (int i = 0; i < 4; ++i)
			{
				m_MonitorSampler[i] = new RenderTarget2D(m_Graphics.GraphicsDevice, SizeRes, SizeRes,
					1, SurfaceFormat.Single, RenderTargetUsage.PreserveContents);
			}
			
			m_SignalView = new RenderTarget2D(m_Graphics.GraphicsDevice, BufferSize, BufferSize,
				1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
			
			m_FrequencyView = new RenderTarget2D(m_Graphics.GraphicsDevice, BufferSize, BufferSize,
				1, SurfaceFormat.Color, RenderTargetUsage.PreserveContents);
			
			m_Solid = LorvoTec.TextureManager.GetInstance().Texture("Textures/white");
			
			m_FloatEffect = LorvoTec.ShaderManager.GetInstance().Shader("Shaders/FloatSpriteOut");
			
			for (int i = 0; i < BufferSize; ++i)
			{
				m_AccWeights[i] = 0.0f;
			}
		}
		
		/// <summary>
		/// Detaches the depth buffer for the off-screen draws and restores the previous one at the
		/// end; depth testing stays off afterwards.
		/// </summary>
		public void Sample(Texture2D tex)
		{
			m_Graphics.GraphicsDevice.RenderState.DepthBufferEnable = false;
			DepthStencilBuffer cur = m_Graphics.GraphicsDevice.DepthStencilBuffer;
			m_Graphics.GraphicsDevice.DepthStencilBuffer = null;
			
			// On the first call all four sampler targets are cleared to black, so the first three
			// readbacks return that cleared value.
			if (m_First)
			{
				m_First = false;
				for (int i = 0; i < 4; ++i)
				{
					m_Graphics.GraphicsDevice.SetRenderTarget(0, m_MonitorSampler[i]);
					m_Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.ClearOptions.Target,
						Microsoft.Xna.Framework.Graphics.Color.Black, 0.0f, 0);
				}
				
				m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
			}
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, m_MonitorSampler[0]);

			
			m_FloatEffect.Parameters["ColourFloat"].SetValue(new Vector4(1,1,1,1));
			m_SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.None, Microsoft.Xna.Framework.Graphics.SpriteSortMode.Immediate, Microsoft.Xna.Framework.Graphics.SaveStateMode.None);
			m_FloatEffect.Begin();
			m_FloatEffect.CurrentTechnique.Passes[0].Begin();
			// The 1x1 source rectangle at Position, truncated to whole pixels, is stretched over
			// the top-left 2x2 of the 16x16 target, and the float shader writes the value into the
			// Single-format surface.
			Rectangle destinationRectangle = new Rectangle(0, 0, 2, 2);
			
			Vector2 targetPos = Position;
			
			m_SpriteBatch.Draw(tex, destinationRectangle, new Rectangle((int)targetPos.X, (int)targetPos.Y, 1, 1), new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255));
			m_FloatEffect.CurrentTechnique.Passes[0].End();
			m_FloatEffect.End();
			m_SpriteBatch.End();
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
			
			// Rotates the ring so the target just drawn moves to slot 3 and slot 0 holds the one
			// drawn three calls earlier. With targets A to D, call 1 draws A and reads B, and only
			// call 4 reads A back, so every sample reaches UpdateBuffer three calls late.
			RenderTarget2D first = m_MonitorSampler[0];
			for (int i = 0; i < 3; ++i)
			{
				m_MonitorSampler[i] = m_MonitorSampler[i + 1];
			}
			m_MonitorSampler[3] = first;
			
			Texture2D new_texture = m_MonitorSampler[0].GetTexture();
			new_texture.GetData<float>(rtData);
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
			m_Graphics.GraphicsDevice.DepthStencilBuffer = cur;
			
			UpdateBuffer(rtData[0]);
		}
		
		
		public void UpdateBuffer(float SampleValue)
		{
			m_Graphics.GraphicsDevice.RenderState.DepthBufferEnable = false;
			DepthStencilBuffer cur = m_Graphics.GraphicsDevice.DepthStencilBuffer;
			m_Graphics.GraphicsDevice.DepthStencilBuffer = null;
			
			// The newest sample goes to index 0 and the oldest falls off index 63.
			for (int i = BufferSize - 1; i > 0; --i)
			{
				BufferRaw[i] = BufferRaw[i - 1];
			}
			BufferRaw[0] = SampleValue;

			
			float AvgValue = 0f;
			float MaxValue = 0f;
			for (int i = 0; i < BufferSize; ++i)
			{
				if (MaxValue < Math.Abs(BufferRaw[i]))
					MaxValue = Math.Abs(BufferRaw[i]);
				AvgValue += Math.Abs(BufferRaw[i]);
			}
			
			AvgValue = AvgValue / BufferSize;
			this.AvgValue = AvgValue;
			MaxValueReal = MaxValue;
			
			// Quiet signals are floored at 0.2, so the display does not magnify a near-silent
			// signal without limit.
			float DynamicRescaleThreshold = 0.2f;
			if (MaxValue < DynamicRescaleThreshold)
			{ MaxValue = DynamicRescaleThreshold; }
			
            // m_MaxValue moves 1.6% of the way per call toward twice the peak. Example: from 1.0
            // with a floored peak of 0.2 the target is 0.4, giving 1.0 + (0.4 - 1.0) * 0.016 =
            // 0.9904. Once settled, Buffer peaks near m_Amplifier / 2, which is 1.0 at the default
            // amplifier of 2.
            m_MaxValue += ((MaxValue * 2.0f) - m_MaxValue) * 0.016f;
			
			for (int i = 0; i < BufferSize; ++i)
			{
				Buffer[i] = BufferRaw[i] * m_Amplifier / m_MaxValue;
			}
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, m_SignalView);
			m_Graphics.GraphicsDevice.Clear(Microsoft.Xna.Framework.Graphics.ClearOptions.Target,
				Microsoft.Xna.Framework.Graphics.Color.Black, 0.0f, 0);
			
			m_SpriteBatch.Begin();
			
			for (int i = 0; i < BufferSize; ++i)
			{
				// Maps -1..1 to rows 0..64 around centre row 32, with values beyond that clamped
				// to rows 0..63; column i puts the newest sample at the left edge.
				float y = Buffer[i] * 32.0f + 32.0f;
				
				Rectangle destinationRectangle = new Rectangle(i, (int)MathHelper.Clamp(y, 0.0f, BufferSize - 1), 1, 1);
				m_SpriteBatch.Draw(m_Solid, destinationRectangle, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255));
			}
			
			m_SpriteBatch.End();
			
			m_Graphics.GraphicsDevice.SetRenderTarget(0, null);
			m_Graphics.GraphicsDevice.DepthStencilBuffer = cur;
		}
			
		/// <summary>
		/// The caller's batch must already have begun, and the average is printed over the top-left
		/// corner of the trace.
		/// </summary>
		public void Debug_Draw(SpriteBatch batch, Vector2 pos)
		{
			Texture2D tex = GetSignalViewTexture();
			Rectangle rect = new Rectangle(0,0,tex.Width,tex.Height);
			batch.Draw(tex, pos, rect, new Microsoft.Xna.Framework.Graphics.Color(255, 255, 255, 255));
			
			Microsoft.Xna.Framework.Graphics.SpriteFont font = LorvoTec.FontManager.GetInstance().Font(LorvoTec.FontEnum.MAIN);
			batch.DrawString(font, AvgValue.ToString(), pos, Microsoft.Xna.Framework.Graphics.Color.Aqua);
		}
	}
}
