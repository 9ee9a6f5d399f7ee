/*
 * Runs the progression map of nodes. On activation it builds a node list sorted by Index, wires
 * view and network handlers, and settles the outcome of the last attempt, which is kept in Global
 * statics: loot, fighter changes, and the post or failure dialog. The play button goes through a
 * chain of checks and an optional pre-dialog, then asks the server to enter the node. The server's
 * EnterMapNode reply either launches a fight of the node's type or, for gate nodes, asks the
 * server to complete it. CompleteMapNode applies loot, advances Global.mapNodeIndex, shows any
 * reward capsule, then plays the post dialog and opens the next node. TryNode resets the Global
 * attempt state before each fight, and the next Activate consumes it.
 */
using System.Collections.Generic;
using Pellabex.Assets;
using Pellabex.DLS;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using UnityEngine;
using Zenject;
using Object = System.Object;
using Pellabex.Utils;
using Pellabex.Signals;
using Pellabex.Quaneno.Model;
using System.Linq;

namespace Pellabex.Quaneno {
  /// <summary>
  /// Acts as the controller for MapView. Everything it does is driven by view events, server
  /// messages and the Global progress fields.
  /// </summary>
  public class MapController : ControllerBase<MapView> {
    [Inject]
    LaunchMapOneVsOneFightCommand launchMapOneVsOneFightCommand;
    [Inject]
    LaunchMapScrollerFightCommand launchMapScrollerFightCommand;
    [Inject]
    LaunchTutorialFightCommand launchTutorialFightCommand;
    [Inject]
    CameraController cameraController;
    [Inject]
    ViewLauncher viewLauncher;
    [Inject]
    Dictionary<string, SMReward> smRewards;
    [Inject]
    OpenRewardNetworkCommand openRewardNetworkCommand;
    [Inject]
    PopupFactory popupFactory;
    [Inject]
    CapsuleOpenSuccessSignal.Trigger capsuleOpenSuccessTrigger;
    [Inject]
    CapsuleOpenFailSignal.Trigger capsuleOpenFailTrigger;
    [Inject]
    User user;
    [Inject]
    ChangeViewCommand changeViewCommand;
    [Inject]
    Dictionary<string, SMDye> smDyes;
    [Inject]
    Dictionary<string, SMEquipment> smEquipments;
    [Inject]
    CustomiseWorkingModel customiseWorkingModel;
    [Inject]
    ClassTacticsWorkingModel classTacticsWorkingModel;
    [Inject]
    MainViewChangedSignal mainViewChangedSignal;

    /// <summary>
    /// Guards handler registration, and also gates the one-time setup in Activate. Deactivate
    /// clears it through RemoveHandlers, so the next Activate rebuilds the node list,
    /// re-initialises the view and processes the last attempt again.
    /// </summary>
    bool handlersAdded = false;
    FighterRewardData lastReward;
    /// <summary>
    /// Sorted by Index, and later looked up as nodeList[index] with server and Global indices. This
    /// relies on the node Index values running 0..n-1 with no gaps, so that a node's position
    /// equals its Index.
    /// </summary>
    List<SMMapNode> nodeList;
    public MapController() {
    }

    /// <summary>
    /// Keeps the chosen node between PlayNode and RequestEnterNode, because the pre-dialog callback
    /// passes no argument.
    /// </summary>
    int playNodeIndex;

