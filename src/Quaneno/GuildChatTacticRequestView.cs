/*
 * Shows one guild member's request for tactic XP as a chat row and lets the local user donate
 * their own XP of that tactic to it. Init fills the row from the request figures and the user's
 * stock, and later server figures arrive through UpdateRequestedTacticXp and
 * UpdateTacticRemainingCount. A donate click only moves one point into willDonateXp locally.
 * Update then raises OnDonate once for the whole batch, 0.25 seconds after the last click. The
 * active flag blocks clicks after a batch is sent, until an update or a reconnect sets it again.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class GuildChatTacticRequestView : MonoBehaviour
	{
		[SerializeField]
		private Image rankIcon;
		[SerializeField]
		private TextMeshProUGUI textName;
		[SerializeField]
		private TextMeshProUGUI textRequestingLabel;
		[SerializeField]
		private TextMeshProUGUI textAmountLabel;
		[SerializeField]
		private TextMeshProUGUI textAmountNumber;
		[SerializeField]
		private TextMeshProUGUI textTacticXp;
		[SerializeField]
		private Image tacticXpFill;
		[SerializeField]
		private Image tacticIcon;
		[SerializeField]
		private Button donateButton;
		[SerializeField]
		private TextMeshProUGUI textDonateButtonLabel;

		private int userId;
		private string tacticId;
		/// <summary>
		/// XP still missing from the request, counted down locally by each accepted click.
		/// </summary>
		private int requestedTacticXp;
		private int requestedTacticTotalXp;
		/// <summary>
		/// Points clicked but not yet sent; Update sends them and resets this to zero.
		/// </summary>
		private int willDonateXp;
		private float lastDonateButtonClickTime;
		/// <summary>
		/// False between sending a batch and the next server update or reconnect, so clicks in that
		/// window are ignored.
		/// </summary>
		private bool active = true;

		public string TacticId
		{
			get
			{
				return tacticId;
			}
		}

		public delegate void OnDonateEventHandler(int userId, string tacticId, int tacticXp, Transform sourceTransform);

		public event OnDonateEventHandler OnDonate;

		public void Init(int userId, string userName, int rank, string userRole, string requestedTacticId, int requestedTacticTotalXp, int requestedTacticXp)
		{
			this.userId = userId;
			tacticId = requestedTacticId;

			this.requestedTacticXp = requestedTacticXp;
			this.requestedTacticTotalXp = requestedTacticTotalXp;

			textName.text = userName;

			textRequestingLabel.SetLocale("donate_name_label");
			textAmountLabel.SetLocale("donate_your_total_label");

			GuildPanelView.SetRankIcon(rank, rankIcon);

			// Shows the XP given so far over the total: a total of 50 with 20 still requested
			// gives "30/50".
			textTacticXp.text = requestedTacticTotalXp - requestedTacticXp + "/" + requestedTacticTotalXp;
			// Same ratio as the text, 30/50 = 0.6 in that example.
			tacticXpFill.GetComponent<Slider>().value = (float)(requestedTacticTotalXp - requestedTacticXp) / (float)requestedTacticTotalXp;

			var tacticSM = StaticModelManager.GetStaticModelObject<SMTactic>(tacticId);
			tacticIcon.sprite = AssetManager.GetUnityAsset<Sprite>(tacticSM.Icon.Id);

			// Disabled for the user's own request or when they hold no XP of this tactic;
			// otherwise the button keeps the state the prefab gave it.
			if (userId == Global.User.Id || !CanDonate())
			{
				donateButton.interactable = false;
			}

			UpdateTacticRemainingCount();
		}

		private bool CanDonate()
		{
			// HasTactic comes first so GetTactic is only reached for a tactic the fighter owns.
			return Global.User.Fighter.HasTactic(tacticId) && Global.User.Fighter.GetTactic(tacticId).XpRelativeToLevel > 0;
		}

		public void UpdateRequestedTacticXp(int requestedTacticXp)
		{
			active = true;

			this.requestedTacticXp = requestedTacticXp;
			textTacticXp.text = (requestedTacticTotalXp - requestedTacticXp) + "/" + requestedTacticTotalXp;
			tacticXpFill.GetComponent<Slider>().value = (float)(requestedTacticTotalXp - requestedTacticXp) / (float)requestedTacticTotalXp;

			UpdateTacticRemainingCount();

			// Zero means the request is filled, so the button is turned off.
			if (requestedTacticXp == 0)
			{
				Disable();
			}
			else
			{
				Enable();
			}

			// Pending clicks are dropped because the server figure just replaced the local count.
			willDonateXp = 0;
		}

		public void UpdateTacticRemainingCount()
		{
			active = true;

			if (Global.User.Fighter.HasTactic(tacticId))
			{
				textAmountNumber.text = Global.User.Fighter.GetTactic(tacticId).XpRelativeToLevel.ToString();
			}
			else
			{
				textAmountNumber.text = "0";
			}
		}

		public void Disable()
		{
			donateButton.interactable = false;
		}

		public void Enable()
		{
			donateButton.interactable = requestedTacticXp > 0 && userId != Global.User.Id && CanDonate();
		}

		public void OnDonateButtonClick()
		{
			if (active)
			{
				var userTacticXp = Global.User.Fighter.GetTactic(tacticId).XpRelativeToLevel;

				// Caps pending points at the user's stock: holding 3 XP with 3 already pending, 3
				// >= 4 fails and a fourth click does nothing.
				if (requestedTacticXp > 0 && userTacticXp >= willDonateXp + 1)
				{
					lastDonateButtonClickTime = Time.time;

					willDonateXp++;
					requestedTacticXp--;

					textTacticXp.text = (requestedTacticTotalXp - requestedTacticXp) + "/" + requestedTacticTotalXp;
					// Shows the user's stock minus the points still waiting to be sent.
					textAmountNumber.text = (userTacticXp - willDonateXp).ToString();
				}
			}
		}

		private void Update()
		{
			// Sends only once 0.25 seconds pass without a click, so rapid clicks go out as one
			// donation.
			if (willDonateXp > 0 && Time.time - lastDonateButtonClickTime > 0.25f)
			{
				if (OnDonate != null)
				{
					// If nothing is subscribed, this block is skipped and the points stay pending.
					active = false;
					OnDonate(this.userId, tacticId, willDonateXp, transform);

					willDonateXp = 0;
				}
			}
		}

		private void Start()
		{
			Quaneno.Net.NetworkManager.OnGameClientConnect += NetworkManagerOnGameClientConnect;
		}

		/// <summary>
		/// After a connect or reconnect, unsent points are dropped and clicks are allowed again.
		/// </summary>
		private void NetworkManagerOnGameClientConnect(bool isReconnection)
		{
			active = true;
			willDonateXp = 0;
		}

		private void OnDestroy()
		{
			// The connect event is static, so leaving it subscribed would keep calling into this
			// destroyed view.
			Quaneno.Net.NetworkManager.OnGameClientConnect -= NetworkManagerOnGameClientConnect;
		}
	}
}
