/*
 * Builds text in one reusable StringBuilder, turning numbers into characters by hand instead of
 * through string formatting. Format replaces the contents with a prefix and one number, the
 * AddFormat methods only append, and c_str exposes the builder. Integers are written into a small
 * char buffer least significant digit first and then copied out in reverse. Floats are split into
 * a whole part plus decimals peeled off by repeated multiplying by ten, and times are assembled
 * from these. Format, CopyFrom and Reset clear the builder first, so one instance can be reused.
 */
using System;
using System.Linq;
using System.Text;

namespace LorvoTec
{
    public class StringFormat
    {
        /// <summary>
        /// Static, so one pool is shared by every caller of StringFormat.
        /// </summary>
        static public PoolAllocator<StringFormat> Pool = new PoolAllocator<StringFormat>(256, 64);

        private StringBuilder m_StringBuilder;
        /// <summary>
        /// Scratch space for one number's digits, written least significant first; the digits and
        /// any padding zeros both go here, so together they must fit in its 32 slots.
        /// </summary>
        char[] m_CharBuffer;

        public StringFormat()
        {
            m_StringBuilder = new StringBuilder();
            m_StringBuilder.EnsureCapacity(256);
            m_CharBuffer = new char[32];
        }

        /// <summary>
        /// Returns the builder itself rather than a string, so the caller sees later changes and
        /// must read it before the next Format or Reset.
        /// </summary>
        public StringBuilder c_str() { return m_StringBuilder; }

        public void Reset()
        {
            m_StringBuilder.Length = 0;
        }

        /// <summary>
        /// Replaces the contents with Start followed by Val with no padding, e.g. ("Score ", 42)
        /// gives "Score 42".
        /// </summary>
        public void Format(string Start, int Val)
        {
            m_StringBuilder.Length = 0;
            m_StringBuilder.Append(Start);
            AddFormatInt(Val, -1);
        }

        /// <summary>
        /// Like the int overload but writes two truncated decimals, e.g. ("Speed ", 3.5f) gives
        /// "Speed 3.50".
        /// </summary>
        public void Format(string Start, float Val)
        {
            m_StringBuilder.Length = 0;
            m_StringBuilder.Append(Start);
            AddFormatFloat(Val, 2);
        }

        /// <summary>
        /// Clears this builder, then copies source one character at a time; source itself is left
        /// unchanged.
        /// </summary>
        public void CopyFrom(StringFormat source)
        {
            m_StringBuilder.Length = 0;
            for (int i = 0; i < source.c_str().Length; i++)
            {
                m_StringBuilder.Append(source.c_str()[i]);
            }
        }

        public void AddFormatString(string St)
        {
            m_StringBuilder.Append(St);
        }

        public void AddFormatChar(Char c)
        {
            m_StringBuilder.Append(c);
        }

        /// <summary>
        /// Appends Seconds as minutes and seconds, with minutes wrapping at 60, so 3725 seconds
        /// shows 2 minutes. With Words false, 125.5 gives "2:05.50"; with Words true it gives
        /// "2mins 05secs" and the hundredths are dropped. A zero minute count leaves the minute
        /// part out, so 5.5 gives "05.50".
        /// </summary>
        public void AddFormatTime(float Seconds, bool Words)
        {
            int Int = (int)Seconds;
            int Secs = Int % 60;
            int Min = (Int / 60) % 60;
            // Hundredths are truncated from the fractional part, not rounded.
            int DP = (int)((Seconds - Int) * 100.0f);
            if (Min != 0)
            {
                AddFormatInt(Min, -1);
                if (Words)
                    m_StringBuilder.Append("mins ");
                else
                    m_StringBuilder.Append(':');
            }
            // Seconds are always padded to two digits, even when no minute part comes before them.
            AddFormatInt(Secs, 2);
            if (Words)
                m_StringBuilder.Append("secs");
            else
            {
                m_StringBuilder.Append('.');
                AddFormatInt(DP, 2);
            }
        }