    public override void Activate( System.Object stateData, bool force )
    {
      // A forced activation moves the menu camera back to its main-menu position and snapshots it.
      if (force) {
        cameraController.GetCamera<MainMenuCamera>().GoToMainMenuPosition();
        cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();
      }

      if(!handlersAdded)
      {
        nodeList = new List<SMMapNode>(StaticModelManager.GetStaticModel<SMMapNode>().Values).OrderBy
        (o =>
          {
            return o.Index;
          }).ToList();
        
        // The view receives the whole ordered list plus the current progress index, and uses them
        // to decide which nodes appear reached.
        view.Initialize(nodeList, Global.mapNodeIndex);

        AddHandlers();

        // tryingNode is set only by TryNode just before a fight launches, so true here means the
        // map is being re-entered after a fight attempt.
        if(Global.tryingNode)
        { 
          Global.tryingNode = false;
          if (Global.mapLastNodeSuccessful)
          {
            Global.mapLastNodeSuccessful = false;
            // The loot is stored untyped. A value that is not a CompleteMapNodeMessage becomes
            // null through the cast, and ApplyLootToUser ignores null.
            if(Global.mapLastNodeLoot != null)
            {
              ApplyLootToUser(Global.mapLastNodeLoot as CompleteMapNodeMessage);
              Global.mapLastNodeLoot = null;
            }
            // A fighter the node unlocked: the server's fighter brings its class with the dyes, tactics and
            // equipment held per class, and the dojo's working model follows (its old snapshot has a slot less).
            if(Global.mapLastResultUserFighter != null)
            {
              Global.User.Fighter.ClassIds = Global.mapLastResultUserFighter.ClassIds;
              Global.User.Fighter.UpdateDyeIds(Global.mapLastResultUserFighter);
              Global.User.Fighter.UpdateTactics(Global.mapLastResultUserFighter.tactics);
              Global.User.Fighter.UpdateEquipment(Global.mapLastResultUserFighter.EquipmentItems);
              classTacticsWorkingModel.ClearSnapshot();
              classTacticsWorkingModel.SyncDataToUser(true);
              Global.mapLastResultUserFighter = null;
            }

            // After a successful attempt, the post dialog (if any) runs first, and
            // OnMapNodeComplete is passed as its completion callback. Without a dialog the node is
            // completed at once.
            if(NodeHasPostDialog(Global.mapLastNodeIndex))
            {
              view.PlayDialogDLS(nodeList[Global.mapLastNodeIndex].PostDLS, OnMapNodeComplete);
            }
            else
            {
               OnMapNodeComplete();
            }
          }
          else if(NodeHasFailureDialog(Global.mapLastNodeIndex))
          {
            // A failed attempt only plays the failure dialog. Progress and node state are left as
            // they are.
            view.PlayDialogDLS(nodeList[Global.mapLastNodeIndex].FailureDLS, null);
          }
        }
        else
        {
          // A normal entry that does not follow an attempt restarts the tutorial menu script for
          // the current chapter.
          RunTutorialMenu();
        }

        var fightResults = stateData as FightResultData;

        if (fightResults!= null && fightResults.Rewards != null && fightResults.Rewards.Length > 0)
        {
          lastReward = fightResults.Rewards[0];
        }
        else
        {
          lastReward = null;
        }

        // Registered once per setup and removed again in Deactivate, so map scripts can stop a
        // node's pulse by index.
        DLSManager.RegisterAction<int>("Map.DisableNodePulse", view.DisableNodePulse);
      }

      // Dispatched on every activation, including those that skip the setup block.
      DLSManager.DispatchEvent("ON_MAP_ENTER");

      // Removing before adding keeps exactly one subscription, however many times Activate runs.
      mainViewChangedSignal.Event -= OnMainViewChanged;
      mainViewChangedSignal.Event += OnMainViewChanged;
    }

    void OnMainViewChanged(ViewType previousView, ViewType newView)
    {
      // Leaving the map for any other view closes the open node info box.
      if(newView == view.ViewType)
      { return;}

      view.HideInfoBox();
    }

    void MapView_OnCloseSelected(MapView source)
    {
      changeViewCommand.Execute(ViewType.MainMenu, null, false);
    }

    public override void Deactivate( bool force )
    {
      // RemoveHandlers clears handlersAdded, so the next Activate performs the full setup again.
      view.ShowLoadingSpinner();
      RemoveHandlers();
      DLSManager.Unregister("Map.DisableNodePulse");
    }

    private void AddHandlers()
    {
      if (!handlersAdded)
      {
        handlersAdded = true;
        NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
        NetworkManager.OnGameClientErrorMessage += NetworkManagerOnGameClientErrorMessage;

        view.OnPlayButton += View_OnPlayButton;
        view.OnNodeSelected += View_OnNodeSelected;
        view.CloseSelected += MapView_OnCloseSelected;
      }
    }

