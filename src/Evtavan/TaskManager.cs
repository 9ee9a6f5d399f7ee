/*
 * A static queue that lets socket callbacks hand work to application threads. AddTask enqueues
 * under sync. Tasks then run either on Worker threads through GetPendingTasks or on the caller's
 * thread through ProcessPendingTasks.
 */
using System.Collections.Generic;


namespace Evtavan
{
	public class TaskManager {
		static Queue<Task> tasks = new Queue<Task>();
		static object sync = new object();

		static List<Worker> Workers = new List<Worker>();

		static public void AddWorker() {
			Workers.Add(new Worker());
		}

		static public int WorkerCount {
			get { return Workers.Count; }
		}

		static public void RemoveWorker() {
			if (Workers.Count > 0) {
				Workers[0].Stop();
				Workers.RemoveAt(0);
			}
		}

		static internal void AddTask(Task task) {
			lock (sync) tasks.Enqueue(task);
		}

		static internal Task[] GetPendingTasks() {
			lock (sync) {
				if (tasks.Count > 0) {
					var tasklist = tasks.ToArray();
					tasks.Clear();
					return tasklist;
				}
				else return null;
			}
		}

		static public void ProcessPendingTasks() {
			// The lock is held while the tasks run, so AddTask on other threads waits until the
			// queue is empty.
			lock (sync) {
				while (tasks.Count > 0) {
					Task task = tasks.Dequeue();
					task.processor.PerformTask(task);
				}
			}
		}

		static public int GetPendingTaskCount() {
			return tasks.Count;
		}

	}
}
