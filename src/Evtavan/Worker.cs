/*
 * A background thread that, until Stop is called, sleeps about a millisecond, takes all pending
 * tasks at once and runs each one on this thread.
 */
using System;
using System.Threading;

namespace Evtavan
{
	class Worker {
		Thread worker;
		volatile Boolean stop;

		internal Worker() {
			stop = false;
			ThreadStart threadStart = new ThreadStart(ProcessTasks);
			worker = new Thread(threadStart);
            worker.IsBackground = true;
			worker.Start();
		}

		private void ProcessTasks() {
			while (!stop) {
				Thread.Sleep(1);
				var tasklist = TaskManager.GetPendingTasks();
				if (tasklist != null) {
					for (int i=0;i<tasklist.Length;i++) {
						tasklist[i].processor.PerformTask(tasklist[i]);
					}
				}
			}
		}

		/// <summary>
		/// The loop ends after its current batch, and the thread is not joined.
		/// </summary>
		internal void Stop() {
			stop = true;
		}
	}
}