    /// <summary>
    /// Checks run in a fixed order: reachability, cooldown, soft currency, rank, level, then
    /// tutorial replay. The first one that fails ends the request; only the currency, rank and
    /// level failures show a popup.
    /// </summary>
    void View_OnPlayButton(SMMapNode node)
    {
      if(!CanEnternode(node))
      {
        return;
      }

      // The cooldown applies only when the node has one and a previous node date exists. For
      // example, CoolDownTime 30 with MapNodeDate 12:00 blocks the node until 12:30 on the
      // server-offset UTC clock.
      if(node.CoolDownTime > 0 && Global.HasMapNodeDate)
      {
        System.DateTime plusCooldown = Global.MapNodeDate + System.TimeSpan.FromMinutes(node.CoolDownTime);
        if(DateUtils.GetUTCNowWithServerOffset() < plusCooldown)
        {
          return;
        }
      }

      if(Global.User.SoftCurrency < node.SoftCurrencyCost)
      {
        popupFactory.CreatePopup(new OutOfCurrencyPopupView.Data("gold", false));
        return;
      }

      // A fighter whose Rank number is greater than RequiredRank is blocked. For example, Rank 12
      // against RequiredRank 10 shows the rank-lock popup.
      if(Global.User.Fighter.Rank > node.RequiredRank)
      {
        popupFactory.CreatePopup(new ErrorPopupView.Data(LocalisationManager.GetFormattedLocale("map_node_rank_lock_title", node.RequiredRank), "map_node_rank_lock_content", "map_node_rank_lock_accept", OnRankLockedNodePopupAccept, "option_cancel"));
        return;
      }

      if(Global.User.Fighter.Level < node.RequiredLevel)
      {
        popupFactory.CreatePopup(new ErrorPopupView.Data(LocalisationManager.GetFormattedLocale("map_node_level_lock_title", node.RequiredLevel), "map_node_level_lock_content", "map_node_level_lock_accept", OnLevelLockedNodePopupAccept, "option_cancel"));
        return;
      }

      // Tutorial nodes already passed cannot be replayed, even though CanEnternode allows earlier
      // nodes.
      if(node.Type == "tutorial" && node.Index < Global.mapNodeIndex)
      {
        return;
      }

      PlayNode(node);
    }

    void OnRankLockedNodePopupAccept()
    {
      changeViewCommand.Execute(ViewType.MainMenu, null, false);
    }

    void OnLevelLockedNodePopupAccept()
    {
      changeViewCommand.Execute(ViewType.DojoPanel, null, false);
    }

    /// <summary>
    /// The pre-dialog, when present, must finish before the enter request is sent, because
    /// RequestEnterNode is its callback.
    /// </summary>
    void PlayNode(SMMapNode node)
    {
      playNodeIndex = node.Index;
      if(NodeHasPreDialog(node.Index))
      {
        view.PlayDialogDLS(node.PreDLS, RequestEnterNode);
      }
      else
      {
        RequestEnterNode();
      }
    }

    void RequestEnterNode()
    {
      NetworkManager.SendEnterMapNode(playNodeIndex);
    }

    /// <summary>
    /// Gate types (rank, level, currency) can be entered only when they are exactly the current
    /// progress node. Fight types also allow replaying earlier nodes. With mapNodeIndex 5, a rank
    /// node at 3 is refused, while a 1vs1 node at 3 is allowed.
    /// </summary>
    bool CanEnternode(SMMapNode node)
    {
      switch(node.Type)
      {
        case "rank":
        case "level":
        case "currency":
          return node.Index == Global.mapNodeIndex;
        default:
           return node.Index <= Global.mapNodeIndex;
      }
    }
    void View_OnNodeSelected(SMMapNode node)
    {
      if(!CanEnternode(node))
      {
        return;
      }

      view.ShowNodeInfo(node.Index);
    }

