// Stand-in for UnityEngine's AndroidJavaObject and AndroidJavaClass (plain: no Java here; calls give blank objects or default values).
using System;

namespace UnityEngine
{
	public partial class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }

		static T Blank<T>() => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default;

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) => Blank<T>();
		public T Get<T>(string fieldName) => Blank<T>();
		public T GetStatic<T>(string fieldName) => Blank<T>();
		public void Dispose() { }
	}

	public partial class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
