// Stand-in for UnityEngine's Behaviour (a component that can be enabled).
using System;

namespace UnityEngine
{
	public partial class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get => m_Enabled;
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;
	}
}
