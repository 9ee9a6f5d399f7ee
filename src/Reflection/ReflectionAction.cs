/*
 * Describes one reflective operation through serialized fields and runs it on demand. Do first
 * checks IsReady, then an optional comparison against a value already in PlayerPrefs. It then
 * switches on type and calls a Reflection helper that calls a static method, reads or writes a
 * static member, or does the same on a MonoBehaviour found by GameObject name or tag. The helper's
 * result can be written to PlayerPrefs under storeOnPlayerPrefKey, where another action's
 * condition can test it. The Require properties report which fields each type reads.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Pellabex.Reflection
{
	[System.Serializable]
	public class ReflectionAction
	{
		public const int MAX_ARGS = 5;
		/// <summary>
		/// Default handed to PlayerPrefs.GetString: getting this exact text back means no string
		/// was read for the key. The text itself carries no meaning.
		/// </summary>
		const string UNDEFINED_STRING = "zVHHqyQM5wTl5XGhKczmk3tr2x2GFc0h7DvUWLCpAfpbq4jDVWXuojxS4InjqUEADNmNxeKX0aiD03Z6jAOmrrFtw5MGnPqVR6cIFhoUf5wGaI6wvcEEiCLNVprvKoQU21Ylvlmp9UawY32amuZ9t72DTle5GRgLevS1Y3RFC396027jPftFq75zgRLVie3yILMLXxuthlINcu0SWmzHa970FenJA1HRDYqw6VRzXynJXzjaaTEMDLScVzeLDbbczTuW7eSJQL1YqxgCUTr3xoAocPRW2yvW3PkoZXVbGnRyRDc7MnlGcxnw6zg6zAhr1h67MzEGzCegS8ZeRyBQzl8c0UDwLMmXHW5kS9WrVyJ5nJZCToTr5tUXvqWDu5F67obaE0wAMmIRgMCPECGR9iqu50UseABSGyHl3nhTb2sj9aT5rMkvPwGA81oymEsUlbyavMJgzgZFZ7igRIKVIwnV8xyJpqTSfLY7UWBUkiP23nEHN2tJo458NhwNEOxF";

		[SerializeField]
		public ReflectionActionType type = ReflectionActionType.None;
		/// <summary>
		/// Do never reads this; ReflectionComponent waits this many seconds before calling Do when
		/// it is above zero.
		/// </summary>
		[SerializeField]
		public float delay = 0f;
		/// <summary>
		/// When true, a non-null result is saved under storeOnPlayerPrefKey.
		/// </summary>
		[SerializeField]
		public bool storeOnPlayerPrefs = false;
		[SerializeField]
		public string storeOnPlayerPrefKey;
		[SerializeField]
		public string libraryName;
		[SerializeField]
		public string className;
		[SerializeField]
		public string memberName;
		/// <summary>
		/// Only the Set types send this string; Get and Call types ignore it.
		/// </summary>
		[SerializeField]
		public string memberValue;
		/// <summary>
		/// Read as a name or as a tag depending on whether type ends in WithName or WithTag.
		/// </summary>
		[SerializeField]
		public string gameObjectNameOrTag;
		/// <summary>
		/// String arguments for the Call types; only the first five are passed.
		/// </summary>
		[SerializeField]
		public List<string> args = new List<string>();
		/// <summary>
		/// Anything but None makes Do run only if conditionPlayerPrefKey exists and its stored
		/// value compares to conditionPlayerPrefValue as required.
		/// </summary>
		[SerializeField]
		public ReflectionActionConditionType conditionType = ReflectionActionConditionType.None;
		[SerializeField]
		public string conditionPlayerPrefKey;
		/// <summary>
		/// Parsed to whatever type is found under the key: float, int, or kept as a string.
		/// </summary>
		[SerializeField]
		public string conditionPlayerPrefValue;

		/// <summary>
		/// True when every field the chosen type needs is non-empty; None is never ready. Example:
		/// CallUnityStaticClassMethod with className and memberName set but libraryName empty gives
		/// false.
		/// </summary>
		public bool IsReady
		{
			get
			{
				bool isReady = false;
				switch(type)
				{
					case ReflectionActionType.None:
						isReady = false;
					break;

					case ReflectionActionType.CallStaticClassMethod:
					case ReflectionActionType.SetStaticClassMember:
					case ReflectionActionType.GetStaticClassMember:
						isReady = !string.IsNullOrEmpty(className)
								  && !string.IsNullOrEmpty(memberName);
					break;

					case ReflectionActionType.CallUnityStaticClassMethod:
					case ReflectionActionType.SetUnityStaticClassMember:
					case ReflectionActionType.GetUnityStaticClassMember:
						isReady = !string.IsNullOrEmpty(libraryName)
								  && !string.IsNullOrEmpty(className) 
								  && !string.IsNullOrEmpty(memberName);
					break;

					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithTag:
					case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithTag:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithTag:
						isReady = !string.IsNullOrEmpty(gameObjectNameOrTag)
								  && !string.IsNullOrEmpty(className) 
								  && !string.IsNullOrEmpty(memberName);
					break;
				}

				// A store with no key has nowhere to write, so the action is not ready.
				if (isReady && storeOnPlayerPrefs && string.IsNullOrEmpty(storeOnPlayerPrefKey))
				{
					isReady = false;
				}

				// A condition with no key cannot be looked up, so the action is not ready.
				if (isReady && conditionType != ReflectionActionConditionType.None && 
					string.IsNullOrEmpty(conditionPlayerPrefKey))
				{
					isReady = false;
				}

				return isReady;
			}
		}

		/// <summary>
		/// True only for the three Unity static types, the only ones that pass libraryName in Do.
		/// </summary>
		public bool RequireLibraryName
		{
			get
			{
				switch(type)
				{
					case ReflectionActionType.CallUnityStaticClassMethod:
					case ReflectionActionType.SetUnityStaticClassMember:
					case ReflectionActionType.GetUnityStaticClassMember:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// True for the Set types, the only ones that read memberValue; IsReady never checks it, so
		/// an empty value still passes.
		/// </summary>
		public bool RequireMemberValue
		{
			get
			{
				switch(type)
				{
					case ReflectionActionType.SetStaticClassMember:
					case ReflectionActionType.SetUnityStaticClassMember:
					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithTag:
						return true;
				}

				return false;
			}
		}

		public bool RequireGameObjectName
		{
			get
			{
				switch(type)
				{
					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithName:
						return true;
				}

				return false;
			}
		}

		public bool RequireGameObjectTag
		{
			get
			{
				switch(type)
				{
					case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithTag:
					case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithTag:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithTag:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// True for the Call types; IsReady never checks args, so an empty list is allowed and the
		/// call gets five nulls.
		/// </summary>
		public bool RequireArgs
		{
			get
			{
				switch(type)
				{
					case ReflectionActionType.CallStaticClassMethod:
					case ReflectionActionType.CallUnityStaticClassMethod:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithName:
					case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithTag:
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Sets the same defaults as the field initializers, so a new action is not ready until
		/// type is set.
		/// </summary>
		public ReflectionAction ()
		{
			this.type = ReflectionActionType.None;
			this.conditionType = ReflectionActionConditionType.None;
		}

		/// <summary>
		/// Returns silently when the action is not ready or its condition fails. Exceptions from
		/// parsing or from the Reflection helpers are not caught here.
		/// </summary>
		public void Do()
		{
			if (!IsReady)
			{
				return;
			}

			if (conditionType != ReflectionActionConditionType.None)
			{
				// A missing key fails every conditionType, NotEqual included.
				if (!PlayerPrefs.HasKey(conditionPlayerPrefKey))
				{
					return;
				}

				object conditionPlayerPrefValueObject = null;
				object conditionPlayerPrefValueCast = null;

				// Probes float, then int, then string, each with its own sentinel default. Getting
				// the sentinel back means that type found nothing and the next type is tried.
				float floatConditionValue = PlayerPrefs.GetFloat(conditionPlayerPrefKey, float.NaN);
				if (!float.IsNaN(floatConditionValue))
				{
					conditionPlayerPrefValueObject = floatConditionValue;
					// The condition text is parsed to the same type as the stored value, so Equals
					// and CompareTo compare like with like. Parsing uses the current culture, and
					// text that does not parse makes Convert.ChangeType throw.
					conditionPlayerPrefValueCast = Convert.ChangeType(conditionPlayerPrefValue, System.TypeCode.Single);
				}
				else
				{
					int intConditionValue = PlayerPrefs.GetInt(conditionPlayerPrefKey, int.MinValue);
					if (intConditionValue != int.MinValue)
					{
						conditionPlayerPrefValueObject = intConditionValue;
						conditionPlayerPrefValueCast = Convert.ChangeType(conditionPlayerPrefValue, System.TypeCode.Int32);
					}
					else
					{
						string stringConditionValue = PlayerPrefs.GetString(conditionPlayerPrefKey, UNDEFINED_STRING);
						if (stringConditionValue != UNDEFINED_STRING)
						{
							conditionPlayerPrefValueObject = stringConditionValue;
							conditionPlayerPrefValueCast = conditionPlayerPrefValue;
						}
					}
				}

				// If no probe found a value, both stay null and the comparison is skipped, so the
				// action still runs.
				if (conditionPlayerPrefValueObject != null && conditionPlayerPrefValueCast != null)
				{
					// Each case returns when its test fails and falls through to the dispatch when
					// it holds. Example: stored int 3, condition text "5", GreaterThan:
					// 3.CompareTo(5) is -1, which is <= 0, so Do returns.
					switch(conditionType)
					{
						case ReflectionActionConditionType.Equal:
							if(!conditionPlayerPrefValueObject.Equals(conditionPlayerPrefValueCast))
							{
								return;
							}
						break;

						case ReflectionActionConditionType.NotEqual:
							if(conditionPlayerPrefValueObject.Equals(conditionPlayerPrefValueCast))
							{
								return;
							}
						break;
						
						case ReflectionActionConditionType.GreaterThanOrEqual:
							if((conditionPlayerPrefValueObject as IComparable).CompareTo(conditionPlayerPrefValueCast as IComparable) < 0)
							{
								return;
							}
						break;

						case ReflectionActionConditionType.GreaterThan:
							if((conditionPlayerPrefValueObject as IComparable).CompareTo(conditionPlayerPrefValueCast as IComparable) <= 0)
							{
								return;
							}
						break;

						case ReflectionActionConditionType.LowerThanOrEqual:
							if((conditionPlayerPrefValueObject as IComparable).CompareTo(conditionPlayerPrefValueCast as IComparable) > 0)
							{
								return;
							}
						break;

						case ReflectionActionConditionType.LowerThan:
							if((conditionPlayerPrefValueObject as IComparable).CompareTo(conditionPlayerPrefValueCast as IComparable) >= 0)
							{
								return;
							}
						break;
					}
				}
			}

			// Stays null for None or any type without a case below; StoreOnPlayerPrefs then writes
			// nothing.
			object returnObject = null;

			switch(type)
			{
				case ReflectionActionType.CallStaticClassMethod:
					// Missing arguments become null and entries past the fifth are ignored: args
					// [a, b] gives (a, b, null, null, null).
					returnObject = Reflection.CallStaticClassMethod(className, memberName, 
						(args.Count > 0 ? (object)args[0] : null), 
						(args.Count > 1 ? (object)args[1] : null), 
						(args.Count > 2 ? (object)args[2] : null), 
						(args.Count > 3 ? (object)args[3] : null), 
						(args.Count > 4 ? (object)args[4] : null));
				break;

				case ReflectionActionType.CallUnityStaticClassMethod:
					returnObject = Reflection.CallUnityStaticClassMethod(libraryName, className, memberName,
						(args.Count > 0 ? args[0] : null), 
						(args.Count > 1 ? args[1] : null), 
						(args.Count > 2 ? args[2] : null), 
						(args.Count > 3 ? args[3] : null), 
						(args.Count > 4 ? args[4] : null));
				break;

				case ReflectionActionType.SetStaticClassMember:
					returnObject = Reflection.SetStaticClassMember(className, memberName, 
						memberValue);
				break;

				case ReflectionActionType.SetUnityStaticClassMember:
					returnObject = Reflection.SetUnityStaticClassMember(libraryName, className, 
						memberName, memberValue);
				break;

				case ReflectionActionType.GetStaticClassMember:
					returnObject = Reflection.GetStaticClassMember(className, 
						memberName);
				break;

				case ReflectionActionType.GetUnityStaticClassMember:
					returnObject = Reflection.GetUnityStaticClassMember(
						libraryName, className, memberName);
				break;

				case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithName:
					returnObject = Reflection.SetGameObjectMonoBehaviorMemberWithName(
						gameObjectNameOrTag, className, 
						memberName, memberValue);
				break;

				case ReflectionActionType.SetGameObjectMonoBehaviourMemberWithTag:
					returnObject = Reflection.SetGameObjectMonoBehaviorMemberWithTag(
						gameObjectNameOrTag, className, 
						memberName, memberValue);
				break;

				case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithName:
					returnObject = Reflection.GetGameObjectMonoBehaviorMemberWithName(
						gameObjectNameOrTag, className, 
						memberName);
				break;

				case ReflectionActionType.GetGameObjectMonoBehaviourMemberWithTag:
					returnObject = Reflection.GetGameObjectMonoBehaviorMemberWithTag(
						gameObjectNameOrTag, className, 
						memberName);
				break;

				case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithName:
					returnObject = Reflection.CallGameObjectMonoBehaviourMethodWithName(
						gameObjectNameOrTag, className, 
						memberName, 
						(args.Count > 0 ? args[0] : null), 
						(args.Count > 1 ? args[1] : null), 
						(args.Count > 2 ? args[2] : null), 
						(args.Count > 3 ? args[3] : null), 
						(args.Count > 4 ? args[4] : null));
				break;

				case ReflectionActionType.CallGameObjectMonoBehaviourMemberWithTag:
					returnObject = Reflection.CallGameObjectMonoBehaviourMethodWithTag(
						gameObjectNameOrTag, className, 
						memberName, 
						(args.Count > 0 ? args[0] : null), 
						(args.Count > 1 ? args[1] : null), 
						(args.Count > 2 ? args[2] : null), 
						(args.Count > 3 ? args[3] : null), 
						(args.Count > 4 ? args[4] : null));
				break;

				default:
				break;
			}

			// A null result still reaches StoreOnPlayerPrefs, which then returns without writing,
			// so any earlier value under the key stays.
			if (storeOnPlayerPrefs && (!string.IsNullOrEmpty(storeOnPlayerPrefKey)))
			{
				StoreOnPlayerPrefs(storeOnPlayerPrefKey, returnObject);
			}
		}

		/// <summary>
		/// Chooses the PlayerPrefs setter from the runtime type code, so the float/int/string probe
		/// in Do reads the value back as the same kind.
		/// </summary>
		void StoreOnPlayerPrefs(string storeOnPlayerPrefKey, object value)
		{
			if (value == null)
			{
				return;
			}

			switch(Type.GetTypeCode(value.GetType()))
			{
				// Double is narrowed to float and keeps only about seven significant digits.
				case System.TypeCode.Single:
				case System.TypeCode.Double:
					PlayerPrefs.SetFloat(storeOnPlayerPrefKey, Convert.ToSingle(value));
				break;

				case System.TypeCode.Int16:
				case System.TypeCode.UInt16:
				case System.TypeCode.Int32:
				case System.TypeCode.UInt32:
				case System.TypeCode.Int64:
				case System.TypeCode.UInt64:
					// Every listed integer width goes through Convert.ToInt32, which throws
					// OverflowException outside the Int32 range, e.g. a long of 3000000000. Byte,
					// sbyte and decimal are not listed, so they fall to the string case.
					PlayerPrefs.SetInt(storeOnPlayerPrefKey, Convert.ToInt32(value));
				break;

				// Everything else, bool included, is saved as its ToString text; true is stored as
				// "True".
				default:
					PlayerPrefs.SetString(storeOnPlayerPrefKey, value.ToString());
				break;
			}

			// Writes the preferences to disk now instead of waiting for the application to quit.
			PlayerPrefs.Save();
		}
	}
}
