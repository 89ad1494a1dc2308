/*
 * Holds the settings for one particle emitter, read from a property tree, and makes new particles
 * from them. Each new particle gets its velocity, start and end scale, and lifetime picked at
 * random between a minimum and a maximum template particle. Its position and direction come from
 * the emitter's transform.
 */
using System;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace LorvoTec
{
    public class ParticleDef
    {
        public int m_MaxParticles;
        public Particle m_StartMin;
        public Particle m_StartMax;
        public Vector3 m_GlobalAcc;
        public float m_Drag;
        public string m_TextureName;
        public string m_PathName;
        public string m_TextureFullPath;
        public string m_PathFullPath;
        public float m_EmmitRate;

        public ParticleDef()
        {
            m_StartMin = new Particle();
            m_StartMax = new Particle();
            m_GlobalAcc = Vector3.Zero;
            m_MaxParticles = 100;
            m_Drag = 0.5f;
            m_TextureName = "";
            m_PathName = "";
            m_EmmitRate = 10.0f;
        }

        /// <summary>
        /// Each key is optional. A missing child keeps the value set by the constructor, for
        /// example 100 max particles and a drag of 0.5. The min and max templates are read from
        /// children named ParicleMin and ParicleMax.
        /// </summary>
        public void Load(PropertyNode parent)
        {
            
            PropertyNode child = parent.FindChildByName("MaxParticles");
            if (child != null)
            {
                m_MaxParticles = child.GetInt();
            }
            child = parent.FindChildByName("ParicleMin");
            if (child != null)
            {
                m_StartMin.Load(child);
            }
            child = parent.FindChildByName("ParicleMax");
            if (child != null)
            {
                m_StartMax.Load(child);
            }
            child = parent.FindChildByName("TextureName");
            if (child != null)
            {
                m_TextureName = child.GetString();
            }
            child = parent.FindChildByName("PathName");
            if (child != null)
            {
                m_PathName = child.GetString();
            }

            child = parent.FindChildByName("GlobalAcc");
            if (child != null)
            {
                m_GlobalAcc = child.GetVector3();
            }
           
            child = parent.FindChildByName("Drag");
            if (child != null)
            {
                m_Drag = child.GetFloat();
            }
            
        }

        public int MaxParticles { get { return m_MaxParticles; } }

        /// <summary>
        /// Each value is a linear blend min·(1−α) + max·α with α in [0,1). For example, a min life
        /// of 1, a max life of 3 and α = 0.25 give 1.5. The new particle starts with life 0.
        /// </summary>
        public Particle GenerateParticle(Matrix EmitterTransform, Random Rand)
        {
            Particle gen = new Particle();
            // Each component draws its own α, so the velocity X, Y and Z vary independently inside
            // the box between the two templates rather than along one line.
            float alpha = (float)Rand.NextDouble();

            gen.m_Velocity.X = this.m_StartMin.m_Velocity.X * (1.0f - alpha) + this.m_StartMax.m_Velocity.X * alpha;
            alpha = (float)Rand.NextDouble();
            gen.m_Velocity.Y = this.m_StartMin.m_Velocity.Y * (1.0f - alpha) + this.m_StartMax.m_Velocity.Y * alpha;
            alpha = (float)Rand.NextDouble();
            gen.m_Velocity.Z = this.m_StartMin.m_Velocity.Z * (1.0f - alpha) + this.m_StartMax.m_Velocity.Z * alpha;

            alpha = (float)Rand.NextDouble();
            gen.m_ScaleStart = this.m_StartMin.m_ScaleStart * (1.0f - alpha) + this.m_StartMax.m_ScaleStart * alpha;
            alpha = (float)Rand.NextDouble();
            gen.m_ScaleEnd = this.m_StartMin.m_ScaleEnd * (1.0f - alpha) + this.m_StartMax.m_ScaleEnd * alpha;

            alpha = (float)Rand.NextDouble();
            gen.m_LifeMax = this.m_StartMin.m_LifeMax * (1.0f - alpha) + this.m_StartMax.m_LifeMax * alpha;

            // A per-particle random value in [0,1), passed to the shader through Corner.W.
            gen.m_Random = (float)Rand.NextDouble();

            gen.m_Position = EmitterTransform.Translation;
            gen.m_Life = 0.0f;

            // TransformNormal turns the velocity by the emitter's rotation and scale and ignores
            // translation, which is applied to the position above.
            gen.m_Velocity = Vector3.TransformNormal(gen.m_Velocity, EmitterTransform);

            return gen;
        }
    }
}
