/*
 * Relays fight chat between the view and the network. Typed text is cut to 255 characters and
 * sent. Incoming fight messages are routed by command type to add chat lines or track who is
 * present. The view's user count is kept equal to the size of the id list. Subscriptions are made
 * in Start and removed in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;
using Pellabex.Audio;
using Pellabex.Quaneno.Net;

namespace Pellabex.Quaneno.Controller {
public class ChatController : MonoBehaviour {

	[SerializeField] private ChatView view;

	private List<int> userIds = new List<int>();

	private void Start() {
		view.OnChatInput += OnChatInput;

		NetworkManager.OnFightClientMessage += NetworkManagerOnFightClientMessage;
	}

	/// <summary>
	/// Keeps the caller's list itself rather than a copy, so later joins and leaves change that
	/// list too.
	/// </summary>
	public void Init(List<int> userIds) {
		this.userIds = userIds;

		view.SetUserCount(userIds.Count);
	}

	private void OnChatInput(string text) {
		// Example: a 300-character input sends only its first 255 characters.
		if (text.Length > 255) {
			text = text.Substring(0, 255);
		}

		NetworkManager.SendFightChatMessage(text);
	}

	private void NetworkManagerOnFightClientMessage(ServerCommand command, object data = null) {
		switch (command) {
		case ServerCommand.FightChat:
			ProcessFightChatMessage(data as FightChatMessage);
			break;
		case ServerCommand.FightUserIn:
			ProcessFightUserInMessage(data as FightUserInOutMessage);
			break;
		case ServerCommand.FightUserOut:
			ProcessFightUserOutMessage(data as FightUserInOutMessage);
			break;
		}
	}

	private void ProcessFightChatMessage(FightChatMessage message) {
		AudioManager.TriggerAudioEvent("fightChat", "observer");
		view.AddMessage(message.isObserver, message.name, message.message, message.rank);
	}

	private void ProcessFightUserInMessage(FightUserInOutMessage message) {
		userIds.Add(message.userId);

		view.SetUserCount(userIds.Count);
	}

	private void ProcessFightUserOutMessage(FightUserInOutMessage message) {
		// List.Remove drops only the first match, so an id that joined twice is still counted once
		// after one leave.
		userIds.Remove(message.userId);

		view.SetUserCount(userIds.Count);
	}

	private void Update() {

	}

	/// <summary>
	/// Disabling empties the list and shows zero, but the event hooks stay in place until
	/// OnDestroy.
	/// </summary>
	private void OnDisable () {
		userIds.Clear();

		view.SetUserCount(0);
	}

	private void OnDestroy() {
		view.OnChatInput -= OnChatInput;

		NetworkManager.OnFightClientMessage -= NetworkManagerOnFightClientMessage;
	}
}
}
