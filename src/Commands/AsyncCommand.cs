using Zenject.Commands;

namespace Pellabex.Commands
{
	/// <summary>
	/// Command to be used in Signals when we want them to be handled asynchronously.
	/// Returns the following signals when complete or when failing to complete (onFail doesn't return any data yet)
	/// void onSuccess(object data);
	/// void onFail();
	/// </summary>
	public abstract class AsyncCommand
		: Command<
			System.Action<object>,
            System.Action
		>
	{}

	/// <summary>
	/// Command to be used in Signals when we want them to be handled asynchronously.
	/// It has only one params after the callback ones: onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam">Type of param after the callback ones.</typeparam>
	public abstract class AsyncCommand<TParam>
		: Command<
			System.Action<object>,
            System.Action,
			TParam
		>
	{}

	/// <summary>
	/// Command to be used in Signals when we want them to be handled asynchronously.
	/// It has only two params after the callback ones: onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	public abstract class AsyncCommand<TParam1, TParam2>
		: Command<
			System.Action<object>,
            System.Action,
			TParam1,
			TParam2
		>
	{}
	
	/// <summary>
	/// Command to be used in Signals when we want them to be handled asynchronously.
	/// It has only three params after the callback ones: onSuccess and onFail).
	/// </summary>
	/// <typeparam name="TParam1">Type of first param after the callback ones.</typeparam>
	/// <typeparam name="TParam2">Type of second param after the callback ones.</typeparam>
	/// <typeparam name="TParam3">Type of third param after the callback ones.</typeparam>
	public abstract class AsyncCommand<TParam1, TParam2, TParam3>
		: Command<
			System.Action<object>,
            System.Action,
			TParam1,
			TParam2,
			TParam3
		>
	{}
}
