/*
 * Turns a command number and a short text into a string of digits and capital letters, and back
 * again, with a checksum keyed by a pass string. Pack range-codes the command, the length, each
 * character and the checksum, then splits the coded bytes into 5-bit values written as 0–9 and
 * A–V. DePack reverses both stages and recomputes the checksum. Both sides need the same pass,
 * with at least two characters.
 */
using System;


namespace LorvoTec
{
    public class SimplePacker
    {
        const int BufferSize = 256;

        public static string Pack(int Command, string Message, string Pass)
        {
            byte[] EncodedOutput = new byte[BufferSize];

            // The cap of 127 keeps the length within the 128 used when coding it.
            if (Message.Length > 127)
                Message = Message.Substring(0, 127);

            // this will store the characters as 100 at most
            RangeCoder coder = new RangeCoder(EncodedOutput, BufferSize);

            //code command 10 max
            coder.Pack((uint)Command, 10);
            // DePack unpacks with the same ranges 10, 128, 100 and 12345 in the same order, so the
            // two methods must stay in step.
            coder.Pack((uint)Message.Length, 128);

            int crc = Command * Pass[0] + Message.Length * Pass[1];

            //code message as text
            for (int i = 0; i < Message.Length; i++)
            {
                // Shifts characters down by 32 and clamps them to 0..99, e.g. 'A' (65) becomes 33;
                // DePack adds 32 back, so clamped characters come back changed.
                int c = (int)Message[i];
                c -= 32;
                if (c < 0)
                    c = 0;
                if (c > 99)
                    c = 99;

                coder.Pack((uint)c, 100);

                // Each character value is weighted by the pass character at the same position,
                // cycling through the pass.
                int p = Pass[i % Pass.Length];
                crc += c * p;
            }

            crc %= 12345;

            coder.Pack((uint)crc, 12345);

            coder.Flush();

            uint size = coder.GetNumBytesOut();

            //now put it into ascii chars
            byte[] AsciiOutput = new byte[BufferSize];
            BitChopper chopper = new BitChopper(AsciiOutput, BufferSize, 5);
            for (uint i = 0; i < size; i++)
            {
                chopper.AddByte(EncodedOutput[i]);
            }
            chopper.Flush();

            string message = "";
            for (uint i = 0; i < chopper.OutputByteCount(); i++)
            {
                // e.g. value 12 becomes 'C' and 31 becomes 'V'.
                char c = (char)('0' + AsciiOutput[i]);
                if (AsciiOutput[i] >= 10)
                    c = (char)('A' + AsciiOutput[i] - 10);
                message += c;
            }

            return message;
        }

        public static bool DePack(string CodeString, string Pass, out int Command, out string Message)
        {
            // convert any lower characters to upper
            CodeString = CodeString.ToUpper();

            if (CodeString.Length >= BufferSize)
            {
                Command = 0;
                Message = "";
                return false;
            }

            byte[] AsciiOutput = new byte[BufferSize];
            BitChopper chopper = new BitChopper(AsciiOutput, BufferSize, 8);
            for (int i = 0; i < CodeString.Length; i++)
            {
                int c = (int)CodeString[i];
                // Codes up to '9' decode as digits and the rest as letters from 'A' = 10;
                // upper-casing first means lower case is accepted.
                if (c < (int)('9' + 1))
                    c -= (int)'0';
                else
                    c = c - (int)'A' + 10;

                chopper.AddValue(c, 5);
            }
            chopper.Flush();

            RangeDecoder decoder = new RangeDecoder(AsciiOutput, chopper.OutputByteCount());
            Command = (int)decoder.Unpack(10);
            int strsize = (int)decoder.Unpack(128);
            Message = "";
            if (strsize > 127)
                return false;

            int crc = Command * Pass[0] + strsize * Pass[1];

            for (int i = 0; i < strsize; i++)
            {
                int c = (int)decoder.Unpack(100);
                int p = Pass[i % Pass.Length];

                crc += c * p;
                Message += (char)(c + 32);
            }


            crc %= 12345;

            int crcsent = (int)decoder.Unpack(12345);

            // True only when the recomputed checksum equals the one carried in the code.
            return (crc == crcsent);
        }
    }
}
