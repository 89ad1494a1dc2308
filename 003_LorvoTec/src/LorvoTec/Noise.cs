/*
 * Generates one-dimensional value noise from a table of random values in [-1, 1), filled once at
 * construction. Sample and SampleC read the table at a fractional position with linear or cubic
 * interpolation, wrapping indices so any position, including negatives, lands in the table.
 * SampleFMB averages several SampleC reads at successively halved and shifted positions.
 */
using System;

namespace LorvoTec
{
    public class Noise
    {
        private Random m_Rand;
        private float[] m_Grid;
        private int m_GridRes;

        public Noise()
        {
            Init(1024);
        }
        public Noise(int Res)
        {
            Init(Res);
        }

        /// <summary>
        /// Res must be positive: zero makes the samplers' modulo divide by zero, and a negative
        /// size fails the array allocation.
        /// </summary>
        private void Init(int Res)
        {
            m_GridRes = Res;
            
            m_Grid = new float[Res];
            m_Rand = new Random();

            for (int i = 0; i < Res; ++i)
            {
                m_Grid[i] = ((float)m_Rand.NextDouble()*2.0f)-1.0f;
            }
        }

        public float Sample(float fPos)
        {
            int ilow = (int)Math.Floor(fPos);
            float fFrac = fPos - ilow;
            int ihigh = ilow + 1;

            // C# % keeps the dividend's sign, so adding m_GridRes and taking % again wraps
            // negatives: with 1024 entries, fPos -0.25 gives ilow -1 → 1023, ihigh 0, fFrac 0.75.
            ilow = ((ilow % m_GridRes) + m_GridRes) % m_GridRes;
            ihigh = ((ihigh % m_GridRes) + m_GridRes) % m_GridRes;


            return (m_Grid[ilow] * (1.0f - fFrac)) + (m_Grid[ihigh] * fFrac);
        }
        public float SampleC(float fPos)
        {
            int ilow = (int)Math.Floor(fPos);
            float fFrac = fPos - ilow;

            int ihigh = ilow + 1;

            int imid0 = ilow+2;
            int imid1 = ilow - 1;

            imid1 = ((imid1 % m_GridRes) + m_GridRes) % m_GridRes;
            ilow = ((ilow % m_GridRes) + m_GridRes) % m_GridRes;
            ihigh = ((ihigh % m_GridRes) + m_GridRes) % m_GridRes;
            imid0 = ((imid0 % m_GridRes) + m_GridRes) % m_GridRes;
            return Cubic_Interpolate(m_Grid[imid1], m_Grid[ilow], m_Grid[ihigh], m_Grid[imid0], fFrac);
        }
        /// <summary>
        /// Returns v1 at x = 0 and v2 at x = 1 (P+Q+R+S reduces to v2); v0 and v3 only shape the
        /// curve between them.
        /// </summary>
        private float Cubic_Interpolate(float v0, float v1, float v2, float v3, float x)
        {
            float P = (v3 - v2) - (v0 - v1);
            float Q = (v0 - v1) - P;
            float R = v2 - v0;
            float S = v1;
            return (P * x * x * x) + (Q * x * x) + (R * x) + S;
        }

        public float SampleFMB(float fPos, int Iterations)
        {
            float fAcc = 0.0f;
            float SampleMovement = 3.13f;
            for (int i = 0; i < Iterations; ++i)
            {
                fAcc += SampleC(fPos);
                fPos = (fPos * 0.5f) + SampleMovement;
            }
            // Zero Iterations gives 0/0, which is NaN for floats.
            return fAcc/Iterations;
        }
    }
}
