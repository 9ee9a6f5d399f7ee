/*
 * Requests the fighter's messages from the server and, when the reply holds any, opens an inbox
 * popup for the first one before passing the reply on to the base completion.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Request fighter messages and display any unread messages
	/// </summary>
	public class GetMessagesNetworkCommand : NetworkCommand { }

	public class GetMessagesNetworkCommandHandler : NetworkCommandHandler
	{
		[Inject] private PopupFactory popupFactory;

		protected override ServerCommand successServerCommand => ServerCommand.GetMessages;
		protected override ClientCommand successClientCommand => ClientCommand.GetMessages;

		public override void Execute()
		{
			NetworkManager.SendGetMessagesMessage(true);
		}

		protected override void OnComplete(ServerCommand command, object data)
		{
			GetMessagesMessage message = data as GetMessagesMessage;

			// Only messages[0] is shown; with an empty array no popup opens.
			if (message.messages.Length > 0)
			{
				popupFactory.CreatePopup(new UserInboxPopupView.Data(message.messages[0]));
			}

			base.OnComplete(command, data);
		}
	}
}
