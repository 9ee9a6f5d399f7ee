/*
 * Runs the dojo panel: it sets up the view with the selectable tactics, relays background clicks
 * to the shared background signal, and launches training fights. Choosing training shows a spinner
 * and runs a network sync check. On success it builds a fight config against a randomly generated
 * AI opponent whose level comes from Global.AILevel. When the main view changes away from this
 * panel, it updates the menu fighter if the class changed and saves changed class tactics to the
 * server, showing an error popup on failure. Activation applies the capped frame rate from config,
 * and deactivation restores the target rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Enjin;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using UnityEngine;
using Zenject;
using Random = System.Random;

namespace Pellabex.Quaneno.Controller
{
  public class DojoController : ControllerBase<DojoView>
  {
    [Inject] LaunchTrainingFightCommand launchTrainingFightCommand;
    [Inject] BackgroundClickSignal.Trigger       backgroundClickTrigger;
    [Inject] CameraController cameraController;
    [Inject] MainViewChangedSignal mainViewChangedSignal;
    [Inject] User user;
    [Inject] CheckNetworkSyncThenLaunchCommand checkNetworkSyncThenLaunchCommand;
    [Inject] SelectClassTacticsNetworkCommand selectClassTacticsNetworkCommand;
    [Inject] ClassTacticsWorkingModel classTacticsWorkingModel;
    [Inject] PopupFactory popupFactory;
    [Inject] CustomiseWorkingModel customiseWorkingModel;
    [Inject] Dictionary<string, SMTactic> smTactics;
    [Inject] ArenaManager arenaManager;
    /// <summary>
    /// Looked up by scene search on each activation; it may be null, which OnMainViewChanged
    /// checks.
    /// </summary>
    private MenuFighterView menuFighterView;
    public override void Initialise()
    {
      view.Initialise(smTactics.Values.Where(t => t.Selectable).ToList());
      view.BackgroundClick += OnBackgroundClick;
      view.TrainingSelected += OnTrainingSelected;
      mainViewChangedSignal.Event += OnMainViewChanged;
    }

    /// <summary>
    /// Removes the main view subscription added in Initialise.
    /// </summary>
    public override void Destroyed()
    {
      mainViewChangedSignal.Event -= OnMainViewChanged;
    }

    private void OnBackgroundClick(DojoView source)
    {
      backgroundClickTrigger.Fire();
    }

    /// <summary>
    /// The spinner shown here is hidden by both the success and the failure callback.
    /// </summary>
    private void OnTrainingSelected(object source)
    {
      ViewUtils.ShowSpinnerLoadingPanel();
      checkNetworkSyncThenLaunchCommand.Execute(OnSelectSuccess, OnSelectFail);
    }

    private void ExecuteTraining()
    {
      launchTrainingFightCommand.Execute(null, null, GetConfig());
    }

    /// <summary>
    /// Builds an offline opponent with id -3 from one of four classes. It starts from an empty
    /// UserData shell and gets 7 normal and 1 special tactic at the AI level. It also gets one
    /// random starter item for each of three equipment types, the class's first two initial dyes,
    /// and rank 11.
    /// </summary>
    private User CreateTrainingOpponentUser(int level)
    {
      SMAILevel smAILevel = StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMAILevel", "Level", level) as SMAILevel;
      // Seeded with the current millisecond, so the seed is always 0 to 999.
      Random rnd = new Random(DateTime.Now.Millisecond);
      
      var classId = "sackman";
      var playerNameKey = "training_opponent_name";
      // Next(0, 4) yields 0 to 3; case 0 keeps the sackman defaults set above.
      switch (rnd.Next(0, 4))
      {
        case 0:
          break;
        case 1:
          classId = "fisherman";
          playerNameKey = "fisherman_name";
          break;
        case 2:
          classId = "rogue";
          playerNameKey = "thief_name";
          break;
        case 3:
          classId = "gladiator";
          playerNameKey = "gladiator_name";
          break;
      }

      SMFighterClass smFighterClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(classId);
      User user = new User(-3, LocalisationManager.GetLocale(playerNameKey));
      UserData playerDetails = new UserData();
      playerDetails.id = user.Id;
      playerDetails.name = user.Name;
      playerDetails.fighter = new FighterData();
      playerDetails.fighter.dyes = new FighterDyeData[0];
      playerDetails.fighter.emotes = new FighterEmoteData[0];
      playerDetails.fighter.equipments = new FighterEquipmentData[0];
      user.Init(playerDetails, null);

      List<SMTactic> tacticList = new List<SMTactic>();
      List<SMTactic> specialTacticList = new List<SMTactic>();
      foreach (var t in TacticManager.Tactics.Values)
      {
        // A tactic with no FighterClass list is open to every class.
        if ((t.FighterClass == null || t.FighterClass.Contains(smFighterClass)) && t.Selectable)
        {
          if (t.Special)
          {
            specialTacticList.Add(t);
          }
          else
          {
            tacticList.Add(t);
          }
        }
      }

      List<BasicFighterTacticData> tactics = new List<BasicFighterTacticData>();

      // GetRandomTactics removes each pick from the list it receives, so these lists need at least
      // 7 and 1 entries; with fewer, indexing the emptied list throws.
      tactics.AddRange(this.GetRandomTactics(tacticList, 7, smAILevel.AiLevel));
      tactics.AddRange(this.GetRandomTactics(specialTacticList, 1, smAILevel.AiLevel));

      SMEquipment[] equipments = StaticModelManager.GetStaticModel<SMEquipment>().Values.ToArray<SMEquipment>();

      List<BasicFighterEquipmentData> smEquipments = new List<BasicFighterEquipmentData>();
      for (int i = 0; i < 3; i++)
      {
        // With requireUnlock false, the filter keeps only equipment whose InitialSelected is true,
        // whose Type equals the loop index 0, 1 or 2, and whose class list includes this class or
        // is null.
        bool requireUnlock = false;
        List<SMEquipment> equipmentList = new List<SMEquipment>();
        for (int j = 0; j < equipments.Length; j++)
        {
          if ((equipments[j].FighterClass == null || equipments[j].FighterClass.Contains(smFighterClass)) && equipments[j].Type == i && equipments[j].InitialSelected == !requireUnlock)
          {
            equipmentList.Add(equipments[j]);
          }
        }

        BasicFighterEquipmentData e = new BasicFighterEquipmentData();
        // If no equipment matched this type, Next(0, 0) returns 0 and indexing the empty list
        // throws.
        e.id = equipmentList[rnd.Next(0, equipmentList.Count)].Id;
        e.level = 1;
        e.index = i;
        smEquipments.Add(e);
      }

      BasicFighterData fighter = new BasicFighterData();

      fighter.classId = classId;
      // Requires the class to define at least two initial dyes.
      fighter.dye0Id = smFighterClass.InitialDyes[0];
      fighter.dye1Id = smFighterClass.InitialDyes[1];
      fighter.dyes = new FighterDyeData[2];
      fighter.dyes[0] = new FighterDyeData();
      fighter.dyes[0].id = fighter.dye0Id;
      fighter.dyes[1] = new FighterDyeData();
      fighter.dyes[1].id = fighter.dye1Id;
      fighter.equipments = smEquipments.ToArray();
      fighter.tactics = tactics.ToArray();
      fighter.elo = 0;
      fighter.level = smAILevel.AiLevel;
      fighter.xp = 0;
      fighter.rank = 11;
      fighter.rankPoints = 0;

      user.Fighter.Init(fighter, user.Name);

      return user;
    }
    
    private BasicFighterTacticData[] GetRandomTactics(List<SMTactic> list, int count, int level)
    {
      // Draws without replacement: each pick is removed from the caller's list, so the next index
      // stays inside the shrinking list. Entry i gets index i, the given level and zero xp.
      Random rnd = new Random(DateTime.Now.Millisecond);
      BasicFighterTacticData[] tacticArray = new BasicFighterTacticData[count];
      for (int i = 0; i < count; i++)
      {
        int index = rnd.Next(0, list.Count);
        SMTactic tactic = list[index];
        BasicFighterTacticData fighterTactic = new BasicFighterTacticData();
        fighterTactic.id = tactic.Id;
        fighterTactic.index = i;
        fighterTactic.level = level;
        fighterTactic.xp = 0;
        tacticArray[i] = fighterTactic;
        list.RemoveAt(index);
      }
      return tacticArray;
    }

    private FightControllerConfig GetConfig()
    {
      // The player is always on team 0 at the left and the generated opponent on team 1, both with
      // the same rotation. The arena is the one for the player's current rank.
      User opponentUser = CreateTrainingOpponentUser(Global.AILevel);

      FightControllerConfig controllerConfig = new FightControllerConfig();
      controllerConfig.userAtLeft = true;
      controllerConfig.seed = DateTime.Now.Millisecond;
      controllerConfig.teams = new TeamConfig[2];
      controllerConfig.teams[0] = new TeamConfig(0, 0);
      controllerConfig.teams[1] = new TeamConfig(1, 1);
      controllerConfig.teams[0].AddFighter(new FighterConfig(Global.User, new Point3D(90, 180, 90), Global.User.Fighter.ClassId, true, -1));
      controllerConfig.teams[1].AddFighter(new FighterConfig(opponentUser, new Point3D(90, 180, 90), opponentUser.Fighter.ClassId, true, -1));

      controllerConfig.cooperative = false;
      controllerConfig.observer = false;
      controllerConfig.arenaId = arenaManager.GetCurrentArenaForRank(this.user.Fighter.Rank).Id;
      controllerConfig.tournament = false;
      controllerConfig.training = true;
      
      return controllerConfig;
    }

    private void OnSelectSuccess(object obj)
    {
      ViewUtils.HideSpinnerLoadingPanel();
      ExecuteTraining();
    }
    
    private void OnSelectFail()
    {
      ViewUtils.HideSpinnerLoadingPanel();
    }

    /// <summary>
    /// The frame rate cap applies on every activation. The camera snapshot, training button
    /// visibility and initial position run only when force is true.
    /// </summary>
    public override void Activate(object passthroughData, bool force)
    {
      menuFighterView = GameObject.FindObjectOfType<MenuFighterView>();
      
      // set target frame rate
      Application.targetFrameRate = ConfigManager.GetConfig<int>("capped_frame_rate");
      if (!force)
      {
        return;
      }

      cameraController.GetCamera<MainMenuCamera>().CreateSnapshot();
      view.HandleTrainingButtonVisibility();
      
      // A boxed float passthrough is read as the initial position; a passthrough of any other type
      // is ignored.
      if (passthroughData != null && passthroughData.GetType() == typeof(Single))
      {
        var position = (float)passthroughData;
        view.SetInitialPosition(position);
      }
    }

    private void OnMainViewChanged(ViewType previousView, ViewType newView)
    {
      // Reacts only when the view being left is this panel.
      if (previousView != view.ViewType)
      {
        return;
      }
      
      if (classTacticsWorkingModel.HasClassIndexChanged && menuFighterView != null)
      {
        menuFighterView.UpdateFighter(customiseWorkingModel.ClassIndex);  
      }
      
      if (classTacticsWorkingModel.HasChanged)
      {
        // Sends a snapshot of the working model. Only an error callback is supplied, and it shows
        // a generic unable-to-save-tactics popup.
        selectClassTacticsNetworkCommand.Execute(null, delegate (ServerError e)
        {
          popupFactory.CreatePopup<ErrorPopupView.Data>(new ErrorPopupView.Data("error_generic_title", "error_unable_to_save_tactics", "ok"));
        }, classTacticsWorkingModel.Snapshot());  
      }
    }
    
    public override void Deactivate(bool force)
    {
      Application.targetFrameRate = ConfigManager.GetConfig<int>("target_frame_rate");
    }
  }
}