    /// <summary>
    /// Builds a local User for a map opponent from static data. The UserData gets empty dye, emote
    /// and equipment arrays before Init. The fighter's class, dyes, tactics and equipment are then
    /// supplied through BasicFighterData.
    /// </summary>
    private User CreateOpponent(SMMapNodeOpponent opponent) {
      User result = new User(-3, LocalisationManager.GetLocale(opponent.Name.Id));
      UserData userData = new UserData();
      userData.id = result.Id;
      userData.name = result.Name;
      userData.fighter = new FighterData();
      userData.fighter.dyes = new FighterDyeData[0];
      userData.fighter.emotes = new FighterEmoteData[0];
      userData.fighter.equipments = new FighterEquipmentData[0];

      result.Init(userData, null); 

      List<BasicFighterTacticData> opponentTactics = new List<BasicFighterTacticData>();
      // Each deck entry becomes a tactic whose index is its position in the deck and whose level
      // copies the opponent's level, starting with zero xp.
      foreach(SMTactic tacticData in opponent.Deck)
      {
        BasicFighterTacticData tacticDto = new BasicFighterTacticData();
        tacticDto.id = tacticData.Id;
        tacticDto.index = opponentTactics.Count;
        tacticDto.level = opponent.Level;
        tacticDto.xp = 0;
        opponentTactics.Add(tacticDto);
      }

      SMEquipment[] equipmentDataArray = StaticModelManager.GetStaticModel<SMEquipment>().Values.ToArray();
      List<BasicFighterEquipmentData> opponentEquipment = new List<BasicFighterEquipmentData>();
      // Equipment is always level 1, indexed in the order it is listed on the opponent.
      for (int i = 0; i < opponent.Equipment.Length; i++)
      {
        BasicFighterEquipmentData equipmentDto = new BasicFighterEquipmentData();
        equipmentDto.id = opponent.Equipment[i].Id;
        equipmentDto.level = 1;
        equipmentDto.index = i;
        opponentEquipment.Add(equipmentDto);
      }

      string[] dyeDataArray = StaticModelManager.GetStaticModel<SMDye>().Keys.ToArray();

      //After all the fighter bodge, this is the new way to do this...
      BasicFighterData basicFighterData = new BasicFighterData ();
      basicFighterData.classId = opponent.FighterClass.Id;
      // Dyes are filled only when the opponent has them and they are not disabled. This reads
      // Dyes[0] and Dyes[1], so such an opponent needs at least two dye entries.
      if(opponent.Dyes != null && !opponent.DisableDyes)
      {
        basicFighterData.dye0Id = opponent.Dyes[0].Id;
        basicFighterData.dye1Id = opponent.Dyes[1].Id;
        basicFighterData.dyes = new FighterDyeData[2];
        basicFighterData.dyes [0] = new FighterDyeData ();
        basicFighterData.dyes [0].id = basicFighterData.dye0Id;
        basicFighterData.dyes [1] = new FighterDyeData ();
        basicFighterData.dyes [1].id = basicFighterData.dye1Id;
      }
      basicFighterData.equipments = opponentEquipment.ToArray ();
      basicFighterData.tactics = opponentTactics.ToArray ();
      basicFighterData.elo = 0;
      basicFighterData.level = opponent.Level;
      basicFighterData.xp = 0;
      basicFighterData.rank = 11;
      basicFighterData.rankPoints = 0;
      basicFighterData.disableDyes = opponent.DisableDyes;
      basicFighterData.overrideAlbedoTexture = opponent.AlbedoTexture;

      result.Fighter.Init(basicFighterData, LocalisationManager.GetLocale(opponent.Name.Id));

      return result;
    }

    private User CreateOneVsOneOpponent(SMMapNode node)
    {
      // Finds the stage whose MapNode property is this node, and uses only that stage's first
      // opponent for a 1vs1 fight.
      SMMapNodeStage stage = StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMMapNodeStage", "MapNode", node) as SMMapNodeStage;
      SMMapNodeOpponent opponent = StaticModelManager.GetStaticModelObject<SMMapNodeOpponent>(stage.Opponents[0].Id);
      return CreateOpponent(opponent);
    }

