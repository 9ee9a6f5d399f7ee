// Stand-in for Zenject.Commands: a command's virtual Execute runs the handler its CommandBinder bound
// (one shared handler for HandleWithSingle, a new one per call for HandleWithTransient).
using System;

namespace Zenject.Commands
{
	public interface ICommand
	{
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

	public class CommandBinder<TCommand, TParam1> where TCommand : Command<TParam1>
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1>
		{
			Handle(() => (THandler)singletonProviderCreator.GetInstance(typeof(THandler)));
		}

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1>
		{
			Handle(() => container.Instantiate<THandler>());
		}

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1>
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				command.handler = (p1) => handler().Execute(p1);
				return command;
			});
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

	public class CommandBinder<TCommand, TParam1, TParam2> where TCommand : Command<TParam1, TParam2>
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2>
		{
			Handle(() => (THandler)singletonProviderCreator.GetInstance(typeof(THandler)));
		}

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2>
		{
			Handle(() => container.Instantiate<THandler>());
		}

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2>
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				command.handler = (p1, p2) => handler().Execute(p1, p2);
				return command;
			});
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

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3> where TCommand : Command<TParam1, TParam2, TParam3>
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3>
		{
			Handle(() => (THandler)singletonProviderCreator.GetInstance(typeof(THandler)));
		}

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3>
		{
			Handle(() => container.Instantiate<THandler>());
		}

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3>
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				command.handler = (p1, p2, p3) => handler().Execute(p1, p2, p3);
				return command;
			});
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

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3, TParam4> where TCommand : Command<TParam1, TParam2, TParam3, TParam4>
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4>
		{
			Handle(() => (THandler)singletonProviderCreator.GetInstance(typeof(THandler)));
		}

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4>
		{
			Handle(() => container.Instantiate<THandler>());
		}

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4>
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				command.handler = (p1, p2, p3, p4) => handler().Execute(p1, p2, p3, p4);
				return command;
			});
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

	public class CommandBinder<TCommand, TParam1, TParam2, TParam3, TParam4, TParam5> where TCommand : Command<TParam1, TParam2, TParam3, TParam4, TParam5>
	{
		readonly DiContainer container;
		readonly string identifier;
		readonly SingletonProviderCreator singletonProviderCreator;

		public CommandBinder(DiContainer container, string identifier, SingletonProviderCreator singletonProviderCreator)
		{
			this.container = container;
			this.identifier = identifier;
			this.singletonProviderCreator = singletonProviderCreator;
		}

		public void HandleWithSingle<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5>
		{
			Handle(() => (THandler)singletonProviderCreator.GetInstance(typeof(THandler)));
		}

		public void HandleWithTransient<THandler>() where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5>
		{
			Handle(() => container.Instantiate<THandler>());
		}

		void Handle<THandler>(Func<THandler> handler) where THandler : ICommandHandler<TParam1, TParam2, TParam3, TParam4, TParam5>
		{
			container.Bind<TCommand>(identifier).ToLazy(() =>
			{
				var command = container.Instantiate<TCommand>();
				command.handler = (p1, p2, p3, p4, p5) => handler().Execute(p1, p2, p3, p4, p5);
				return command;
			});
		}
	}
}
