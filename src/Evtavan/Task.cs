/*
 * A queued unit of work: the thread that drains TaskManager calls processor.PerformTask, which
 * switches on taskId and casts data.
 */
using System;

namespace Evtavan
{
	public class Task
	{
		internal Byte taskId;
		internal ITaskProcessor processor;
		internal Object data;

		internal Task(ITaskProcessor processor, Byte taskId, Object data)
		{
			this.taskId = taskId;
			this.processor = processor;
			this.data = data;
		}
	}
}
