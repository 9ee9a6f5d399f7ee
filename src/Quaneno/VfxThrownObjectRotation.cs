/*
 * Spins the object about a random axis by an amount proportional to how far it moved since the
 * last frame, so a stationary object doesn't turn.
 */
using UnityEngine;
namespace Pellabex.Quaneno
{
	public class VfxThrownObjectRotation : MonoBehaviour {
		private Vector3 lastPosition;
		private Vector3 rotationAxis;
		
		[SerializeField]
		private float rotationSpeed;
		
		void Start()
		{
			lastPosition = transform.position;
			rotationAxis = new Vector3(Random.value, Random.value, Random.value);
		}
		void OnEnable()
		{
			lastPosition = transform.position;
			// Resetting on enable stops movement made while disabled from causing one large spin.
			rotationAxis = new Vector3(Random.value, Random.value, Random.value);
		}
		
		void Update()
		{
			Vector3 movementVelocity = transform.position - lastPosition;
			// Distance times speed in degrees: moving 0.2 units at speed 90 rotates 18 degrees.
			float rotationAmount = movementVelocity.magnitude * rotationSpeed;
			transform.Rotate(rotationAxis, rotationAmount);
			lastPosition = transform.position;
		}
		
	}
}
