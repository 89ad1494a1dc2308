/*
 * A thread command that reloads highscores from disk, then runs the base Execute.
 */
namespace LorvoTec
{
    public class ThreadCommandStorageUpdate : ThreadCommand
    {
        public ThreadCommandStorageUpdate()
        {
        }

        public override void Execute()
        {
            HighscoreComponent.Global.DoLoadFromDisk();
            base.Execute();
        }
    }
}
