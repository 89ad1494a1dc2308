/*
 * Runs a GPU particle system whose positions and velocities live in two Resolution×Resolution
 * Vector4 SlabUnits. A SlabProcess holds a velocity op and a position op, each with a fixed 1/60
 * time step, and Simulate executes it once per call. The first enabled Simulate fills both slabs
 * from a noise texture through InitSystem. Attractors queued by AddAttractor between steps are
 * packed into an eight-slot shader array and the queue is cleared. Draw renders one additive point
 * sprite per particle, with the visual shader reading positions from the position slab's texture.
 * While disabled, Simulate, Draw and AddAttractor do nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using LorvoTec;
using LorvoTec.Gpu;

namespace blindgirl.Game
{
    class ParticleSim
    {
        private bool m_Enabled;
        private GraphicsDevice m_Device;
        private SlabProcess m_Process;
        private SlabUnit m_Velocity;
        private SlabUnit m_Position;
        private float m_ElapsedTime;

        private SpriteBatch m_SpriteBatch;

        private VertexBuffer m_VertexBuffer;
        private VertexDeclaration m_VertexDeclaration;

        private Effect m_VelEffect;
        private EffectParameter m_AttractorsParam;
        private Effect m_InitEffectPos;
        private Effect m_InitEffectVel;
        /// <summary>
        /// Fixed eight-slot array sent to the velocity shader each step; slots without a queued
        /// attractor are zero.
        /// </summary>
        private Vector4 [] m_Attractors;
        /// <summary>
        /// Attractors queued since the last Simulate; cleared on every Simulate.
        /// </summary>
        private List<Vector4> m_AttractList;

        private Texture2D m_Texture;
        private Effect m_Visuals;
        private EffectParameter m_VisualViewProj;
        private EffectParameter m_VisualPosTexture;
        private EffectParameter m_VisualTexture;
        private EffectParameter m_VisualElapsedTime;

        private int m_ParticleCount;
        /// <summary>
        /// True until the first enabled Simulate has initialised the slabs; setting First back to
        /// true forces that initialisation again.
        /// </summary>
        private bool m_First;

        public ParticleSim(GraphicsDevice Device,int Resolution)
        {
            m_Enabled = false;
            m_Attractors = new Vector4[8];
            m_AttractList = new List<Vector4>();
            m_Device = Device;

            m_SpriteBatch = new SpriteBatch(Device);

            // Both init effects load the same shader; InitSystem sets Scaler, Base and TexOffset
            // immediately before each use.
            m_InitEffectVel = ShaderManager.GetInstance().Shader("Shaders\\PartSimInit");
            m_InitEffectPos = ShaderManager.GetInstance().Shader("Shaders\\PartSimInit");
            m_Visuals = ShaderManager.GetInstance().Shader("Shaders\\PartSimVisual");
            m_VisualViewProj = m_Visuals.Parameters["ViewProj"];
            m_VisualPosTexture = m_Visuals.Parameters["PosTexture"];
            m_VisualTexture = m_Visuals.Parameters["Texture"];
            m_VisualElapsedTime = m_Visuals.Parameters["ElapsedTime"];

            m_Process = new SlabProcess(Device);
            m_First = true;

            m_Texture = TextureManager.GetInstance().Texture("Textures\\dot");

            m_Position = new SlabUnit(Device, Resolution, Resolution, SurfaceFormat.Vector4);
            m_Velocity = new SlabUnit(Device, Resolution, Resolution, SurfaceFormat.Vector4);

            m_ElapsedTime = 0;


            Effect velEffect = ShaderManager.GetInstance().Shader("Shaders\\PartSimVel");
            m_VelEffect = velEffect;
            m_AttractorsParam = m_VelEffect.Parameters["Attractors"];

            // TimeStep is fixed at 1/60, the same amount Simulate adds to m_ElapsedTime; the
            // frame's real delta is never used.
            velEffect.Parameters["TimeStep"].SetValue(0.016666668f);

            // The velocity op is added before the position op; both ops are built with the same
            // two slabs, in swapped order.
            m_Process.AddSlabOp(new SlabOp2(m_Velocity, m_Position, m_Velocity, velEffect));

            Effect posEffect = ShaderManager.GetInstance().Shader("Shaders\\PartSimPos");
            posEffect.Parameters["TimeStep"].SetValue(0.016666668f);
            m_Process.AddSlabOp(new SlabOp2(m_Position, m_Velocity, m_Position, posEffect));


            // Create a grid of poitns.
            Microsoft.Xna.Framework.Graphics.VertexPositionTexture[] vertexMap = new Microsoft.Xna.Framework.Graphics.VertexPositionTexture[Resolution * Resolution];
            float fRes = (float)Resolution;
            int i = 0;

            Random rand = new Random();
            for (float u = 0; u < fRes; u++)
            {
                for (float v = 0; v < fRes; v++)
                {
                    // x and y are the vertex's grid column and row scaled into [0,1), in the same
                    // order the loop fills i. For example, with Resolution 64, the vertex at row
                    // 1, column 2 gets (2/64, 1/64). z is random in [0, 6.28), and the texture
                    // coordinate is a random pair.
                    vertexMap[i].Position = new Vector3(v/fRes,u/fRes,(float)rand.NextDouble()*6.28f);
                    vertexMap[i].TextureCoordinate = new Vector2((float)rand.NextDouble(), (float)rand.NextDouble());
                    i++;

                }
            }

            // The buffer holds all Resolution² vertices, and m_ParticleCount draws every one of
            // them.
            m_VertexBuffer = new VertexBuffer(m_Device, VertexPositionTexture.SizeInBytes * Resolution * Resolution, BufferUsage.None);
            m_VertexBuffer.SetData<VertexPositionTexture>(vertexMap, 0, Resolution * Resolution);

            m_VertexDeclaration = new VertexDeclaration(m_Device, VertexPositionTexture.VertexElements);
            m_ParticleCount = Resolution*Resolution;
        }

        public void SetEnabled(bool Flag)
        {
            m_Enabled = Flag;
        }

        public void AddAttractor(Vector2 pos, float Force)
        {
            if (m_Enabled)
            {
                // The 2D position goes into the x and z components, and w carries the force.
                m_AttractList.Add(new Vector4(pos.X, 0, pos.Y, Force));
            }
        }

        private void SetWaveTexture(Texture2D tex)
        {
            m_VelEffect.Parameters["WaveTexture"].SetValue(tex);
        }

        public SlabUnit PositionSlab
        {
            get
            {
                return m_Position;
            }
        }

        public SlabUnit VelocitySlab
        {
            get
            {
                return m_Velocity;
            }
        }

        public void Simulate()
        {
            if (!m_Enabled)
                return;

            if (m_First)
            {
                Texture2D tex = TextureManager.GetInstance().Texture("Textures\\noise"); 
                // Velocity is drawn with scale (1,0,1) and noise offset (0.5,0.3); position with
                // scale (100,0,100) and no offset. Both use a zero base, so the y component gets
                // zero scale.
                InitSystem(m_InitEffectVel, tex, m_Velocity, new Vector3(0, 0, 0), new Vector3(1f, 0, 1f), new Vector2(0.5f, 0.3f));
                InitSystem(m_InitEffectPos, tex, m_Position, new Vector3(0, 0, 0), new Vector3(100f, 0, 100f), new Vector2(0f, 0f));
            }
            // Cleared after initialisation so later steps skip it.
            m_First = false;

            // Copy the attractors into the shader.
            int count = 0;
            foreach (Vector4 att in m_AttractList)
            {
                m_Attractors[count] = m_AttractList[count];
                count++;
                // At most eight attractors reach the shader; a ninth or later entry is dropped
                // when the list is cleared below.
                if(count == 8)
                    break;
            }
            // Zeroing the remaining slots stops last step's attractors from lingering. For
            // example, with three queued, slots 3 to 7 become zero.
            for (count = count; count < 8; count++)
                m_Attractors[count] = new Vector4(0, 0, 0, 0);

            m_AttractList.Clear();
            m_AttractorsParam.SetValue( m_Attractors);

            m_Process.Execute();

            // Elapsed time advances by the fixed step per Simulate, not by wall time; Draw passes
            // it to the visual shader.
            m_ElapsedTime += 0.016666668f;
        }

        public void Draw(Matrix ViewProj,float Scaler,float Alpha)
        {
            if (!m_Enabled)
                return;


            // Draw the visual effect
            m_Device.RenderState.PointSpriteEnable = true;
            m_Device.RenderState.PointSizeMax = 256;

            // Every particle is a vertex from the buffer built in the constructor, drawn as a
            // point sprite.
            m_Device.Vertices[0].SetSource(m_VertexBuffer, 0, VertexPositionTexture.SizeInBytes);
            m_Device.VertexDeclaration = m_VertexDeclaration;

            m_VisualViewProj.SetValue(ViewProj);
            m_VisualPosTexture.SetValue(m_Position.Texture);
            m_VisualTexture.SetValue(m_Texture);
            m_VisualElapsedTime.SetValue(m_ElapsedTime);
            // Scaler and Alpha are packed into the x and y of one Vector4.
            m_Visuals.Parameters["Scaler"].SetValue(new Vector4(Scaler, Alpha, 0, 0));

            m_Device.RenderState.AlphaBlendEnable = true;
            m_Device.RenderState.SourceBlend = Blend.SourceAlpha;
            // Source alpha with destination One gives additive blending, so overlapping particles
            // brighten. These blend states stay set after Draw returns; only point sprites are
            // switched back off.
            m_Device.RenderState.DestinationBlend = Blend.One;

            m_Visuals.Begin();
            foreach (EffectPass pass in m_Visuals.CurrentTechnique.Passes)
            {
                pass.Begin();
                // One point is drawn per particle, starting at vertex 0.
                m_Device.DrawPrimitives(PrimitiveType.PointList, 0, m_ParticleCount);
                pass.End();
            }
            m_Visuals.End();

            m_Device.RenderState.PointSpriteEnable = false;
            m_Device.RenderState.PointSizeMax = 256;

        }

        //User function to set up a simulation effect
        private void InitSystem(Effect fx, Texture2D tex, SlabUnit slab, Vector3 Base, Vector3 Scale, Vector2 texoffset)
        {
            // Renders into the slab's target after clearing it to black, drawing tex through fx's
            // first pass, and calls Swap once the write is done.
            m_Device.SetRenderTarget(0, slab.Target);
            m_Device.Clear(Color.Black);

            //custom effect parameters
            fx.Parameters["Scaler"].SetValue(Scale);
            fx.Parameters["Base"].SetValue(Base);
            fx.Parameters["TexOffset"].SetValue(texoffset);

            m_SpriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            fx.Begin();
            fx.CurrentTechnique.Passes[0].Begin();

            Rectangle rcsrc = new Rectangle(0, 0, tex.Width, tex.Height);
            // The whole source texture is stretched over the whole target, so the noise fills the
            // slab whatever its size.
            Rectangle rcdest = new Rectangle(0, 0, slab.Target.Width, slab.Target.Height);

            m_SpriteBatch.Draw(tex, rcdest, rcsrc, Color.Black);

            fx.CurrentTechnique.Passes[0].End();
            fx.End();
            m_SpriteBatch.End();

            slab.Swap();
        }

        /// <summary>
        /// Setting this to true makes the next enabled Simulate re-run InitSystem on both slabs.
        /// </summary>
        public bool First
        {
            get
            {
                return m_First;
            }
            set
            {
                m_First = value;
            }
        }
    }
}
