/*
 * Tracks a timed camera zoom and turns it into a height fraction. SetZoomIn or SetZoomOut restarts
 * the Timer with the given duration and picks the state. Update advances that timer each frame,
 * and FractionHeight reads the timer's Progress according to the state.
 */
using System;
using LorvoTec;

namespace blindgirl.Game
{
    public class CameraOffsetState
    {
        private CameraState m_State;
        private Timer m_Timer;

        public CameraOffsetState( )
        {
            m_State = CameraState.Normal;
            m_Timer = new Timer(0.1f);

        }

        public void SetZoomIn(float fTime)
        {
            m_Timer = new Timer(fTime) ;
            m_State = CameraState.ZoomIn;
        }

        public void SetZoomOut(float fTime)
        {
            m_Timer = new Timer(fTime) ;
            m_State = CameraState.ZoomOut;
        }

        public void Update(float fDeltaTime)
        {
            m_Timer.Update(fDeltaTime);
            // When the timer finishes, only ZoomIn changes state, dropping back to Normal so
            // FractionHeight returns 0. ZoomOut stays put and keeps reporting the finished timer's
            // Progress.
            if (m_Timer.IsFinished())
            {
                switch (m_State)
                {
                    case CameraState.Normal:
                        break;
                    case CameraState.ZoomIn:
                        m_State = CameraState.Normal;
                        break;
                    case CameraState.ZoomOut:
                        break;
                }
            }
        }

        public float FractionHeight()
        {
            switch (m_State)
            {
                case CameraState.Normal:
                    return 0f;
                case CameraState.ZoomIn:
                    // ZoomIn runs the opposite way to ZoomOut: it falls as Progress rises.
                    return 1f - m_Timer.Progress();
                case CameraState.ZoomOut:
                    return m_Timer.Progress();
            }
            return 0f;
        }
    }
}
