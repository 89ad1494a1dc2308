using System.Linq;

namespace LorvoTec
{
    // Thread request to load things from disk.
    public class ThreadCommandHSCLoad : ThreadCommand
    {
        public ThreadCommandHSCLoad()
        {
        }

        public override void Execute()
        {
            // Load the hsc this function is appointed to access
            // the singleton independent of thread.
            HighscoreComponent.Global.DoLoadFromDisk();
            // base.Execute runs only after the load returns.
            base.Execute();
        }
    }

    // Thread request to save things to disk.
    public class ThreadCommandHSCSynch : ThreadCommand
    {
        public ThreadCommandHSCSynch()
        {
        }

        public override void Execute()
        {
            // Save the hsc this function is appointed to access
            // the singleton independent of thread.
            HighscoreComponent.Global.DoSynchToDisk();
            // base.Execute runs only after the save returns.
            base.Execute();
        }

    }

}