    /// <summary>
    /// Builds one ScrollerNodeStage per stage found for the node. Within a stage, Opponents, the
    /// converted OpponentStartPosition and OpponentStartMove are read at the same opponentIndex.
    /// Both start arrays therefore need at least as many entries as there are opponents.
    /// </summary>
    private ScrollerNode CreateScrollerOpponents(SMMapNode node)
    {
      ScrollerNode scrollerNode = new ScrollerNode();
      SMMapNodeStage[] mapNodeStages = StaticModelManager.GetStaticModelObjectsByProperty<SMMapNodeStage>("Pellabex.Quaneno.SMMapNodeStage", "MapNode", node);
      scrollerNode.stages = new ScrollerNodeStage[mapNodeStages.Length];
      for(int i = 0, len = mapNodeStages.Length; i < len; ++i)
      {
        Point3D[] startPositions = Point3D.FromArraySequence(mapNodeStages[i].OpponentStartPosition);
        scrollerNode.stages[i] = new ScrollerNodeStage(mapNodeStages[i]);
        scrollerNode.stages[i].fighterUsers = new ScrollerNodeStageOpponent[mapNodeStages[i].Opponents.Length];
        for(int opponentIndex = 0, opponentLen = mapNodeStages[i].Opponents.Length; opponentIndex < opponentLen; ++opponentIndex)
        {
          scrollerNode.stages[i].fighterUsers[opponentIndex] = new ScrollerNodeStageOpponent();
          scrollerNode.stages[i].fighterUsers[opponentIndex].user = CreateOpponent(StaticModelManager.GetStaticModelObject<SMMapNodeOpponent>(mapNodeStages[i].Opponents[opponentIndex].Id));
          scrollerNode.stages[i].fighterUsers[opponentIndex].opponentId = mapNodeStages[i].Opponents[opponentIndex].Id;
          scrollerNode.stages[i].fighterUsers[opponentIndex].startPosition = startPositions[opponentIndex];
          scrollerNode.stages[i].fighterUsers[opponentIndex].startAnimation = scrollerNode.stages[i].smStage.OpponentStartMove[opponentIndex];
          scrollerNode.stages[i].fighterUsers[opponentIndex].health = mapNodeStages[i].Opponents[opponentIndex].Health;
          scrollerNode.stages[i].fighterUsers[opponentIndex].portraitId = mapNodeStages[i].Opponents[opponentIndex].PortraitAsset.Id;

        }
      }
      return scrollerNode;
    }

    /// <summary>
    /// Sets up a two-team fight with the user on team 0 and the generated opponent on team 1,
    /// marked as training. The seed is the current millisecond, so it falls in 0..999.
    /// </summary>
    private FightControllerConfig GetOneVsOneConfig(SMMapNode node)
    {
      User opponent = CreateOneVsOneOpponent(node);
	    FightControllerConfig result = new FightControllerConfig();
	    result.userAtLeft = true;
	    result.seed = System.DateTime.Now.Millisecond;
	    result.teams = new TeamConfig[2];
	    result.teams [0] = new TeamConfig (0, 0);
	    result.teams [1] = new TeamConfig (1, 1);
	    result.teams [0].AddFighter(new FighterConfig(Global.User, new Point3D(90, 180, 90), Global.User.Fighter.ClassId, true));
	    result.teams [1].AddFighter(new FighterConfig(opponent, new Point3D(90, 180, 90), opponent.Fighter.ClassId, true));
	    result.cooperative = false;
	    result.observer = false;
	    result.arenaId = node.Arena.Id;
	    result.tournament = false;
      result.training = true;
      result.mapNode = node;
	    return result;
    }

    /// <summary>
    /// Only team 0 gets a fighter here. The scroller's opponents reach the fight through
    /// scrollerNode, and the fight is not marked as training.
    /// </summary>
    private FightControllerConfig GetScrollerConfig(SMMapNode node)
    {
      ScrollerNode scrollerNode = CreateScrollerOpponents(node);
	    FightControllerConfig result = new FightControllerConfig();
	    result.userAtLeft = true;
	    result.seed = System.DateTime.Now.Millisecond;
	    result.teams = new TeamConfig[2];
	    result.teams [0] = new TeamConfig (0, 0);
	    result.teams [1] = new TeamConfig (1, 1);
	    result.teams [0].AddFighter(new FighterConfig(Global.User, new Point3D(90, 180, 90), Global.User.Fighter.ClassId, true));
	    result.cooperative = false;
	    result.observer = false;
	    result.arenaId = node.Arena.Id;
	    result.tournament = false;
      result.training = false;
      result.mapNode = node;
      result.scrollerNode = scrollerNode;
	    return result;
    }

