/*
 * Provides Zenject bindings for commands whose first two generic arguments are an Action<object>
 * and a parameterless Action. There are overloads for zero to three extra command parameters. Each
 * identifier overload casts the binder to a DiContainer and builds a CommandBinder from that
 * container, the identifier and the container's SingletonProviderCreator. Each overload without an
 * identifier forwards to its twin with null.
 */
using Zenject.Commands;

namespace Pellabex.Commands
{
	public static class AsyncCommandExtensions
	{
		/// <summary>
		/// The binder must be a DiContainer. For any other IBinder implementation the explicit cast
		/// throws InvalidCastException, so the CommandBinder is never constructed.
		/// </summary>
		public static CommandBinder<TCommand, System.Action<object>, System.Action> BindAsyncCommand<TCommand>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<System.Action<object>, System.Action>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer)binder;
			// The same container is both the binding target and the source of the
			// SingletonProviderCreator handed to the binder.
			return new CommandBinder<TCommand, System.Action<object>, System.Action>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		/// <summary>
		/// Shortcut that calls the identifier overload with a null identifier, so the command is
		/// bound without one.
		/// </summary>
		public static CommandBinder<TCommand, System.Action<object>, System.Action> BindAsyncCommand<TCommand>(this Zenject.IBinder container)
			where TCommand : Command<System.Action<object>, System.Action>
		{
			return container.BindAsyncCommand<TCommand>(null);
		}

		/// <summary>
		/// TParam1 appears in both the constraint and the binder type, so TCommand must derive from
		/// Command with exactly this third type argument.
		/// </summary>
		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1> BindAsyncCommand<TCommand, TParam1>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<System.Action<object>, System.Action, TParam1>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer)binder;
			return new CommandBinder<TCommand, System.Action<object>, System.Action, TParam1>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1> BindAsyncCommand<TCommand, TParam1>(this Zenject.IBinder container)
			where TCommand : Command<System.Action<object>, System.Action, TParam1>
		{
			return container.BindAsyncCommand<TCommand, TParam1>(null);
		}

		/// <summary>
		/// Two-parameter form. TParam1 and TParam2 must be given in the same order as in the
		/// command's base type.
		/// </summary>
		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2> BindAsyncCommand<TCommand, TParam1, TParam2>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<System.Action<object>, System.Action, TParam1, TParam2>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer)binder;
			return new CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2> BindAsyncCommand<TCommand, TParam1, TParam2>(this Zenject.IBinder container)
			where TCommand : Command<System.Action<object>, System.Action, TParam1, TParam2>
		{
			return container.BindAsyncCommand<TCommand, TParam1, TParam2>(null);
		}

		/// <summary>
		/// Three-parameter form, the largest arity this class offers.
		/// </summary>
		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2, TParam3> BindAsyncCommand<TCommand, TParam1, TParam2, TParam3>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<System.Action<object>, System.Action, TParam1, TParam2, TParam3>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer)binder;
			return new CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2, TParam3>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		public static CommandBinder<TCommand, System.Action<object>, System.Action, TParam1, TParam2, TParam3> BindAsyncCommand<TCommand, TParam1, TParam2, TParam3>(this Zenject.IBinder container)
			where TCommand : Command<System.Action<object>, System.Action, TParam1, TParam2, TParam3>
		{
			return container.BindAsyncCommand<TCommand, TParam1, TParam2, TParam3>(null);
		}
	}
}
