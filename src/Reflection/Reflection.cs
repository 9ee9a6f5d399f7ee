/*
 * Each public entry point first finds a type by name (FindType) or a component on a GameObject
 * found by name or tag (FindComponent), then hands off to one of three workers: GetMemberValue,
 * SetMemberValue or Invoke. Every worker returns null when given a null type, so a failed lookup
 * ends as a null result rather than an exception. Setters and calls pass their values through
 * ConvertValue first, and fields are looked up before properties. The class keeps no state beyond
 * its two binding-flag constants.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Pellabex.Reflection
{
	/// <summary>
	/// Reads, writes and calls members named by strings: static members of a class found by name
	/// (in any loaded assembly, or in a named library), members of a component found by class
	/// name on a GameObject found by name or tag, and dotted paths into an object. Text values
	/// are converted to the member's or parameter's type. A name that is not found gives null.
	/// </summary>
	public static class Reflection
	{
		/// <summary>
		/// Both flag sets include non-public members, so private fields, properties and methods are
		/// reachable; static entry points search only STATIC and component or path lookups only
		/// INSTANCE.
		/// </summary>
		private const BindingFlags STATIC = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static;
		private const BindingFlags INSTANCE = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>
		/// The member of that name; of overloaded methods the generic definition is preferred
		/// (callers build the generic method from it).
		/// </summary>
		public static MemberInfo GetMemberInfo(Type type, string name)
		{
			// The combined flags return static and instance members alike; with no match the array
			// is empty and the result is null.
			MemberInfo[] members = type.GetMember(name, STATIC | INSTANCE);
			// With a generic and a plain overload of the same name, the generic definition wins
			// whatever its position in the array.
			return members.FirstOrDefault(m => m is MethodInfo && ((MethodInfo)m).IsGenericMethodDefinition) ?? members.FirstOrDefault();
		}

		public static object GetValueFromPath(object root, string path)
		{
			object current = root;
			// For the path "a.b" the walk reads member a of root, then member b of that value;
			// each step uses the runtime type, so members declared on a subclass are found.
			foreach (string part in path.Split('.'))
			{
				// A missing member or a null value midway ends the walk with null instead of
				// throwing.
				if (current == null)
				{
					return null;
				}
				current = GetMemberValue(current.GetType(), current, part, INSTANCE);
			}
			return current;
		}

		public static object CallStaticClassMethod(string className, string memberName, object arg0 = null, object arg1 = null, object arg2 = null, object arg3 = null, object arg4 = null)
		{
			// Invoke uses only the arguments before the first null one, so arg2 is ignored when
			// arg1 is null.
			return Invoke(FindType(className), null, memberName, STATIC, arg0, arg1, arg2, arg3, arg4);
		}

		public static object CallUnityStaticClassMethod(string libraryName, string className, string memberName, string arg0 = null, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null)
		{
			return Invoke(FindType(className, libraryName), null, memberName, STATIC, arg0, arg1, arg2, arg3, arg4);
		}

		public static object SetStaticClassMember(string className, string memberName, object value)
		{
			return SetMemberValue(FindType(className), null, memberName, STATIC, value);
		}

		public static object SetUnityStaticClassMember(string libraryName, string className, string memberName, string value)
		{
			return SetMemberValue(FindType(className, libraryName), null, memberName, STATIC, value);
		}

		public static object GetStaticClassMember(string className, string memberName)
		{
			return GetMemberValue(FindType(className), null, memberName, STATIC);
		}

		public static object GetUnityStaticClassMember(string libraryName, string className, string memberName)
		{
			return GetMemberValue(FindType(className, libraryName), null, memberName, STATIC);
		}

		public static object SetGameObjectMonoBehaviorMemberWithName(string gameObjectName, string className, string memberName, string value)
		{
			// GameObject.Find gives null for an unknown or inactive object; FindComponent then
			// gives null, and so does this call.
			Component component = FindComponent(GameObject.Find(gameObjectName), className);
			return component == null ? null : SetMemberValue(component.GetType(), component, memberName, INSTANCE, value);
		}

		public static object SetGameObjectMonoBehaviorMemberWithTag(string tag, string className, string memberName, string value)
		{
			Component component = FindComponent(GameObject.FindGameObjectWithTag(tag), className);
			return component == null ? null : SetMemberValue(component.GetType(), component, memberName, INSTANCE, value);
		}

		public static object GetGameObjectMonoBehaviorMemberWithName(string gameObjectName, string className, string memberName)
		{
			Component component = FindComponent(GameObject.Find(gameObjectName), className);
			return component == null ? null : GetMemberValue(component.GetType(), component, memberName, INSTANCE);
		}

		public static object GetGameObjectMonoBehaviorMemberWithTag(string tag, string className, string memberName)
		{
			Component component = FindComponent(GameObject.FindGameObjectWithTag(tag), className);
			return component == null ? null : GetMemberValue(component.GetType(), component, memberName, INSTANCE);
		}

		public static object CallGameObjectMonoBehaviourMethodWithName(string gameObjectName, string className, string memberName, string arg0 = null, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null)
		{
			Component component = FindComponent(GameObject.Find(gameObjectName), className);
			return component == null ? null : Invoke(component.GetType(), component, memberName, INSTANCE, arg0, arg1, arg2, arg3, arg4);
		}

		public static object CallGameObjectMonoBehaviourMethodWithTag(string tag, string className, string memberName, string arg0 = null, string arg1 = null, string arg2 = null, string arg3 = null, string arg4 = null)
		{
			Component component = FindComponent(GameObject.FindGameObjectWithTag(tag), className);
			return component == null ? null : Invoke(component.GetType(), component, memberName, INSTANCE, arg0, arg1, arg2, arg3, arg4);
		}

		/// <summary>
		/// A class by full name or short name; with a library name, in that assembly first.
		/// </summary>
		public static Type FindType(string className, string libraryName = null)
		{
			if (!string.IsNullOrEmpty(libraryName))
			{
				// Builds an assembly-qualified name such as "Class, Library"; when that fails the
				// search falls through to every loaded assembly.
				Type type = Type.GetType(className + ", " + libraryName);
				if (type != null)
				{
					return type;
				}
			}
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				// Assembly.GetType needs the namespace-qualified name, so this pass finds
				// "Pellabex.UI.ViewBase" but not "ViewBase".
				Type type = assembly.GetType(className);
				if (type != null)
				{
					return type;
				}
			}
			// The last pass matches the short name only; when several assemblies define the same
			// short name, the first in enumeration order wins.
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => SafeTypes(a)).FirstOrDefault(t => t.Name == className);
		}

		/// <summary>
		/// Converts a value (usually text) to the given type; null stays null.
		/// </summary>
		public static object ConvertValue(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value))
			{
				return value;
			}
			if (type.IsEnum)
			{
				// Strings parse by member name, e.g. "Equal" to
				// ReflectionActionConditionType.Equal; numbers map by value, so 3 gives
				// GreaterThan.
				return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, value);
			}
			// The invariant culture makes "1.5" read as 1.5 whatever the device language; text
			// that cannot convert, such as "abc" to int, makes ChangeType throw to the caller.
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}

		private static Type[] SafeTypes(Assembly assembly)
		{
			try
			{
				// GetTypes throws ReflectionTypeLoadException when some types fail to load; the
				// catch keeps the ones that loaded, whose slots are non-null.
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null).ToArray();
			}
		}

		private static Component FindComponent(GameObject go, string className)
		{
			if (go == null)
			{
				return null;
			}
			// Null entries in the component list are skipped; the first component whose short or
			// full class name matches is used.
			return go.GetComponents<Component>().FirstOrDefault(c => c != null && (c.GetType().Name == className || c.GetType().FullName == className));
		}

		private static object GetMemberValue(Type type, object target, string memberName, BindingFlags flags)
		{
			if (type == null)
			{
				return null;
			}
			FieldInfo field = type.GetField(memberName, flags);
			if (field != null)
			{
				return field.GetValue(target);
			}
			PropertyInfo property = type.GetProperty(memberName, flags);
			// Null is returned both for a missing member and for a member whose value is null, so
			// callers cannot tell the two apart.
			return property != null ? property.GetValue(target, null) : null;
		}

		/// <summary>
		/// Returns the value set (converted), or null when the member is not found.
		/// </summary>
		private static object SetMemberValue(Type type, object target, string memberName, BindingFlags flags, object value)
		{
			if (type == null)
			{
				return null;
			}
			FieldInfo field = type.GetField(memberName, flags);
			if (field != null)
			{
				// The converted value is returned so the caller sees what was stored: "5" set on
				// an int field returns a boxed 5.
				object converted = ConvertValue(value, field.FieldType);
				field.SetValue(target, converted);
				return converted;
			}
			PropertyInfo property = type.GetProperty(memberName, flags);
			if (property != null)
			{
				object converted = ConvertValue(value, property.PropertyType);
				property.SetValue(target, converted, null);
				return converted;
			}
			return null;
		}

		/// <summary>
		/// Arguments end at the first null; the method taken is the one of that name that can
		/// take that many (missing parameters take their defaults).
		/// </summary>
		private static object Invoke(Type type, object target, string memberName, BindingFlags flags, params object[] args)
		{
			if (type == null)
			{
				return null;
			}
			// Given ("3", null, "x"), only "3" is kept and "x" is dropped.
			object[] given = args.TakeWhile(a => a != null).ToArray();
			// With one argument, Foo(int a, int b = 2) qualifies but Foo(int a, int b) does not;
			// generic definitions are skipped because they cannot be invoked without type
			// arguments.
			MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == memberName && !m.IsGenericMethodDefinition
				&& m.GetParameters().Length >= given.Length
				&& m.GetParameters().Skip(given.Length).All(p => p.HasDefaultValue));
			if (method == null)
			{
				Debug.LogWarning(string.Format("Reflection.Invoke method {0}.{1} with {2} arguments not found", type.Name, memberName, given.Length));
				return null;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] values = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++)
			{
				// For Foo(int a, int b = 2) called with "3", values becomes [3, 2].
				values[i] = i < given.Length ? ConvertValue(given[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
			}
			// Target is null for static methods; an exception thrown inside the method reaches the
			// caller wrapped in TargetInvocationException.
			return method.Invoke(target, values);
		}
	}
}
