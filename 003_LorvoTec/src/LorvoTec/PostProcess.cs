/*
 * Runs full-screen image filters on render targets through SpriteBatch and shader effects.
 * Initialise must run first, since it stores the device, viewport and effects every filter uses,
 * and InitColourBlind must run before ColorBlind. Each filter fills the shared m_Offsets and
 * m_Weights scratch arrays, uploads them as effect parameters, then draws through DrawQuadFull,
 * which copies the viewport's share of the source into the same share of the destination.
 * ColorAdjust applies a colour matrix built up by ClearCorrection, AddTint and AddSaturation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;

namespace LorvoTec
{
    public class PostProcess
    {
        #region Vars
        SpriteBatch m_SpriteBatch;
        /// <summary>
        /// Accumulated colour transform: identity after Initialise or ClearCorrection,
        /// right-multiplied by each AddTint and AddSaturation, uploaded by ColorAdjust.
        /// </summary>
        Matrix m_ColourCorrection;

        Viewport m_Viewport;
        Effect m_Convolution7;
        Effect m_Convolution9;
        Effect m_Median;
        Effect m_Radial;
        Effect m_DirectionBlur;
        Effect m_ColourAdjust;
        Effect m_ColourBlind;

        Vector2 m_TexOffset;
        /// <summary>
        /// Blend state for every DrawQuadFull; Initialise sets it to Opaque, and callers may change
        /// it between draws.
        /// </summary>
        public BlendState m_Blend;
        /// <summary>
        /// One-shot flag: the next DrawQuadFull clears its target to black before drawing and
        /// resets the flag.
        /// </summary>
        public bool m_Clear;

        Matrix m_LMSToRGB;
        Matrix m_RGBToLMS;

        Vector3[] m_CBAchorPoints;
        Vector3[][] m_CBParams;
        Vector3 m_CBWhite;

        /// <summary>
        /// Shared kernel scratch of 16 entries; each filter overwrites only its first Count entries
        /// (7 or 9), so values from an earlier filter remain beyond that, and Median leaves
        /// m_Weights untouched.
        /// </summary>
        Vector2[] m_Offsets;
        Vector4[] m_Weights;
        /// <summary>
        /// Viewport position and size as fractions of Camera.FullViewPort, so the same
        /// sub-rectangle can be picked out of targets of any size.
        /// </summary>
        Vector4 m_SourceRect;
        Rectangle m_FullDestRect;
        GraphicsDeviceManager graphics;
        #endregion

        #region ColourCorrection
        public void ClearCorrection()
        {
            m_ColourCorrection = Matrix.Identity;
        }
        public void AddTint(Vector3 Tint)
        {
            // Scales each channel by the matching Tint component; (1,1,1) leaves the matrix
            // unchanged.
            m_ColourCorrection *= Matrix.CreateScale(Tint);
        }
        public void AddSaturation(float s)
        {
            // Read as row vector times matrix, each output channel is 0.4r+0.6g+0.4b scaled by
            // (1-s), plus s times that channel's input. s = 1 gives identity, s = 0 gives the same
            // value in all three channels, and s = 0.5 makes red 0.7r+0.3g+0.2b.
            Vector3 Red = new Vector3(0.4f, 0.6f, 0.4f) * (1.0f - s);
            Matrix mat = new Matrix(Red.X + s, Red.X, Red.X, 0.0f,
                                    Red.Y, Red.Y + s, Red.Y, 0.0f,
                                    Red.Z, Red.Z, Red.Z + s, 0.0f,
                                    0.0f, 0.0f, 0.0f, 1.0f);

            m_ColourCorrection *= mat;

        }
        #endregion
        #region Colour blindness
        /// <summary>
        /// Fills the matrices, white point and plane normals that ColorBlind reads; calling
        /// ColorBlind before this fails on the null m_CBParams.
        /// </summary>
        public void InitColourBlind()
        {
            m_RGBToLMS = new Matrix(0.05059983f, 0.01893033f, 0.00292202f, 0.0f,
                                    0.08585369f, 0.08925308f, 0.00975732f, 0.0f,
                                    0.00952420f, 0.01370054f, 0.07145979f, 0.0f,
                                    0.0f, 0.0f, 0.0f, 0.0f);

            m_LMSToRGB = new Matrix(30.830854f, -6.481468f, -0.37569f, 0.0f,
                                    -29.832659f, 17.715578f, -1.199062f, 0.0f,
                                    1.610474f, -2.532642f, 14.273846f, 0.0f,
                                    0.0f, 0.0f, 0.0f, 0.0f);
            // set up achor points

            m_CBAchorPoints = new Vector3[4];
            m_CBAchorPoints[0] = new Vector3(0.08008f, 0.1579f, 0.5897f);
            m_CBAchorPoints[1] = new Vector3(0.1284f, 0.2237f, 0.3636f);
            m_CBAchorPoints[2] = new Vector3(0.9856f, 0.7325f, 0.001079f);
            m_CBAchorPoints[3] = new Vector3(0.0914f, 0.007009f, 0.0f);

            m_CBWhite = Vector3.Transform(new Vector3(1.0f, 1.0f, 1.0f),m_RGBToLMS);

            m_CBParams = new Vector3[3][];
            m_CBParams[0] = new Vector3[2];
            m_CBParams[1] = new Vector3[2];
            m_CBParams[2] = new Vector3[2];

            // Each cross product is perpendicular to both m_CBWhite and an anchor point, that is,
            // the normal of the plane through the origin, the white point and that anchor.
            m_CBParams[0][0] = Vector3.Cross(m_CBWhite,m_CBAchorPoints[2]);
            m_CBParams[0][1] = Vector3.Cross(m_CBWhite, m_CBAchorPoints[0]);
            
            m_CBParams[1][0] = Vector3.Cross(m_CBWhite,  m_CBAchorPoints[2]);
            m_CBParams[1][1] = Vector3.Cross(m_CBWhite,  m_CBAchorPoints[0]);

            m_CBParams[2][0] = Vector3.Cross(m_CBWhite,m_CBAchorPoints[3]);
            m_CBParams[2][1] = Vector3.Cross(m_CBWhite,m_CBAchorPoints[1]);
            // Scales each normal so component i equals 1; for example (2, 4, -6) with i = 1
            // becomes (0.5, 1, -1.5). The plane n·v = 0 then solves to v_i = -(the other two
            // terms), the form CalculateCBMatrix writes. A zero component i yields infinities or
            // NaN.
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    Vector3 nor = m_CBParams[i][j];
                    switch (i)
                    {
                        case 0:
                            nor = nor / nor.X;
                            break;
                        case 1:
                            nor = nor / nor.Y;
                            break;
                        case 2:
                            nor = nor / nor.Z;
                            break;
                    }
                    m_CBParams[i][j] = nor;
                }
            }
        }
        #endregion

        public void SetTexOffset(Vector2 vec)
        {
            m_TexOffset = vec;
        }

        /// <summary>
        /// Must be called before any filter. Back-buffer destination rectangles come from port's
        /// size as given here, and m_FullDestRect is set nowhere else.
        /// </summary>
        public void Initialise(ContentManager Content, GraphicsDeviceManager gfx, Viewport port)
        {
            m_Clear = false;
            graphics = gfx;
            m_Viewport = port;
            m_ColourCorrection = Matrix.Identity;
            m_FullDestRect = new Rectangle(0, 0, port.Width, port.Height);

            float ScreenWidth = (float)Camera.FullViewPort.Width;
            float ScreenHeight = (float)Camera.FullViewPort.Height;

            // Example: a full viewport of 1280x720 and port at (640,0) sized 640x720 give (0.5, 0,
            // 0.5, 1).
            m_SourceRect =new Vector4(port.X / ScreenWidth, port.Y / ScreenHeight, 
                                                 port.Width / ScreenWidth, port.Height / ScreenHeight);
            m_SpriteBatch = new SpriteBatch(gfx.GraphicsDevice);
            m_Convolution7 = ShaderManager.GetInstance().Shader("ImageProcess/Convolution7");
            m_Convolution9 = ShaderManager.GetInstance().Shader("ImageProcess/Convolution9");
            m_Median = ShaderManager.GetInstance().Shader("ImageProcess/MedianFilter");
            m_ColourAdjust = ShaderManager.GetInstance().Shader("ImageProcess/ColourAdjust");
            m_ColourBlind = ShaderManager.GetInstance().Shader("ImageProcess/ColourBlind");
            m_Radial = ShaderManager.GetInstance().Shader("ImageProcess/Radial");
            m_DirectionBlur = ShaderManager.GetInstance().Shader("ImageProcess/DirectionBlur");
            

            m_Offsets = new Vector2[16];
            m_Weights = new Vector4[16];

            m_Blend = BlendState.Opaque;
            m_TexOffset = new Vector2(0.0f,0.0f);
        }

        /// <summary>
        /// Draws Source onto Destination with Eff (null means SpriteBatch's default shading). The
        /// source rectangle is m_SourceRect scaled to Source's size, e.g. (0.5,0,0.5,1) on 1280x720
        /// gives (640,0,640,720); the destination is scaled the same way, or is m_FullDestRect when
        /// Destination is null, which SetRenderTarget treats as the back buffer.
        /// </summary>
        public void DrawQuadFull(Effect Eff, RenderTarget2D Source, RenderTarget2D Destination, Color Col)
        {
            Rectangle SourceRect = new Rectangle((int)(m_SourceRect.X * Source.Width), (int)(m_SourceRect.Y * Source.Height), 
                                                                    (int)(m_SourceRect.Z * Source.Width), (int)(m_SourceRect.W * Source.Height));
            m_TexOffset = new Vector2(0.0f, 0.0f);
            Rectangle DstRect = m_FullDestRect;
            if (Destination != null)
            {
                DstRect = new Rectangle((int)(m_SourceRect.X * Destination.Width), (int)(m_SourceRect.Y * Destination.Height),
                                                                    (int)(m_SourceRect.Z * Destination.Width), (int)(m_SourceRect.W * Destination.Height));
            }

           
            graphics.GraphicsDevice.SetRenderTarget(Destination);
            if (m_Clear)
            {
                m_Clear = false;
                graphics.GraphicsDevice.Clear(Color.Black);
            }
            m_SpriteBatch.Begin(SpriteSortMode.Deferred, m_Blend, null, null, null, Eff);
            m_SpriteBatch.Draw(Source, DstRect, SourceRect, Col);
            m_SpriteBatch.End();
        }
        public void ImageCopy(RenderTarget2D Source, RenderTarget2D Dest, Color Col)
        {
            DrawQuadFull(null, Source, Dest, Col);
        }
        /// <summary>
        /// Separable blur: a horizontal 7-tap pass from Source into Temp, then a vertical pass from
        /// Temp back into Source, so the result replaces Source and Temp's contents are
        /// overwritten.
        /// </summary>
        public void Blur2(RenderTarget2D Source, RenderTarget2D Temp, float Spread,float Mult)
        {
            PrepareOffsets_Axis(Source, new Vector2(1.0f,0.0f), Spread, Mult, 7);
            m_Convolution7.Parameters["SampleOffset"].SetValue(m_Offsets);
            m_Convolution7.Parameters["SampleWeight"].SetValue(m_Weights);
            DrawQuadFull(m_Convolution7, Source, Temp, Color.White);


            // Texel steps for this pass are measured in Temp's pixels, while the first pass used
            // Source's.
            PrepareOffsets_Axis(Temp, new Vector2(0.0f, 1.0f), Spread, Mult, 7);
            m_Convolution7.Parameters["SampleOffset"].SetValue(m_Offsets);
            m_Convolution7.Parameters["SampleWeight"].SetValue(m_Weights);
            DrawQuadFull(m_Convolution7, Temp, Source, Color.White);
        }
        public void RadialBlur(RenderTarget2D Source, RenderTarget2D Dest, float Spread, float Mult,Vector2 centre)
        {
            // One-sided 9-tap kernel with offsets along x only, in Source texels; the centre point
            // goes to the effect separately.
            PrepareOffsets_AxisSingle(Source, new Vector2(1.0f, 0.0f), Spread, Mult, 9);
            m_Radial.Parameters["Centre"].SetValue(centre);
            m_Radial.Parameters["SampleOffset"].SetValue(m_Offsets);
            m_Radial.Parameters["SampleWeight"].SetValue(m_Weights);
            DrawQuadFull(m_Radial, Source, Dest, Color.White);
        }
        public void DirectionBlur(RenderTarget2D Source, RenderTarget2D Dest, float Spread, float Mult, Vector2 Dir)
        {
            // Offsets are built along x regardless of Dir; Dir is passed to the effect alongside
            // them.
            PrepareOffsets_AxisSingle(Source, new Vector2(1.0f, 0.0f), Spread, Mult, 9);
            m_DirectionBlur.Parameters["Direction"].SetValue(Dir);
            m_DirectionBlur.Parameters["SampleOffset"].SetValue(m_Offsets);
            m_DirectionBlur.Parameters["SampleWeight"].SetValue(m_Weights);
            DrawQuadFull(m_DirectionBlur, Source, Dest, Color.White);
        }
        public void ColorAdjust(RenderTarget2D Source, RenderTarget2D Dest)
        {
            m_ColourAdjust.Parameters["ColorMatrix"].SetValue(m_ColourCorrection);
            DrawQuadFull(m_ColourAdjust, Source, Dest, Color.White);
        }
        /// <summary>
        /// Returns identity with column cIndex replaced by the normal's other two components
        /// negated and 0 on the diagonal. Read as row vector times matrix, channel cIndex becomes
        /// -(n_a v_a + n_b v_b) while the other channels pass through, placing the colour on the
        /// plane chosen by Sel. A cIndex other than 0, 1 or 2 throws on the m_CBParams index.
        /// </summary>
        private Matrix CalculateCBMatrix(int cIndex, int Sel)
        {
            Vector3 temp = m_CBParams[cIndex][Sel];
            Matrix result = Matrix.Identity;
            switch (cIndex)
            {
                case 0:
                    result.M11 = 0.0f;
                    result.M21 = -temp.Y;
                    result.M31 = -temp.Z;
                    break;
                case 1:
                    result.M12 = -temp.X;
                    result.M22 = 0.0f;
                    result.M32 = -temp.Z;
                    break;
                case 2:
                    result.M13 = -temp.X;
                    result.M23 = -temp.Y;
                    result.M33 = 0.0f;
                    break;

            }
            return result;

        }
        public void ColorBlind(RenderTarget2D Source, RenderTarget2D Dest, int Type)
        {
            ColorBlind(Source, Dest, Type, m_ColourBlind);
        }
        public void ColorBlind(RenderTarget2D Source, RenderTarget2D Dest, int Type, Effect Eff)
        {
            Matrix CBMat0 = CalculateCBMatrix(Type, 0);
            Matrix CBMat1 = CalculateCBMatrix(Type, 1);

            Vector3 Sel0 = new Vector3(0.0f, 0.0f, 0.0f);
            Vector3 Sel1 = new Vector3(0.0f, 0.0f, 0.0f);
            switch (Type)
            {
                case 0:
                    Sel0 = new Vector3(0.0f, 0.0f, m_CBWhite.Y);
                    Sel1 = new Vector3(0.0f, m_CBWhite.Z, 0.0f);
                    break;
                case 1:
                    Sel0 = new Vector3(0.0f, 0.0f, m_CBWhite.X);
                    Sel1 = new Vector3(m_CBWhite.Z, 0.0f, 0.0f);
                    break;
                case 2:
                    Sel0 = new Vector3(0.0f, m_CBWhite.X, 0.0f);
                    Sel1 = new Vector3(m_CBWhite.Y, 0.0f, 0.0f);
                    break;

            }
            Eff.Parameters["RGBToLMS"].SetValue(m_RGBToLMS);
            Eff.Parameters["LMSToRGB"].SetValue(m_LMSToRGB);
            Eff.Parameters["Correction0"].SetValue(CBMat0);
            Eff.Parameters["Correction1"].SetValue(CBMat1);
            Eff.Parameters["Select0"].SetValue(Sel0);
            Eff.Parameters["Select1"].SetValue(Sel1);
            
            DrawQuadFull(Eff, Source, Dest, Color.White);
        }
        public void Median(RenderTarget2D Source, RenderTarget2D Dest, float Spread)
        {
            // Offsets are Spread texels apart on a 3x3 grid; x is the outer loop, so index 4 is
            // the centre and indices 0-2 are the left column.
            Vector2 SpreadSize = new Vector2(Spread / Source.Width, Spread / Source.Height);
            int Count = 0;

            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    Vector2 Pos = new Vector2(x, y);
                    m_Offsets[Count] = SpreadSize * Pos;
                    ++Count;
                }
            }
            
            // Only offsets are uploaded; the median effect receives no weights.
            MakeOffsetsRelative(9);

            m_Median.Parameters["SampleOffset"].SetValue(m_Offsets);

            DrawQuadFull(m_Median, Source, Dest, Color.White);
        }
       public void EdgeFilter(RenderTarget2D Source, RenderTarget2D Dest)
        {
            Vector2 BaseSize = new Vector2(1.0f/ Source.Width, 1.0f / Source.Height);
            int Count = 0;
            float Sum = 0.0f;
            int CentreIndex = 0;
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    Vector2 Pos = new Vector2(x, y);
                    m_Offsets[Count] = BaseSize * Pos;
                    // Edge neighbours get -1 and diagonals -1/√2 ≈ -0.707; the centre, whose
                    // length is 0, gets -infinity here but is overwritten after the loop.
                    float Weight = -1.0f / Pos.Length();
                    m_Weights[Count] = new Vector4(Weight, Weight, Weight, Weight);
                    if (x == 0 && y == 0)
                    {
                        CentreIndex = Count;
                    }
                    else
                    {
                        Sum += Weight;
                    }
                    ++Count;
                }
            }
            // The centre weight is minus the neighbour sum, 4 + 4×0.707 ≈ 6.83, so all nine
            // weights sum to zero and a flat region filters to 0.
            Sum = -Sum;
            m_Weights[CentreIndex] = new Vector4(Sum, Sum, Sum, Sum);
            MakeOffsetsRelative(9);

            m_Convolution9.Parameters["SampleOffset"].SetValue(m_Offsets);
            m_Convolution9.Parameters["SampleWeight"].SetValue(m_Weights);
             DrawQuadFull(m_Convolution9, Source, Dest, Color.White);
        }

        public void Process(RenderTarget2D Source, RenderTarget2D Intermediate, RenderTarget2D Dest)
        {
        }
        private void DrawTarget(RenderTarget2D Source)
        {
            Rectangle SourceRect = new Rectangle(0, 0, Source.Width, Source.Height);
            m_SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
            
            m_SpriteBatch.Draw(Source, SourceRect, null, Color.Gray);
            m_SpriteBatch.End();
        }
        private float GaussianDistribution(float x, float y, float rho)
        {
            float g = 1.0f / (float)Math.Sqrt(2.0f * 3.14259f * rho * rho);
            g *= (float)Math.Exp(-(x*x+y*y)/(2.0f*rho*rho));
            return g;
        }
        /// <summary>
        /// Divides every weight by (sum of X components / Mult), so the first Count X weights sum
        /// to Mult; e.g. weights summing to 4 with Mult 2 are halved. A zero sum gives infinities.
        /// </summary>
        private void NormaliseWeights(int Count, float Mult)
        {
            float Sum = 0.0f;
            for (int i = 0; i < Count; ++i)
            {
                Sum += m_Weights[i].X;
            }
            Sum /= Mult;
            for (int i = 0; i < Count; ++i)
            {
                m_Weights[i] = m_Weights[i] / Sum;
            }

        }
        /// <summary>
        /// Converts absolute offsets to steps from the previous entry, walking backwards so entry
        /// i-1 is still absolute when subtracted; entry 0 stays absolute. Offsets 0, 1, 2, 3, -1,
        /// -2, -3 become 0, 1, 1, 1, -4, -1, -1.
        /// </summary>
        private void MakeOffsetsRelative(int Count)
        {
            for (int i = Count-1; i > 0; --i)
            {
                m_Offsets[i] = m_Offsets[i] - m_Offsets[i - 1];
            }
        }
        /// <summary>
        /// Builds a symmetric kernel along Axis: index 0 is the centre, 1..Count/2 step outward on
        /// the positive side, and the rest mirror them with negated offsets and equal weights. With
        /// Count 7, entries 4-6 copy 1-3.
        /// </summary>
        private void PrepareOffsets_Axis(RenderTarget2D Source, Vector2 Axis, float fDeviation, float fMultiplier,int Count)
        {

            int i = 0;
            Vector2 TexelSize = new Vector2(Axis.X / Source.Width, Axis.Y / Source.Height);

            float weight = GaussianDistribution(0, 0, fDeviation);
            m_Weights[0] = new Vector4(weight, weight, weight, weight);
            m_Offsets[0] = new Vector2(0.0f, 0.0f);


            int HalfCount = Count / 2;
            for (i = 1; i <= HalfCount; ++i)
            {

                    // Side weights are scaled by fMultiplier but the centre is not, so a larger
                    // multiplier shifts weight away from the centre before normalisation brings
                    // the total to fMultiplier.
                    weight = fMultiplier * GaussianDistribution(i, 0, fDeviation);
                    m_Offsets[i] = TexelSize * i;
                    m_Weights[i] = new Vector4(weight, weight, weight, weight);

            }
            for (; i < Count; ++i)
            {
                
                    m_Weights[i] = m_Weights[i - HalfCount];
                    m_Offsets[i] =  -m_Offsets[i - HalfCount];
                

            }
            NormaliseWeights(Count,fMultiplier);
            MakeOffsetsRelative(Count);
        }

        /// <summary>
        /// One-sided kernel: Count samples at 0, 1, ... Count-1 texels along Axis,
        /// Gaussian-weighted with side weights scaled by fMultiplier, then normalised and made
        /// relative as in PrepareOffsets_Axis.
        /// </summary>
        private void PrepareOffsets_AxisSingle(RenderTarget2D Source, Vector2 Axis, float fDeviation, float fMultiplier, int Count)
        {

            int i = 0;
            Vector2 TexelSize = new Vector2(Axis.X / Source.Width, Axis.Y / Source.Height);

            float weight = GaussianDistribution(0, 0, fDeviation);
            m_Weights[0] = new Vector4(weight, weight, weight, weight);
            m_Offsets[0] = new Vector2(0.0f, 0.0f);


            for (i = 1; i < Count; ++i)
            {

                weight = fMultiplier * GaussianDistribution(i, 0, fDeviation);
                m_Offsets[i] = TexelSize * i;
                m_Weights[i] = new Vector4(weight, weight, weight, weight);

            }

            NormaliseWeights(Count, fMultiplier);
            MakeOffsetsRelative(Count);
        }
    }
}
