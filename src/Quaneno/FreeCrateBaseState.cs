/*
 * Base crate panel: Activate stores the first capsule data and shows the object, and Hide
 * deactivates it.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class FreeCrateBaseState : MonoBehaviour
	{
		protected CapsuleData crate0Data;
		public virtual void Activate(CapsuleData crate0Data, CapsuleData crate1Data)
		{
			this.crate0Data = crate0Data;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}

}