    /// <summary>
    /// The tutorial fight uses a fixed seed and arena, so every run starts from the same seed. Only
    /// team 0 is allocated; teams[1] is left null, and the node's TutorialDLS script is attached.
    /// </summary>
    private FightControllerConfig GetTutorialConfig(SMMapNode node)
    {
      FightControllerConfig result = new FightControllerConfig();
      result.cooperative = false;
      result.observer = false;
      result.tournament = false;
      result.training = false;
      result.userAtLeft = true;
      result.seed = 100;
      result.teams = new TeamConfig[2];
      result.teams [0] = new TeamConfig (0, 0);
      result.teams [0].AddFighter(new FighterConfig(Global.User, new Point3D(90, 180, 90), Global.User.Fighter.ClassId, true));
      
      result.arenaId = "arena_market_night";
      result.mapNode = node;
      result.dls = node.TutorialDLS;
      return result;
    }

  	private void RemoveHandlers()
    {
      if(handlersAdded)
      {
        handlersAdded = false;
        NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
        NetworkManager.OnGameClientErrorMessage -= NetworkManagerOnGameClientErrorMessage;
        view.OnNodeSelected -= View_OnNodeSelected;
        view.CloseSelected -= MapView_OnCloseSelected;
        view.OnPlayButton -= View_OnPlayButton;
      }
  	}

    /// <summary>
    /// Any server message hides the spinner, including commands this switch does not handle.
    /// </summary>
    void NetworkManagerOnGameClientMessage(ServerCommand command, Object data = null)
    {
      view.HideLoadingSpinner();

      switch (command)
      {
        case ServerCommand.EnterMapNode:
        {
          // The soft currency is taken from the server's reply before the node is entered.
          EnterMapNodeMessage enterMapNodeMessage = data as EnterMapNodeMessage;
          Global.User.SetSoftCurrency(enterMapNodeMessage.softCurrency);
          EnterNode(enterMapNodeMessage.mapNodeIndex);
          break;
        }
        case ServerCommand.CompleteMapNode:
        {
          CompleteNode(data as CompleteMapNodeMessage);
          break;
        }
      }
    }

    /// <summary>
    /// Loot is applied and progress advanced before the view refreshes. If the reward has an id, a
    /// capsule popup opens and the reward is opened over the network. Both the success path and the
    /// error path later continue with PlayDLSForGateNodes.
    /// </summary>
    void CompleteNode(CompleteMapNodeMessage complete)
    {
       ApplyLootToUser(complete);
       
       Global.mapNodeIndex = complete.mapNodeIndex;
       Global.User.SetSoftCurrency(complete.softCurrency);
       view.Refresh();

       if(complete.reward != null && !string.IsNullOrEmpty(complete.reward.rewardId))
       {
          CapsuleData reward = new CapsuleData(complete.reward, smRewards[complete.reward.rewardId], null);
          popupFactory.CreatePopup(reward);
          openRewardNetworkCommand.Execute(OnOpenCapsuleSuccess, OnOpenCapsuleError, reward);
       }
       else
       {
         PlayDLSForGateNodes();
       }
    }

    /// <summary>
    /// Depends on Global.mapLastNodeIndex, which EnterNode sets for gate nodes before requesting
    /// completion.
    /// </summary>
    void PlayDLSForGateNodes()
    {
      if(NodeHasPostDialog(Global.mapLastNodeIndex))
      {
        view.PlayDialogDLS(nodeList[Global.mapLastNodeIndex].PostDLS, OnMapNodeComplete);
      }
      else
      {
         OnMapNodeComplete();
      }
    }

    void ApplyLootToUser(CompleteMapNodeMessage complete)
    {
      if(complete != null)
      {
        UpdateOrAddDye(complete);
        UpdateOrAddEquipment(complete);
        UpdateOrAddTactic(complete);
      }
    }

    /// <summary>
    /// Requires index &gt; 0, so node 0 and the -1 "no last node" value never count as existing.
    /// Node 0 therefore never plays pre, post or failure dialogs.
    /// </summary>
    bool NodeExists(int index)
    {
      return index > 0 && nodeList.Count > index;
    }

    bool NodeHasPreDialog(int index)
    {
      return NodeExists(index) && nodeList[index] != null && nodeList[index].PreDLS != null && nodeList[index].PreDLS != string.Empty;
    }

    bool NodeHasPostDialog(int index)
    {
      return NodeExists(index) && nodeList[index] != null && nodeList[index].PostDLS != null && nodeList[index].PostDLS != string.Empty;
    }

