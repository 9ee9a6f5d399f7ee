using Zenject;
using Zenject.Commands;
using Pellabex.Utils;
using Pellabex.Quaneno.Net;

namespace Pellabex.Commands
{
	/// <summary>
	/// Command to be used in Signals when we want them to be handled by a network command handler.
	/// Returns the following signals when complete or when failing to complete
	/// void onSuccess(object data);
	/// void onFail(ServerError error);
	/// </summary>
	public abstract class NetworkCommand
		: Command<
			System.Action<object>,
			System.Action<ServerError>
		>,
		INetworkCommand
	{
		/// <summary>
		/// Execute does not dispatch to the handler directly. It stores the arguments and enqueues
		/// itself. The queue calls ExecuteQueued when this command reaches the head.
		/// </summary>
		[Inject] private NetworkCommandQueue networkCommandQueue;

		protected System.Action<object> param1;
		protected System.Action<ServerError> param2;

		public override void Execute(
			System.Action<object> param1 = null,
			System.Action<ServerError> param2 = null
			)
		{
			// Fields are assigned before enqueueing: the copy takes them, and AddQueuedCommand calls
			// ExecuteQueued synchronously when the queue was empty.
			this.param1 = param1;
			this.param2 = param2;

			// The queue holds a copy of this instance, so executing it again before it runs keeps
			// each call's own arguments.
			networkCommandQueue.AddQueuedCommand((INetworkCommand)MemberwiseClone());
		}

		public void ExecuteQueued()
		{
			// base.Execute reaches the bound handler. Calling this class's Execute would only
			// enqueue again.
			base.Execute(param1, param2);
		}
	}

	/// <summary>
	/// Command to be used in Signals when we want them to be handled by a network command handler.
	/// It has only one params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of param after the callback ones.</typeparam>
	public abstract class NetworkCommand<TParam1>
		: Command<
			System.Action<object>,
			System.Action<ServerError>,
			TParam1
		>,
		INetworkCommand
	{
		[Inject] private NetworkCommandQueue networkCommandQueue;

		protected System.Action<object> param1;
		protected System.Action<ServerError> param2;
		protected TParam1 param3;

		public override void Execute(
			System.Action<object> param1,
			System.Action<ServerError> param2,
			TParam1 param3
		)
		{
			// Stored before enqueueing for the same reason as in the parameterless command.
			this.param1 = param1;
			this.param2 = param2;
			this.param3 = param3;

			networkCommandQueue.AddQueuedCommand((INetworkCommand)MemberwiseClone());
		}
		
		public void ExecuteQueued()
		{
			// Goes to the handler through base.Execute, as in the parameterless command.
			base.Execute(param1, param2, param3);
		}
	}

	/// <summary>
	/// Command to be used in Signals when we want them to be handled by a network command handler.
	/// It has only two params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	public abstract class NetworkCommand<TParam1, TParam2>
		: Command<
			System.Action<object>,
			System.Action<ServerError>,
			TParam1,
			TParam2
		>,
		INetworkCommand
	{
		[Inject] private NetworkCommandQueue networkCommandQueue;

		protected System.Action<object> param1;
		protected System.Action<ServerError> param2;
		protected TParam1 param3;
		protected TParam2 param4;

		public override void Execute(
			System.Action<object> param1,
			System.Action<ServerError> param2,
			TParam1 param3,
			TParam2 param4
		)
		{
			this.param1 = param1;
			this.param2 = param2;
			this.param3 = param3;
			this.param4 = param4;

			networkCommandQueue.AddQueuedCommand((INetworkCommand)MemberwiseClone());
		}
		
		public void ExecuteQueued()
		{
			base.Execute(param1, param2, param3, param4);
		}
	}
	
	/// <summary>
	/// Command to be used in Signals when we want them to be handled by a network command handler.
	/// It has only three params after the callback ones (onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	/// <typeparam name="TParam3">Type of third param after the callback ones.</typeparam>
	public abstract class NetworkCommand<TParam1, TParam2, TParam3>
		: Command<
			System.Action<object>,
			System.Action<ServerError>,
			TParam1,
			TParam2,
			TParam3
		>,
		INetworkCommand
	{
		[Inject] private NetworkCommandQueue networkCommandQueue;

		protected System.Action<object> param1;
		protected System.Action<ServerError> param2;
		protected TParam1 param3;
		protected TParam2 param4;
		protected TParam3 param5;

		public override void Execute(
			System.Action<object> param1,
			System.Action<ServerError> param2,
			TParam1 param3,
			TParam2 param4,
			TParam3 param5
		)
		{
			this.param1 = param1;
			this.param2 = param2;
			this.param3 = param3;
			this.param4 = param4;
			this.param5 = param5;

			networkCommandQueue.AddQueuedCommand((INetworkCommand)MemberwiseClone());
		}
		
		public void ExecuteQueued()
		{
			base.Execute(param1, param2, param3, param4, param5);
		}
	}
}
