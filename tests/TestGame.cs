using System;
using System.IO;
using System.Runtime.InteropServices;
using LorvoTec;
using Microsoft.Xna.Framework;

// the tests that open a graphics device share the one display
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace blindgirl.Tests
{
    // What the tests that run the game's own code share: a MonoGame host with a graphics device and the game's
    // built content (root "Content" beside the tests, as GameMain sets it), and sound written to a WAV file.
    static class TestGame
    {
        public class Host : Microsoft.Xna.Framework.Game
        {
            public GraphicsDeviceManager Graphics;

            public Host()
            {
                // The device is created here rather than by Run, so tests have a graphics device
                // without entering the game loop.
                Graphics = new GraphicsDeviceManager(this);
                Content.RootDirectory = "Content";
                ((IGraphicsDeviceManager)Graphics).CreateDevice();
            }
        }

        public static string RepoDir
        {
            get
            {
                // Walks up from the test binaries to the folder holding blindgirl.sln.
                string dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "blindgirl.sln")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>
        /// Native setenv is called so that OpenAL Soft, reading its environment natively, sees the
        /// variable.
        /// </summary>
        [DllImport("libc")]
        static extern int setenv(string name, string value, int overwrite);

        // No sound card here: unless ALSOFT_CONF is set, OpenAL Soft writes to a WAV file (set before MonoGame
        // opens the device; Environment.SetEnvironmentVariable does not reach native code).
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void SoundToFile()
        {
            // An ALSOFT_CONF already set is left alone; the libc call is not made on Windows.
            if (Environment.GetEnvironmentVariable("ALSOFT_CONF") == null && !OperatingSystem.IsWindows())
            {
                string conf = Path.Combine(Path.GetTempPath(), "blindgirl-tests-alsoft.conf");
                File.WriteAllText(conf, "[general]\ndrivers = wave\n[wave]\nfile = " + Path.Combine(Path.GetTempPath(), "blindgirl-tests.wav") + "\n");
                // Overwrite flag 1, though the check above means the variable is not yet set.
                setenv("ALSOFT_CONF", conf, 1);
            }
        }

        /// <summary>
        /// Writes name=value followed by the children in brackets, each followed by a comma: a leaf
        /// gives "a=1()", a parent "p=x(a=1(),)".
        /// </summary>
        public static string Dump(PropertyNode node)
        {
            string s = node.GetName() + "=" + node.GetString() + "(";
            foreach (PropertyNode child in node.Children())
                s += Dump(child) + ",";
            return s + ")";
        }
    }
}
