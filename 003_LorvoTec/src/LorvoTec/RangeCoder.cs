using System;
using System.Collections.Generic;

namespace LorvoTec
{
    /// <summary>
    /// Range encoder. m_Low is kept within 31 bits, and each renormalisation step emits one byte; a
    /// carry is pushed back into bytes already written.
    /// </summary>
    public class RangeCoder
    {
        public const int NumHighBits = 8;
        /// <summary>
        /// With 8 high bits: NumLowBits = 23, RangeTooLow = 2^23, RangeInital = 2^31 and
        /// OverflowMask = 2^31.
        /// </summary>
        public const int NumLowBits = ((32 - NumHighBits)-1);
        public const uint RangeTooLow = (1 << (32 - NumHighBits-1));
        public const ulong RangeInital = (ulong)1 << (32 - 1);
        public const uint OverflowMask = ((uint)1 << (32 - 1));

        private ulong m_Low;        // low yet to be encoded bounds
        private ulong m_Range;      // Adjusted range

        private byte[] m_Buffer;    // Data being packed or unpacked.
        private uint m_BufferSize;  // The size of the data.
        private uint m_NumBytesOutput;  // The number of bytes currently in use.

        public byte[] FinalBuffer()
        {
            byte[] outdata = new byte[m_NumBytesOutput];
            Buffer.BlockCopy(m_Buffer,0,outdata,0,(int)m_NumBytesOutput);

            return outdata;
        }

        private void OutputByte(uint value)
        {
            // A value of 256 or more means m_Low passed bit 30, so the carry goes into earlier
            // bytes and only the low 8 bits are written here.
            if (value >= 256)
            {
                Carry();
                value -= 256;
            }

            // Check that there is space in the buffer for the data.
            if (m_BufferSize == m_NumBytesOutput)
            {
                // If we are too small then there is trouble.
                // Best to resize the buffer to make sure there is enough space.
                uint NewSize = m_BufferSize * 2;
                byte[] NewData = new byte[NewSize];
                m_Buffer.CopyTo(NewData,0);
                m_Buffer = NewData;

                m_BufferSize = NewSize;
            }
            m_Buffer[m_NumBytesOutput++] = (byte)value;
        }

        private void Carry()
        {
            // Adds one to the last byte written, rippling leftward through 0xff bytes, which
            // become 0.
            for (uint i = m_NumBytesOutput - 1; i >=0; i--)
            {
                uint test = m_Buffer[i];
                if (test != 0xff)
                {
                    m_Buffer[i] = (byte)(test + 1);
                    break;
                }
                else
                {
                    m_Buffer[i] = 0;
                }

            }
        }

        // To prevent overflows, we need to process small enough regions
        // so we can exist in the working region. So when the different
        // between high and low becomes too small then we have to bail out.
        private void Renormalize()
        {
            while (m_Range <= RangeTooLow)
            {
                uint out0;

                out0 = (uint)(m_Low >> NumLowBits);
                OutputByte(out0);

                // Masking drops bits already output and keeps m_Low below OverflowMask.
                m_Range <<= NumHighBits;
		        m_Low <<= NumHighBits;
		        m_Low &= OverflowMask-1;
            }
        }

        // Output the last of the useful data.
        public void Flush()
        {
            // Sort out the rest of the data.
            Renormalize();
            // A zero low leaves nothing pending, so no final byte is written.
            if ((m_Low == 0))
                return;

            // Writes the top byte of a value inside [low, low + range).
            uint val = (uint)(m_Low + m_Range - 1);
            OutputByte(val >> NumLowBits); 
        }

            
        public RangeCoder(byte[] Buffer, uint BufferSize)
        {
            m_Buffer = Buffer;
            m_BufferSize = BufferSize;

            Reset();
        }

        public RangeCoder(uint BufferSize)
        {
            m_Buffer = new byte[BufferSize];
            m_BufferSize = BufferSize;

            Reset();
        }

        // Resets the packing implementation.
        public void Reset()
        {
            m_Low = 0;                 // Reset to inital
            m_Range = RangeInital;     //
            m_NumBytesOutput = 0;      // Nothing currently output.
        }

