/*
 * Turns a left-click or touch press into either a fighter tap or a ground tap. Initialize must run
 * first; fighter colliders are raycast before the ground collider, so a fighter hit never also
 * reports a ground tap.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Quaneno
{
	public class GroundInteractable : MonoBehaviour {

		public delegate void TapOnFighterEventHandler (Pellabex.Quaneno.Enjin.Fighter fighter);

		public event GroundInteractable.TapOnFighterEventHandler OnTapOnFighter;

		public delegate void TapOnGroundEventHandler (Vector3 position);

		public event TapOnGroundEventHandler OnTapOnGround;

		Collider thisCollider;
		Camera thisCamera;
		bool initialized;

		/// <summary>
		/// Maps each registered fighter's collider to its view so a raycast hit can be turned into
		/// the fighter.
		/// </summary>
		Dictionary<Collider, FighterView> colliders;

		public void Initialize (Camera camera) {
			thisCamera = camera;
			thisCollider = GetComponent<Collider> ();
			colliders = new Dictionary<Collider, FighterView>();
			initialized = true;
		}
		
		/// <summary>
		/// Dictionary.Add throws if the same collider is added twice.
		/// </summary>
		public void AddFighter(FighterView fighterView)
		{
			colliders.Add(fighterView.GetComponent<Collider>(), fighterView);
		}

		/// <summary>
		/// Only removes when the view is registered; removal is keyed by the view's current
		/// collider.
		/// </summary>
		public void RemoveFighter(FighterView fighterView)
		{
			if (colliders.ContainsValue(fighterView))
			{
				colliders.Remove(fighterView.GetComponent<Collider>());
			}
		}

		void Update () {
			if (initialized && Input.GetMouseButtonDown (0)) {
				Ray ray = thisCamera.ScreenPointToRay (Input.mousePosition);
				RaycastHit hit = new RaycastHit ();

				// The first collider in dictionary order that the ray hits within 10000 units
				// wins, not the nearest, and the method returns even with no subscriber.
				foreach (Collider collider in colliders.Keys)
				{
					if (collider != null && collider.Raycast(ray, out hit, 10000))
					{
						if (OnTapOnFighter != null)
						{
							OnTapOnFighter(colliders[collider].fighter);
						}
						return;
					}
				}

				if (thisCollider.Raycast (ray, out hit, 10000)) {
					// The ground hit is given in this object's local space, not world space.
					Vector3 localHit = transform.InverseTransformPoint (hit.point);
					if (OnTapOnGround != null)
						OnTapOnGround (localHit);
				}
			}
		}

		/// <summary>
		/// Resets to the state before Initialize, so Update ignores clicks until Initialize runs
		/// again.
		/// </summary>
		public void FinalizeAll(){
			thisCamera = null;
			thisCollider = null;
			colliders = null;
			initialized = false;
		}
	}
}
