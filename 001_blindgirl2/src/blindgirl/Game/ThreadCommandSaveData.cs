/*
 * Two ThreadManager commands that save or load the named profile file for the current master
 * controller through StorageManager, handing over the given consumer. GameMain queues them;
 * loading also raises GameMain.Inst.Loaded once done.
 */
using System;

using LorvoTec;

namespace blindgirl.Game
{
    public class ThreadCommandSaveData : LorvoTec.ThreadCommand
    {
        StorageConsumer m_Consumer;
        String m_FileName;

        public ThreadCommandSaveData(String FileName, LorvoTec.StorageConsumer consumer)
        {
            m_Consumer = consumer;
            m_FileName = FileName;
        }

        public override void Execute()
        {

            // The controller is read when the command runs, not when it is queued.
            int Controller = LorvoTec.InputManager.GetInstance().MasterIndex();
            LorvoTec.StorageManager.GetInstance().ProfileSaveStorage(
                 Controller,
                m_FileName,
                m_Consumer);

            base.Execute();
        }

    }
    public class ThreadCommandLoadData : LorvoTec.ThreadCommand
    {
        StorageConsumer m_Consumer;
        String m_FileName;

        public ThreadCommandLoadData(String FileName, LorvoTec.StorageConsumer consumer)
        {
            m_Consumer = consumer;
            m_FileName = FileName;
        }

        public override void Execute()
        {

            int Controller = LorvoTec.InputManager.GetInstance().MasterIndex();
            LorvoTec.StorageManager.GetInstance().ProfileLoadStorage(
                 Controller,
                m_FileName,
                m_Consumer);

            // Set only after ProfileLoadStorage returns; the field is volatile so other threads
            // see the change.
            GameMain.Inst.Loaded = true;
            base.Execute();
        }

    }
}
