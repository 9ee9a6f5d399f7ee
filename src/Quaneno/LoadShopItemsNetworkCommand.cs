/*
 * Fetches the shop catalogue from the server and copies the reply's tactics, hard and soft
 * currency purchase items, soft currency pricing fields and equipment reward data into the shared
 * ShopItemsModel before completing.
 */
using Pellabex.Commands;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// Fetch the shop items from the server and cache them for future use
	/// </summary>
	public class LoadShopItemsNetworkCommand : NetworkCommand { }

	public class LoadShopItemsNetworkCommandHandler : NetworkCommandHandler
	{
		[Inject] private ShopItemsModel shopItemsModel;

		protected override ServerCommand successServerCommand => ServerCommand.GetShop;
		protected override ClientCommand successClientCommand => ClientCommand.GetShop;

		public override void Execute()
		{
			NetworkManager.SendGetShopMessage();
		}

		protected override void OnComplete(ServerCommand command, object data)
		{
			// Each assignment below replaces the model's earlier value instead of merging, so the
			// model mirrors the latest reply.
			GetShopMessage message = data as GetShopMessage;

			shopItemsModel.fighterShopTactics = message.fighterShopTactics;
			shopItemsModel.iAPHardCurrencyItems = message.iAPHardCurrencyItems;
			shopItemsModel.iAPSoftCurrencyItems = message.iAPSoftCurrencyItems;
			shopItemsModel.softCurrencyMinPrice = message.softCurrencyMinPrice;
			shopItemsModel.softCurrencyConversionRate = message.softCurrencyConversionRate;
			shopItemsModel.SetEquipmentRewardData(message.shopEquipmentReward);

			base.OnComplete(command, data);
		}
	}
}
