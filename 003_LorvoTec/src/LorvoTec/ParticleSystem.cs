/*
 * Simulates a fixed-size pool of particles and draws them as camera-facing quads. Init loads the
 * shader and textures and builds the buffers, and it must run before Draw. Update emits new
 * particles at the configured rate, ages and moves the live ones, and removes the dead. Draw
 * builds four vertices per live particle, appends them to a dynamic vertex buffer that is twice
 * the needed size, and draws them as indexed triangles with additive blending.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LorvoTec
{
    public class ParticleSystem
    {
        private ParticleDef m_ParticleDef;
        private int m_ActiveCount;
        /// <summary>
        /// Holds fractional emission left over between frames, so low rates still emit over time.
        /// </summary>
        private float m_EmmitAcc;
        private Particle[] m_Particles;
        public Texture2D m_ParticleTexture;
        private Texture2D m_PathTexture;

        private Effect m_Shader;
        private EffectParameter m_ShaderViewProjection;

        CustomVertex4[] m_Vertices;
        Random m_Rand;

        private DynamicVertexBuffer m_VertexBuffer;
        private VertexDeclaration m_VertexDecl;
        private IndexBuffer m_IndexBuffer;
        /// <summary>
        /// The vertex offset where the next frame's geometry will be written. It wraps to 0 when a
        /// frame would not fit.
        /// </summary>
        int m_LastVertexInBufer;
        int m_VertexCountMax;

        /// <summary>
        /// The pool array is sized once from the definition. Shader, buffers and textures stay
        /// unset until Init.
        /// </summary>
        public ParticleSystem(ParticleDef Def)
        {
            m_ParticleDef = Def;
            m_Particles = new Particle[m_ParticleDef.MaxParticles];
            m_ActiveCount = 0;
            m_EmmitAcc = 0.0f;
            m_Rand = new Random();
            m_LastVertexInBufer = 0;
            m_VertexCountMax = 0;
        }

        public void CommitTextures()
        {
            m_Shader.Parameters["TextureMap"].SetValue(m_ParticleTexture);
            m_Shader.Parameters["ColourPath"].SetValue(m_PathTexture);
        }

        /// <summary>
        /// With DontLoadTextures set, fixed Dummy and LinAtten textures are loaded instead of the
        /// definition's names. The effect must expose the TextureMap, ColourPath, ViewProj and
        /// ColorTint parameters.
        /// </summary>
        public void Init(GraphicsDevice device, ContentManager content, bool DontLoadTextures)
        {
            m_Shader = content.Load<Effect>(@"Particle");
            m_ShaderViewProjection = m_Shader.Parameters["ViewProj"];
            m_Shader.Parameters["ColorTint"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));

            if (DontLoadTextures)
            {
                m_ParticleTexture = content.Load<Texture2D>(@"Dummy");
                m_PathTexture = content.Load<Texture2D>(@"LinAtten");

                CommitTextures();

            }
            else
            {

                m_ParticleTexture = content.Load<Texture2D>(m_ParticleDef.m_TextureName);
                m_PathTexture = content.Load<Texture2D>(m_ParticleDef.m_PathName);

                CommitTextures();
            }

            m_VertexDecl = CustomVertex4.VertexDeclaration;
												                                
            // There are four vertices per particle, and room for two full frames so one frame can
            // be appended without overwriting the region the previous draw used. For example, 100
            // particles give 800 vertices.
            m_VertexCountMax = m_ParticleDef.MaxParticles * 4 * 2;//doubled size for LOCK_NO_OVERWRITE

            m_Vertices = new CustomVertex4[m_VertexCountMax];

            m_VertexBuffer = new DynamicVertexBuffer( device, m_VertexDecl, m_VertexCountMax, BufferUsage.WriteOnly);

            // Now setup the indices
            int indexCount = m_ParticleDef.MaxParticles * 6 * 2;									
            m_IndexBuffer = new IndexBuffer( device, IndexElementSize.ThirtyTwoBits, indexCount, BufferUsage.None);
            int[] indices = new int[indexCount];
            int i = 0;
            int j = 0;
            // Every quad uses 4 vertices and 6 indices, in two triangles (0,1,3) and (1,2,3). With
            // the corner order used in Draw (top-left, top-right, bottom-right, bottom-left),
            // these cover the square.
            while ( i < indexCount ) 
            {
                indices[i+0] = j+0;
                indices[i+1] = j+1;
                indices[i+2] = j+3;
                indices[i+3] = j+1;
                indices[i+4] = j+2;
                indices[i+5] = j+3;

                i += 6;
                j += 4;
            }

            m_IndexBuffer.SetData( indices );
        }

        /// <summary>
        /// Emission is added before ageing, so a particle born this frame is also aged and moved by
        /// this fDeltaTime.
        /// </summary>
        public void Update(float fDeltaTime)
        {
            m_EmmitAcc += fDeltaTime * m_ParticleDef.m_EmmitRate;
            // Example: a rate of 10 at dt 1/60 adds about 0.167 per frame, so one particle comes
            // out about every sixth or seventh frame. A value of exactly 1.0 waits for the next
            // frame.
            if (m_EmmitAcc > 1.0f)
            {
                while (m_EmmitAcc > 1.0f)
                {
                    if (m_ActiveCount < m_ParticleDef.m_MaxParticles)
                    {
                        m_Particles[m_ActiveCount] = m_ParticleDef.GenerateParticle(Matrix.Identity, m_Rand);
                        m_ActiveCount++;
                    }
                    // Takes one from the count even when the pool is full, so missed emissions are
                    // dropped and do not build up into a later burst.
                    m_EmmitAcc--;
                }
            }

            Vector3 FrameAcc = m_ParticleDef.m_GlobalAcc * fDeltaTime;
            float FrameDrag = m_ParticleDef.m_Drag * fDeltaTime;

            for (int i = 0; i < m_ActiveCount; ++i)
            {
                m_Particles[i].m_Life +=fDeltaTime;
                if (m_Particles[i].m_Life > m_Particles[i].m_LifeMax)//time to die
                {
                    // Swap-remove: the last live particle fills this slot and i steps back so that
                    // moved particle is aged in the same pass. Pool order is not kept.
                    m_Particles[i] = m_Particles[m_ActiveCount-1];
                    m_ActiveCount--;
                    i--;
                }
                else//particle alive and well
                {
                    m_Particles[i].m_Velocity += FrameAcc;
                    // Drag takes Drag·dt of the velocity each frame. For example, 0.5 at dt 1/60
                    // removes about 0.83% per frame, after the global acceleration is added.
                    m_Particles[i].m_Velocity -= m_Particles[i].m_Velocity * FrameDrag;
                    m_Particles[i].m_Position += m_Particles[i].m_Velocity * fDeltaTime;
                }
            }
        }

        /// <summary>
        /// Needs Init to have run. ViewProj goes to the shader, while View only supplies the camera
        /// right and up axes used to face each quad toward the camera.
        /// </summary>
        public void Draw(Matrix ViewProj, Matrix View, GraphicsDevice device)
        {
            if (m_ActiveCount == 0)
            {
                return;
            }
 
 		    // Build the quad geometry
            int curVert = 0;
            for(int p = 0; p < m_ActiveCount; ++p) 
            {
                    // Update removes particles once life passes LifeMax, so this stays in [0,1]
                    // and drives both the scale blend and the shader's Corner.Z.
                    float alpha = m_Particles[p].m_Life / m_Particles[p].m_LifeMax;//this remaps Life to [0,1] range
                    float partScale = this.m_Particles[p].m_ScaleStart * (1.0f - alpha)
                        + this.m_Particles[p].m_ScaleEnd * alpha;
                    Vector3 X = View.Right * partScale;//Camera Space coords
                    Vector3 Y = View.Up * partScale;

				    // The corners go top-left, top-right, bottom-right, bottom-left, with
				    // Corner.XY giving UVs (0,0), (1,0), (1,1), (0,1) to match the index pattern.
				    // The quad spans twice partScale on each axis.
				    Vector3 pos = m_Particles[p].m_Position - X + Y;
                    m_Vertices[curVert].PositionScale.X = pos.X;
				    m_Vertices[curVert].PositionScale.Y = pos.Y;
				    m_Vertices[curVert].PositionScale.Z = pos.Z;
				    m_Vertices[curVert].PositionScale.W = 1.0f;
				    m_Vertices[curVert].Corner.X = 0.0f;
				    m_Vertices[curVert].Corner.Y = 0.0f;
				    m_Vertices[curVert].Corner.Z = alpha;
				    m_Vertices[curVert].Corner.W = this.m_Particles[p].m_Random;
				    curVert++;

				    pos = m_Particles[p].m_Position + (X + Y);
                    m_Vertices[curVert].PositionScale.X = pos.X;
				    m_Vertices[curVert].PositionScale.Y = pos.Y;
				    m_Vertices[curVert].PositionScale.Z = pos.Z;
				    m_Vertices[curVert].PositionScale.W = 1.0f;
				    m_Vertices[curVert].Corner.X = 1.0f;
				    m_Vertices[curVert].Corner.Y = 0.0f;
				    m_Vertices[curVert].Corner.Z = alpha;
				    m_Vertices[curVert].Corner.W = this.m_Particles[p].m_Random;
				    curVert++;

				    pos = m_Particles[p].m_Position + (X - Y);
                    m_Vertices[curVert].PositionScale.X = pos.X;
				    m_Vertices[curVert].PositionScale.Y = pos.Y;
				    m_Vertices[curVert].PositionScale.Z = pos.Z;
				    m_Vertices[curVert].PositionScale.W = 1.0f;
				    m_Vertices[curVert].Corner.X = 1.0f;
				    m_Vertices[curVert].Corner.Y = 1.0f;
				    m_Vertices[curVert].Corner.Z = alpha;
				    m_Vertices[curVert].Corner.W = this.m_Particles[p].m_Random;
				    curVert++;

				    pos = m_Particles[p].m_Position - (X + Y);
                    m_Vertices[curVert].PositionScale.X = pos.X;
				    m_Vertices[curVert].PositionScale.Y = pos.Y;
				    m_Vertices[curVert].PositionScale.Z = pos.Z;
				    m_Vertices[curVert].PositionScale.W = 1.0f;
				    m_Vertices[curVert].Corner.X = 0.0f;
				    m_Vertices[curVert].Corner.Y = 1.0f;
				    m_Vertices[curVert].Corner.Z = alpha;
				    m_Vertices[curVert].Corner.W = this.m_Particles[p].m_Random;
				    curVert++;
            }
            // Copy geometry into VertexBuffer

            int stride = CustomVertex4.VertexDeclaration.VertexStride;

            // NoOverwrite appends after the previous frame's vertices. When the frame won't fit,
            // writing restarts at 0 with Discard. Example with 800 vertices: frames of 400 go at 0
            // and then at 400 (400+400 is not over 800), and the third frame wraps.
            SetDataOptions Options = SetDataOptions.NoOverwrite;
            if (m_LastVertexInBufer + curVert > m_VertexCountMax)
            {
                m_LastVertexInBufer = 0;
                Options = SetDataOptions.Discard;
            }
            m_VertexBuffer.SetData( m_LastVertexInBufer*stride, m_Vertices, 0, curVert, stride, Options);
            // Each particle gives 4 vertices and 2 triangles, so the triangle count is half the
            // vertex count.
            int nPrims = curVert/2;
            // Turns the vertex offset into the matching start index at 6 indices per 4 vertices.
            // For example, a vertex offset of 400 starts at index 600.
            int IndexOffset = (m_LastVertexInBufer * 6)/4;
            m_LastVertexInBufer += curVert;

            device.SetVertexBuffer(m_VertexBuffer);
            device.Indices = m_IndexBuffer;

            device.BlendState = BlendState.Additive;

            device.DepthStencilState = DepthStencilState.DepthRead;

            m_ShaderViewProjection.SetValue(ViewProj);
            m_Shader.CurrentTechnique = m_Shader.Techniques[0];

            EffectPass pass;

            pass = m_Shader.CurrentTechnique.Passes[0];
            pass.Apply();
            

            // The base vertex is 0 because the index buffer already covers both halves of the
            // vertex buffer. The start index picks out this frame's quads.
            device.DrawIndexedPrimitives( PrimitiveType.TriangleList, 
                0, IndexOffset, nPrims );
        }
    }
}
