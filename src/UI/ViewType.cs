namespace Pellabex.UI
{
	/// <summary>
	/// Every view the ViewLauncher and the ControllerMap know. Empty is the type of popups and the
	/// launcher's view before the first change.
	/// </summary>
	public enum ViewType
	{
		Empty,
		MainMenu,
		MenuButtons,
		UserBar,
		DojoPanel,
		TacticSelection,
		TacticInfo,
		MoveUpgradeView,
		ShopPanel,
		CapsuleListView,
		CapsuleUnlockView,
		FreeCrateView,
		VictoryCapsuleView,
		TrainingView,
		Customise,
		CustomiseDye,
		CustomiseEmote,
		CustomiseEquipment,
		EquipmentInfoView,
		EquipmentUpgradeView,
		Settings,
		SwitchLanguage,
		LeaderboardPanel,
		RankInfo,
		Guild,
		NewsFeed,
		MapView,
		Matchmaking,
		RaidLobby,
		FighterUnlockView,
		UserLevelInfo,
		UserLevelUpView,
		FightResults,
		TournamentView,
		TournamentPanel,
		TournamentLobby,
		ReconnectLobby
	}
}
