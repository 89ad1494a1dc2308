/*
 * A monster entity steered by a WaveSensor. UpdateSample moves the sensor to the monster's
 * position and samples a texture. Update then moves the monster along the sensor's direction at a
 * speed taken from the sensor value. Init must run first, because both methods use the sensor it
 * creates.
 */
using LorvoTec.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace blindgirl.Game
{
    class EntityMonster : Entity
    {
        private WaveSensor m_Sensor;
        public EntityMonster()
        {

        }

        public void Init(GraphicsDeviceManager gfx)
        {
            m_Sensor = new WaveSensor(gfx);
            m_Sensor.Initalise();
        }

        public override void Update(float fTime)
        {
            // Speed is the sensor value times 150, capped above at 40. A value of 0.2 gives 30,
            // and 0.5 gives 75, which is cut to 40. Negative values pass through unchanged.
            float SpeedOfMove = m_Sensor.m_ValueDir * 150.0f;

            if (SpeedOfMove > 40.0f)
            {
                SpeedOfMove = 40.0f;
            }

            m_Position += (m_Sensor.m_Direction * SpeedOfMove) * fTime;
        }

        public override void UpdateSample(Texture2D tex)
        {
            m_Sensor.m_Position = m_Position;
            m_Sensor.Sample(tex);
        }

        public override void Draw(EntityDraw sink)
        {
            base.Draw(sink);
        }

        public override void Debug_Draw(SpriteBatch batch)
        {
            m_Sensor.Debug_Draw(batch);
            base.Debug_Draw(batch);
        }

    }
}
