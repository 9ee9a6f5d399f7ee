// Stand-in for UnityEngine's Component (a part of a GameObject).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;

		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject?.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }

		internal override string GetName() => m_GameObject != null ? m_GameObject.name : base.GetName();
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public bool CompareTag(string t) => gameObject.CompareTag(t);

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
		public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
		public Component GetComponentInChildren(Type type, bool includeInactive) => gameObject.GetComponentInChildren(type, includeInactive);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(results);
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
		public Component[] GetComponentsInChildren(Type type) => gameObject.GetComponentsInChildren(type);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => gameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => gameObject.GetComponentsInParent<T>(includeInactive);

		public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
		public void SendMessageUpwards(string methodName) => gameObject.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, object value) => gameObject.SendMessageUpwards(methodName, value);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, value, options);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, options);
		public void BroadcastMessage(string methodName) => gameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object value) => gameObject.BroadcastMessage(methodName, value);
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, value, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, options);
	}
}
