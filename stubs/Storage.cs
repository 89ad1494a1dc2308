// Stand-in for XNA Storage (XNA 3.1 shapes), which MonoGame does not have.
// The device selector completes at once with a connected device; a container is a real folder
// under the user's data folder, and files go through System.IO.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static event EventHandler<EventArgs> DeviceChanged;

        // where containers are made; a test may point it elsewhere
        public static string RootPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "blindgirl");

        public bool IsConnected { get { return true; } }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(RootPath, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        string m_Path;

        internal StorageContainer(string path)
        {
            m_Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get { return m_Path; } }

        public void Dispose()
        {
        }
    }
}
