/*
 * Holds one particle's state and reads its spawn settings from a property node. Load sets
 * velocity, start and end scale and maximum life from the matching named children, leaving a field
 * unchanged when its child is absent. Position, current life and the random value are not read.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
    public struct Particle
    {
        public void Load(PropertyNode parent)
        {
            PropertyNode pNode = parent.FindChildByName("Velocity");
            if (pNode != null)
            {
                m_Velocity = pNode.GetVector3();
            }
            pNode = parent.FindChildByName("ScaleStart");
            if (pNode != null)
            {
                m_ScaleStart = pNode.GetFloat();
            }
            pNode = parent.FindChildByName("ScaleEnd");
            if (pNode != null)
            {
                m_ScaleEnd = pNode.GetFloat();
            }
            pNode = parent.FindChildByName("LifeMax");
            if (pNode != null)
            {
                m_LifeMax = pNode.GetFloat();
            }
        }

        public Vector3 m_Position;
        public Vector3 m_Velocity;
        public float m_ScaleStart;
        public float m_ScaleEnd;
        public float m_Life;
        public float m_LifeMax;
        public float m_Random;
    }
}