    bool NodeHasFailureDialog(int index)
    {
      return NodeExists(index) && nodeList[index] != null && nodeList[index].FailureDLS != null && nodeList[index].FailureDLS != string.Empty;
    }

    void OnOpenCapsuleSuccess(object data)
    {
      RewardData rewardData = data as RewardData;

      capsuleOpenSuccessTrigger.Fire(rewardData);

      PlayDLSForGateNodes();
    }

    /// <summary>
    /// Resets the last attempted node, unless it is -1, and opens the node at the new progress
    /// index when one remains. With 10 nodes and mapNodeIndex 10, nothing is opened.
    /// </summary>
    void OnMapNodeComplete()
    {
      if(Global.mapLastNodeIndex != -1)
      {
        view.ResetNode(nodeList[Global.mapLastNodeIndex]);
      }

      if(Global.mapNodeIndex < nodeList.Count)
      {
        view.OpenNode(nodeList[Global.mapNodeIndex]);
      }
      RunTutorialMenu();
    }

    /// <summary>
    /// Runs only for progress 1..TutorialChapterCount. It loads the TutorialMenuDLS of the node
    /// before the current one (mapNodeIndex-1), clears the registered DLS actions, processes the
    /// script text and fires BEGIN_TUTORIAL.
    /// </summary>
    void RunTutorialMenu()
    {
       if(Global.mapNodeIndex > 0 && Global.mapNodeIndex <= Global.TutorialChapterCount)
      {
        string tutorialMenuDLS = nodeList[Global.mapNodeIndex-1].TutorialMenuDLS;
        DLSManager.ResetDLSActions();
        DLSManager.ProcessDLSData(AssetManager.GetUnityAsset<TextAsset>(tutorialMenuDLS).text);
        DLSManager.DispatchEvent("BEGIN_TUTORIAL");
      }
    }

    /// <summary>
    /// A failed capsule open fires the fail signal and shows an error popup. Closing that popup
    /// still continues the node-complete flow through OnClose.
    /// </summary>
    void OnOpenCapsuleError(ServerError obj)
    {
      capsuleOpenFailTrigger.Fire();
      popupFactory.CreatePopup(new ErrorPopupView.Data("error_generic_title", "error_shop_generic", "ok", OnClose, string.Empty));
    }

    void OnClose()
    {
       PlayDLSForGateNodes();
    }

    void NetworkManagerOnGameClientErrorMessage(ServerError error, ClientCommand command)
    {
      switch (command)
      {
        case ClientCommand.EnterMapNode:
        {
          break;
        }
      }
    }

    /// <summary>
    /// Re-checks reachability against nodeList at the index the server returned. A node type not
    /// listed in the switch does nothing.
    /// </summary>
    void EnterNode(int index)
    {
      SMMapNode node = nodeList[index];
      if(!CanEnternode(node))
      {
        return;
      }

      switch (node.Type)
      {
        case "1vs1":
          {
            TryNode(index);
            launchMapOneVsOneFightCommand.Execute(null, null, GetOneVsOneConfig(node));
            break;
          }
        case "scroll":
          {
            TryNode(index);
            launchMapScrollerFightCommand.Execute(null, null, GetScrollerConfig(node));
            break;
          }
        case "rank":
        case "level":
        case "currency":
          {
            // Gate nodes have no fight. They record the index and ask the server to complete the
            // node, and the reply arrives later as CompleteMapNode.
            Global.mapLastNodeIndex = index;
            NetworkManager.SendCompleteMapNode(index);
            break;
          }
        case "tutorial":
          {
            TryNode(index);
            launchTutorialFightCommand.Execute(null, null, GetTutorialConfig(node));
            break;
          }
      }
    }

    /// <summary>
    /// Records the attempt in Global so the next Activate can settle it, and saves the current
    /// class index in mapOldClassIndex. The fighter then switches to the node's required class only
    /// if the user already owns it; otherwise the class is left unchanged.
    /// </summary>
    void TryNode(int index)
    {
      SMMapNode node = nodeList[index];
      Global.tryingNode = true;
      Global.mapLastNodeIndex = index;
      Global.mapLastNodeSuccessful = false;
      Global.mapLastNodeLoot = null;
      Global.mapOldClassIndex = Global.User.Fighter.ClassIndex;
      if(node.FighterClass != null && node.FighterClass.Id != string.Empty)
      {
        int classIndex = System.Array.IndexOf(Global.User.Fighter.ClassIds, node.FighterClass.Id);
        if(classIndex != -1)
        {
          Global.User.Fighter.SetClass(classIndex);
        }
      }
    }

