/*
 * Runs a GPU particle system whose positions and velocities are stored in two square HalfVector4
 * slabs of Resolution×Resolution texels, one particle per texel. The constructor registers two
 * effect passes with a shared SlabProcess: the velocity pass first, then the position pass.
 * Simulate does nothing unless the system is enabled. On its first call it seeds both slabs from a
 * noise texture. Each call then packs up to eight attractors, queued by AddAttractor since the
 * previous call, into the velocity effect and runs the process.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace blindgirl.Game
{
    class ParticleSim
    {
        /// <summary>
        /// Starts false, so AddAttractor and Simulate do nothing until SetEnabled(true) is called.
        /// </summary>
        private bool m_Enabled;
        // device
        private GraphicsDevice m_Device;

        private LorvoTec.Gpu.SlabProcess m_Process;
        private LorvoTec.Gpu.SlabUnit m_Velocity;
        private LorvoTec.Gpu.SlabUnit m_Position;
        private float m_ElapsedTime;

        // display rendering resources
        SpriteBatch m_SpriteBatch;
        VertexBuffer m_VertexBuffer;
        VertexDeclaration m_VertexDeclaration;
        Effect m_VelEffect;
        EffectParameter m_AttractorsParam;
        Effect m_InitEffectPos;
        Effect m_InitEffectVel;
        /// <summary>
        /// Fixed eight-slot array uploaded as the Attractors parameter; any slot not filled from
        /// the queue is zeroed on every Simulate.
        /// </summary>
        Vector4[] m_Attractors;
        /// <summary>
        /// Holds attractors queued since the last Simulate; Simulate empties it each run, and any
        /// entries beyond the eighth are dropped.
        /// </summary>
        List<Vector4> m_AttractList;

        Texture2D m_Texture;
        Effect m_Visuals;
        EffectParameter m_VisualViewProj;
        EffectParameter m_VisualPosTexture;
        EffectParameter m_VisualTexture;
        EffectParameter m_VisualElapsedTime;
        int m_ParticleCount;

        /// <summary>
        /// Stays true until the first enabled Simulate seeds the slabs; setting First back to true
        /// reseeds them on the next Simulate.
        /// </summary>
        bool m_First;

        public ParticleSim(GraphicsDevice Device, int Resolution)
        {
            m_Enabled = false;
            m_Attractors = new Vector4[8];
            m_AttractList = new List<Vector4>();
            m_Device = Device;
            m_SpriteBatch = new SpriteBatch(Device);
            // Velocity and position seeding load the same shader name; InitSystem sets Scaler,
            // Base and TexOffset just before each draw, so neither seed depends on values left by
            // the other.
            m_InitEffectVel = LorvoTec.ShaderManager.GetInstance().Shader("Shaders\\PartSimInit");
            m_InitEffectPos = LorvoTec.ShaderManager.GetInstance().Shader("Shaders\\PartSimInit");

            m_Visuals = LorvoTec.ShaderManager.GetInstance().Shader("Shaders\\PartSimVisual");
            m_VisualViewProj = m_Visuals.Parameters["ViewProj"];
            m_VisualPosTexture = m_Visuals.Parameters["PosTexture"];
            m_VisualTexture = m_Visuals.Parameters["Texture"];
            m_VisualElapsedTime = m_Visuals.Parameters["ElapsedTime"];

            m_Process = new LorvoTec.Gpu.SlabProcess(Device);
            m_First = true;
            m_Texture = LorvoTec.TextureManager.GetInstance().Texture("Textures\\dot");

            // build the slabs
            m_Position = new LorvoTec.Gpu.SlabUnit(Device, Resolution, Resolution, SurfaceFormat.HalfVector4);
            m_Velocity = new LorvoTec.Gpu.SlabUnit(Device, Resolution, Resolution, SurfaceFormat.HalfVector4);
            m_ElapsedTime = 0.0f;

            Effect fx = LorvoTec.ShaderManager.GetInstance().Shader("Shaders\\PartSimVel");
            m_VelEffect = fx;
            m_AttractorsParam = m_VelEffect.Parameters["Attractors"];

            // The time step is fixed at 1/60 s whatever the real frame time is, matching the fixed
            // increment of m_ElapsedTime in Simulate.
            fx.Parameters["TimeStep"].SetValue(1.0f / 60.0f);

            // Registered before the position op, so within one Execute the velocity update is
            // queued ahead of the position update.
            m_Process.AddSlabOp(new LorvoTec.Gpu.SlabOp2(m_Velocity, m_Position, m_Velocity, fx));

            fx = LorvoTec.ShaderManager.GetInstance().Shader("Shaders\\PartSimPos");
            fx.Parameters["TimeStep"].SetValue(1.0f / 60.0f);

            m_Process.AddSlabOp(new LorvoTec.Gpu.SlabOp2(m_Position, m_Velocity, m_Position, fx));

            // One vertex per texel: XY is the texel's coordinate normalised to [0,1), Z a random
            // value in [0,6.28), and the texture coordinate is random; with Resolution 4, texel
            // x=2, y=1 lands at index 6 with XY (0.5, 0.25).
            VertexPositionTexture[] r = new VertexPositionTexture[Resolution*Resolution];
            float fRes = (float)Resolution;
            int idx = 0;

            Random rnd = new Random();           

            for(float y = 0; y < fRes; y+=1.0f)
            {
                for(float x = 0; x < fRes; x+=1.0f)
                {
                    r[idx].Position = new Vector3(x/fRes, y/fRes, (float)rnd.NextDouble()*6.28f);
                    r[idx].TextureCoordinate = new Vector2((float)rnd.NextDouble(), (float)rnd.NextDouble());
                    ++idx;
                }
            }

            m_VertexBuffer = new VertexBuffer(m_Device, typeof(VertexPositionTexture), Resolution*Resolution, BufferUsage.WriteOnly);
            m_VertexBuffer.SetData<VertexPositionTexture>(r, 0, Resolution*Resolution);
            m_ParticleCount = Resolution * Resolution;
        }

        public void SetEnabled(bool Flag)
        {
            m_Enabled = Flag;
        }

        /// <summary>
        /// The 2D position is stored in X and Z with Y left at 0, and the force goes in W.
        /// </summary>
        public void AddAttractor(Vector2 pos, float Force)
        {
            if (m_Enabled)
            {
                m_AttractList.Add(new Vector4(pos.X, 0.0f, pos.Y, Force));
            }
        }

        private void SetWaveTexture(Texture2D tex)
        {
            m_VelEffect.Parameters["WaveTexture"].SetValue(tex);
        }

        public LorvoTec.Gpu.SlabUnit PositionSlab
        {
            get { return m_Position; }
        }

        public LorvoTec.Gpu.SlabUnit VelocitySlab
        {
            get { return m_Velocity; }
        }


        public void Simulate()
        {
            if (false == m_Enabled) return;

            if (m_First)
            {
                Texture2D t = LorvoTec.TextureManager.GetInstance().Texture("Textures\\noise");
                // Both slabs are seeded from the same noise texture with a zero base. Velocity
                // uses scale (1,0,1) and offset (0.5,0.3); position uses scale (100,0,100) and no
                // offset.
                InitSystem(m_InitEffectVel, t, m_Velocity, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(1.0f, 0.0f, 1.0f), new Vector2(0.5f, 0.3f));
                InitSystem(m_InitEffectPos, t, m_Position, new Vector3(0.0f, 0.0f, 0.0f), new Vector3(100.0f, 0.0f, 100.0f), new Vector2(0.0f, 0.0f));
            }
            // Cleared after the check, so seeding happens on only one enabled Simulate unless
            // First is reset.
            m_First = false;

            

            // Copies queued attractors in order and stops at eight; for example, with three
            // queued, slots 0–2 are filled and the loop below zeroes slots 3–7.
            int idx = 0;
            foreach (Vector4 v in m_AttractList)
            {
                m_Attractors[idx] = v;
                ++idx;
                if (idx == 8) break;
            }

            for (; idx < 8; ++idx)
            {
                m_Attractors[idx] = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
            }

            // Cleared every frame, so an attractor has to be re-added each frame for it to keep
            // acting.
            m_AttractList.Clear();

            m_AttractorsParam.SetValue(m_Attractors);
            
            m_Process.Execute();

            m_ElapsedTime += (1.0f / 60.0f);
        }

        public void Draw(Matrix ViewProj, float Scaler, float Alpha)
        {
            if (!m_Enabled) return;
        }

        /// <summary>
        /// Clears the slab's target to black and sets the seed parameters. It then stretches the
        /// whole texture over the target through the effect's first pass and swaps the slab.
        /// Immediate sort mode is used so that the pass applied after Begin is still active for the
        /// Draw.
        /// </summary>
        private void InitSystem(Effect fx, Texture2D tex, LorvoTec.Gpu.SlabUnit slab, Vector3 Base, Vector3 _Scale, Vector2 texoffset)
        {
            m_Device.SetRenderTarget(slab.Target);
            m_Device.Clear(Color.Black);

            fx.Parameters["Scaler"].SetValue(_Scale);
            fx.Parameters["Base"].SetValue(Base);
            fx.Parameters["TexOffset"].SetValue(texoffset);

            m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);
            fx.CurrentTechnique.Passes[0].Apply();

            Rectangle src = new Rectangle(0, 0, tex.Width, tex.Height);
            Rectangle dst = new Rectangle(0, 0, slab.Target.Width, slab.Target.Height);
            m_SpriteBatch.Draw(tex, dst, src, Color.Black);
            m_SpriteBatch.End();
            slab.Swap();
        }

        public bool First {get{return m_First;} set{m_First = value;}}
    }
}
