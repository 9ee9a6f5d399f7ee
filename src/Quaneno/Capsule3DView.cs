using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// The 3D crate of the opening popup. Unlike FightResultCapsuleView it keeps the model's
	/// animator: the open animation's event (CrateModelAnimationEventReceiver) reaches it as
	/// Message_OnCrateOpened and is passed on as CrateOpened.
	/// </summary>
	public class Capsule3DView : MonoBehaviour
	{
		public delegate void CrateOpenedEventHandler(Capsule3DView source);
		public event CrateOpenedEventHandler CrateOpened;

		[SerializeField]
		private Transform crateContainer;

		public void SetColors(Color colorA, Color colorB)
		{
			CrateAssetBuilder.SetColors(crateContainer.gameObject, colorA, colorB);
		}

		public void SetCrateModel(string crateModel, Texture crateTexture)
		{
			CrateAssetBuilder.SetCrateModel(crateContainer.gameObject, crateModel, crateTexture);
		}

		private void Message_OnCrateOpened()
		{
			if (CrateOpened != null)
				CrateOpened(this);
		}
	}
}
