/*
 * Wraps an XACT audio engine in a single lazily created instance that plays logo, music and effect
 * cues. Initialise must run first: it creates the engine, the logo banks and a listener and
 * emitter used for panning. LoadBanks then loads the music and effect banks and the two volume
 * categories, and sets a volatile flag last, so WaitForBanks can poll for it from another thread.
 * Update must be called every frame: it eases the engine's MusicDepth variable toward the
 * requested target and then pumps the engine.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using System.Threading;

namespace LorvoTec
{
	public class AudioManager
	{
		#region Members


		private static AudioManager Inst;
		/// <summary>
		/// False from Initialise until the final step of LoadBanks; volatile so a thread polling in
		/// WaitForBanks sees the write.
		/// </summary>
		private volatile bool m_BanksReady;
		private AudioEngine          m_Engine;
		private SoundBank    m_MusicSoundBank;

		private WaveBank m_MusicWaveBank;
		private SoundBank m_FxSoundBank;
		private WaveBank m_FxWaveBank;
		private SoundBank m_LogoSoundBank;
		private WaveBank m_LogoWaveBank;

		private AudioCategory m_MusicCategory;
		private AudioCategory m_DefaultCategory;

		//pan fx
		AudioListener m_PanListener;
		AudioEmitter m_PanEmitter;

		private Cue m_MusicCue;
		/// <summary>
		/// The value last sent to the engine as MusicDepth; only Update moves it toward the target.
		/// </summary>
		private float m_MusicDepth;
		private float m_MusicDepthTarget;

		private string m_Path;

		public static AudioManager GetInstance()
		{
			if (Inst == null)
			{
				Inst = new AudioManager();
			}
			return Inst;
		}

		#endregion

		private AudioManager()
		{
			m_MusicCue = null;
			m_MusicDepth = 0;
			m_MusicDepthTarget = 0;
		}

		public void WaitForBanks()
		{
			// Blocks the caller until LoadBanks has finished, checking once per millisecond.
			while (!m_BanksReady)
			{
				Thread.Sleep(1);
			}
		}

		public void Initialise(string Path,string ProjectName)
		{			
			// Path is prepended verbatim here and in LoadBanks, so it must already end with a
			// directory separator.
			m_Engine = new AudioEngine(Path + ProjectName);			

			m_Path = Path;
		
			m_BanksReady = false;
			// The four-argument constructor opens this wave bank for streaming (offset 0, packet
			// size 4) instead of loading it into memory.
			m_LogoWaveBank = new WaveBank(m_Engine, Path + "LogoWB.xwb", 0, 4);
			m_LogoSoundBank = new SoundBank(m_Engine, Path + "LogoSB.xsb");

			//pan/3d
			m_PanListener = new AudioListener();
			m_PanListener.Position = Vector3.Zero;
			m_PanListener.Forward = Vector3.Forward;
			m_PanListener.Up = Vector3.Up;
			m_PanListener.Velocity = Vector3.Zero;

			m_PanEmitter = new AudioEmitter();
			m_PanEmitter.Position = Vector3.Zero;
			m_PanEmitter.Forward = Vector3.Forward;
			m_PanEmitter.Up = Vector3.Up;
			m_PanEmitter.Velocity = Vector3.Zero;

			m_Engine.Update();
		}

		public void LoadBanks()
		{
			m_MusicSoundBank = new SoundBank(m_Engine, m_Path + "MusicSB.xsb");
			m_MusicWaveBank = new WaveBank(m_Engine, m_Path + "MusicWB.xwb");

			m_FxSoundBank = new SoundBank(m_Engine, m_Path + "SoundSB.xsb");
			m_FxWaveBank = new WaveBank(m_Engine, m_Path + "SoundWB.xwb");


			// SetMusicVolume and SetDefaultVolume use these categories, so they need LoadBanks to
			// have run.
			m_MusicCategory = m_Engine.GetCategory("Music");
			m_DefaultCategory = m_Engine.GetCategory("Default");
			m_BanksReady = true;
		}

		public void StartLogo(string LogoName)
		{
			Cue cue = m_LogoSoundBank.GetCue(LogoName);
			cue.Play();
		}

		public void StartMusic(string Name)
		{
			// Only the latest music cue is kept, and StopMusic acts only on that one.
			m_MusicCue = m_MusicSoundBank.GetCue(Name);
			m_MusicCue.Play();
		}
		public void StopMusic()
		{
			if(m_MusicCue != null)
				if(m_MusicCue.IsStopped == false)
					m_MusicCue.Stop(AudioStopOptions.Immediate);
		}
		/// <summary>
		/// Fire-and-forget; use PlayFXCue when the caller needs to stop or query the cue.
		/// </summary>
		public void PlayFX(string cue)
		{
			m_FxSoundBank.PlayCue(cue);
		}
		public Cue PlayFXCue(string cue)
		{
			Cue newCue = m_FxSoundBank.GetCue(cue);
			newCue.Play();
			return newCue;
		}
		public Cue PlayFXCuePan(string cue,int Pan)
		{
			Cue newCue = m_FxSoundBank.GetCue(cue);

			// Clamps the pan to -100..100; e.g. Pan 250 puts the emitter at (100,0,-10), far right
			// of the listener at the origin, and Pan 0 puts it straight ahead.
			int p = Pan;
			if (p < -100)
				p = -100;
			if (p > 100)
				p = 100;
			m_PanEmitter.Position = new Vector3(p,0,-10);
			newCue.Apply3D(m_PanListener, m_PanEmitter);
			newCue.Play();
			return newCue;
		}

		public Cue GetFXCue(string cue)
		{
			return m_FxSoundBank.GetCue(cue);
		}

		public void SetMusicDepth(float Depth)
		{
			// Only stores the target; the engine receives it gradually through Update.
			m_MusicDepthTarget = Depth;
		}
		public void SetMusicPitch(float Pitch)
		{
			m_Engine.SetGlobalVariable("MusicPitch", Pitch);
		}
		public void SetMusicVolume(float Volume)
		{
			m_MusicCategory.SetVolume(Volume);
		}
		public void SetDefaultVolume(float Volume)
		{
			m_DefaultCategory.SetVolume(Volume);
		}

		public void Update(float fDeltaTime)
		{
			float delta = Math.Abs(m_MusicDepth - m_MusicDepthTarget);
			// Moves 0.5 × fDeltaTime of the gap per call, e.g. depth 0, target 1, dt 0.016 gives
			// 0.008. Easing stops once within 0.1, so the value can settle up to 0.1 short of the
			// target.
			if (delta > 0.1)
			{
				//smooth the depth
				m_MusicDepth += (m_MusicDepthTarget - m_MusicDepth) * fDeltaTime * 0.5f;

				m_Engine.SetGlobalVariable("MusicDepth", m_MusicDepth);
			}

			m_Engine.Update();
		}

		public void SetVariable(string name, float value)
		{
			m_Engine.SetGlobalVariable(name, value);
		}

		public void Shutdown()
		{

		}


	}
}
