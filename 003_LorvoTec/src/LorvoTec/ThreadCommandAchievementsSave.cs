/*
 * Worker command that waits until the default storage unit leaves Wait, saves achievements, then
 * commits every unit's container.
 */
namespace LorvoTec
{
    class ThreadCommandAchievementsSave : ThreadCommand
    {
        public override void Execute()
        {
            StorageManager.GetInstance().WaitForStorage();

            Achievements.GetInstance().Save();

            StorageManager.GetInstance().CommitContainers();

            base.Execute();
        }
    }
}
