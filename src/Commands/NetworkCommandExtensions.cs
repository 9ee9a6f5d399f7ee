/*
 * Provides Zenject bindings for commands whose first two generic arguments are Action<object> and
 * Action<ServerError>, so the second callback receives a ServerError. Overloads cover zero to
 * three extra command parameters. Identifier overloads cast the binder to DiContainer and
 * construct the CommandBinder with that container's SingletonProviderCreator. Overloads without an
 * identifier pass null to their twin.
 */
using System;
using Pellabex.Quaneno.Net;
using Zenject.Commands;

namespace Pellabex.Commands
{
	public static class NetworkCommandExtensions
	{
		/// <summary>
		/// The explicit cast throws InvalidCastException when the IBinder is not a DiContainer,
		/// before any CommandBinder is created.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>> BindNetworkCommand<TCommand>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<Action<object>, Action<ServerError>>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer) binder;
			return new CommandBinder<TCommand, Action<object>, Action<ServerError>>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		/// <summary>
		/// Delegates with a null identifier. Use the overload above to give the binding an
		/// identifier.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>> BindNetworkCommand<TCommand>(this Zenject.IBinder container)
			where TCommand : Command<Action<object>, Action<ServerError>>
		{
			return container.BindNetworkCommand<TCommand>(null);
		}

		/// <summary>
		/// TParam1 must match the command's third generic argument exactly, since the constraint
		/// names it directly after the two callback types.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1> BindNetworkCommand<TCommand, TParam1>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer) binder;
			return new CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1> BindNetworkCommand<TCommand, TParam1>(this Zenject.IBinder container)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1>
		{
			return container.BindNetworkCommand<TCommand, TParam1>(null);
		}

		/// <summary>
		/// Two-parameter form. The type arguments must follow the order of the command's base type.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2> BindNetworkCommand<TCommand, TParam1, TParam2>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1, TParam2>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer) binder;
			return new CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2> BindNetworkCommand<TCommand, TParam1, TParam2>(this Zenject.IBinder container)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1, TParam2>
		{
			return container.BindNetworkCommand<TCommand, TParam1, TParam2>(null);
		}

		/// <summary>
		/// Three-parameter form. No network binding helper for more parameters exists in this
		/// class.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2, TParam3> BindNetworkCommand<TCommand, TParam1, TParam2, TParam3>(this Zenject.IBinder binder, string identifier)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1, TParam2, TParam3>
		{
			Zenject.DiContainer contextContainer = (Zenject.DiContainer) binder;
			return new CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2, TParam3>(contextContainer, identifier, contextContainer.SingletonProviderCreator);
		}

		/// <summary>
		/// Null-identifier shortcut for the three-parameter form.
		/// </summary>
		public static CommandBinder<TCommand, Action<object>, Action<ServerError>, TParam1, TParam2, TParam3> BindNetworkCommand<TCommand, TParam1, TParam2, TParam3>(this Zenject.IBinder container)
			where TCommand : Command<Action<object>, Action<ServerError>, TParam1, TParam2, TParam3>
		{
			return container.BindNetworkCommand<TCommand, TParam1, TParam2, TParam3>(null);
		}
	}
}
