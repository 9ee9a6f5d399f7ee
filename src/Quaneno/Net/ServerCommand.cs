namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// Codes of the messages the servers send. A reply carries the code of the request it answers
	/// (ClientCommand), pushes sit in 50 to 57 and the fight range in 128 to 139. FightUpdate must
	/// stay 133: NetworkClient matches the empty FightUpdate text with that number.
	/// </summary>
	public enum ServerCommand
	{
		GameInit = 2,
		MatchFound = 5,
		UpgradeTactic = 9,
		CheckUserPlatformCredentials = 13,
		GetTournament = 17,
		GetTournamentFightHost = 18,
		UnlockReward = 19,
		OpenReward = 20,
		GetShop = 21,
		BuyTactic = 22,
		BuyReward = 23,
		BuySoftCurrency = 24,
		BuySoftCurrencyAmount = 25,
		BuyHardCurrency = 26,
		GetTopWorldLeaderboard = 27,
		CompleteTutorialStep = 28,
		GetFight = 29,
		GetUserGuild = 31,
		GetGuilds = 32,
		GetGuild = 33,
		CreateGuild = 34,
		JoinGuild = 35,
		TransferGuild = 37,
		KickFromGuild = 38,
		GuildChat = 39,
		DonateGuildTactic = 41,
		AcceptGuildTacticDonations = 42,
		EnterMapNode = 43,
		GetMapNodeLoot = 44,
		CompleteMapNode = 45,
		GetLeagueLeaderboard = 46,
		GetTopGuildLeaderboard = 47,
		GetTopRegionLeaderboard = 48,
		GetHallOfFame = 49,

		// Pushes
		Experiments = 50,
		DLS = 51,
		RefreshStaticModel = 52,
		Maintenance = 53,
		WebView = 54,
		ClearUser = 55,
		RestorePurchases = 56,
		Events = 57,

		GetMessages = 195,
		GetFeed = 196,
		UpgradeEquipment = 197,

		// Fight server
		FightInit = 128,
		FightCancel = 129,
		FightReady = 130,
		FightStart = 131,
		FightInitSync = 132,
		FightUpdate = 133,
		FightChat = 134,
		FightEmote = 135,
		FightComplete = 136,
		FightUserIn = 137,
		FightUserOut = 138,
		FightMatchTimeout = 139,

		Pong = 200,
		Ack = 254,
		Error = 255
	}
}
