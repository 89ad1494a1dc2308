/*
 * Writes a small XML data file under TestContent beside the test binary and builds it to an .xnb
 * with the content tool's DataWriter. It loads the result through a ContentManager by its
 * backslash asset name and compares the dumped PropertyDoc tree with the expected text.
 */
using System;
using System.IO;
using LorvoTec;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace blindgirl.Tests
{
    public class ContentTests
    {
        [Fact]
        public void DataFileBuiltByTheContentToolLoadsThroughTheContentManager()
        {
            // The game's content root is relative to the program's folder, and it names assets with '\'.
            string root = Path.Combine(AppContext.BaseDirectory, "TestContent");
            string xml = Path.Combine(root, "Data", "song.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(xml));
            File.WriteAllText(xml, "<song>\n  <Scale>1.5</Scale>\n  <Note>\n    <Cue>C#2</Cue>\n    <Duration>1</Duration>\n  </Note>\n  <Note>\n    <Cue>D3</Cue>\n  </Note>\n</song>\n");
            ContentTool.DataWriter.Build(xml, Path.ChangeExtension(xml, ".xnb"));

            PropertyDoc doc = new ContentManager(new GameServiceContainer(), "TestContent").Load<PropertyDoc>("Data\\song");

            // A node dumps as name=value then its children in brackets, each followed by a comma:
            // Scale=1.5() has a value and no children, song= has no value.
            Assert.Equal("song=(Scale=1.5(),Note=(Cue=C#2(),Duration=1(),),Note=(Cue=D3(),),)", TestGame.Dump(doc.GetRoot()));
        }
    }
}
