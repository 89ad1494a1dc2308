/*
 * Wraps a world's Init as a thread command; Execute initialises the world first, then calls the
 * base Execute.
 */
namespace blindgirl.Game
{
    class ThreadCommandRoomInit : LorvoTec.ThreadCommand
    {
        private GameWorld m_World;
        public GameWorld World { get { return m_World; } }

        public ThreadCommandRoomInit(GameWorld World)
        {
            m_World = World;
        }

        public override void Execute()
        {
            m_World.Init();
            base.Execute();
        }
    }
}
