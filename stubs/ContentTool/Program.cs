// Content build tool: a stand-in for the Windows tools the game's content was built with
// (its XNA content pipeline extension, the HLSL effect compiler and the XACT authoring tool).
// Usage: ContentTool <content source folder> <output Content folder>
//   *.xml  -> PropertyDoc data (.xnb read by LorvoTec.PropertyDocReader / SpriteSheetReader)   DataWriter
//   *.glsl -> MonoGame MGFX effect (.xnb, OpenGL profile)                                        EffectPacker
//   *.xact -> XACT engine, sound and wave banks (.xgs, .xsb, .xwb)                               XactWriter
using System;
using System.IO;

namespace ContentTool
{
    static class Program
    {
        static int Main(string[] args)
        {
            string src = Path.GetFullPath(args[0]);
            string dst = Path.GetFullPath(args[1]);

            foreach (string file in Directory.EnumerateFiles(src, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(src, file);
                string output = Path.Combine(dst, Path.ChangeExtension(rel, ".xnb"));
                string ext = Path.GetExtension(file).ToLowerInvariant();

                if (ext != ".xml" && ext != ".glsl" && ext != ".xact")
                    continue;

                Directory.CreateDirectory(Path.GetDirectoryName(output));
                try
                {
                    switch (ext)
                    {
                        case ".xml": DataWriter.Build(file, output); break;
                        case ".glsl": EffectPacker.Build(file, output); break;
                        case ".xact": XactWriter.Build(file, Path.GetDirectoryName(output)); break;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(file + ": error: " + e.Message);
                    return 1;
                }
            }
            return 0;
        }
    }
}
