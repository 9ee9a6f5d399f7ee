namespace Evtavan
{
	/// <summary>Runs a queued callback task on the thread that pumps the TaskManager.</summary>
	public interface ITaskProcessor
	{
		void PerformTask(Task task);
	}
}
