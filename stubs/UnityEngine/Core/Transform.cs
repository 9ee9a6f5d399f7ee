// Stand-in for UnityEngine's Transform (real hierarchy and local/world maths).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public bool hasChanged { get; set; }

		public Transform parent
		{
			get => m_Parent;
			set => SetParent(value, true);
		}

		public Transform root
		{
			get
			{
				var t = this;
				while (t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}

		public int childCount => m_Children.Count;
		public Transform GetChild(int index) => m_Children[index];
		public int GetSiblingIndex() => m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0;

		public void SetParent(Transform p) => SetParent(p, true);
		/// <summary>
		/// Nothing here stops a transform from being parented to itself or to its own descendant,
		/// which Unity refuses.
		/// </summary>
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			m_Parent?.m_Children.Remove(this);
			m_Parent = p;
			p?.m_Children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			if (gameObject != null && !gameObject.isAsset) Engine.Refresh(gameObject);
		}

		static float Div(float a, float b) => b == 0f ? a : a / b;

		public void SetSiblingIndex(int index)
		{
			// A root keeps its place here, and GetSiblingIndex gives it 0; Unity orders root
			// objects within their scene.
			if (m_Parent == null) return;
			var list = m_Parent.m_Children;
			list.Remove(this);
			list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
		}
		public void SetAsFirstSibling() => SetSiblingIndex(0);
		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

		public void DetachChildren()
		{
			foreach (var c in m_Children.ToArray()) c.SetParent(null, true);
		}

		public bool IsChildOf(Transform p)
		{
			for (var t = this; t != null; t = t.m_Parent)
				if (t == p) return true;
			return false;
		}

		public Transform Find(string n)
		{
			var t = this;
			foreach (var part in n.Split('/'))
			{
				Transform found = null;
				foreach (var c in t.m_Children)
					if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		[Obsolete] public Transform FindChild(string n) => Find(n);

		public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();

		public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get => m_LocalRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 position
		{
			get => m_Parent != null ? m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition) : m_LocalPosition;
			set => localPosition = m_Parent != null ? m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value) : value;
		}
		public Quaternion rotation
		{
			get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
			set => localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
		}
		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return m_Parent != null ? m_Parent.localToWorldMatrix * local : local;
			}
		}
		public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

		public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
		public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
		public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
		public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

		public void Translate(Vector3 t) => Translate(t, Space.Self);
		public void Translate(Vector3 t, Space relativeTo)
		{
			if (relativeTo == Space.World) position += t;
			else position += TransformDirection(t);
		}
		public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
		public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
		public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(t) : t;

		public void Rotate(Vector3 euler) => Rotate(euler, Space.Self);
		public void Rotate(Vector3 euler, Space relativeTo)
		{
			var q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
		public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
		public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}

		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
	}
}
