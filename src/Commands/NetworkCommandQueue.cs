/*
 * Runs network commands one at a time, in arrival order. AddQueuedCommand starts a command at once
 * only when the queue was empty. Otherwise the command waits until RemoveQueuedCommand dequeues
 * the head and starts the next one. When the queue drains, callbacks from AddCompleteCallback run
 * once and are discarded.
 */
using System.Collections.Generic;
using System;

namespace Pellabex.Commands
{
	public class NetworkCommandQueue
	{
		private readonly List<Action> successCallbacks = new List<Action>();
		private Queue<INetworkCommand> activeQueue =  new Queue<INetworkCommand>();

		private void ExecuteCompleteCallbacks()
		{
			for(int i = 0; i < successCallbacks.Count; i++){
				successCallbacks[i].Invoke();
			}
			successCallbacks.Clear();
		}

		public void AddCompleteCallback(Action onCompleteCallback)
		{
			if(HasQueuedCommands){
				successCallbacks.Add(onCompleteCallback);
			}else{
				onCompleteCallback();
			}
		}
		
		public bool HasQueuedCommands{
			get {
				return activeQueue.Count > 0;
			}
		}
		
		public void AddQueuedCommand(INetworkCommand networkCommand)
		{
			activeQueue.Enqueue(networkCommand);
			// A count of 1 means the new command is the head. A larger count means an earlier
			// command is still running.
			if(activeQueue.Count == 1){
				var command = activeQueue.Peek();
				command.ExecuteQueued();
			}
		}
		
		public void RemoveQueuedCommand()
		{
			if(activeQueue.Count == 0){
				return;
			}
			activeQueue.Dequeue();
			if(HasQueuedCommands){
				activeQueue.Peek().ExecuteQueued();
			}else{
				ExecuteCompleteCallbacks();
			}
		}

		public void Clear()
		{
			activeQueue.Clear();
			successCallbacks.Clear();
		}
	}
}
