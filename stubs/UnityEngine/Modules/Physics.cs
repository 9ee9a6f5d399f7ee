// Stand-in for UnityEngine's physics values (Ray, RaycastHit, Plane, LayerMask, Collider, Rigidbody; there is no geometry: a ray hits only the collider that a host's tap is on, this frame).
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	public partial struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
		public override string ToString() => $"Origin: {m_Origin}, Dir: {m_Direction}";
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform => collider != null ? collider.transform : null;
		public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
	}

	public partial struct Plane
	{
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Plane(Vector3 inNormal, Vector3 inPoint) { normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { normal = inNormal.normalized; distance = d; }
		public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(normal, p) + distance;
		public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0f;
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, normal), ndot = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public partial struct LayerMask
	{
		int m_Mask;
		public int value { get => m_Mask; set => m_Mask = value; }
		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
		/// <summary>
		/// Only Default and UI are known; other names, even Unity's built-in layers such as Water,
		/// give -1.
		/// </summary>
		public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : layerName == "UI" ? 5 : -1;
		public static string LayerToName(int layer) => layer == 0 ? "Default" : layer == 5 ? "UI" : "";
		public static int GetMask(params string[] layerNames)
		{
			int m = 0;
			foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
		internal static Collider tapped;
		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			// No geometry or maxDistance is used: the ray hits only when this collider is the
			// tapped one, at its transform position with a zero normal, where Unity tests the
			// collider's shape against the ray.
			hitInfo = tapped == this ? new RaycastHit { point = transform.position, collider = this, distance = Vector3.Distance(ray.origin, transform.position) } : default;
			return tapped == this;
		}
		public Vector3 ClosestPoint(Vector3 position) => transform.position;
	}

	public partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public Vector3 position { get => transform.position; set => transform.position = value; }
		public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
		public void AddForce(Vector3 force) { }
		public void AddForce(Vector3 force, ForceMode mode) { }
		public void MovePosition(Vector3 position) => transform.position = position;
		public void MoveRotation(Quaternion rot) => transform.rotation = rot;
		public void Sleep() { }
		public void WakeUp() { }
	}
}
