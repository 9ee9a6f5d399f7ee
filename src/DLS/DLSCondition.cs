/*
 * Evaluates one condition against a variable from one of three sources: a flag held by DLSManager,
 * a value reached by path inside DLSManager.Model, or an entry in the event data passed to Check.
 * Check picks the lookup by variable kind, then hands the fetched variable to CheckOperation.
 * CheckOperation compares it with the stored value using the stored operator. Each result is
 * logged when DLSManager.LogEnabled is set.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Pellabex.Reflection;

namespace Pellabex.DLS
{
	public class DLSCondition : IDLSCondition
	{
		public enum VarType
		{
			Undefined,
			Flag, 
			Model,
			Event
		}

		public enum Operator
		{
			Undefined,
			Eq, 
			Ne, 
			Lt, 
			Gt, 
			Lte, 
			Gte, 
			Null,
			Nnull
		}

		string varName;
		VarType varType;
		Operator op;
		object value;

		public DLSCondition(string varName, VarType varType, Operator op, object value = null)
		{
			this.varName = varName;
			this.varType = varType;
			this.op = op;
			this.value = value;
		}

		/// <summary>
		/// An Undefined variable kind matches no case, so the condition is false.
		/// </summary>
		public bool Check(Dictionary<string, object> eventData)
		{
			bool ret = false;

			switch(varType)
			{
				case VarType.Flag:
					ret = CheckAsFlag();
					break;
				
				case VarType.Model:
					ret = CheckAsModel();
					break;
				
				case VarType.Event:
					ret = CheckAsEvent(eventData);
					break;
				default:
					break;
			}

			if (DLSManager.LogEnabled)
			{
				Debug.Log(string.Format("DLSCondition.Check checking condition with var name: {0}, var type: {1}, op: {2}, value: {3}, result: {4}", varName, varType, op, value, ret));
			}

			return ret;
		}

		bool CheckAsFlag()
		{
			object var = DLSManager.GetFlag(varName);
			return CheckOperation(var);
		}

		bool CheckAsModel()
		{
			object var = Reflection.Reflection.GetValueFromPath(DLSManager.Model, varName);
			return CheckOperation(var);
		}

		bool CheckAsEvent(Dictionary<string, object> eventData)
		{
			// A null dictionary or a missing key returns false before any operator is applied, so
			// even a Null condition fails here.
			if (eventData == null || !eventData.ContainsKey(varName))
			{
				if (DLSManager.LogEnabled)
				{
					Debug.LogWarning(string.Format("DLSCondition.CheckAsEvent event data does not contain parameter with name: {0}", varName));
				}

				return false;
			}

			object var = eventData[varName];
			return CheckOperation(var);
		}

		bool CheckOperation(object var)
		{
			// Null and Nnull only test presence and never read the stored value.
			if (op == Operator.Null)
				return (var == null);
			if (op == Operator.Nnull)
				return (var != null);
			
			// Every other operator fails on a missing variable.
			if (var == null)
				return false;

			// Parse variable as right type
			if (!(var is string || var is int || var is long || var is double || var is float || var is bool))
			{
				// A variable of any other type is converted to the type of the stored value. For
				// example, a short 5 compared with an int value becomes int 5 and then takes the
				// int branch.
				var = Convert.ChangeType(var, Type.GetTypeCode(value.GetType()));
			}

			// type unified now compare the values
			if (var is string)
			{
				string op1 = var as string;
				string op2 = value as string;

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
						
					case Operator.Ne:
						return (op1 != op2);
				}
			}
			else
			if (var is int)
			{
				// For example, a variable of 5 with a stored value of "3" and Gt gives 5 > 3,
				// which is true.
				int op1 = Convert.ToInt32(var);
				int op2 = Convert.ToInt32(value);

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
					
					case Operator.Ne:
						return (op1 != op2);
					
					case Operator.Lt:
						return (op1 < op2);
					
					case Operator.Gt:
						return (op1 > op2);
					
					case Operator.Lte:
						return (op1 <= op2);
					
					case Operator.Gte:
						return (op1 >= op2);
				}
			}
			else
			if (var is long)
			{
				long op1 = Convert.ToInt64(var);
				long op2 = Convert.ToInt64(value);

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
						
					case Operator.Ne:
						return (op1 != op2);
					
					case Operator.Lt:
						return (op1 < op2);
					
					case Operator.Gt:
						return (op1 > op2);
					
					case Operator.Lte:
						return (op1 <= op2);
					
					case Operator.Gte:
						return (op1 >= op2);
				}
			}
			else
			if (var is double)
			{
				double op1 = Convert.ToDouble(var);
				double op2 = Convert.ToDouble(value);

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
						
					case Operator.Ne:
						return (op1 != op2);
					
					case Operator.Lt:
						return (op1 < op2);
					
					case Operator.Gt:
						return (op1 > op2);
					
					case Operator.Lte:
						return (op1 <= op2);
					
					case Operator.Gte:
						return (op1 >= op2);
				}
			}
			else
			if (var is float)
			{
				float op1 = Convert.ToSingle(var);
				float op2 = Convert.ToSingle(value);

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
						
					case Operator.Ne:
						return (op1 != op2);
					
					case Operator.Lt:
						return (op1 < op2);
					
					case Operator.Gt:
						return (op1 > op2);
					
					case Operator.Lte:
						return (op1 <= op2);
					
					case Operator.Gte:
						return (op1 >= op2);
				}
			}
			else
			if (var is bool)
			{
				bool op1 = (bool)var;
				bool op2 = (bool)value;

				switch(op)
				{
					case Operator.Eq:
						return (op1 == op2);
						
					case Operator.Ne:
						return (op1 != op2);
				}
			}

			// Reached by operator and type pairs that no branch handles, such as Lt on a string or
			// Undefined on any type.
			return false;
		}
	}
}
