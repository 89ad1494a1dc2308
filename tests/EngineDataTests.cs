/*
 * Tests engine data helpers through their public calls alone. Each test builds its own objects, so
 * the tests share no state and can run in any order. Only the file test touches disk, and it
 * deletes its temp file in a finally block.
 */
using System.IO;
using System.Xml;
using LorvoTec;
using Microsoft.Xna.Framework;
using Xunit;

namespace blindgirl.Tests
{
    public class EngineDataTests
    {
        [Fact]
        public void PropertyDocXmlSurvivesTheBinaryRoundTrip()
        {
            // The newlines and indentation put whitespace text between elements; the tight load
            // further down checks that the same tree comes from XML without them.
            string xml = "<Level>\n  <Name>hub</Name>\n  <Room>\n    <ID>3</ID>\n    <Colour>0.5 1 0 1</Colour>\n  </Room>\n  <Room>\n    <ID>4</ID>\n  </Room>\n</Level>\n";
            PropertyDoc doc = new PropertyDoc();
            doc.DoLoad(new XmlTextReader(new StringReader(xml)));

            PropertyDoc copy = new PropertyDoc();
            // SaveBinary's output feeds straight into a fresh document, so the check compares
            // trees, not bytes.
            copy.LoadBinary(doc.SaveBinary());

            // Dump writes each node as Name=value(children) with a comma after each, so the first
            // Room with two children reads Room=(ID=3(),Colour=0.5 1 0 1(),).
            Assert.Equal("Level=(Name=hub(),Room=(ID=3(),Colour=0.5 1 0 1(),),Room=(ID=4(),),)", TestGame.Dump(doc.GetRoot()));
            Assert.Equal(TestGame.Dump(doc.GetRoot()), TestGame.Dump(copy.GetRoot()));
            // FindChildByName returns the first match: the Room with ID 3, not the one with 4.
            Assert.Equal(3, copy.GetRoot().FindChildByName("Room").FindChildByName("ID").GetInt());

            // the same file with no whitespace between its elements
            PropertyDoc tight = new PropertyDoc();
            tight.DoLoad(new XmlTextReader(new StringReader(xml.Replace("\n", "").Replace("  ", ""))));
            Assert.Equal(TestGame.Dump(doc.GetRoot()), TestGame.Dump(tight.GetRoot()));

            // a value holding a tilde, the last of the ASCII the binary form takes
            doc.GetRoot().Children()[2].AddStringChild("Sign", "hi~");
            // The copy is loaded a second time; equal dumps show LoadBinary replaces what it held
            // rather than adding to it.
            copy.LoadBinary(doc.SaveBinary());
            Assert.Equal(TestGame.Dump(doc.GetRoot()), TestGame.Dump(copy.GetRoot()));
        }

        [Fact]
        public void PoolAllocatorCountsEachItemOnceWhenItGrows()
        {
            PoolAllocator<StringFormat> pool = new PoolAllocator<StringFormat>(1, 2);
            StringFormat first = pool.Allocate();
            StringFormat second = pool.Allocate();      // none free: two more are made
            // After the second Allocate the counts show three items in all: two handed out and one
            // free.
            Assert.Equal(2, pool.Allocated);
            Assert.Equal(1, pool.FreeItemsCount);

            pool.Release(first);
            pool.Release(second);
            // Allocated counts items handed out, not items made, so the two releases bring it to
            // zero.
            Assert.Equal(0, pool.Allocated);
        }

        [Fact]
        public void NoiseRepeatsOverItsGridBelowZeroToo()
        {
            Noise noise = new Noise(16);
            // 14.5 - 16 = -1.5, one grid of 16 apart; the third argument compares to five decimal
            // places.
            Assert.Equal(noise.Sample(14.5f), noise.Sample(-1.5f), 5);
            // 13.25 - 2 * 16 = -18.75, two grids apart.
            Assert.Equal(noise.SampleC(13.25f), noise.SampleC(-18.75f), 5);     // below minus the grid
        }

        [Fact]
        public void LookAtGivesUnitAxesForAnUpNotAtRightAnglesToTheLook()
        {
            // The given Up is at 45 degrees to the look direction (0, -1, -1); the asserts expect
            // unit, perpendicular Right and Up axes all the same.
            Matrix look = MatrixHelp.LookAt(Vector3.One, new Vector3(0, -1, -1), Vector3.Up);     // 45 degrees down
            Assert.Equal(1, look.Right.Length(), 5);
            Assert.Equal(1, look.Up.Length(), 5);
            Assert.Equal(0, Vector3.Dot(look.Right, look.Up), 5);
        }

        [Fact]
        public void PropertyDocLoadsAFileAndLetsItGo()
        {
            string file = Path.Combine(Path.GetTempPath(), "blindgirl-tests-doc-" + Path.GetRandomFileName());
            try
            {
                File.WriteAllText(file, "<Level>\n  <Name>hub</Name>\n</Level>\n");
                PropertyDoc doc = new PropertyDoc();
                doc.Load(file);
                Assert.Equal("hub", doc.GetRoot().FindChildByName("Name").GetString());
                // Opening with FileShare.None throws IOException while another handle is open, so
                // this passes only if Load has closed the file.
                using (FileStream s = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    Assert.True(s.CanWrite);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void StringFormatWritesNegativeNumbersWithTheirSign()
        {
            StringFormat format = new StringFormat();
            format.Format("x ", -120);
            format.AddFormatChar(' ');
            format.AddFormatFloat(-0.25f, 2);
            format.AddFormatChar(' ');
            // -9000000000 is outside int's range, so this goes through the long path.
            format.AddFormatLong(-9000000000, -1);
            Assert.Equal("x -120 -0.25 -9000000000", format.c_str().ToString());
        }

        [Fact]
        public void SimplePackerCodesOfTheLongestMessageUnpack()
        {
            string message = "";
            // Repeats the sentence until there are at least 127 characters, then cuts the text to
            // exactly 127.
            while (message.Length < 127)
                message += "Sing to the dark, and the dark sings back. ";
            message = message.Substring(0, 127);

            string code = SimplePacker.Pack(3, message, "blind");
            int command;
            string unpacked;
            // DePack gets the code lower-cased, so the test expects case not to matter to it.
            Assert.True(SimplePacker.DePack(code.ToLower(), "blind", out command, out unpacked));
            Assert.Equal((3, message), (command, unpacked));
        }
    }
}
