/*
 * Moves a game entity along its velocity each update and pushes it out of whatever the collision
 * world reports overlapping a unit circle at its position. It carries a WaveMonitor along with it.
 * Init reads the definition from m_Def. Reset depends on that definition: it zeroes velocity,
 * seeds the monitor's colour and position, and registers a circle collision shape. Update keeps
 * that shape and the monitor at the resolved position, and Shutdown removes the shape before
 * dropping the world reference.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using LorvoTec;
using LorvoTec.Collision;

namespace blindgirl.Game
{
    class EntityBot : Entity
    {
        private List<Collision2D> m_CollisionList = new List<Collision2D>();

        private float m_TimeAcc;
        private WaveMonitor m_Monitor;
        private Vector2 m_Velocity;
        private CollisionDynamic2D m_CollisionShape;

        private waveroom.WaveEntityBeastDef m_Definition;


        public EntityBot() 
        {
            m_Monitor = new WaveMonitor();
            m_Monitor.Initialise();
        }

        public override void Init(GameWorld World)
        {
            // The cast throws if m_Def is not a WaveEntityBeastDef, so Init must run before Reset
            // reads the definition.
            m_Definition = (waveroom.WaveEntityBeastDef)m_Def;


            m_Monitor.Init(World);
            base.Init(World);
        }

        public override void Shutdown(GameWorld World) 
        {
            m_Monitor.Shutdown(World);

            // This has to happen before m_World is cleared, since the removal goes through the
            // world.
            m_World.CollisionWorld.RemoveDynamic(m_CollisionShape);

            m_World = null;
        }


        public override void Reset()
        {
            base.Reset();

            m_Velocity = new Vector2(0, 0);

            Vector4 col = m_Definition.WaveColour;
            col.W = 0;
            m_Monitor.WaveColour = col;
            m_Monitor.Position = m_Position;


            // Collision
            m_CollisionShape = new CollisionDynamic2D(CollisionDynamic2DType.Circle);
            m_CollisionShape.Body = this;


            m_World.CollisionWorld.AddDynamic(m_CollisionShape);


        }

        public override void Update(float fTime)
        {
            m_TimeAcc += fTime;

            m_Monitor.Update(fTime);

            // For example, a velocity of (4, 0) over a 0.25 s frame moves the bot one unit along x
            // before collisions are resolved.
            m_Position += (m_Velocity * fTime);

            Circle2D testCircle = new Circle2D(m_Position, 1);
            m_CollisionList.Clear();
            m_World.CollisionWorld.Collide(testCircle, this, m_CollisionList);
            foreach (Collision2D c in m_CollisionList)
            {
                // Each contact pushes the bot along its normal by its penetration depth, and with
                // several contacts the pushes add up.
                m_Position += (c.Normal * c.Depth);
 
            }

            // The shape moves only after resolution, so the collision world holds the corrected
            // position.
            m_CollisionShape.Circle.Origin = m_Position;
            m_World.CollisionWorld.RepositionDynamic(m_CollisionShape);

            m_Monitor.Position = m_Position;

        }

        public override void Draw(EntityDraw sink)
        {

            Vector4 colour = new Vector4(1, 1, 1, 1);

            sink.AddBucketQuad(m_Position, new Vector2(0, 1), 1.5f, (int)EntityDrawType.BeastEye, new Color(colour), 0);

            m_Monitor.Debug_Draw(null, m_Position);


            // Do above last so it renders on top
            base.Draw(sink);
        }

    }

}
