/*
 * Runs the guild chat screen: a header, a scrolling log of text messages and tactic-XP requests, a
 * text input and a request-tactic button. Init rebuilds the log by merging open requests from the
 * member list with serialized messages, sorted by date. Later entries arrive through AddMessage
 * and AddTacticRequest. chatTacticRequestViews, keyed by requesting user id, lets server updates
 * reach the right request row, and each row's OnDonate is passed on as OnTacticDonate. The
 * keyboard and the request panel disable the controls while they are open, and the request button
 * is rechecked every 60 seconds while it is locked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class GuildChatView : MonoBehaviour
	{
		[SerializeField]
		private GuildBadgeView guildBadge;
		[SerializeField]
		private TextMeshProUGUI textName;
		[SerializeField]
		private Image rankIcon;
		[SerializeField]
		private Button guildInfoButton;
		[SerializeField]
		private TextMeshProUGUI textUserCount;
		[SerializeField]
		private TextMeshProUGUI textOnline;
		[SerializeField]
		private Button messageButton;
		[SerializeField]
		private ScrollRect scrollRect;
		[SerializeField]
		private Transform messageContainer;
		[SerializeField]
		private TMP_InputField inputField;
		[SerializeField]
		private Button requestTacticButton;
		[SerializeField]
		private GameObject ownChatMessageGO;
		[SerializeField]
		private GameObject chatMessageGO;
		[SerializeField]
		private GameObject chatTacticRequestGO;
		[SerializeField]
		private GameObject chatEventGO;
		[SerializeField]
		private GameObject requestTacticPanelGO;
		[SerializeField]
		private TextMeshProUGUI textRankLabel;
		[SerializeField]
		private TextMeshProUGUI inputFieldPlaceholderLabel;
		[SerializeField]
		private TextMeshProUGUI textRequestTacticButtonLabel;
		[SerializeField]
		private TextMeshProUGUI textRequestTacticButtonDisabledLabel;

		/// <summary>
		/// One request row per requesting user id; Dictionary.Add throws if a user id is added
		/// twice.
		/// </summary>
		private Dictionary<int, GuildChatTacticRequestView> chatTacticRequestViews = new Dictionary<int, GuildChatTacticRequestView>();

		/// <summary>
		/// The local user's entry from the last Init that received a user list; while it is null
		/// the request button stays locked.
		/// </summary>
		private GuildChatUserData userData;

		/// <summary>
		/// Non-null while the on-screen keyboard is open; Update polls it and clears it when input
		/// is done.
		/// </summary>
		private TouchScreenKeyboard keyboard;
		private GameObject requestTacticPanelViewGO;

		private bool requestTacticButtonEnabled;
		private Coroutine refreshTacticButtonCoroutine;

		public delegate void OnInfoEventHandler();
		public delegate void OnMessageEventHandler(string message);
		public delegate void OnTacticDonateEventHandler(int userId, string tacticId, int tacticXp, Transform sourceTransform);
		public delegate void OnTacticRequestEventHandler(string tacticId);

		public event OnInfoEventHandler OnInfo;
		public event OnMessageEventHandler OnMessage;
		public event OnTacticDonateEventHandler OnTacticDonate;
		public event OnTacticRequestEventHandler OnTacticRequest;

		public void Init(GuildData guildData, GuildChatUserData[] users, string[] messageLog = null)
		{
			guildBadge.Init(guildData.badgeBackground, guildData.badgeForeground, guildData.badgeBackgroundDye0, guildData.badgeBackgroundDye1, guildData.badgeForegroundDye);

			textName.text = guildData.name;

			GuildPanelView.SetRankIcon(guildData.rank, rankIcon);

			textUserCount.text = string.Format("{0}/{1}", guildData.userCount, GuildPanelController.GuildMaxUsers);

			// The log is rebuilt only when both arrays are given; otherwise only the header is
			// refreshed and the existing rows stay.
			if (users != null && messageLog != null)
			{
				Reset();

				var sortableMessageLogEntries = new List<object>();

				foreach (var user in users)
				{
					if (user.userId == Global.User.Id)
					{
						userData = user;
					}

					// A request is listed only if XP is still wanted and it has a date to sort by.
					if (user.requestedTacticXp > 0 && !String.IsNullOrEmpty(user.requestedTacticDate))
					{
						sortableMessageLogEntries.Add(user);
					}
				}

				foreach (var message in messageLog)
				{
					var deserializedMessage = DeserialiseGuildChatMessageData(message);

					if (deserializedMessage != null)
					{
						sortableMessageLogEntries.Add(deserializedMessage);
					}
				}

				// Orders both kinds of entry by date, using the request date for members and the
				// message date for messages; List.Sort is not stable, so entries with equal times
				// may change places.
				sortableMessageLogEntries.Sort(delegate(object a, object b)
				{
					var aDateTime = (a is GuildChatUserData) ? (a as GuildChatUserData).RequestedTacticDateTime : (a as GuildChatMessageData).Date;
					var bDateTime = (b is GuildChatUserData) ? (b as GuildChatUserData).RequestedTacticDateTime : (b as GuildChatMessageData).Date;

				    return DateTime.Compare(aDateTime, bDateTime);
				});

				foreach (var messageLogEntry in sortableMessageLogEntries)
				{
					if (messageLogEntry is GuildChatUserData)
					{
						// Scrolling is skipped for each entry and done once after the loop.
						AddTacticRequest(messageLogEntry as GuildChatUserData, false);
					}
					else if (messageLogEntry is GuildChatMessageData)
					{
						AddMessage(messageLogEntry as GuildChatMessageData, false);
					}
				}

				PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(ScrollToBottom());
			}

			textRankLabel.SetLocale("guild_chat_rank");
			textOnline.SetLocale("guild_info_user_count");

			inputFieldPlaceholderLabel.SetLocale("text_input_placeholder");

			if (requestTacticPanelViewGO != null)
			{
				Destroy(requestTacticPanelViewGO);
			}

			UpdateRequestTacticButton();

			// The minute-by-minute recheck is started only while the button is locked.
			if (!requestTacticButtonEnabled)
			{
				refreshTacticButtonCoroutine = PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(RefreshRequestTacticButton());
			}
		}

		private void Reset()
		{
			// Destroys every row and unhooks the request rows, so the dictionary and the container
			// start empty together.
			if (messageContainer.childCount > 0)
			{
				messageContainer.gameObject.DestroyAllChildren();
			}
			foreach (var chatTacticRequestView in chatTacticRequestViews.Values)
			{
				chatTacticRequestView.OnDonate -= ChatTacticRequestViewOnDonate;
			}
			chatTacticRequestViews.Clear();
		}

		public void Disable()
		{
			guildInfoButton.interactable = false;
			messageButton.interactable = false;
			inputField.interactable = false;
			requestTacticButton.interactable = false;

			foreach (var chatTacticRequestView in chatTacticRequestViews.Values)
			{
				chatTacticRequestView.Disable();
			}
		}

		public void Enable()
		{
			guildInfoButton.interactable = true;
			messageButton.interactable = true;
			inputField.interactable = true;

			// The request button comes back only if the time rule in UpdateRequestTacticButton
			// allowed it.
			if (requestTacticButtonEnabled)
			{
				requestTacticButton.interactable = true;
			}

			foreach (var chatTacticRequestView in chatTacticRequestViews.Values)
			{
				chatTacticRequestView.Enable();
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void AddTacticRequest(GuildChatUserData chatUserData, bool updateScroll)
		{
			GameObject chatMessageGameObject = null;

			chatMessageGameObject = Instantiate(chatTacticRequestGO);

			var chatTacticRequestView = chatMessageGameObject.GetComponent<GuildChatTacticRequestView>();

			chatTacticRequestView.Init(chatUserData.userId, chatUserData.userName, chatUserData.fighterRank, chatUserData.role, chatUserData.requestedTacticId, chatUserData.requestedTacticTotalXp, chatUserData.requestedTacticXp);

			// This throws if the user already has a request row in the dictionary.
			chatTacticRequestViews.Add(chatUserData.userId, chatTacticRequestView);

			chatTacticRequestView.OnDonate += ChatTacticRequestViewOnDonate;

			chatMessageGameObject.transform.SetParent(messageContainer, false);
			chatMessageGameObject.transform.SetAsLastSibling();

			// Auto-scrolls only when the view is already near the bottom (normalized position
			// under 0.1, where 0 is the bottom), so a user reading older lines is not moved.
			if (updateScroll && scrollRect.verticalNormalizedPosition < 0.1f)
			{
				PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(ScrollToBottom());
			}
		}

		/// <summary>
		/// A positive XP figure updates the user's row if the tactic matches. Zero or less removes
		/// and destroys that row. Then every row for the same tactic refreshes the user's own
		/// stock, because a donation has changed it.
		/// </summary>
		public void UpdateTacticRequestView(int userId, string tacticId, int requestedTacticXp)
		{
			if (chatTacticRequestViews.ContainsKey(userId))
			{
				var chatTacticRequestView = chatTacticRequestViews[userId];

				if (requestedTacticXp > 0)
				{
					if (chatTacticRequestView.TacticId == tacticId)
					{
						chatTacticRequestView.UpdateRequestedTacticXp(requestedTacticXp);
					}
				}
				else
				{
					chatTacticRequestViews.Remove(userId);
					Destroy(chatTacticRequestView.gameObject);
				}
			}

			foreach (var requestTacticView in chatTacticRequestViews.Values)
			{
				if (requestTacticView.TacticId == tacticId)
				{
					requestTacticView.UpdateTacticRemainingCount();
				}
			}
		}

		private void RemoveTacticRequestView(GuildChatTacticRequestView view)
		{
			foreach (var pair in chatTacticRequestViews)
			{
				if (pair.Value == view)
				{
					view.OnDonate -= ChatTacticRequestViewOnDonate;
					chatTacticRequestViews.Remove(pair.Key);
					// Returns right after Remove, because changing a dictionary while enumerating
					// it would throw on the next step.
					return;
				}
			}
		}

		private void ChatTacticRequestViewOnDonate(int userId, string tacticId, int tacticXp, Transform sourceTransform)
		{
			if (OnTacticDonate != null)
			{
				OnTacticDonate(userId, tacticId, tacticXp, sourceTransform);
			}
		}

		public void AddMessage(string chatMessage, bool updateScroll)
		{
			var message = DeserialiseGuildChatMessageData(chatMessage);

			if (message != null)
			{
				AddMessage(message, updateScroll);
			}
		}

		public void AddMessage(GuildChatMessageData chatMessageData, bool updateScroll)
		{
			GameObject chatMessageGameObject = null;

			chatMessageGameObject = Instantiate(chatMessageData.UserId == Global.User.Id ? ownChatMessageGO : chatMessageGO);

			// Keeps the log to about 50 rows by dropping the oldest child once per added message;
			// if that child is a request row, its dictionary entry goes too.
			if (messageContainer.childCount > 50)
			{
				var oldestRequestView = messageContainer.GetChild(0).GetComponent<GuildChatTacticRequestView>();
				if (oldestRequestView != null)
				{
					RemoveTacticRequestView(oldestRequestView);
				}
				Destroy(messageContainer.GetChild(0).gameObject);
			}

			var chatMessageView = chatMessageGameObject.GetComponent<GuildChatMessageView>();

			// The row is placed and shown only if the prefab carries a GuildChatMessageView.
			if (chatMessageView != null)
			{
				var nowDateTime = DateUtils.GetUTCNowWithServerOffset();
				// Whole seconds since the message, measured against the server-adjusted current
				// time.
				var secondsSince = (nowDateTime - chatMessageData.Date).Ticks / TimeSpan.TicksPerSecond;

				var sinceString = string.Empty;
				var sinceStringToAppend = string.Empty;
				int days = 0;
				int hours = 0;
				int minutes = 0;

				// Taken before the subtractions below, so it reflects the full age.
				var showSeconds = secondsSince < 60;

				// Strict comparisons. 90061 s gives 1 day, leaving 3661, then 1 hour and 1 minute,
				// but with days set only the day tag is shown. 3700 s gives the hour tag plus a
				// 1-minute tag. Exactly 3600 s is not "> 3600", so it shows as 60 minutes.
				if (secondsSince > 86400)
				{
					days = Mathf.FloorToInt(secondsSince / 86400);
					secondsSince -= 86400 * days;

					sinceStringToAppend = LocalisationManager.GetFormattedLocale("days_tag", days);
					sinceString += sinceStringToAppend;
				}

				if (secondsSince > 3600)
				{
					hours = Mathf.FloorToInt(secondsSince / 3600);
					secondsSince -= 3600 * hours;

					sinceStringToAppend = LocalisationManager.GetFormattedLocale("hours_tag", hours);
					if (days == 0)
					{
						sinceString += sinceStringToAppend;
					}
				}

				if (secondsSince > 60)
				{
					minutes = Mathf.FloorToInt(secondsSince / 60);
					secondsSince -= 60 * minutes;

					sinceStringToAppend = LocalisationManager.GetFormattedLocale("minutes_tag", minutes);
					if (days == 0)
					{
						sinceString += sinceStringToAppend;
					}
				}

				// Messages under a minute old get the seconds tag and a flash.
				if (showSeconds)
				{
					sinceString += LocalisationManager.GetLocale("seconds_tag");

					chatMessageView.Flash();
				}

				chatMessageView.Init(sinceString, 
					chatMessageData.UserName,
					chatMessageData.FighterRank, 
					chatMessageData.Message);

				chatMessageGameObject.transform.SetParent(messageContainer, false);
				chatMessageGameObject.transform.SetAsLastSibling();

				if (updateScroll && scrollRect.verticalNormalizedPosition < 0.1f)
				{
					PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(ScrollToBottom());
				}
			}
		}

		private GuildChatMessageData DeserialiseGuildChatMessageData(string message)
		{
			// Expected layout is fields separated by '~': a number passed to
			// ConvertFromUnixTimeWithServerOffset, user id, user name, rank, then the text. Fewer
			// than four parts returns null and callers skip the message, while a non-numeric
			// number field makes Convert throw.
			var messageParts = message.Split('~');

			if (messageParts.Length >= 4)
			{
				long dateUtcTicks = Convert.ToInt64(messageParts[0]);
				int chatMessageUserId = Convert.ToInt32(messageParts[1]);
				string chatMessageUserName = messageParts[2];
				int chatMessageFighterRank = Convert.ToInt32(messageParts[3]);
				string chatMessage = String.Empty;

				// Rejoins the remaining parts so a '~' inside the text survives: parts "a" and "b"
				// become "a~b".
				for (int i = 4; i < messageParts.Length; i++)
				{
					chatMessage += messageParts[i];
					if (i < messageParts.Length - 1)
					{
						chatMessage += "~";
					}
				}

				var date = DateUtils.ConvertFromUnixTimeWithServerOffset(dateUtcTicks);

				return new GuildChatMessageData(chatMessageUserId, chatMessageUserName, chatMessageFighterRank, chatMessage, date);
			}

			return null;
		}

		/// <summary>
		/// Sets the position at once and again after two frames, once layout has sized the newly
		/// added rows.
		/// </summary>
		private IEnumerator ScrollToBottom(float delay = 0)
		{
			scrollRect.verticalNormalizedPosition = 0f;
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();
			scrollRect.verticalNormalizedPosition = 0f;
		}

		public void OnGuildInfoButtonClick()
		{
			if (OnInfo != null)
			{
				OnInfo();
			}
		}

		public void OnInputFieldClick()
		{
			// Only one keyboard is opened at a time.
			if (keyboard == null)
			{
				OpenKeyboard(String.Empty);
			}
		}

		public void OnMessageButtonClick()
		{
			// Whitespace-only input counts as empty and opens the keyboard instead of sending.
			var text = inputField.text;
			text = text.Trim();

			if (text.Length > 0)
			{
				inputField.text = String.Empty;
				if (OnMessage != null)
				{
					OnMessage(text);
				}
			}
			else
			{
				if (keyboard == null)
				{
					OpenKeyboard(String.Empty);
				}
			}
		}

		private void OpenKeyboard(string text)
		{
			// The controls stay disabled until Update sees the keyboard finish.
			Disable();
			keyboard = TouchScreenKeyboard.Open(text);
		}

		public void OnRequestTacticButtonClick()
		{
			// The panel is a child of this view. Only its close event calls Enable; after a
			// selection the controls stay disabled until another Enable or Init.
			requestTacticPanelViewGO = Instantiate(requestTacticPanelGO);
			requestTacticPanelViewGO.transform.SetParent(transform, false);
			var requestTacticPanelView = requestTacticPanelViewGO.GetComponent<GuildRequestTacticPanelView>();
			requestTacticPanelView.Init();
			requestTacticPanelView.OnSelect += RequestTacticPanelViewOnSelect;
			requestTacticPanelView.OnClose += RequestTacticPanelViewOnClose;
			Disable();
		}

		private void RequestTacticPanelViewOnSelect(GuildRequestTacticPanelView source, string tacticId)
		{
			// Clearing the reference keeps a later Init from destroying this panel.
			requestTacticPanelViewGO = null;
			source.OnSelect -= RequestTacticPanelViewOnSelect;
			source.OnClose -= RequestTacticPanelViewOnClose;
			if (OnTacticRequest != null)
			{
				OnTacticRequest(tacticId);
			}
		}

		private void RequestTacticPanelViewOnClose(GuildRequestTacticPanelView source)
		{
			requestTacticPanelViewGO = null;
			source.OnSelect -= RequestTacticPanelViewOnSelect;
			source.OnClose -= RequestTacticPanelViewOnClose;
			Enable();
		}

		/// <summary>
		/// Reschedules itself on the shared CoroutineManager each minute until the button unlocks.
		/// The stored handle lets OnBecameInvisible stop it.
		/// </summary>
		private IEnumerator RefreshRequestTacticButton()
		{
			yield return new WaitForSeconds(60f);
			UpdateRequestTacticButton();
			if (!requestTacticButtonEnabled)
			{
				refreshTacticButtonCoroutine = PersistentSingleton<CoroutineManager>.Instance.StartCoroutine(RefreshRequestTacticButton());
			}
		}

		private void UpdateRequestTacticButton()
		{
			// The coroutine runs on the CoroutineManager, so it can fire after this view is gone;
			// this returns early in that case.
			if (this.gameObject == null || (this.gameObject.Equals(null)))
			{
				return;
			}

			if (userData == null)
			{
				requestTacticButtonEnabled = false;
			}
			else if (!String.IsNullOrEmpty(userData.requestedTacticDate))
			{
				// Unlocks once the server-adjusted time passes NextRequestTacticDateTime;
				// otherwise the label shows the time left. With 2 h 5 m 30 s left it shows 2 and
				// 5, and TimeSpan.Hours leaves out any whole days.
				if (DateUtils.GetUTCNowWithServerOffset() > userData.NextRequestTacticDateTime)
				{
					requestTacticButtonEnabled = true;
				}
				else
				{
					requestTacticButtonEnabled = false;

					var time = userData.NextRequestTacticDateTime.Subtract(DateUtils.GetUTCNowWithServerOffset());

					textRequestTacticButtonDisabledLabel.SetLocale("xp_request_unavailable_label", new LocaleParam(time.Hours.ToString()), new LocaleParam(time.Minutes.ToString()));
				}
			}
			else
			{
				// A user who has never requested is not locked.
				requestTacticButtonEnabled = true;
			}

			requestTacticButton.interactable = requestTacticButtonEnabled;
			textRequestTacticButtonLabel.gameObject.SetActive(requestTacticButtonEnabled);
			textRequestTacticButtonDisabledLabel.gameObject.SetActive(!requestTacticButtonEnabled);
		}

		private void Update()
		{
			if (keyboard != null && keyboard.done)
			{
				// Cancelled or empty keyboard input leaves the field's current text as it is.
				if (keyboard.text.Length > 0)
				{
					inputField.text = keyboard.text;
				}

				keyboard = null;

				Enable();
			}


		}

		private void OnBecameInvisible()
		{
			if (refreshTacticButtonCoroutine != null)
			{
				// Stops the pending 60-second recheck when the view stops being rendered.
				PersistentSingleton<CoroutineManager>.Instance.StopCoroutine(refreshTacticButtonCoroutine);
			}
		}

		private void OnDestroy()
		{

		}
	}
}
