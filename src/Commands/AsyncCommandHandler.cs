using Zenject.Commands;
using UnityEngine;

namespace Pellabex.Commands
{
	/// <summary>
	/// Command handler to be used with AsyncCommand.
	/// </summary>
	public abstract class AsyncCommandHandlerBase
	{
		/// <summary>
		/// Set while a lockable command runs. Execute drops new calls until OnComplete or OnError
		/// clears it.
		/// </summary>
		protected bool lockCommand;

		/// <summary>
		/// When overridden to false, runs can overlap. Only one callback pair is stored, so a later
		/// Execute replaces the callbacks of the earlier run.
		/// </summary>
		protected virtual bool LockableCommand{
			get{ return true; }
		}

		private System.Action<object> onSuccess;
		private System.Action onFail;

		/// <summary>
		/// Overwrites the previous pair. Callbacks are not cleared after they fire.
		/// </summary>
		protected void AddListeners(System.Action<object> onSuccess, System.Action onFail)
		{
			this.onSuccess = onSuccess;
			this.onFail = onFail;
		}

		/// <summary>
		/// Unlocks before invoking the callback, so the callback may start this same command again.
		/// </summary>
		protected virtual void OnComplete(object data)
		{
			UnlockCommand ();
			if(onSuccess != null){
				onSuccess(data);
			}
		}

		protected virtual void OnError()
		{
			UnlockCommand ();
			if(onFail != null) {
				onFail();
			}
		}

		protected void LockCommand(){
			lockCommand = true;
		}

		protected void UnlockCommand(){
			lockCommand = false;
		}
	}

	/// <summary>
	/// Command handler to be used with AsyncCommand.
	/// </summary>
	public abstract class AsyncCommandHandler
		: AsyncCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
                System.Action
			>
	{
		public void Execute(
			System.Action<object> p1,
            System.Action p2
		)
		{
			// A duplicate call is dropped with a warning, and its callbacks never fire.
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}

			// Callbacks are stored before Execute so that a handler which completes synchronously
			// still reaches them.
			AddListeners (p1, p2);

			if(LockableCommand){
				LockCommand();
			}

			Execute();
		}

		/// <summary>
		/// Must end in OnComplete or OnError. Otherwise the lock stays set and every later call is
		/// dropped.
		/// </summary>
		public abstract void Execute();
	}

	/// <summary>
	/// Command handler to be used with AsyncCommand.
	/// It has only one params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam">Type of param after the callback ones.</typeparam>
	public abstract class AsyncCommandHandler<TParam>
		: AsyncCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
                System.Action,
				TParam
			>
	{
		public void Execute(
			System.Action<object> p1,
            System.Action p2,
			TParam p3
		)
		{
			// Same guard and order as the parameterless handler.
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}

			Execute(p3);
		}

		public abstract void Execute(TParam p3);
	}

	/// <summary>
	/// Command handler to be used with AsyncCommand.
	/// It has only two params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	public abstract class AsyncCommandHandler<TParam1, TParam2>
		: AsyncCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
                System.Action,
				TParam1,
				TParam2
			>
	{
		public void Execute(
			System.Action<object> p1,
            System.Action p2,
			TParam1 p3,
			TParam2 p4
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}

			Execute(p3, p4);
		}

		public abstract void Execute(TParam1 p3, TParam2 p4);
	}

	/// <summary>
	/// Command handler to be used with AsyncCommand.
	/// It has only three params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	/// <typeparam name="TParam3">Type of third param after the callback ones.</typeparam>
	public abstract class AsyncCommandHandler<TParam1, TParam2, TParam3>
		: AsyncCommandHandlerBase,
			ICommandHandler<
				System.Action<object>,
                System.Action,
				TParam1,
				TParam2,
				TParam3
			>
	{
		public void Execute(
			System.Action<object> p1,
            System.Action p2,
			TParam1 p3,
			TParam2 p4,
			TParam3 p5
		)
		{
			if(lockCommand){
				Debug.LogWarning("Attempting to execute a command that is already running: " + this);
				return;
			}
			
			AddListeners (p1, p2);
			
			if(LockableCommand){
				LockCommand();
			}
			
			Execute(p3, p4, p5);
		}
		
		public abstract void Execute(TParam1 p3, TParam2 p4, TParam3 p5);
	}
}
