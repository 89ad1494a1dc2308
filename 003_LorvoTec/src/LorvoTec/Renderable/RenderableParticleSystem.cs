/*
 * Adapts a ParticleSystem to Renderable: Render passes the sink's view-projection, inverse view
 * and device to the system's Draw, and Update forwards the delta time, each before running the
 * base behaviour.
 */
using Microsoft.Xna.Framework.Graphics;
using LorvoTec;

namespace LorvoTec
{
    namespace Renderable
    {
        public class RenderableParticleSystem : Renderable
        {
            private ParticleSystem m_System;

            public RenderableParticleSystem(ParticleSystem sys)
            {
                m_System = sys;
            }

            public override void Render(RenderableSink Sink)
            {
                m_System.Draw(Sink.viewproj, Sink.viewInv, Sink.device);
                base.Render(Sink);
            }

            public override void Update(float fDeltaTime)
            {
                m_System.Update(fDeltaTime);
                base.Update(fDeltaTime);
            }
        }
    }
}
