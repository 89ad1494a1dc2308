// Stand-in for the HLSL effect compiler (fxc, and MonoGame's mgfxc, need Windows).
// The game's effects are written in GLSL (001_blindgirl2/Content/**/*.glsl) and this packs each one as a
// MonoGame effect (.xnb) for the OpenGL profile: MGFX version 10, profile 0, the GLSL text as the shader
// code, laid out as MonoGame 3.8.3's EffectReader, Effect.ReadEffect and Shader read it.
//
// Source format: GLSL 1.10 (texture2D, gl_FragColor). The effect's parameters are declared in comment
// lines; the packer writes the uniforms and a #define per name, so the code uses the names as they are:
//
//   // param <Name> <float|float2|float3|float4|float4x4>[[<count>]] [= <default values>]
//        A constant, in declaration order in ps_uniforms_vec4 / vs_uniforms_vec4 of each stage that uses it
//        (one register each, a matrix four). A matrix is the XNA one: `v * Name` is Vector4.Transform(v, Name).
//        An array is read as Name(i).
//   // sampler <Name> <slot> [<point|linear> <clamp|wrap|mirror>]
//        A Texture2D parameter, read as sampler2D Name from texture slot <slot> (slot 0 is SpriteBatch's
//        texture). With a filter and address the pass sets that sampler state; otherwise the device's stays.
//   // attribute <Name> <VertexElementUsage> <index>
//        A vertex shader input, vec4 Name; e.g. "// attribute Position Position 0".
//   // -- vertex shader
//   // -- pixel shader
//        Split the code into stages. Without them the whole file is a pixel shader, fed by SpriteBatch's
//        vertex shader. Text before the first marker goes into both stages.
//   // technique <Name>
//        After the pixel shader: the code up to the next such marker is technique <Name>'s own, added to the
//        pixel shader's code. Each technique has one pass with the same vertex shader.
//
// Both stages see `varying vec4 vFrontColor; varying vec4 vTexCoord0;` (SpriteBatch's colour and texture
// coordinate). A vertex shader sets `gl_Position = ClipPosition(p)`, which applies MonoGame's posFixup.
// Without technique markers the effect has one technique, Technique1. Passes set no render states.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;

namespace ContentTool
{
    public static class EffectPacker
    {
        class Param
        {
            public string Name;
            public EffectParameterClass Class;
            public EffectParameterType Type;
            public int Rows, Columns;
            public int Count;               // array length, 0 for a single value
            public float[] Default;
            public int Slot = -1;           // samplers
            public string Filter, Address;  // optional sampler state

            public int Registers { get { return (Class == EffectParameterClass.Matrix ? 4 : 1) * Math.Max(Count, 1); } }
        }

        class Attribute
        {
            public string Name;
            public VertexElementUsage Usage;
            public int Index;
        }

        class Stage
        {
            public bool Vertex;
            public string Glsl;
            public List<int[]> Constants = new List<int[]>();   // { parameter index, byte offset }
            public int Registers;
        }

        const int MgfxSignature = 0x5846474D;    // "MGFX"
        const string ReaderName = "Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework";

        public static void Build(string glslFile, string xnbFile)
        {
            byte[] mgfx = Pack(File.ReadAllText(glslFile));

            using (var w = new BinaryWriter(File.Create(xnbFile)))
            {
                w.Write(Encoding.ASCII.GetBytes("XNBd"));
                w.Write((byte)5);       // XNA 4.0 format
                w.Write((byte)0);       // not compressed
                w.Write(0);             // file size, below
                w.Write7BitEncodedInt(1);
                w.Write(ReaderName);
                w.Write(0);             // reader version
                w.Write7BitEncodedInt(0);   // shared resources
                w.Write7BitEncodedInt(1);   // the asset, read by reader 1
                w.Write(mgfx.Length);
                w.Write(mgfx);
                w.Seek(6, SeekOrigin.Begin);
                w.Write((int)w.BaseStream.Length);
            }
        }

