// XactWriter: a stand-in for the XACT authoring tool (Windows only), which built the game's audio
// banks. It reads a small plain-text project (*.xact) and writes the XACT files MonoGame 3.8.3 reads
// (AudioEngine, SoundBank, WaveBank): <project>.xgs, and per bank <bank>SB.xsb and <bank>WB.xwb.
// Each cue is a simple cue -> simple sound -> one wave: a short 16-bit mono PCM sine tone (placeholder art).
//
// Project file, one item a line, '#' starts a comment:
//   category <name>                          audio category (engine GetCategory)
//   global   <name> <init> <min> <max>       public global variable (AudioEngine.SetGlobalVariable)
//   cuevar   <name> <init> <min> <max>       public cue-instance variable (Cue.SetVariable)
//   bank     <name> <category>               starts a bank: <name>SB.xsb + <name>WB.xwb, its cues in <category>
//   cue      <name> [hz [seconds]]           a cue of the current bank (default 440 Hz, 0.15 s)
//   notes    <prefix> <octave> <octave>      cues <prefix>C<o>, CS, D, DS, E, F, FS, G, GS, A, AS, B for each
//                                            octave in the range, each a tone at that note's pitch
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ContentTool
{
    public static class XactWriter
    {
        const int Rate = 22050;
        static readonly string[] Notes = { "C", "CS", "D", "DS", "E", "F", "FS", "G", "GS", "A", "AS", "B" };

        class Bank { public string Name; public int Category; public List<(string Name, float Hz, float Seconds)> Cues = new(); }

        public static void Build(string xactFile, string outputFolder)
        {
            var categories = new List<string>();
            var variables = new List<(string Name, byte Flags, float Init, float Min, float Max)>();
            var banks = new List<Bank>();
            int lineNo = 0;
            foreach (string raw in File.ReadAllLines(xactFile))
            {
                lineNo++;
                string[] w = raw.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0) continue;
                float F(int i, float def) => i < w.Length ? float.Parse(w[i], CultureInfo.InvariantCulture) : def;
                Bank bank = banks.Count > 0 ? banks[^1] : null;
                switch (w[0])
                {
                    case "category": categories.Add(w[1]); break;
                    case "global": variables.Add((w[1], 0x01, F(2, 0), F(3, 0), F(4, 100))); break;
                    case "cuevar": variables.Add((w[1], 0x05, F(2, 0), F(3, 0), F(4, 100))); break;
                    case "bank":
                        int cat = categories.IndexOf(w[2]);
                        if (cat < 0) throw new InvalidDataException($"line {lineNo}: unknown category {w[2]}");
                        banks.Add(new Bank { Name = w[1], Category = cat });
                        break;
                    case "cue": bank.Cues.Add((w[1], F(2, 440), F(3, 0.15f))); break;
                    case "notes":
                        for (int o = (int)F(2, 0); o <= (int)F(3, 0); o++)
                            for (int n = 0; n < 12; n++)
                                bank.Cues.Add((w[1] + Notes[n] + o, 440f * MathF.Pow(2, (12 * (o + 1) + n - 69) / 12f), 0.15f));
                        break;
                    default: throw new InvalidDataException($"line {lineNo}: unknown item '{w[0]}'");
                }
            }

            Directory.CreateDirectory(outputFolder);
            File.WriteAllBytes(Path.Combine(outputFolder, Path.GetFileNameWithoutExtension(xactFile) + ".xgs"), Engine(categories, variables));
            foreach (Bank b in banks)
            {
                File.WriteAllBytes(Path.Combine(outputFolder, b.Name + "SB.xsb"), SoundBank(b));
                File.WriteAllBytes(Path.Combine(outputFolder, b.Name + "WB.xwb"), WaveBank(b));
            }
        }

        // XGS, read by AudioEngine(string): header, categories (10 bytes each), variables (13 bytes each), names.
        static byte[] Engine(List<string> categories, List<(string Name, byte Flags, float Init, float Min, float Max)> variables)
        {
            const int headerSize = 77;
            int catsOffset = headerSize, varsOffset = catsOffset + 10 * categories.Count, catNamesOffset = varsOffset + 13 * variables.Count;
            int varNamesOffset = catNamesOffset;
            foreach (string c in categories) varNamesOffset += c.Length + 1;

            var ms = new MemoryStream();
            var o = new BinaryWriter(ms);
            o.Write(Encoding.ASCII.GetBytes("XGSF"));
            o.Write((ushort)46); o.Write((ushort)42);         // tool version, format version
            o.Write((ushort)0); o.Write(0L); o.Write((byte)1); // crc, last modified, platform
            o.Write((ushort)categories.Count); o.Write((ushort)variables.Count);
            o.Write((ushort)0); o.Write((ushort)0);
            o.Write((ushort)0); o.Write((ushort)0); o.Write((ushort)0); // RPC curves, DSP presets, DSP parameters
            o.Write(catsOffset); o.Write(varsOffset);
            o.Write(0); o.Write(0); o.Write(0); o.Write(0);         // name index tables (not read)
            o.Write(catNamesOffset); o.Write(varNamesOffset);
            o.Write(0); o.Write(0); o.Write(0);                     // RPC, DSP presets, DSP parameters
            foreach (string c in categories)
            {
                o.Write((byte)0xFF);                  // max instances: no limit
                o.Write((ushort)0); o.Write((ushort)0); o.Write((byte)0); // fade in/out, instance flags
                o.Write((ushort)0xFFFF);              // parent (not read)
                o.Write((byte)0xB4);                  // volume 0 dB
                o.Write((byte)0x02);                  // public
            }
            foreach (var v in variables)
            {
                o.Write(v.Flags); o.Write(v.Init); o.Write(v.Min); o.Write(v.Max);
            }
            foreach (string c in categories) o.Write(Encoding.ASCII.GetBytes(c + "\0"));
            foreach (var v in variables) o.Write(Encoding.ASCII.GetBytes(v.Name + "\0"));
            return ms.ToArray();
        }

        // XSB, read by SoundBank: header, bank name, wave bank name, simple cues (5 bytes), simple sounds (12 bytes), cue names.
        static byte[] SoundBank(Bank b)
        {
            int n = b.Cues.Count;
            int waveBankNameOffset = 74 + 64, cuesOffset = waveBankNameOffset + 64, soundsOffset = cuesOffset + 5 * n, namesOffset = soundsOffset + 12 * n;
            byte[] names = Encoding.ASCII.GetBytes(string.Concat(b.Cues.ConvertAll(c => c.Name + "\0")));
            if (names.Length > ushort.MaxValue) throw new InvalidDataException("cue name table too long");

            var ms = new MemoryStream();
            var o = new BinaryWriter(ms);
            o.Write(Encoding.ASCII.GetBytes("SDBK"));
            o.Write((ushort)46); o.Write((ushort)43);         // tool version, format version
            o.Write((ushort)0); o.Write(0L); o.Write((byte)1); // crc, last modified, platform
            o.Write((ushort)n); o.Write((ushort)0);            // simple cues, complex cues
            o.Write((ushort)0); o.Write((ushort)n);            // -, total cues
            o.Write((byte)1); o.Write((ushort)n);              // wave banks, sounds
            o.Write((ushort)names.Length); o.Write((ushort)0);
            o.Write(cuesOffset); o.Write(0); o.Write(namesOffset); o.Write(0);
            o.Write(0); o.Write(0);                            // variation tables, -
            o.Write(waveBankNameOffset); o.Write(0); o.Write(0); o.Write(soundsOffset); // -, name hash table, hash values
            o.Write(Name64(b.Name + "SB"));
            o.Write(Name64(b.Name + "WB"));
            for (int i = 0; i < n; i++) { o.Write((byte)0); o.Write(soundsOffset + 12 * i); }
            for (int i = 0; i < n; i++)
            {
                o.Write((byte)0);                       // flags: simple sound, no RPC, no DSP
                o.Write((ushort)b.Category);
                o.Write((byte)0xB4);                    // volume 0 dB
                o.Write((short)0); o.Write((byte)0);    // pitch, priority
                o.Write((ushort)12);                    // entry length (not read)
                o.Write((ushort)i); o.Write((byte)0);   // track i of wave bank 0
            }
            o.Write(names);
            return ms.ToArray();
        }

        // XWB (version 46), read by WaveBank: header with 5 segments, bank data, 24-byte entries, PCM data.
        static byte[] WaveBank(Bank b)
        {
            var waves = b.Cues.ConvertAll(c => Tone(c.Hz, c.Seconds));
            int n = waves.Count, dataOffset = 52, metaOffset = dataOffset + 96, playOffset = metaOffset + 24 * n, playLength = 0;
            foreach (byte[] w in waves) playLength += w.Length;

            var ms = new MemoryStream();
            var o = new BinaryWriter(ms);
            o.Write(Encoding.ASCII.GetBytes("WBND"));
            o.Write(46); o.Write(44);                          // version, header version
            o.Write(dataOffset); o.Write(96);                  // bank data
            o.Write(metaOffset); o.Write(24 * n);              // entry metadata
            o.Write(0); o.Write(0); o.Write(0); o.Write(0);    // seek tables, entry names
            o.Write(playOffset); o.Write(playLength);          // wave data
            o.Write(0); o.Write(n);                            // flags (in-memory, no names), entries
            o.Write(Name64(b.Name + "WB"));
            o.Write(24); o.Write(0); o.Write(4); o.Write(0); o.Write(0L); // entry size, name size, alignment, compact format, build time
            const int format = 0 | (1 << 2) | (Rate << 5) | (2 << 23) | (1 << 31); // PCM, mono, rate, block align 2, 16-bit
            int offset = 0;
            foreach (byte[] w in waves)
            {
                o.Write((w.Length / 2) << 4); o.Write(format); o.Write(offset); o.Write(w.Length); o.Write(0); o.Write(0);
                offset += w.Length;
            }
            foreach (byte[] w in waves) o.Write(w);
            return ms.ToArray();
        }

        static byte[] Tone(float hz, float seconds)
        {
            int count = (int)(Rate * seconds), ramp = Rate / 200;
            var pcm = new byte[count * 2];
            for (int i = 0; i < count; i++)
            {
                float env = Math.Min(1f, Math.Min(i, count - 1 - i) / (float)ramp);
                short s = (short)(8000 * env * MathF.Sin(2 * MathF.PI * hz * i / Rate));
                pcm[2 * i] = (byte)s; pcm[2 * i + 1] = (byte)(s >> 8);
            }
            return pcm;
        }

        static byte[] Name64(string name)
        {
            var bytes = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, Math.Min(name.Length, 63), bytes, 0);
            return bytes;
        }
    }
}
