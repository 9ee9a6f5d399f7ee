// Stand-in for Zenject.Commands: a command's virtual Execute runs the handler its CommandBinder bound
// (one shared handler for HandleWithSingle, a new one per call for HandleWithTransient).
using System;

namespace Zenject.Commands
{
	public interface ICommand
	{
	}

	/// <summary>What every CommandBinder shares: binding the command so that its handler comes from the given source.</summary>
	public abstract class CommandBinderBase<TCommand> where TCommand : ICommand
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		protected CommandBinderBase(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		protected Func<THandler> Single<THandler>() => () => (THandler)singletonProviderCreator.GetInstance(typeof(THandler));

		protected Func<THandler> Transient<THandler>() => () => container.Instantiate<THandler>();

		protected void Bind(Action<TCommand> wire)
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				wire(command);
				return command;
			});
		}
	}

	public interface ICommandHandler<TParam1>
	{
		void Execute(TParam1 param1);
	}

	public class Command<TParam1> : ICommand
	{
		internal Action<TParam1> handler;

		public virtual void Execute(TParam1 param1)
		{
			handler(param1);
		}
	}

	public class CommandBinder<TCommand, TParam1> : CommandBinderBase<TCommand> where TCommand : Command<TParam1>
	{
		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
			: base(container, identifier, singletonProviderCreator)
		{
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1> => Handle(Single<THandler>());

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1> => Handle(Transient<THandler>());

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1>
		{
			Bind(command => command.handler = (p1) => handler().Execute(p1));
		}
	}

	public interface ICommandHandler<TParam1, TParam2>
	{
		void Execute(TParam1 param1, TParam2 param2);
	}

	public class Command<TParam1, TParam2> : ICommand
	{
		internal Action<TParam1, TParam2> handler;

		public virtual void Execute(TParam1 param1, TParam2 param2)
		{
			handler(param1, param2);
		}
	}

	public class CommandBinder<TCommand, TParam1, TParam2> : CommandBinderBase<TCommand> where TCommand : Command<TParam1, TParam2>
	{
		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
			: base(container, identifier, singletonProviderCreator)
		{
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2> => Handle(Single<THandler>());

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2> => Handle(Transient<THandler>());

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2>
		{
			Bind(command => command.handler = (p1, p2) => handler().Execute(p1, p2));
		}
	}

	public interface ICommandHandler<TParam1, TParam2, TParam3>
	{
		void Execute(TParam1 param1, TParam2 param2, TParam3 param3);
	}

	public class Command<TParam1, TParam2, TParam3> : ICommand
	{
		internal Action<TParam1, TParam2, TParam3> handler;

		public virtual void Execute(TParam1 param1, TParam2 param2, TParam3 param3)
		{
			handler(param1, param2, param3);
		}
	}

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3> : CommandBinderBase<TCommand> where TCommand : Command<TParam1, TParam2, TParam3>
	{
		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
			: base(container, identifier, singletonProviderCreator)
		{
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3> => Handle(Single<THandler>());

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3> => Handle(Transient<THandler>());

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3>
		{
			Bind(command => command.handler = (p1, p2, p3) => handler().Execute(p1, p2, p3));
		}
	}

	public interface ICommandHandler<TParam1, TParam2, TParam3, TParam4>
	{
		void Execute(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4);
	}

	public class Command<TParam1, TParam2, TParam3, TParam4> : ICommand
	{
		internal Action<TParam1, TParam2, TParam3, TParam4> handler;

		public virtual void Execute(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4)
		{
			handler(param1, param2, param3, param4);
		}
	}

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3, TParam4> : CommandBinderBase<TCommand> where TCommand : Command<TParam1, TParam2, TParam3, TParam4>
	{
		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
			: base(container, identifier, singletonProviderCreator)
		{
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4> => Handle(Single<THandler>());

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4> => Handle(Transient<THandler>());

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4>
		{
			Bind(command => command.handler = (p1, p2, p3, p4) => handler().Execute(p1, p2, p3, p4));
		}
	}

	public interface ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5>
	{
		void Execute(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5);
	}

	public class Command<TParam1, TParam2, TParam3, TParam4, TParam5> : ICommand
	{
		internal Action<TParam1, TParam2, TParam3, TParam4, TParam5> handler;

		public virtual void Execute(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4, TParam5 param5)
		{
			handler(param1, param2, param3, param4, param5);
		}
	}

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3, TParam4, TParam5> : CommandBinderBase<TCommand> where TCommand : Command<TParam1, TParam2, TParam3, TParam4, TParam5>
	{
		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
			: base(container, identifier, singletonProviderCreator)
		{
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5> => Handle(Single<THandler>());

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5> => Handle(Transient<THandler>());

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5>
		{
			Bind(command => command.handler = (p1, p2, p3, p4, p5) => handler().Execute(p1, p2, p3, p4, p5));
		}
	}
}