        /// <summary>
        /// Appends Value in decimal. ForceCnt pads with leading zeros to at least that many digits,
        /// with the sign placed before the zeros (-7 with ForceCnt 3 gives "-007"). A ForceCnt of
        /// -1, or any count at or below the digit count, adds no padding.
        /// </summary>
        public void AddFormatInt(int Value, int ForceCnt = -1)
        {
            /* deal with 0 */
            if (Value == 0)
            {
                // For zero, a negative ForceCnt means one digit, while a ForceCnt of 0 appends
                // nothing at all.
                if (ForceCnt < 0)
                    ForceCnt = 1;

                for (int i = 0; i < ForceCnt; i++)
                {
                    m_StringBuilder.Append('0');
                }
                return;
            }

            /* write into the buffer backwards */
            int Left = Value;
            int Count = 0;
            while (Left != 0)
            {
                // The remainder keeps the sign of Left, so Math.Abs makes each digit positive
                // without ever negating Value. This also holds for the most negative int. For
                // example, -42 stores '2' and then '4', and Left reaches 0 after two steps.
                m_CharBuffer[Count++] = (char)('0' + Math.Abs(Left % 10));
                Left /= 10;
            }

            /* space left to add */
            if (ForceCnt > 0 && Count < ForceCnt)
            {
                // Padding zeros go after the digits in the buffer, so they come out in front when
                // the buffer is read backwards.
                while (Count < ForceCnt)
                {
                    m_CharBuffer[Count++] = '0';
                }
            }

            // The sign is written once, ahead of all digits and padding.
            if (Value < 0)
                m_StringBuilder.Append('-');

            /* write out backwards */
            Count--;
            // Reads from the last written slot down to slot 0, which puts the most significant
            // digit first.
            while (Count >= 0)
            {
                m_StringBuilder.Append(m_CharBuffer[Count]);
                Count--;
            }
        }

        /// <summary>
        /// Same algorithm as AddFormatInt for 64-bit values, except that ForceCnt has no default. A
        /// long can have up to 19 digits, all held in the same 32-char buffer.
        /// </summary>
        public void AddFormatLong(long Value, int ForceCnt)
        {
            /* deal with 0 */
            if (Value == 0)
            {
                if (ForceCnt < 0)
                    ForceCnt = 1;

                for (int i = 0; i < ForceCnt; i++)
                {
                    m_StringBuilder.Append('0');
                }
                return;
            }

            /* write into the buffer backwards */
            long Left = Value;
            int Count = 0;
            while (Left != 0)
            {
                m_CharBuffer[Count++] = (char)('0' + Math.Abs(Left % 10));
                Left /= 10;
            }

            /* space left to add */
            if (ForceCnt > 0 && Count < ForceCnt)
            {
                while (Count < ForceCnt)
                {
                    m_CharBuffer[Count++] = '0';
                }
            }

            if (Value < 0)
                m_StringBuilder.Append('-');

            /* write out backwards */
            Count--;
            while (Count >= 0)
            {
                m_StringBuilder.Append(m_CharBuffer[Count]);
                Count--;
            }
        }

        /// <summary>
        /// Appends Value with exactly decs digits after the point, truncating rather than rounding,
        /// so 3.14159 with decs 2 gives "3.14". Zero is written directly as "0." followed by decs
        /// zeros.
        /// </summary>
        public void AddFormatFloat(float Value, int decs)
        {
            if (Value == 0.0f)
            {
                m_StringBuilder.Append('0');
                m_StringBuilder.Append('.');
                for (int i = 0; i < decs; i++)
                    m_StringBuilder.Append('0');
                return;
            }

            // The sign is handled here so that values between -1 and 0 keep it, since their whole
            // part alone is 0; -0.5 with decs 2 gives "-0.50".
            if (Value < 0.0f)
            {
                m_StringBuilder.Append('-');
                Value = -Value;
            }

            // Only the whole part is written here; the cast drops the fraction, which the next
            // lines recover by subtraction.
            AddFormatInt((int)Value, -1);
            m_StringBuilder.Append('.');
            Value = Value - (int)Value;
            for (int i = 0; i < decs; i++)
            {
                // Each pass moves the next decimal digit into the units place, appends it, and
                // keeps only the remainder after it.
                Value *= 10.0f;
                int Int = (int)Value;
                m_StringBuilder.Append((char)('0' + Int));
                Value = Value - Int;
            }
        }
    }
}
