/*
 * Timer is a value type that adds up delta times against a limit and counts as finished once the
 * total strictly exceeds it. TimerASR chains such timers through attack, sustain and release
 * phases, so Value ramps from 0 to 1, holds at 1, then falls back to 0. A second timer over the
 * summed durations drives Progress.
 */
using System;

namespace LorvoTec {
//------------------------------------------------------------
public struct Timer
{
	private float m_TimeAcc;
	private float m_TimeMax;

    //-----------------------------
    public Timer(float TimeMax)
    {
        m_TimeMax = TimeMax;
        m_TimeAcc = 0;
    }

    //-----------------------------
    public float TimeLeft()
    {
        return m_TimeMax - m_TimeAcc;
    }

    //-----------------------------
    public bool Update(float fDeltaTime)
    {
        m_TimeAcc += fDeltaTime;
        // Exceeding the limit, not reaching it, ends the timer, so with a limit of 1 a total of
        // exactly 1 still counts as running.
        return (m_TimeAcc > m_TimeMax);
    }

    //-----------------------------
	public bool IsFinished()
	{
		return m_TimeAcc > m_TimeMax;
	}

	//-----------------------------
	public float Progress()
	{
		float ret = m_TimeAcc / m_TimeMax;
		if (ret > 1) {
			ret = 1;
		}
		return ret;
	}

	//-----------------------------
	public float TimeElapsed()
	{
		return m_TimeAcc;
	}
}

//------------------------------------------------------------
public class TimerASR
{
  private enum ASRState {
    Attack,
    Sustain,
    Release,
  }
  private ASRState m_State;
  private float m_SustainTime;
	private float m_ReleaseTime;
  private Timer m_Timer;
	private Timer m_TotalTimer;


    //-----------------------------
    public TimerASR(float AttackTime, float SustainTime, float ReleaseTime)
    {
        m_State = ASRState.Attack;
        m_Timer = new Timer(AttackTime);

        m_TotalTimer = new Timer(AttackTime + SustainTime + ReleaseTime);

        m_SustainTime = SustainTime;
        m_ReleaseTime = ReleaseTime;
    }

  //---------------------
	public float Progress()
	{
		return m_TotalTimer.Progress();
	}

	//-----------------------------
	public void ForceRelease()
	{
		// Release can start early from any phase. The total timer is not adjusted, so Progress may
		// be below 1 when IsFinished turns true.
		m_State = ASRState.Release;
		m_Timer = new Timer(m_ReleaseTime);
	}

	//-----------------------------
	public void Update(float Time)
	{
        m_TotalTimer.Update(Time);
        // At most one phase change happens per call, and each new phase starts from zero, so time
        // past the end of a phase is dropped. With an attack of 1 and a single step of 1.5,
        // sustain begins with nothing elapsed.
        m_Timer.Update(Time);

        if (m_Timer.IsFinished()) {
			switch (m_State) {
				case ASRState.Attack:
					m_State = ASRState.Sustain;
					m_Timer = new Timer(m_SustainTime);
					break;
				case ASRState.Sustain:
					ForceRelease();
					break;
				case ASRState.Release: //wait till finished flag is read, in case we want to clean up
					break;
			}
        }
	}

    //-----------------------------
    public bool IsFinished()
    {
        return (m_State == ASRState.Release && m_Timer.IsFinished());
    }



	//given a "Value" that is from 0 to 1
	public float Value()
	{
		switch (m_State) {
			case ASRState.Attack:
				return m_Timer.Progress();
			case ASRState.Sustain:
				return 1.0f;
			case ASRState.Release:
				float q = 1 - m_Timer.Progress();
				if (q < 0) {
					q = 0;
				}
				return q;
		}

		return 0.0f;
	}
}


//------------------------------------------------------------
}