        // The MGFX effect for one GLSL source
        public static byte[] Pack(string source)
        {
            var parameters = new List<Param>();
            var attributes = new List<Attribute>();
            var sections = new Dictionary<string, string>();
            var techniques = new List<string>();
            string section = "common";
            var code = new StringBuilder();

            foreach (string raw in source.Replace("\r", "").Split('\n'))
            {
                string line = raw.Trim();
                string[] word = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (word.Length >= 3 && word[0] == "//" && word[1] == "--")
                {
                    sections[section] = code.ToString();
                    code.Clear();
                    section = word[2];
                    if (section != "vertex" && section != "pixel")
                        throw new Exception("unknown section: " + line);
                    continue;
                }
                if (word.Length >= 3 && word[0] == "//" && word[1] == "technique")
                {
                    sections[section] = code.ToString();
                    code.Clear();
                    section = "technique " + word[2];
                    techniques.Add(word[2]);
                    continue;
                }
                if (word.Length >= 2 && word[0] == "//" && word[1] == "param")
                    parameters.Add(ParseParam(word, line));
                else if (word.Length >= 2 && word[0] == "//" && word[1] == "sampler")
                    parameters.Add(ParseSampler(word, line));
                else if (word.Length >= 2 && word[0] == "//" && word[1] == "attribute")
                    attributes.Add(new Attribute { Name = word[2], Usage = Enum.Parse<VertexElementUsage>(word[3]), Index = int.Parse(word[4]) });
                code.Append(raw).Append('\n');
            }
            sections[section] = code.ToString();

            // without markers the whole file is the pixel shader
            string common = sections["common"];
            string vertex = sections.GetValueOrDefault("vertex");
            string pixel = sections.GetValueOrDefault("pixel");
            if (pixel == null)
            {
                pixel = common;
                common = "";
            }

            var stages = new List<Stage>();
            if (vertex != null)
                stages.Add(MakeStage(true, common + vertex, parameters, attributes));
            if (techniques.Count == 0)
                stages.Add(MakeStage(false, common + pixel, parameters, attributes));
            foreach (string t in techniques)
                stages.Add(MakeStage(false, common + pixel + sections["technique " + t], parameters, attributes));

            var body = new MemoryStream();
            using (var w = new BinaryWriter(body))
            {
                // constant buffers, one per stage that has constants
                var buffers = stages.Where(s => s.Registers > 0).ToList();
                w.Write(buffers.Count);
                foreach (Stage s in buffers)
                {
                    w.Write(s.Vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4");
                    w.Write((short)(s.Registers * 16));
                    w.Write(s.Constants.Count);
                    foreach (int[] c in s.Constants)
                    {
                        w.Write(c[0]);
                        w.Write((ushort)c[1]);
                    }
                }

                w.Write(stages.Count);
                foreach (Stage s in stages)
                    WriteShader(w, s, parameters, attributes, buffers.IndexOf(s));

                w.Write(parameters.Count);
                foreach (Param p in parameters)
                    WriteParam(w, p, false);

                // a technique per marker (else Technique1), one pass each, no render states
                int first = vertex != null ? 1 : 0;
                w.Write(Math.Max(techniques.Count, 1));
                for (int t = first; t < stages.Count; t++)
                {
                    w.Write(techniques.Count == 0 ? "Technique1" : techniques[t - first]);
                    w.Write(0);
                    w.Write(1);
                    w.Write("Pass1");
                    w.Write(0);
                    w.Write(vertex != null ? 0 : -1);
                    w.Write(t);
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }

                w.Write(MgfxSignature);
            }

            byte[] bytes = body.ToArray();
            var result = new MemoryStream();
            using (var w = new BinaryWriter(result))
            {
                w.Write(MgfxSignature);
                w.Write((byte)10);      // MGFX version
                w.Write((byte)0);       // OpenGL profile
                w.Write(Hash(bytes));   // effect key: MonoGame caches effects by it
                w.Write(bytes);
            }
            return result.ToArray();
        }

        static Param ParseParam(string[] word, string line)
        {
            // // param Name type[count] = defaults
            var m = Regex.Match(word[3], @"^(float[234]?(?:x4)?)(?:\[(\d+)\])?$");
            if (!m.Success)
                throw new Exception("unknown parameter type: " + line);

            var p = new Param { Name = word[2], Type = EffectParameterType.Single, Rows = 1 };
            switch (m.Groups[1].Value)
            {
                case "float": p.Class = EffectParameterClass.Scalar; p.Columns = 1; break;
                case "float2": p.Class = EffectParameterClass.Vector; p.Columns = 2; break;
                case "float3": p.Class = EffectParameterClass.Vector; p.Columns = 3; break;
                case "float4": p.Class = EffectParameterClass.Vector; p.Columns = 4; break;
                case "float4x4": p.Class = EffectParameterClass.Matrix; p.Rows = 4; p.Columns = 4; break;
                default: throw new Exception("unknown parameter type: " + line);
            }
            if (m.Groups[2].Success)
                p.Count = int.Parse(m.Groups[2].Value);

            p.Default = new float[p.Rows * p.Columns];
            if (word.Length > 4 && word[4] == "=")
            {
                for (int i = 0; i < p.Default.Length && 5 + i < word.Length; i++)
                    p.Default[i] = float.Parse(word[5 + i], CultureInfo.InvariantCulture);
            }
            return p;
        }

        static Param ParseSampler(string[] word, string line)
        {
            // // sampler Name slot [filter address]
            var p = new Param
            {
                Name = word[2],
                Class = EffectParameterClass.Object,
                Type = EffectParameterType.Texture2D,
                Slot = int.Parse(word[3]),
            };
            if (word.Length >= 6)
            {
                p.Filter = word[4];
                p.Address = word[5];
            }
            return p;
        }

        static bool Uses(string code, string name)
        {
            string bare = Regex.Replace(code, @"//[^\n]*|/\*.*?\*/", "", RegexOptions.Singleline);
            return Regex.IsMatch(bare, @"\b" + Regex.Escape(name) + @"\b");
        }

        // The GLSL of one stage: declarations for what it uses, then the code
        static Stage MakeStage(bool vertex, string code, List<Param> parameters, List<Attribute> attributes)
        {
            var stage = new Stage { Vertex = vertex };
            string uniforms = vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
            var defines = new StringBuilder();

            for (int i = 0; i < parameters.Count; i++)
            {
                Param p = parameters[i];
                if (p.Slot >= 0 || !Uses(code, p.Name))
                    continue;

                int r = stage.Registers;
                stage.Constants.Add(new[] { i, r * 16 });
                stage.Registers += p.Registers;

                string[] reg = new string[4];
                for (int k = 0; k < 4; k++)
                {
                    string element = p.Count == 0 ? "" : p.Class == EffectParameterClass.Matrix ? " + 4 * (i)" : " + (i)";
                    reg[k] = uniforms + "[" + (r + k) + element + "]";
                }
                string swizzle = p.Columns == 1 ? ".x" : p.Columns == 2 ? ".xy" : p.Columns == 3 ? ".xyz" : "";
                string value = p.Class == EffectParameterClass.Matrix ? "mat4(" + string.Join(", ", reg) + ")" : reg[0] + swizzle;
                defines.AppendLine("#define " + p.Name + (p.Count > 0 ? "(i) " : " ") + value);
            }

            var glsl = new StringBuilder();
            glsl.AppendLine("#ifdef GL_ES");
            glsl.AppendLine("precision highp float;");
            glsl.AppendLine("precision mediump int;");
            glsl.AppendLine("#endif");
            glsl.AppendLine();
            if (stage.Registers > 0)
                glsl.AppendLine("uniform vec4 " + uniforms + "[" + stage.Registers + "];");
            glsl.Append(defines);

            if (vertex)
            {
                glsl.AppendLine("uniform vec4 posFixup;");
                for (int a = 0; a < attributes.Count; a++)
                {
                    glsl.AppendLine("attribute vec4 vs_v" + a + ";");
                    glsl.AppendLine("#define " + attributes[a].Name + " vs_v" + a);
                }
            }
            else
            {
                foreach (Param p in parameters.Where(p => p.Slot >= 0))
                {
                    glsl.AppendLine("uniform sampler2D ps_s" + p.Slot + ";");
                    glsl.AppendLine("#define " + p.Name + " ps_s" + p.Slot);
                }
            }
            glsl.AppendLine("varying vec4 vFrontColor;");
            glsl.AppendLine("varying vec4 vTexCoord0;");

            if (vertex)
            {
                // MonoGame's posFixup: y flip when drawing to a render target, pixel offset, GL depth range
                glsl.AppendLine();
                glsl.AppendLine("vec4 ClipPosition(vec4 p)");
                glsl.AppendLine("{");
                glsl.AppendLine("\tp.y = p.y * posFixup.y;");
                glsl.AppendLine("\tp.xy += posFixup.zw * p.ww;");
                glsl.AppendLine("\tp.z = p.z * 2.0 - p.w;");
                glsl.AppendLine("\treturn p;");
                glsl.AppendLine("}");
            }

            glsl.AppendLine();
            glsl.Append(code);
            stage.Glsl = glsl.ToString();
            return stage;
        }

        static void WriteShader(BinaryWriter w, Stage s, List<Param> parameters, List<Attribute> attributes, int buffer)
        {
            byte[] text = Encoding.ASCII.GetBytes(s.Glsl);
            w.Write(s.Vertex);
            w.Write(text.Length);
            w.Write(text);

            var samplers = s.Vertex ? new List<Param>() : parameters.Where(p => p.Slot >= 0).ToList();
            w.Write((byte)samplers.Count);
            foreach (Param p in samplers)
            {
                w.Write((byte)0);       // 2D
                w.Write((byte)p.Slot);  // texture slot
                w.Write((byte)p.Slot);  // sampler slot
                w.Write(p.Filter != null);
                if (p.Filter != null)
                {
                    byte address = (byte)(p.Address == "clamp" ? TextureAddressMode.Clamp
                                        : p.Address == "mirror" ? TextureAddressMode.Mirror : TextureAddressMode.Wrap);
                    w.Write(address);
                    w.Write(address);
                    w.Write(address);
                    w.Write(new byte[4]);   // border colour
                    w.Write((byte)(p.Filter == "point" ? TextureFilter.Point : TextureFilter.Linear));
                    w.Write(4);             // max anisotropy
                    w.Write(0);             // max mip level
                    w.Write(0.0f);          // mip LOD bias
                }
                w.Write("ps_s" + p.Slot);
                w.Write((byte)parameters.IndexOf(p));
            }

            if (buffer >= 0)
            {
                w.Write((byte)1);
                w.Write((byte)buffer);
            }
            else
                w.Write((byte)0);

            var inputs = s.Vertex ? attributes : new List<Attribute>();
            w.Write((byte)inputs.Count);
            for (int a = 0; a < inputs.Count; a++)
            {
                w.Write("vs_v" + a);
                w.Write((byte)inputs[a].Usage);
                w.Write((byte)inputs[a].Index);
                w.Write((short)0);      // location, looked up when linked
            }
        }

        static void WriteParam(BinaryWriter w, Param p, bool element)
        {
            w.Write((byte)p.Class);
            w.Write((byte)p.Type);
            w.Write(element ? "" : p.Name);
            w.Write("");                // semantic
            w.Write(0);                 // annotations
            w.Write((byte)(p.Slot >= 0 ? 0 : p.Rows));
            w.Write((byte)(p.Slot >= 0 ? 0 : p.Columns));

            bool array = !element && p.Count > 0;
            w.Write(array ? p.Count : 0);
            if (array)
            {
                for (int i = 0; i < p.Count; i++)
                    WriteParam(w, p, true);
            }
            w.Write(0);                 // struct members

            if (!array && p.Slot < 0)
            {
                foreach (float f in p.Default)
                    w.Write(f);
            }
        }

        static int Hash(byte[] bytes)
        {
            uint h = 2166136261;
            foreach (byte b in bytes)
                h = (h ^ b) * 16777619;
            return (int)h;
        }
    }
}
