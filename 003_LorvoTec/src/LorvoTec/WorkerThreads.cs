/*
 * Runs queued commands on two background worker threads owned by a lazily created singleton
 * manager. Each worker has its own queue and lock. Callers enqueue through AddCommand, and each
 * worker polls GetCommand, executes what it gets, and sleeps a millisecond when its queue is
 * empty. Shutdown sets a shared volatile flag that every worker loop checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LorvoTec
{
	public class ThreadManager
	{
		private static ThreadManager Inst = null;

		private const int	MaxThreads = 2;
		private const int	WorkerThreadCnt = 2;

		/// <summary>
		/// It is volatile so each worker loop sees the write from Shutdown, and static so workers
		/// can read it without holding the instance.
		/// </summary>
		public static volatile bool m_StopThreads;
		private List<Thread>	m_SystemThreads;

		private WorkerThread[] m_WorkerThreads;

		private object[]                   m_LockObject;
		private Queue<ThreadCommand>[]  m_Queue;

		public static ThreadManager GetInstance()
		{
			if (Inst == null)
			{
				Inst = new ThreadManager();
			}

			return (Inst);
		}

		private ThreadManager()
		{
			Inst = this;	// the workers started below ask for it
			m_StopThreads = false;

			m_LockObject = new object[WorkerThreadCnt];
			m_Queue = new Queue<ThreadCommand>[WorkerThreadCnt];

			for (int i=0;i<WorkerThreadCnt;i++)
			{
				m_Queue[i] = new Queue<ThreadCommand>(16);
				m_LockObject[i] = new Object();
			}

			m_WorkerThreads = new WorkerThread[WorkerThreadCnt];
			m_SystemThreads = new List<Thread>();

			for (int i=0;i<WorkerThreadCnt;i++)
			{
				m_WorkerThreads[i] = new WorkerThread(i);

				Thread worker = new Thread(m_WorkerThreads[i].Run);
				AddThread(worker);
			}
		}

		public static void Idle()
		{
			System.Threading.Thread.Sleep(1);
		}

		public void AddThread(Thread thread)
		{
			m_SystemThreads.Add(thread);
			thread.Start();
		}

		public void Init()
		{
		}
		public void Shutdown()
		{
			m_StopThreads = true;
		}

		/// <summary>
		/// ThreadID must be 0 or 1, a worker index. Commands wait in FIFO order until that worker
		/// dequeues them.
		/// </summary>
		public void AddCommand(ThreadCommand comm, int ThreadID)
		{
			// Critical Area, only lock COMMAND handling, let worker threads go
			// from there
			lock (m_LockObject[ThreadID])
			{
				m_Queue[ThreadID].Enqueue(comm);
			}
		}

		/// <summary>
		/// This overload always routes to worker 0, so commands added this way never run on worker
		/// 1.
		/// </summary>
		public void AddCommand(ThreadCommand comm)
		{
			AddCommand(comm, 0);
		}

		/// <summary>
		/// Returns null instead of blocking when the queue is empty, and the worker loop then
		/// sleeps and polls again.
		/// </summary>
		public ThreadCommand GetCommand(int ThreadID)
		{
			// Critical Area
			lock (m_LockObject[ThreadID])
			{
				if (m_Queue[ThreadID].Count > 0)
				{
					return (m_Queue[ThreadID].Dequeue());
				}
				return (null);
			}
		}

		/// <summary>
		/// Polls every millisecond on the calling thread until the command reports finished. It
		/// does not run the command itself.
		/// </summary>
		public void WaitForCommand(ThreadCommand comm)
		{
			while (!comm.IsFinished())
				System.Threading.Thread.Sleep(1);
		}
	}

	internal class WorkerThread
	{
		int	m_ThreadID;

		public WorkerThread(int ThreadID)
		{
			m_ThreadID = ThreadID;
		}
		public void Run()
		{
			// Should be the one being created right now
			Thread Self = Thread.CurrentThread;

			// Workers must not keep the process alive on exit
			Self.IsBackground = true;

			// The flag is checked only between commands, so a command already executing finishes
			// before the worker exits.
			while (!ThreadManager.m_StopThreads)
			{
				ThreadCommand Comm = ThreadManager.GetInstance().GetCommand(m_ThreadID);
				if (Comm != null)
				{
					Comm.Execute();
				}
				else
				{
					Thread.Sleep(1);
				}
			}
		}
	}
}