        // Gets the number of block currently output.
        public uint GetNumBytesOut()
        {
            return m_NumBytesOutput;
        }

        // Packs a piece of useful data.
        public void Pack(uint value, uint limit)
        {
            // Renormalize to process small range region
            // to prevent numeric overflows.
            Renormalize();
            
            // limit must be nonzero and value must be less than limit. For example, range 2^31
            // with limit 10 becomes 214748364, and value 3 adds 644245092 to low.
            m_Range /= limit;                // Scale range to fit data
            m_Low += value * m_Range;             // Form low bounds
        }


        // Occasionally you may want to know if there is anything. For example
        // this allows you to entirely skip bunch of data.
        public bool HasAnythingBeenPacked()
        {
            // True as soon as any field differs from the state Reset leaves.
            if (m_Low != 0) return true;
            if (m_Range != RangeInital) return true;
            if (m_NumBytesOutput != 0) return true;

            return false;
        }

        
    }
  

    /// <summary>
    /// Mirrors RangeCoder: Unpack must be called with the same limits, in the same order, as the
    /// matching Pack calls.
    /// </summary>
    public class RangeDecoder
    {
        private uint m_NumInputBytes;
        private uint m_InputByteCursor;
        private ulong m_Low;
        private ulong m_Range;
        private ulong m_Code;

        private byte[] m_Buffer;        // Data being unpacked.
        private uint m_BufferSize;      // The size of the data.

        /// <summary>
        /// Returns the low bit of the previous byte as bit 7, followed by the top 7 bits of the
        /// current byte. Positions outside the data read as zero.
        /// </summary>
        private uint InputNextByte()
        {
            uint a,b;

            if ((m_InputByteCursor == 0) || (m_InputByteCursor > m_NumInputBytes))
                a = 0;
            else
                a = (uint)(m_Buffer[m_InputByteCursor - 1] & 0x1);

            if (m_InputByteCursor >= m_NumInputBytes)
                b = 0;
            else
                b = (uint)(m_Buffer[m_InputByteCursor] & 0xfe);

            m_InputByteCursor++;

            return (a << 7) + (b >> 1);
        }

        private void Renormalize()
        {
            while (m_Range <= RangeCoder.RangeTooLow)
            {
                m_Range <<= RangeCoder.NumHighBits;
                m_Low <<= RangeCoder.NumHighBits;
                m_Code <<= RangeCoder.NumHighBits;
                m_Low &= RangeCoder.OverflowMask - 1;
                m_Code &= RangeCoder.OverflowMask - 1;
                // A code below low means the encoder carried, so bit 31 is restored.
                if (m_Code < m_Low)
                {
                    m_Code |= RangeCoder.OverflowMask;
                }
                m_Code |= InputNextByte();
            }
        }

        private void Reset()
        {
            m_Low = 0;
            m_Code = 0;
            m_Range = RangeCoder.RangeInital;
            m_InputByteCursor = 0;
            // Preloads 32 / 8 = 4 bytes, so the cursor stays 4 ahead of the data consumed; that
            // offset is why IsEOF and IsOverflow add 4.
            for (int i = 0; i < 32/RangeCoder.NumHighBits; i++)
            {
                m_Code <<= RangeCoder.NumHighBits;
                m_Code |= InputNextByte();
            }

        }

        public RangeDecoder(byte[] Buffer, uint BufferSize)
        {
            m_Buffer = Buffer;
            m_BufferSize = BufferSize;
            m_NumInputBytes = BufferSize;

            Reset();
        }

        public bool IsOverflow()
        {
            if (m_InputByteCursor > m_NumInputBytes + 4)
            {
                return true;
            }

            return false;
        }

        public bool IsEOF()
        {
            return (m_InputByteCursor == m_NumInputBytes + 4);
        }

        // Unpacks a piece of useful data.
        public uint Unpack(uint limit)
        {
            Renormalize();

            m_Range /= limit;
            // For a stream packed with the same limits, value falls in [0, limit).
            ulong value = ((m_Code - m_Low) / m_Range);
            m_Low += (value * m_Range);
            return (uint)(value);
        }

    }
}
