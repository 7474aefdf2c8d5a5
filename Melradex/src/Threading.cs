using System.Collections.Generic;
using System.Threading;

namespace Melradex.Threading
{
	public delegate void ThreadTaskDelegate();

	public class ThreadTask
	{
		readonly ThreadTaskDelegate callback;

		public ThreadTask(ThreadTaskDelegate callback)
		{
			this.callback = callback;
		}

		internal void Run()
		{
			callback();
		}
	}

	/// <summary>
	/// A worker thread, pinned to a hardware thread, that runs the tasks added to it one after
	/// the other, in order. A task may loop for the rest of the game. The thread is a background
	/// thread, so it does not keep the process alive.
	/// </summary>
	public class ManagedThread
	{
		readonly Queue<ThreadTask> tasks = new Queue<ThreadTask>();
		readonly int affinity;

		public ManagedThread(int affinity)
		{
			this.affinity = affinity;
			new Thread(Run) { IsBackground = true, Name = "ManagedThread " + affinity }.Start();
		}

		public void AddTask(ThreadTask task)
		{
			lock (tasks)
			{
				tasks.Enqueue(task);
				Monitor.Pulse(tasks);
			}
		}

		void Run()
		{
			Thread.CurrentThread.SetProcessorAffinity(affinity);
			while (true)
			{
				ThreadTask task;
				lock (tasks)
				{
					while (tasks.Count == 0)
						Monitor.Wait(tasks);
					task = tasks.Dequeue();
				}
				task.Run();
			}
		}
	}
}
