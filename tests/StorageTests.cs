/*
 * Drives StorageManager's global storage against a temporary root. Init leaves the manager waiting
 * and one Update selects storage. A save and a load then round-trip text under the "blindgirl"
 * container folder. A missing file leaves the consumer untouched, and a consumer that throws on
 * load makes the manager drop its container and wait again.
 */
using System.IO;
using LorvoTec;
using Microsoft.Xna.Framework.Storage;
using Xunit;

namespace blindgirl.Tests
{
    public class StorageTests
    {
        class TextConsumer : StorageConsumer
        {
            public string Text;

            public override void LoadData(FileStream InputFile)
            {
                Text = new StreamReader(InputFile).ReadToEnd();
            }

            public override void SaveData(FileStream OutputFile)
            {
                // The writer is not disposed, so Flush is what pushes the buffered text into the
                // file.
                StreamWriter writer = new StreamWriter(OutputFile);
                writer.Write(Text);
                writer.Flush();
            }
        }

        class BrokenConsumer : StorageConsumer
        {
            public override void LoadData(FileStream InputFile)
            {
                // Stands in for an unreadable save, to drive the manager's recovery path.
                throw new InvalidDataException("not a save");
            }
        }

        [Fact]
        public void GlobalStorageSavesAndLoadsThroughTheContainerFolder()
        {
            StorageDevice.RootPath = Path.Combine(Path.GetTempPath(), "blindgirl-tests-" + Path.GetRandomFileName());
            GameProgress.SetTitle("blindgirl", "bg");

            StorageManager manager = new StorageManager();
            manager.Init();
            Assert.Equal(StorageState.Wait, manager.State);
            manager.Update();
            Assert.Equal(StorageState.OK, manager.State);

            manager.SaveStorage("save.txt", new TextConsumer { Text = "notes 1 2 3" });
            Assert.True(File.Exists(Path.Combine(StorageDevice.RootPath, "blindgirl", "save.txt")));

            TextConsumer loaded = new TextConsumer();
            manager.LoadStorage("save.txt", loaded);
            Assert.Equal("notes 1 2 3", loaded.Text);

            TextConsumer missing = new TextConsumer { Text = "unchanged" };
            // For a missing file LoadData is not called, so Text keeps its old value.
            manager.LoadStorage("none.txt", missing);
            Assert.Equal("unchanged", missing.Text);

            // a save that cannot be read: the container is let go and storage is selected again
            manager.LoadStorage("save.txt", new BrokenConsumer());
            Assert.Equal(StorageState.Wait, manager.State);
            Assert.Null(manager.GetStorageContainer());
            // One Update selects storage again after the recovery.
            manager.Update();
            Assert.Equal(StorageState.OK, manager.State);
        }
    }
}
