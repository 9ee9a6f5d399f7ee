/*
 * Spawns a damage text from a prefab under this object at unit scale, then initialises its
 * vanishing behaviour.
 */
using UnityEngine;

public class CreateDamage : MonoBehaviour {
	[SerializeField] private GameObject damagePrefab;

	public void CreateDamageText() {
		GameObject text = Instantiate (damagePrefab);
		text.transform.SetParent (transform);
		text.transform.localScale = Vector3.one;

		text.GetComponent<VanishingDamageText> ().Initialise ();
	}
}