    /// <summary>
    /// New items are added with one slot per owned class and flagged as new in the matching menu:
    /// EquipmentType 0 goes to head, 1 to armor, and anything else to weapon. Existing items take
    /// the reported xp, and First throws if the user does not hold that id.
    /// </summary>
    public void UpdateOrAddEquipment(CompleteMapNodeMessage message)
    {
      List<FighterEquipmentItem> fighterEquipment = Global.User.Fighter.EquipmentItems;
      FighterRewardEquipmentData[] rewards = message.lootEquipments;
      if (rewards != null && rewards.Length > 0)
      {
        foreach(var rewardEquipmentData in rewards)
        {
          if(rewardEquipmentData.isNew)
          {
            var newFighterEquipmentItem = new FighterEquipmentItem(rewardEquipmentData, smEquipments[rewardEquipmentData.id], Global.User.Fighter.ClassIds.Length);
            fighterEquipment.Add(newFighterEquipmentItem);
            RoosterMenuType menuType = RoosterMenuType.WeaponEquipMenu;
            switch(newFighterEquipmentItem.EquipmentType)
            {
              case 0:
                menuType = RoosterMenuType.HeadEquipMenu;
                break;
              case 1:
                menuType = RoosterMenuType.ArmorEquipMenu;
                break;
              default:
                break;
            }
            RoosterManager.AddNewRooster(menuType, rewardEquipmentData.id);
          }
          else
          {
            fighterEquipment.First((t) => { return t.Id == rewardEquipmentData.id; }).SetXp(rewardEquipmentData.xp);
          }
        }
      }
      // The working model is resynced even when the message carries no equipment.
      customiseWorkingModel.SyncEquipmentToUser(true);
    }

    public void UpdateOrAddDye(CompleteMapNodeMessage message)
    {
      List<FighterDye> fighterDyesItems = Global.User.Fighter.Dyes;
      FighterRewardDyeData[] rewards = message.lootDyes;
      if (rewards != null && rewards.Length > 0)
      {
        foreach(var rewardDyeData in rewards)
        {
          // A new dye is added to the fighter. A duplicate is not added; instead its hard and soft
          // currency amounts are credited to the user.
          if(rewardDyeData.isNew)
          {
            var newFighterDyeItem = new FighterDye(smDyes[rewardDyeData.id]);
            fighterDyesItems.Add(newFighterDyeItem);
            RoosterManager.AddNewRooster(RoosterMenuType.DyesMenu, rewardDyeData.id);
          }
          else
          {
            Global.User.CreditHardCurrency(rewardDyeData.hardCurrency);
            Global.User.CreditSoftCurrency(rewardDyeData.softCurrency);
          }
        }
      }
    }

    public void UpdateOrAddTactic(CompleteMapNodeMessage message)
    {
      List<FighterTactic> fighterTacticItems = Global.User.Fighter.tactics;
      FighterRewardTacticData[] rewards = message.lootTactics;
      foreach(FighterRewardTacticData openRewardTacticData in rewards)
      {
        // New tactics are created with per-class slots and flagged in the moves menu. Known
        // tactics have their total xp set to the reported value, and First throws if the id is
        // missing.
        if(openRewardTacticData.isNew)
        {
          FighterTactic fighterTactic = new FighterTactic();
          fighterTactic.InitNew(openRewardTacticData.id, openRewardTacticData.xp, Global.User.Fighter.ClassIds.Length);
          fighterTacticItems.Add(fighterTactic);
          RoosterManager.AddNewRooster(RoosterMenuType.MovesMenu, openRewardTacticData.id);
        }
        else
        {
          fighterTacticItems.First((t) => { return t.Id == openRewardTacticData.id; }).SetTotalXp(openRewardTacticData.xp, true);
        }
      }
      // Resyncs the class tactics working model after every tactic update, so it matches the
      // changed tactic list.
      classTacticsWorkingModel.SyncDataToUser(true);
    }
  }
}
