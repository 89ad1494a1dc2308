/*
 * Collects debug line segments on the CPU, both in world space and in 1280x720 screen pixels, then
 * uploads them to dynamic vertex buffers and draws them as line lists, along with optional
 * title-safe-frame lines and a managed-memory readout drawn as text. Init must run before
 * DrawPrims or Draw2D, because it creates the buffers and loads the effects they use. Each frame,
 * callers queue segments with AddLine or AddLine2D, draw them with DrawPrims and Draw2D, and then
 * call Reset so the next frame starts with empty lists.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace LorvoTec
{
    public class Debug : TextConsole
    {
        private static Debug DebugInst = null;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same object afterwards;
        /// the public constructor can still make separate instances.
        /// </summary>
        public static Debug GetInstance()
        {
            if (DebugInst == null)
            {
                DebugInst = new Debug();
            }

            return DebugInst;
        }

        /// <summary>
        /// The static text helpers share one formatter, and each number is written after a Reset so
        /// text from the previous value is cleared first.
        /// </summary>
        private static StringFormat m_Format = new StringFormat();
        /// <summary>
        /// MaxLines * 2 equals MaxVerts, so each GPU buffer holds as many vertices as its CPU
        /// array.
        /// </summary>
        private const int MaxLines = 1024;
        private const int MaxVerts = 2048;

        private bool m_DebugSafeFrame;
        private bool m_DebugMemory;
        private int m_ExternalDebugMode;
        private static FontEnum m_FontType = FontEnum.Debug;
    
        public Debug()
        {
            m_LineVertices = new VertexPositionColor[MaxVerts];
            m_LineVertices2D = new VertexPositionColor[MaxVerts];
            m_LastVert = 0;
            m_VertCount = 0;
            m_Initialised = false;
            m_ExternalDebugMode = 0;

            Active = false;
            m_DebugSafeFrame = true;
            m_DebugMemory = false;
        }

        public Boolean IsInitialised()
        {
            return m_Initialised;
        }

        public new void Update(float fTime)
        {
            base.Update(fTime);
        }

        public int ExternalDebugMode
        {
            get
            {
                return m_ExternalDebugMode;
            }
        }

        public void Init(GraphicsDevice device, ContentManager content)
        {
            m_Initialised = true;

            m_VertexDecl = VertexPositionColor.VertexDeclaration;

            int NumVerts = MaxLines * 2;
            m_VertexBuffer =
               new DynamicVertexBuffer(device, m_VertexDecl, NumVerts,
                                       BufferUsage.WriteOnly);

            m_VertexBuffer2D =
               new DynamicVertexBuffer(device, m_VertexDecl, NumVerts,
                                       BufferUsage.WriteOnly);

            m_Effect2D = content.Load<Effect>("UntexturedRaw2D");
            m_Effect = content.Load<Effect>("UntexturedRaw");

            m_ShaderViewProj = m_Effect.Parameters["ViewProj"];
            // The tint is set once here, and only on the 3D effect.
            m_Effect.Parameters["ColorTint"].SetValue(new Vector4(1, 1, 1, 1));
        }

        public void AddLine(Vector3 From, Vector3 To, Color col)
        {
            // The count grows only in steps of two from zero and MaxVerts is even, so this check
            // leaves room for both vertices; once the array is full, further segments are dropped
            // until Reset.
            if (m_VertCount >= MaxVerts)
            {
                return;
            }

            m_LineVertices[m_VertCount].Position = From;
            m_LineVertices[m_VertCount].Color = col;
            m_VertCount++;

            m_LineVertices[m_VertCount].Position = To;
            m_LineVertices[m_VertCount].Color = col;
            m_VertCount++;
        }

        public void AddLine2D(Vector2 From, Vector2 To, Color col)
        {
            if (m_VertCount2D >= MaxVerts)
            {
                return;
            }

            // Dividing by 1280 and 720 maps a 1280x720 pixel layout to 0..1; for example, (640,
            // 360) becomes (0.5, 0.5, 0).
            m_LineVertices2D[m_VertCount2D].Position = new Vector3(From.X / 1280f, From.Y / 720.0f, 0.0f);
            m_LineVertices2D[m_VertCount2D].Color = col;
            m_VertCount2D++;

            m_LineVertices2D[m_VertCount2D].Position = new Vector3(To.X / 1280f, To.Y / 720.0f, 0.0f);
            m_LineVertices2D[m_VertCount2D].Color = col;
            m_VertCount2D++;
        }

        public void DrawPrims(GraphicsDevice device, Matrix ViewProjection)
        {
            int NumBytes = VertexPositionColor.VertexDeclaration.VertexStride;

            if (m_VertCount != 0)
            {
                SetDataOptions Options = SetDataOptions.NoOverwrite;
                // The GPU buffer is used as a ring. Uploads are appended with NoOverwrite, and
                // when the batch would run past the end, writing restarts at 0 with Discard. For
                // example, m_LastVert 1500 plus 600 queued gives 2100 > 2048, so the batch is
                // written at offset 0.
                if (m_LastVert + m_VertCount > MaxVerts)
                {
                    m_LastVert = 0;
                    Options = SetDataOptions.Discard;
                }

                // The offset is in bytes, so it is the vertex index times the stride.
                m_VertexBuffer.SetData<VertexPositionColor>(m_LastVert * NumBytes, m_LineVertices, 0, m_VertCount, NumBytes, Options);
                device.SetVertexBuffer(m_VertexBuffer);

                m_ShaderViewProj.SetValue(ViewProjection);
                m_Effect.CurrentTechnique = m_Effect.Techniques[0];
                EffectPass pass = m_Effect.CurrentTechnique.Passes[0];

                pass.Apply();
                device.DrawPrimitives(PrimitiveType.LineList, m_LastVert, m_VertCount/2);

                // m_VertCount is cleared only by Reset, so calling DrawPrims twice without a Reset
                // draws the same lines again further along the buffer.
                m_LastVert += m_VertCount;
            }
        }

        /// <summary>
        /// Uses the same ring upload as DrawPrims, but on the separate 2D buffer and offset, and
        /// sets no view-projection.
        /// </summary>
        public void Draw2D(GraphicsDevice device)
        {
            int NumBytes = VertexPositionColor.VertexDeclaration.VertexStride;

            if (m_VertCount2D != 0)
            {
                SetDataOptions Options = SetDataOptions.NoOverwrite;
                if (m_LastVert2D + m_VertCount2D > MaxVerts)
                {
                    m_LastVert2D = 0;
                    Options = SetDataOptions.Discard;
                }

                m_VertexBuffer2D.SetData<VertexPositionColor>(m_LastVert2D * NumBytes, m_LineVertices2D, 0, m_VertCount2D, NumBytes, Options);
                device.SetVertexBuffer(m_VertexBuffer2D);

                m_Effect2D.CurrentTechnique = m_Effect2D.Techniques[0];
                EffectPass pass = m_Effect2D.CurrentTechnique.Passes[0];

                pass.Apply();
                device.DrawPrimitives(PrimitiveType.LineList, m_LastVert2D, m_VertCount2D / 2);

                m_LastVert2D += m_VertCount2D;
            }
        }

        /// <summary>
        /// Clears only the queued counts; the ring offsets are kept, so the next upload continues
        /// after the last one.
        /// </summary>
        public void Reset()
        {
            m_VertCount = 0;
            m_VertCount2D = 0;
        }

        /// <summary>
        /// Queues the title-safe rectangle's edges in pixels: top and left from the top-left
        /// corner, bottom and right from the bottom-right corner. They appear when Draw2D next
        /// runs.
        /// </summary>
        private void DrawSafeFrame(GraphicsDevice device)
        {
            Rectangle Area = device.Viewport.TitleSafeArea;
            Vector2 Pos = new Vector2(Area.X, Area.Y);
            Vector2 Size = new Vector2(Area.Width, Area.Height);
            Vector2 PosBR = Pos + Size;

            GetInstance().AddLine2D(Pos, Pos + new Vector2(Size.X, 0), Color.Gray);
            GetInstance().AddLine2D(Pos, Pos + new Vector2(0, Size.Y), Color.Gray);
            GetInstance().AddLine2D(PosBR, PosBR + new Vector2(-Size.X, 0), Color.Gray);
            GetInstance().AddLine2D(PosBR, PosBR + new Vector2(0, -Size.Y), Color.Gray);
        }

        public void Draw(SpriteBatch BatchSink, GraphicsDevice device)
        {
            Draw(BatchSink);

            if (m_DebugSafeFrame)
            {
                DrawSafeFrame(device);
            }

            if (m_DebugMemory)
            {
                // GC.GetTotalMemory(false) returns managed heap bytes without waiting for a
                // collection, and the long result is cast to int.
                DrawMemoyInfo(BatchSink, 60, "Total Memory", (int)GC.GetTotalMemory(false));
            }
        }

        /// <summary>
        /// Writes one row at height y, with the name at x 800, the allocated count at x 1000 and
        /// the free count at x 1050; DrawMemoyInfo uses the first two columns.
        /// </summary>
        public static void PoolDraw(SpriteBatch Batch, float y, string Name, int Allocated, int Free)
        {
            SpriteFont f = FontManager.GetInstance().Font(m_FontType);
            Vector2 TextPos0 = new Vector2(800, y);
            Vector2 TextPos1 = new Vector2(1000, y);
            Vector2 TextPos2 = new Vector2(1050, y);

            Batch.DrawString(f, Name, TextPos0, Color.White);

            m_Format.Reset();
            m_Format.AddFormatInt(Allocated);
            Batch.DrawString(f, m_Format.c_str(), TextPos1, Color.White);

            m_Format.Reset();
            m_Format.AddFormatInt(Free);
            Batch.DrawString(f, m_Format.c_str(), TextPos2, Color.White);
        }

        public static void DrawMemoyInfo(SpriteBatch Batch, float y, string Name, int Value)
        {
            SpriteFont f = FontManager.GetInstance().Font(m_FontType);
            Vector2 TextPos0 = new Vector2(800, y);
            Vector2 TextPos1 = new Vector2(1000, y);

            Batch.DrawString(f, Name, TextPos0, Color.White);

            m_Format.Reset();
            m_Format.AddFormatInt(Value);
            Batch.DrawString(f, m_Format.c_str(), TextPos1, Color.White);
        }

        private DynamicVertexBuffer m_VertexBuffer;
        private DynamicVertexBuffer m_VertexBuffer2D;
        private VertexDeclaration m_VertexDecl;
        private VertexPositionColor[] m_LineVertices;
        private VertexPositionColor[] m_LineVertices2D;
        /// <summary>
        /// This is the vertex index in the GPU buffer where the next 3D upload starts; it persists
        /// across frames.
        /// </summary>
        private int m_LastVert;
        private int m_LastVert2D;
        private int m_VertCount;
        private int m_VertCount2D;
        private Effect m_Effect;
        private Effect m_Effect2D;
        /// <summary>
        /// Holds the 3D effect's ViewProj parameter, fetched in Init and set on every DrawPrims.
        /// </summary>
        public EffectParameter m_ShaderViewProj;
        private bool m_Initialised;
    }
}
