// Replacement for Zenject's DiContainer (3.x-era binding API): bindings by type and id, singletons, transients,
// instances, constructor/field/property/method injection, [PostInject], and the signal/command/factory binders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Zenject.Commands;

namespace Zenject
{
	// What the game's binder extensions take; the container is the only binder.
	public interface IBinder
	{
	}

	public class ZenjectResolveException : Exception
	{
		public ZenjectResolveException(string message) : base(message) { }
	}

	public class DiContainer : IBinder
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		readonly Dictionary<(Type, string), List<Func<object>>> bindings = new Dictionary<(Type, string), List<Func<object>>>();

		public DiContainer() : this(null) { }

		public DiContainer(DiContainer parentContainer)
		{
			ParentContainer = parentContainer;
			SingletonProviderCreator = new SingletonProviderCreator(this);
		}

		public DiContainer ParentContainer { get; private set; }

		// One instance per concrete type in this container, shared by every ToSingle binding of that type.
		public SingletonProviderCreator SingletonProviderCreator { get; private set; }

		public Binder<TContract> Bind<TContract>(string identifier = null)
		{
			return new Binder<TContract>(this, typeof(TContract), identifier);
		}

		public Binder Bind(Type contractType, string identifier = null)
		{
			return new Binder(this, contractType, identifier);
		}

		public void Unbind(Type contractType, string identifier = null)
		{
			bindings.Remove((contractType, identifier));
		}

		// Binds every interface of TConcrete to the one TConcrete singleton.
		public void BindAllInterfacesToSingle<TConcrete>()
		{
			foreach (var contract in typeof(TConcrete).GetInterfaces())
			{
				Bind(contract).ToSingle(typeof(TConcrete));
			}
		}

		internal void AddBinding(Type contractType, string identifier, Func<object> provider)
		{
			var key = (contractType, identifier);
			if (!bindings.TryGetValue(key, out var list))
			{
				bindings[key] = list = new List<Func<object>>();
			}
			list.Add(provider);
		}

		public TContract Resolve<TContract>(string identifier = null)
		{
			return (TContract)Resolve(typeof(TContract), identifier);
		}

		public object Resolve(Type contractType, string identifier = null)
		{
			if (TryResolve(contractType, identifier, out object result))
			{
				return result;
			}
			throw new ZenjectResolveException("Unable to resolve type '" + contractType + "'" + (identifier != null ? " with id '" + identifier + "'" : "") + ".");
		}

		// Looks in this container, then its parents; the latest binding of a contract wins.
		bool TryResolve(Type contractType, string identifier, out object result)
		{
			for (var container = this; container != null; container = container.ParentContainer)
			{
				if (container.bindings.TryGetValue((contractType, identifier), out var list) && list.Count > 0)
				{
					// With several bindings for one contract and id, this stub returns the one
					// added last, whereas Zenject's Resolve throws a ZenjectResolveException when
					// it finds more than one match.
					result = list[list.Count - 1]();
					return true;
				}
			}
			result = contractType == typeof(DiContainer) && identifier == null ? this : null;
			return result != null;
		}

		public TConcrete Instantiate<TConcrete>(params object[] extraArgs)
		{
			return (TConcrete)Instantiate(typeof(TConcrete), extraArgs);
		}

