/*
 * Drives the deck-editing screen. On activation it syncs the class tactics working model from the
 * user. It then fills the view with the deck for the current class index and with the available
 * and undiscovered cards, and wires view and signal handlers that Deactivate unhooks. A two-state
 * machine governs taps. In Normal, a tapped card opens its toolbox, info view or unlock text.
 * Using a tactic moves to SwapCard, where the next tapped deck card is swapped with the chosen
 * card in both the view and the working model. Changing class rebuilds both card lists. While the
 * tutorial is incomplete, it also registers DLS actions and dispatches DLS events at key steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Audio;
using Pellabex.DLS;
using Pellabex.Quaneno.Controller;
using Pellabex.Quaneno.Net;
using Pellabex.Signals;
using Pellabex.UI;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno.Controller
{
  public class DeckController : ControllerBase<DeckView>
  {
    [Inject] Dictionary<string, SMTactic>                   smTactics;
    [Inject] Dictionary<string, SMTacticRarity>             smTacticRarities;
    [Inject] User                                           user;
    [Inject] ClassTacticsWorkingModel                       workingModel;
    [Inject] CustomiseWorkingModel                          customiseWorkingModel;
    [Inject] BackgroundClickSignal                          backgroundClickSignal;
    [Inject] UseTacticSignal                                useTacticSignal;
    [Inject] RefreshViewSignal                              refreshViewSignal;
    [Inject] ChangeViewCommand                              changeViewCommand;
    [Inject] PopupFactory                                   popupFactory;
    [Inject] ViewLauncher                                   viewLauncher;
    [Inject] MainViewChangedSignal.Trigger                  mainViewChangedTrigger;
    [Inject] RefreshRoostersSignal.Trigger                  refreshRoostersTrigger;

    /// <summary>
    /// Normal shows the found and to-discover lists with scrolling on. SwapCard hides them, scrolls
    /// to the deck and locks scrolling while the player picks the deck card to replace.
    /// </summary>
    private enum State { Normal, SwapCard }

    private State state;
    /// <summary>
    /// The card waiting to enter the deck during a swap. OnRequestUseTactic or ShowSwappableCards
    /// sets it, and CancelSwap clears it.
    /// </summary>
    private TacticCard cardToAddToDeck;
    private TacticCard cardToRemoveFromDeck;
    /// <summary>
    /// Recorded on each Normal-state card tap so the info and upgrade views can open from that
    /// card's position.
    /// </summary>
    private Transform lastSourceTransform;

    public override void Initialise()
    {
      base.Initialise();
      ChangeState(State.Normal);
    }

    /// <summary>
    /// These subscriptions must mirror the removals in Deactivate, because adding the same handler
    /// twice to a C# event makes it run twice per raise.
    /// </summary>
    public override void Activate(object passthroughData, bool force)
    {
      backgroundClickSignal.Event += OnBackgroundClick;
      useTacticSignal.Event += OnUseTacticSignal;
      refreshViewSignal.Event += OnRefreshView;      

      view.Reset();
      ChangeState(State.Normal);

      // The working model is synced before the deck selection buttons and cards are built, since
      // those read ClassIndex and WorkingTactics from it.
      PopulateWorkingModel();
      view.PopulateDeckSelectionButtons();
      view.SelectDeck(workingModel.ClassIndex);

      // Populate tactics
      PopulateAvailableCards();
      PopulateDeck();

      view.DeckChangeRequest += OnDeckChangeRequest;

      // View events
      view.TacticCardSelect   += OnTacticCardSelect;
      view.RequestTacticInfo  += OnRequestTacticInfo;
      view.RequestUseTactic   += OnRequestUseTactic;
      view.RequestUpgradeTactic += OnRequestUpgradeTactic;
      view.GoToMap            += OnGoToMap;

      // The tutorial hooks exist only while the tutorial is incomplete. ON_DOJO_ENTER is
      // dispatched after all of them are registered.
      if (Global.TutorialComplete == false) 
      {
        DLSManager.RegisterAction<int>("Dojo.HideDeckCard", view.DLS_HideDeckCard);
        DLSManager.RegisterAction<int>("Dojo.ShowDeckCard", view.DLS_ShowDeckCard);
        DLSManager.RegisterAction<string>("Dojo.AddCardToFind", DLS_AddFakeCardToFind);
        DLSManager.RegisterAction<string>("Dojo.RemoveCardToFind", view.DLS_RemoveFakeCardToFind);
        DLSManager.RegisterAction<int>("Dojo.ShowPulse", view.DLS_ShowPulseEffect);
        DLSManager.RegisterAction<int>("Dojo.HidePulse", view.DLS_HidePulseEffect);
        DLSManager.RegisterAction("Dojo.EnableScroll", view.EnableScroll);
        DLSManager.RegisterAction("Dojo.DisableScroll", view.DisableScroll);
        DLSManager.RegisterAction<float, float>("Dojo.SetScrollPosition", view.AutoScroll);
        DLSManager.RegisterAction<float, float>("Dojo.ScrollToPosition", view.ScrollToPosition);
        
        DLSManager.DispatchEvent("ON_DOJO_ENTER");
      }
    }

    private void PopulateWorkingModel() 
    {
      workingModel.SyncDataToUser(false);
    }

    public override void Deactivate(bool force) 
    {
      backgroundClickSignal.Event -= OnBackgroundClick;
      useTacticSignal.Event -= OnUseTacticSignal;
      refreshViewSignal.Event -= OnRefreshView;

      // View events
      view.DeckChangeRequest -= OnDeckChangeRequest;
      view.TacticCardSelect -= OnTacticCardSelect;
      view.RequestTacticInfo -= OnRequestTacticInfo;
      view.RequestUseTactic -= OnRequestUseTactic;
      view.RequestUpgradeTactic -= OnRequestUpgradeTactic;
      view.GoToMap -= OnGoToMap;

      if (Global.TutorialComplete == false) 
      {        
        DLSManager.Unregister("Dojo.HideDeckCard");
        DLSManager.Unregister("Dojo.ShowDeckCard");
        DLSManager.Unregister("Dojo.AddCardToFind");
        DLSManager.Unregister("Dojo.RemoveCardToFind");
        DLSManager.Unregister("Dojo.ShowPulse");
        DLSManager.Unregister("Dojo.HidePulse");
        DLSManager.Unregister("Dojo.EnableScroll");
        DLSManager.Unregister("Dojo.DisableScroll");
        DLSManager.Unregister("Dojo.SetScrollPosition");
        DLSManager.Unregister("Dojo.ScrollToPosition");
      }
      // Leaving mid-swap restores the Normal layout: toolbox and swap card hidden, lists shown,
      // scrolling re-enabled.
      ChangeState(State.Normal);
    }

    /// <summary>
    /// A background tap abandons a pending swap; in Normal state it has no effect here.
    /// </summary>
    private void OnBackgroundClick() 
    {
      if (state == State.SwapCard)
      {
        CancelSwap();
      }
    }

    private void OnRefreshView()
    {
      view.Refresh();
    }

    private void OnGoToMap()
    {
      changeViewCommand.Execute(ViewType.MapView, null, true);
    }

    private void CancelSwap() 
    {
      cardToRemoveFromDeck = null;
      cardToAddToDeck = null;
      ChangeState(State.Normal);
    }

    /// <summary>
    /// Lets other code request a tactic use through the signal. The view is passed as the source so
    /// the special-card path can cast it to DeckView.
    /// </summary>
    private void OnUseTacticSignal(TacticCard tacticCard)
    {
      OnRequestUseTactic(view, tacticCard);
    }

    private void OnRequestUseTactic(object source, TacticCard tacticCard) 
    {
      DLSManager.DispatchEvent("ON_TACTIC_USE");

      // A card with no limitedClass suits any class. Otherwise its class Id must equal the working
      // model's ClassId, or the switch-class popup is shown instead.
      bool classIsNotRequiredOrApplies = tacticCard.limitedClass == null || (tacticCard.limitedClass != null && tacticCard.limitedClass.Id == workingModel.ClassId);
      
      if (classIsNotRequiredOrApplies) 
      {
        // A special card skips the highlight step. The state moves to SwapCard and the deck's
        // special card is selected straight away, so OnTacticCardSelect completes the swap in the
        // same call.
        if (tacticCard.IsSpecial == true) 
        {
          cardToAddToDeck = tacticCard;
          ChangeState(State.SwapCard);

          var deckSpecial = view.GetDeckSpecial();
          OnTacticCardSelect((DeckView)source, deckSpecial.Card, deckSpecial.gameObject.transform);
        } 
        else 
        {
          ShowSwappableCards(tacticCard);
        }
      } 
      else 
      {
        view.ShowSwitchClassPopUp(tacticCard.limitedClass, tacticCard.TacticNameKey);
      }
    }

    private void ShowSwappableCards(TacticCard tacticCard) 
    {
      cardToAddToDeck = tacticCard;

      // First throws if the static model holds no tactic with the card's Id.
      var smTacticToUse = smTactics.Values.First(t => t.Id == cardToAddToDeck.Id);

      // Get those tactics which are in the deck
      var deckFighterTactics = workingModel.WorkingTactics.Where(t => t.Indices[workingModel.ClassIndex] > -1);

      // Get those valid static model tactics for type
      var availableFighterTactics = smTactics.Values
        .Where(smTactic => deckFighterTactics.Any(deckTactic => (deckTactic.Id == smTactic.Id)) && smTactic.Special == smTacticToUse.Special).Select(t => t.Id);

      // Only deck tactics whose static Special flag matches the incoming card are highlighted, so
      // a normal card replaces a normal one. A tactic counts as in the deck when its Indices entry
      // for the current class index is above -1.
      view.AddHighlightToDeckCards(availableFighterTactics);
      view.ShowSwapCard(tacticCard);
      ChangeState(State.SwapCard);
    }

    /// <summary>
    /// Only applies the view layout for the new state. The pending swap cards are left untouched;
    /// CancelSwap clears them.
    /// </summary>
    private void ChangeState(State newState) 
    {
      state = newState;

      switch (state)
      {
        case State.Normal:
          view.HideTacticCardToolbox();
          view.HideSwapCard();
          view.ShowCardsFound();
          view.ShowCardsToDiscover();
          view.RemoveHighlightFromDeckCards();
          view.EnableScroll();
          break;
        case State.SwapCard:
          view.HideCardsFound();
          view.HideCardsToDiscover();
          view.ScrollToDeck();
          view.DisableScroll();
          break;
        default:
          throw new ArgumentOutOfRangeException();
      }
    }

    private void OnRequestTacticInfo(GameObject source, TacticCard tacticCard) 
    {
      // Reads lastSourceTransform, so a card must have been tapped earlier. The info view gets
      // that position, the current scroll position and the card.
      TacticInfoView.Data data = new TacticInfoView.Data(lastSourceTransform.position, view.GetScrollPosition(), tacticCard);
      changeViewCommand.Execute(ViewType.TacticInfo, data, false);
    }

    private void OnRequestUpgradeTactic(GameObject source, TacticCard tacticCard)
    {
      // Example: with 500 soft currency and an upgrade cost of 500, the upgrade view opens; at 499
      // the out-of-currency popup for gold appears instead.
      if (user.SoftCurrency >= tacticCard.UpgradeCost)
      {
        view.HideTacticCardToolbox();

        var data = new MoveUpgradeView.Data(lastSourceTransform.position, view.GetScrollPosition(), tacticCard);
        mainViewChangedTrigger.Fire(ViewType.DojoPanel, ViewType.MoveUpgradeView);
        viewLauncher.ChangeView(ViewType.MoveUpgradeView, data, true);
      }
      else
      {
        popupFactory.CreatePopup<OutOfCurrencyPopupView.Data>(new OutOfCurrencyPopupView.Data("gold", false));
      }
    }

    private void OnTacticCardSelect(DeckView source, TacticCard tacticCard, Transform sourceTransform)
    {
      // In Normal state a tap fires the rooster refresh and records the card's transform. It then
      // shows the toolbox for found cards, the info view for unlocked but unfound cards, and
      // unlock text otherwise.
      if (state == State.Normal)
      {
        refreshRoostersTrigger.Fire();
        
        lastSourceTransform = sourceTransform;
        if (tacticCard.IsFound)
        {
          view.ShowTacticCardToolbox(new TacticCardToolboxData(tacticCard, sourceTransform));
        }
        else if (tacticCard.IsUnlocked == true)
        {
          OnRequestTacticInfo(sourceTransform.gameObject, tacticCard);
        }
        else
        {
          view.ShowUnlockText(tacticCard);
        }
      }
      else if (state == State.SwapCard)
      {
        // In SwapCard state the tapped card is the one leaving the deck. The view swaps first,
        // then the working model, then the available list is rebuilt so the removed card reappears
        // there and the added one leaves it.
        DLSManager.DispatchEvent("ON_TACTIC_ADDED_TO_DECK");

        cardToRemoveFromDeck = tacticCard;
        AudioManager.TriggerAudioEvent("uiTacticSelect");
        view.SwapCards(cardToRemoveFromDeck, cardToAddToDeck);
        workingModel.SwapTactics(cardToRemoveFromDeck.Id, cardToAddToDeck.Id);
        PopulateAvailableCards();
        ChangeState(State.Normal);
      }
    }

    /// <summary>
    /// Both working models switch to the new class index before the lists are rebuilt, because
    /// PopulateAvailableCards and PopulateDeck read ClassIndex. Normal state is set both before and
    /// after the rebuild.
    /// </summary>
    private void OnDeckChangeRequest(string snapTargetName, int index) 
    {
      DLSManager.DispatchEvent("ON_FIGHTER_SELECTED_" + index);
      ChangeState(State.Normal);
      workingModel.SetClass(index);
      customiseWorkingModel.SetClass(index);
      PopulateAvailableCards();
      PopulateDeck();
      ChangeState(State.Normal);
      view.SnapToObject(snapTargetName);
    }

    private void PopulateAvailableCards() 
    {
      // Add "Found" cards.
      view.ClearAvailableCards();

      // Walks every selectable static tactic. Those selected for the current class are skipped
      // because they sit in the deck. Those in the working model become found cards at the
      // fighter's level, and the rest become level-1 cards to find.
      var smAvailableTactics = smTactics.Values.Where(t => t.Selectable == true).ToList();
      for (var i = 0; i < smAvailableTactics.Count; i += 1)
      {
        var smAvailableTactic = smAvailableTactics[i];

        var rarity = smTacticRarities[smAvailableTactic.Rarity.Id];

        var tactic = workingModel.WorkingTactics.FirstOrDefault(t => t.Id == smAvailableTactic.Id);

        var fighterTactic = user.Fighter.tactics.FirstOrDefault(t => t.Id == smAvailableTactic.Id);
        
        if (tactic != null && tactic.IsSelected(workingModel.ClassIndex))
        {
          continue;
        }

        if (tactic != null)
        {
          // fighterTactic.Level is read without a null check, so any working tactic must also
          // exist in user.Fighter.tactics. A found card is added only when parameters exist for
          // that level.
          var parameters = TacticManager.GetTacticParameters(smAvailableTactic.Id, fighterTactic.Level);
          if (parameters != null)
          {
            var card = new TacticCard(tactic, fighterTactic, smAvailableTactic, parameters, rarity, true, user.SoftCurrency, workingModel.ClassIndex);
            view.AddAvailableCard(card);
          }
        }
        else
        {
          var parameters = TacticManager.GetTacticParameters(smAvailableTactic.Id, 1);
          var card = new TacticCard(smAvailableTactic, parameters, smAvailableTactic.Rarity, isFound: false);
          view.AddCardToFind(card);
        }
      }

      // Cards are organised once, after every card has been added.
      view.OrganiseCards();
      view.ShowCardsFound();
    }

    private void PopulateDeck()
    {
      view.ClearDeck();
     
      // Each deck card is placed at the slot stored in its Indices entry for the current class
      // index, not at its position in this list.
      var deckFighterTactics = workingModel.WorkingTactics.Where(t => t.IsSelected(workingModel.ClassIndex)).ToList();

      for (var i = 0; i < deckFighterTactics.Count; i += 1)
      {
        var workingDeckTactic = deckFighterTactics[i];

        var fighterTactic = user.Fighter.tactics.Find(t => t.Id == workingDeckTactic.Id);
        // Both lookups use the dictionary indexer, which throws if the tactic Id or rarity Id is
        // missing.
        var smTactic = smTactics[fighterTactic.Id];
        var rarity = smTacticRarities[smTactic.Rarity.Id];

        var parameters = TacticManager.GetTacticParameters(smTactic.Id, fighterTactic.Level);
        if (parameters != null)
        {
          var card = new TacticCard(workingDeckTactic, fighterTactic, smTactic, parameters, rarity, true, user.SoftCurrency, workingModel.ClassIndex);

          view.AddCardToDeck(workingDeckTactic.Indices[workingModel.ClassIndex], card);
        }
      }
    }

    /// <summary>
    /// Tutorial action that adds a level-1 undiscovered card for the given Id. An unknown Id logs
    /// an error and adds nothing. Unlike PopulateAvailableCards, it organises cards after this
    /// single add.
    /// </summary>
    private void DLS_AddFakeCardToFind(string tacticId) 
    {
      var smTactic = smTactics.Values.FirstOrDefault(t => t.Id == tacticId);
      if (smTactic == null) 
      {
        Debug.LogError(string.Format("Cannot find tactic ID: {0}", tacticId));
        return;
      }

      var parameters = TacticManager.GetTacticParameters(smTactic.Id, 1);
      var card = new TacticCard(smTactic, parameters, smTactic.Rarity, isFound: false);
      view.AddCardToFind(card);
      view.OrganiseCards();
    }
  }
}
