/*
 * Computes the magnitude spectrum of a block of real samples with an in-place radix-2 FFT. Execute
 * copies up to SampleRate samples into an interleaved real/imaginary buffer of SampleRate complex
 * points and zero-pads the rest. It then reorders the points by bit-reversed index, runs the
 * butterfly passes, and writes each point's magnitude into the public m_Weights array. Both arrays
 * are kept between calls and reallocated only when SampleRate changes, so m_Weights becomes a new
 * array on such a call.
 */
using System;

namespace LorvoTec
{
    public class Fourier
    {
        public Fourier()
        {
            m_LastSampleRate = 0;
        }

        void SWAP(ref float a, ref float b)
        {
            float temp = a;
            a = b;
            b = temp;
        }

        /// <summary>
        /// Sign sets the rotation direction of the twiddle factors, since theta = Sign * 2π / Step.
        /// Samples past SampleRate are ignored.
        /// </summary>
        public void Execute(float[] Data, int NumSamples, int SampleRate, int Sign)
        {
            if (m_LastSampleRate != SampleRate)
            {
                m_LastSampleRate = SampleRate;
                m_Vector = new float[2*SampleRate];
                m_Weights = new float[SampleRate];
            }
            for (long Sample = 0; Sample < SampleRate; ++Sample)
            {
                if (Sample < NumSamples)
                {
                    m_Vector[2 * Sample] = Data[Sample];
                }
                else
                {
                    m_Vector[2 * Sample] = 0;
                }
                m_Vector[2 * Sample + 1] = 0;
            }
                        
            long DataSize = SampleRate << 1;
            long Step;
            long Step2;
            long j = 0;
            long Bit = 0;
            long i = 0;
            // Only the first half of i is walked, and each swap of i with its bit-reversed partner
            // j also swaps the mirrored pair counted from the end. With SampleRate 4 (DataSize 8),
            // i=2 meets j=4, so complex points 1 and 2 swap, giving the order 0,2,1,3.
            for (i = 0; i < DataSize / 2; i += 2)
            {
                if (j > i)
                {
                    SWAP(ref m_Vector[j], ref m_Vector[i]);
                    SWAP(ref m_Vector[j + 1], ref m_Vector[i + 1]);
                    if (j / 2 < DataSize / 4)
                    {
                        SWAP(ref m_Vector[DataSize - (i + 2)], ref m_Vector[DataSize - (j + 2)]);
                        SWAP(ref m_Vector[DataSize - (i + 2) + 1], ref m_Vector[DataSize - (j + 2) + 1]);
                    }
                }

                Bit = DataSize >> 1;
                while (Bit >= 2 && j >= Bit)
                {
                    j -= Bit;
                    Bit >>= 1;
                }

                j += Bit;
            }

            for (Step = 2; DataSize > Step; Step = Step2)
            {
                Step2 = Step << 1;
                double wr, wi, wpr, wpi, wtemp;
                double theta = Sign * ((2.0 * Math.PI) / ((double)Step));

                // wpr is cos(theta)-1 written as -2sin²(theta/2). With wpi it advances the twiddle
                // (wr, wi) one rotation per Bit step without calling Cos or Sin again.
                wtemp = Math.Sin(0.5 * theta);
                wpr = -2.0 * wtemp * wtemp;
                wpi = Math.Sin(theta);
                wr = 1.0;
                wi = 0.0;

                for (Bit = 1; Bit < Step; Bit += 2)
                {
                    // i is odd and 1-based here, so [i-1] is a real part and [i] is its imaginary
                    // part.
                    for (i = Bit; i <= DataSize; i += Step2)
                    {
                        j = i + Step;

                        double tempr = wr * m_Vector[j - 1] - wi * m_Vector[j];
                        double tempi = wr * m_Vector[j] + wi * m_Vector[j - 1];

                        m_Vector[j - 1] = m_Vector[i - 1] - (float)tempr;
                        m_Vector[j] = m_Vector[i] - (float)tempi;
                        m_Vector[i - 1] += (float)tempr;
                        m_Vector[i] += (float)tempi;
                    }
                    wr = (wtemp = wr) * wpr - wi * wpi + wr;
                    wi = wi * wpr + wtemp * wpi + wi;
                }
            }

            for (i = 0; i < SampleRate; ++i)
            {
                m_Weights[i] = (float)Math.Sqrt(m_Vector[2*i] * m_Vector[2*i] + m_Vector[2*i+1] * m_Vector[2*i+1]);
            }
        }

        float[] m_Vector;
        public float[] m_Weights;
        int m_LastSampleRate;
    }
}
