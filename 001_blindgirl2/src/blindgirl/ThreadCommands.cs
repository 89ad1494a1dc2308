/*
 * A thread command that preloads documents, then textures, before running the base Execute.
 */
namespace blindgirl {
    // Game specific thread commands
    class ThreadCommandPreCache : LorvoTec.ThreadCommand
    {
        public override void Execute()
        {
            PreCache.Docs();
            PreCache.Textures();
            base.Execute();
        }
    }

}