		// Builds the type through its constructor (extra args first, then bindings), then injects it.
		public object Instantiate(Type concreteType, params object[] extraArgs)
		{
			var extras = new List<object>(extraArgs ?? new object[0]);
			var constructors = concreteType.GetConstructors();
			if (constructors.Length == 0)
			{
				constructors = concreteType.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);
			}
			var constructor = constructors.OrderByDescending(c => c.IsDefined(typeof(InjectAttribute))).ThenByDescending(c => c.GetParameters().Length).FirstOrDefault();
			if (concreteType.IsAbstract || constructor == null)
			{
				throw new ZenjectResolveException("Unable to instantiate type '" + concreteType + "'.");
			}
			var args = constructor.GetParameters().Select(p => Value(p.ParameterType, p.GetCustomAttribute<InjectAttribute>()?.Id, extras, concreteType, p.Name)).ToArray();
			object instance = constructor.Invoke(args);
			Inject(instance, extras.ToArray());
			return instance;
		}

		// Fills [Inject] fields, properties and methods (base classes first), then calls the [PostInject] methods.
		public void Inject(object injectable, params object[] extraArgs)
		{
			var extras = new List<object>(extraArgs ?? new object[0]);
			var hierarchy = new List<Type>();
			for (var t = injectable.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				hierarchy.Insert(0, t);
			}
			var postInjects = new List<MethodInfo>();
			foreach (var type in hierarchy)
			{
				foreach (var field in type.GetFields(Members))
				{
					var attr = field.GetCustomAttribute<InjectAttribute>();
					if (attr != null) field.SetValue(injectable, Value(field.FieldType, attr.Id, extras, type, field.Name));
				}
				foreach (var property in type.GetProperties(Members))
				{
					var attr = property.GetCustomAttribute<InjectAttribute>();
					if (attr != null) property.SetValue(injectable, Value(property.PropertyType, attr.Id, extras, type, property.Name));
				}
				foreach (var method in type.GetMethods(Members))
				{
					if (method.IsDefined(typeof(InjectAttribute)))
					{
						method.Invoke(injectable, method.GetParameters().Select(p => Value(p.ParameterType, p.GetCustomAttribute<InjectAttribute>()?.Id, extras, type, p.Name)).ToArray());
					}
					else if (method.IsDefined(typeof(PostInjectAttribute)))
					{
						postInjects.Add(method);
					}
				}
			}
			foreach (var method in postInjects)
			{
				method.Invoke(injectable, method.GetParameters().Select(p => Value(p.ParameterType, null, extras, method.DeclaringType, p.Name)).ToArray());
			}
		}

		object Value(Type type, string identifier, List<object> extras, Type owner, string member)
		{
			int index = identifier == null ? extras.FindIndex(type.IsInstanceOfType) : -1;
			if (index >= 0)
			{
				var extra = extras[index];
				extras.RemoveAt(index);
				return extra;
			}
			if (TryResolve(type, identifier, out object result))
			{
				return result;
			}
			throw new ZenjectResolveException("Unable to resolve type '" + type + "'" + (identifier != null ? " with id '" + identifier + "'" : "") + " while injecting '" + member + "' of '" + owner + "'.");
		}

		// Clones the prefab inactive, injects every MonoBehaviour in the clone, then lets it wake.
		internal GameObject InstantiatePrefab(GameObject prefab, Type component, out Component found)
		{
			bool wasActive = prefab.activeSelf;
			prefab.SetActive(false);
			var clone = UnityEngine.Object.Instantiate(prefab);
			prefab.SetActive(wasActive);
			found = component == null ? null : clone.GetComponentInChildren(component, true);
			if (component != null && found == null)
			{
				found = clone.GetComponent(component);
			}
			foreach (var behaviour in clone.GetComponentsInChildren<MonoBehaviour>(true))
			{
				Inject(behaviour);
			}
			clone.SetActive(wasActive);
			return clone;
		}

		public void BindSignal<TSignal>()
		{
			Bind<TSignal>().ToSingle();
		}

		// A trigger is nested in its signal class and fires that signal's one instance.
		public void BindTrigger<TTrigger>()
		{
			Bind<TTrigger>().ToLazy(() =>
			{
				var trigger = Instantiate<TTrigger>();
				((ISignalTrigger)trigger).SetSignal(Resolve(typeof(TTrigger).DeclaringType));
				return trigger;
			});
		}

		public CommandBinder<TCommand, TParam1> BindCommand<TCommand, TParam1>(string identifier = null)
			where TCommand : Command<TParam1>
		{
			return new CommandBinder<TCommand, TParam1>(this, identifier, SingletonProviderCreator);
		}

		public CommandBinder<TCommand, TParam1, TParam2, TParam3> BindCommand<TCommand, TParam1, TParam2, TParam3>(string identifier = null)
			where TCommand : Command<TParam1, TParam2, TParam3>
		{
			return new CommandBinder<TCommand, TParam1, TParam2, TParam3>(this, identifier, SingletonProviderCreator);
		}

		// The factory is a singleton that clones this prefab on each Create.
		public void BindGameObjectFactory<TFactory>(GameObject prefab) where TFactory : class
		{
			Bind<TFactory>().ToLazy(() =>
			{
				var factory = Instantiate<TFactory>();
				((IPrefabFactory)factory).SetPrefab(prefab);
				return factory;
			});
		}
	}

	public class SingletonProviderCreator
	{
		readonly DiContainer container;
		readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

		internal SingletonProviderCreator(DiContainer container)
		{
			this.container = container;
		}

		internal object GetInstance(Type concreteType)
		{
			if (!instances.TryGetValue(concreteType, out object instance))
			{
				instance = container.Instantiate(concreteType);
				instances[concreteType] = instance;
			}
			return instance;
		}
	}

	// What Bind(type) returns.
	public class Binder
	{
		protected readonly DiContainer container;
		protected readonly Type contractType;
		protected readonly string identifier;

		internal Binder(DiContainer container, Type contractType, string identifier)
		{
			this.container = container;
			this.contractType = contractType;
			this.identifier = identifier;
		}

		public void ToInstance(object instance)
		{
			container.AddBinding(contractType, identifier, () => instance);
		}

		public void ToSingle()
		{
			ToSingle(contractType);
		}

		public void ToSingle(Type concreteType)
		{
			container.AddBinding(contractType, identifier, () => container.SingletonProviderCreator.GetInstance(concreteType));
		}

		public void ToTransient()
		{
			container.AddBinding(contractType, identifier, () => container.Instantiate(contractType));
		}

		// One instance made by the method on first resolve.
		internal void ToLazy(Func<object> create)
		{
			object instance = null;
			container.AddBinding(contractType, identifier, () => instance ?? (instance = create()));
		}
	}

	// What Bind<T>() returns.
	public class Binder<TContract> : Binder
	{
		internal Binder(DiContainer container, Type contractType, string identifier) : base(container, contractType, identifier) { }

		public void ToInstance(TContract instance)
		{
			base.ToInstance(instance);
		}

		public void ToSingle<TConcrete>() where TConcrete : TContract
		{
			ToSingle(typeof(TConcrete));
		}
	}
}
