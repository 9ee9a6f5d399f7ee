using Pellabex.Quaneno.Net;
using UnityEngine;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// One stage face of the main menu's tournament button. Activate shows it for the given
	/// tournament; the button view hides every face before showing one.
	/// </summary>
	public class TournamentButtonBaseState : MonoBehaviour
	{
		protected TournamentData data;

		public virtual void Activate(TournamentData data)
		{
			this.data = data;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}
	}
}
