/*
 * Tracks decaying vibration strengths for a left and a right channel; AddRumble raises each one
 * and Update fades it.
 */
namespace LorvoTec
{
    public class Rumble
    {
        float m_RumbleValue;

        public Rumble()
        {
            m_RumbleValue = 0;
        }

        /// <summary>
        /// Keeps the larger value instead of summing, so two requests of 0.5 leave 0.5.
        /// </summary>
        public void AddRumble(float a)
        {
            if (m_RumbleValue < a)
                m_RumbleValue = a;
        }

        public void Update(float fTime)
        {
            // The value falls 2 units per second and is clamped to 0..1, so 1.0 reaches 0 after
            // 0.5 seconds; a value above 1 from AddRumble lasts until this clamp runs.
            m_RumbleValue -= fTime * 2.0f;
            if( m_RumbleValue > 1.0f )
                m_RumbleValue = 1.0f;
            if( m_RumbleValue < 0)
                m_RumbleValue = 0;

        }

        public float Value { get { return m_RumbleValue; } }

    }

    public class RumbleHub
    {
        public Rumble Left;
        public Rumble Right;

        public RumbleHub()
        {
            Left = new Rumble();
            Right = new Rumble();
        }

        public void Update(float fTime)
        {
            Left.Update(fTime);
            Right.Update(fTime);
        }
    }

}
