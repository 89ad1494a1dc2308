/*
 * Turns a world sampler's readings into a scrolling, auto-scaled waveform and decaying bar levels
 * that MonitorDraw reads. Init registers the sampler and this monitor with the GameWorld, and
 * Shutdown removes both. Each Update shifts one new sample into a 64-entry history and rescales it
 * into Buffer against a slowly tracking peak. It then runs Buffer through Fourier and accumulates
 * the weights into m_AccWeights.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using LorvoTec;

namespace blindgirl.Game
{
class WaveMonitor
	{
		public const int		BufferSize = 64;
		
		public WaveMonitor()
		{
			m_Fourier = new Fourier();
			m_First = true;

			Buffer = new float[BufferSize];
			BufferRaw = new float[BufferSize];
			for (int Count = 0; Count < BufferSize; ++Count)
			{
				Buffer[Count] = 0.0f;
				BufferRaw[Count] = 0.0f;
			}

			m_AccWeights = new float[BufferSize];

			m_Amplifier = 2.0f;
			m_MaxValue = 1.0f;

			AvgValue = 0.0f;

			m_WaveSampler = new WaveSampler();
			// Default mask; Update reads only the X component of the sample result.
			m_WaveSampler.SampleMask = new Vector4(1.0f, 1.0f, 1.0f, 0.0f);
		}

		/// <summary>
		/// Clears accumulated bar levels; the constructor's new array already starts at zero.
		/// </summary>
		public void Initialise()
		{
			for (int Count = 0; Count < BufferSize; ++Count)
			{
				m_AccWeights[Count] = 0.0f;
			}
		}

		public Vector2 Position
		{
			set
			{
				m_WaveSampler.SamplePos = value;
			}
		}

		public Vector4 WaveColour
		{
			set
			{
				m_WaveSampler.SampleMask = value;
			}
		}

		public void Init(GameWorld World)
		{
			World.RegisterSampler(m_WaveSampler);
			World.RegisterMonitor(this);
		}

		public void Shutdown(GameWorld World)
		{
			World.UnregisterSampler(m_WaveSampler);
			World.UnregisterMonitor(this);
		}

		//***********************************
		// Update()
		public void Update(float fDeltaTime)
		{
			float Val = m_WaveSampler.SampleResult.X;

			int Count;
			//push everything along one
			for (Count = BufferSize - 1; Count > 0;--Count)
			{
				BufferRaw[Count] = BufferRaw[Count - 1];
			}

			BufferRaw[0] = Val;
			
			//calc max val, and average.
			float Average = 0.0f;
			float MaxVal = 0.0f;
			for (Count = 0; Count < BufferSize; ++Count)
			{
				if (MaxVal < Math.Abs(BufferRaw[Count]))
				{
					MaxVal = Math.Abs(BufferRaw[Count]);
				}

				Average += Math.Abs(BufferRaw[Count]);
			}


			Average = Average / BufferSize;
			AvgValue = Average;

			MaxValueReal = MaxVal;

			// Floor on the peak, so during silence m_MaxValue cannot shrink toward zero and blow
			// up the division below.
			float Guard = 0.005f;

			if (MaxVal < Guard)
			{
				MaxVal = Guard;
			}

			// Eases m_MaxValue toward twice the peak at rate fDeltaTime. With a steady peak of
			// 0.25 it settles at 0.5, making Buffer's largest value 0.25*2/0.5 = 1.
			m_MaxValue += (MaxVal * 2 - m_MaxValue) * fDeltaTime;


			//scale buffer to maximium 1.0
			for (Count = 0; Count < BufferSize; ++Count)
			{
				Buffer[Count] = (BufferRaw[Count] * m_Amplifier) / m_MaxValue;
			}


			
			m_Fourier.Execute(Buffer,  128, BufferSize, 1);

			//work out weightings, brings them down automically		
			for (Count = 0; Count < BufferSize; ++Count)
			{
				// Adds each weight scaled by the current range, then decays by fraction
				// fDeltaTime, so a steady weight w settles near 2*w*m_MaxValue.
				m_AccWeights[Count] += (m_Fourier.m_Weights[Count] * m_MaxValue) * fDeltaTime * 2.0f;
				m_AccWeights[Count] -= m_AccWeights[Count] * fDeltaTime;
				
				
			}
		}
		
		public void Debug_Draw(SpriteBatch batch, Vector2 pos)
		{
		}

		
		//***********************************
		Fourier		m_Fourier;
		float		m_MaxValue;

		float[]		BufferRaw;
		
		public float[]		m_AccWeights;
		public float		m_Amplifier;

		public float[]		Buffer;
		public float		AvgValue;
		public float		MaxValueReal;

		bool		m_First;

		WaveSampler	m_WaveSampler;
	};
}
