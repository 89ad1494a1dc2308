using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec.Gpu
{
    /// <summary>
    /// A small GPU fluid step on the Slab* classes (Slab.cs).
    /// 
    /// Slab       : velocity, in texels per second in .xy (texture space, +y down). The owner seeds it
    ///              (GPGPU\FluidInitTex) while First is true.
    /// VisualSlab : the dye that is carried by the flow. The owner seeds it while First is true.
    /// ViewSlab   : what gets shown; the dye with a faint tint of the flow.
    /// 
    /// Each Simulate() : advect velocity by itself, advect the dye, divergence, Jacobi pressure
    /// iterations (warm started), subtract the pressure gradient, build the view.
    /// 
    /// Effects (GLSL sources in 001_blindgirl2/Content/GPGPU/), Texture is slot 0 (SpriteBatch's),
    /// SecondTexture slot 1 (set by SlabOp2) :
    ///   GPGPU\FluidInitTex     TextureResolution, Texture (used by the owner to seed Slab)
    ///   GPGPU\FluidAdvect      TextureResolution, TimeStep, Dissipation, Texture, SecondTexture(velocity)
    ///   GPGPU\FluidDivergence  TextureResolution, Texture(velocity)
    ///   GPGPU\FluidJacobi      TextureResolution, Texture(pressure), SecondTexture(divergence)
    ///   GPGPU\FluidGradient    TextureResolution, Texture(velocity), SecondTexture(pressure)
    ///   GPGPU\FluidView        TextureResolution, VelocityTint, Texture(dye), SecondTexture(velocity)
    /// </summary>
    public class FluidSim
    {
        const int JacobiIterations = 20;
        const float TimeStep = 1.0f / 60.0f;
        const float VelocityDissipation = 0.999f;
        const float DyeDissipation = 0.999f;
        const float VelocityTint = 0.004f;

        GraphicsDevice m_Device;
        SlabProcess m_Process;

        SlabUnit m_Velocity;
        SlabUnit m_Visual;
        SlabUnit m_Divergence;
        SlabUnit m_Pressure;
        SlabUnit m_View;

        bool m_First;
        bool m_Valid;

        /// <summary>
        /// Five square Resolution x Resolution slabs. Velocity, divergence and pressure use
        /// HalfVector4 so they can hold signed values; dye and view use 8-bit Color.
        /// </summary>
        public FluidSim(GraphicsDevice device, int Resolution)
        {
            m_Device = device;
            m_First = true;

            m_Velocity = new SlabUnit(device, Resolution, Resolution, SurfaceFormat.HalfVector4);
            m_Visual = new SlabUnit(device, Resolution, Resolution, SurfaceFormat.Color);
            m_Divergence = new SlabUnit(device, Resolution, Resolution, SurfaceFormat.HalfVector4);
            m_Pressure = new SlabUnit(device, Resolution, Resolution, SurfaceFormat.HalfVector4);
            m_View = new SlabUnit(device, Resolution, Resolution, SurfaceFormat.Color);

            Effect advectVel = ShaderManager.GetInstance().Shader("GPGPU\\FluidAdvect");
            Effect advectDye = ShaderManager.GetInstance().Shader("GPGPU\\FluidAdvect");
            Effect divergence = ShaderManager.GetInstance().Shader("GPGPU\\FluidDivergence");
            Effect jacobi = ShaderManager.GetInstance().Shader("GPGPU\\FluidJacobi");
            Effect gradient = ShaderManager.GetInstance().Shader("GPGPU\\FluidGradient");
            Effect view = ShaderManager.GetInstance().Shader("GPGPU\\FluidView");

            // without its effects the sim does nothing, and the view is the dye as seeded
            m_Valid = advectVel != null && advectDye != null && divergence != null && jacobi != null && gradient != null && view != null;
            // m_Process stays null on this path. Simulate checks m_Valid before touching it.
            if (m_Valid == false)
            {
                Debug.GetInstance().AddText("FluidSim: missing GPGPU effects, simulation off");
                return;
            }

            // The step is fixed, so each Simulate call advances 1/60 s whatever the real frame
            // time.
            SetParam(advectVel, "TimeStep", TimeStep);
            SetParam(advectVel, "Dissipation", VelocityDissipation);
            SetParam(advectDye, "TimeStep", TimeStep);
            SetParam(advectDye, "Dissipation", DyeDissipation);
            SetParam(view, "VelocityTint", VelocityTint);

            m_Process = new SlabProcess(device);

            // pressure starts at zero, later steps start from the last answer
            SlabOpClear clear = new SlabOpClear(m_Pressure, Color.Transparent);
            clear.JustOnce = true;
            m_Process.AddSlabOp(clear);

            // velocity carried by itself, then the dye carried by the velocity
            m_Process.AddSlabOp(new SlabOp2(m_Velocity, m_Velocity, m_Velocity, advectVel));
            m_Process.AddSlabOp(new SlabOp2(m_Visual, m_Velocity, m_Visual, advectDye));

            // make the velocity divergence free
            m_Process.AddSlabOp(new SlabOp(m_Velocity, m_Divergence, divergence));
            // Each iteration is one more pass over the slab. More iterations bring the pressure
            // closer to convergence.
            m_Process.AddSlabOp(new SlabOp2(m_Pressure, m_Divergence, m_Pressure, jacobi), JacobiIterations);
            m_Process.AddSlabOp(new SlabOp2(m_Velocity, m_Pressure, m_Velocity, gradient));

            // what gets shown
            m_Process.AddSlabOp(new SlabOp2(m_Visual, m_Velocity, m_View, view));
        }

        /// <summary>
        /// A parameter the effect lacks is skipped without error, and the effect keeps its own
        /// default.
        /// </summary>
        static void SetParam(Effect fx, string name, float value)
        {
            EffectParameter param = fx.Parameters[name];
            if (param != null)
                param.SetValue(value);
        }

        /// <summary>
        /// m_First is cleared even when the sim is off, so First is true only before the first
        /// call.
        /// </summary>
        public void Simulate()
        {
            // the owner has seeded Slab and VisualSlab by now
            m_First = false;

            if (m_Valid == false)
                return;

            // SpriteBatch only sets slot 0; the second input must not wrap round the edges
            m_Device.SamplerStates[1] = SamplerState.LinearClamp;

            m_Process.Execute();

            // Restores the back buffer, so later drawing does not go into the last slab.
            m_Device.SetRenderTarget(null);
        }

        public bool First { get { return m_First; } set { m_First = value; } }

        public SlabUnit Slab { get { return m_Velocity; } }
        public SlabUnit VisualSlab { get { return m_Visual; } }
        public SlabUnit ViewSlab { get { return m_Valid ? m_View : m_Visual; } }
    }
}
