/*
 * Runs the tactic deck screen: the deck card slots, the found and still-to-discover card lists
 * inside a horizontal scroll, one button per selectable fighter class, and a toolbox for the
 * chosen card. Card views are taken from a pool that PreloadCards creates, so it must run before
 * any method that adds or clears cards. The view changes no game data itself; user actions leave
 * through events such as DeckChangeRequest, TacticCardSelect and RequestUseTactic for a listener
 * to handle. A deck switch from a popup arrives through SwitchDeckSignal, selects the radio
 * button, and carries a snap target name into the next DeckChangeRequest, after which the name
 * falls back to DECK_CONTAINER.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Pellabex.Assets;
using Pellabex.Extensions;
using Pellabex.Quaneno;
using Pellabex.Quaneno.Enjin;
using Pellabex.Signals;
using Pellabex.UI;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
    public class DeckView : ViewBase
    {
        /// <summary>
        /// Default snap target name that is sent with each deck change not started from the switch
        /// popup.
        /// </summary>
        public const string DECK_CONTAINER = "DeckContainer"; 

        [SerializeField]
        private float autoScrollPadding = 40f;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private RectTransform scrollContainer;

        /// <summary>
        /// Indexed by deck position in AddCardToDeck and the DLS_ methods; an index outside the
        /// array throws.
        /// </summary>
        [SerializeField]
        private Transform[] tacticCardSlots;

        [SerializeField]
        private TacticCardView tacticCardViewPrefab;

        [SerializeField]
        private Transform cardsFoundContainer;

        [SerializeField]
        private Transform cardsToDiscoverContainer;

        [SerializeField]
        private RectTransform deckContainer;

        [SerializeField]
        private RadioButtonGroup deckSelectionGroup;

        [SerializeField]
        private TacticCardToolboxView tacticCardToolboxView;

        [SerializeField]
        private TacticCardSwapView tacticCardSwapView;

        [SerializeField]
        private GameObject vanishingTextPrefab;

        [Inject]
        private PopupFactory popupFactory;

        [Inject]
        private SwitchDeckSignal switchDeckSignal;

        /// <summary>
        /// Both lists hold every view taken from cardPool, so the Clear methods can return each one
        /// and remove its handler.
        /// </summary>
        private List<TacticCardView> cardsInDeck = new List<TacticCardView>();
        private List<TacticCardView> availableCards = new List<TacticCardView>();

        private GameObjectPool cardPool;

        private string snapTargetName;

        /// <summary>
        /// 0 means no saved position; Reset applies a non-zero value once and then clears it.
        /// </summary>
        private float initialScrollXPosition;

        /// <summary>
        /// Return is overridden with an empty body, so a returned view keeps its parent and active
        /// state; callers deactivate it themselves where needed. Get switches an inactive item back
        /// on after the base call, so views hidden in PreloadCards come back visible.
        /// </summary>
        private class CardFactory : Pellabex.Utils.GameObjectFactory
        {
            public CardFactory(string prefabPath) : base(prefabPath) { }
            public CardFactory(GameObject prefab) : base(prefab) { }
            
            public override void Return(GameObject item)
            {
            }

            public override void Get(GameObject item)
            {
                base.Get(item);

                if (!item.gameObject.activeSelf)
                    item.gameObject.SetActive(true);
            }
        }

        #region IView overrides

        public override ViewType ViewType
        {
            get { return ViewType.TacticSelection; }
        }

        #endregion

        #region Event Delegates

        public delegate void DeckChangedEventHandler(string snapTargetName, int index);
        public event DeckChangedEventHandler DeckChangeRequest;

        public delegate void TacticCardSelectEventHandler(DeckView source, TacticCard tacticCard, Transform sourceTransform);
        public event TacticCardSelectEventHandler TacticCardSelect;

        public delegate void RequestUseTacticEventHandler(DeckView source, TacticCard tacticCard);
        public event RequestUseTacticEventHandler RequestUseTactic;

        public delegate void RequestTacticInfoEventHandler(GameObject source, TacticCard tacticCard);
        public event RequestTacticInfoEventHandler RequestTacticInfo;

        public delegate void RequestUpgradeTacticEventHandler(GameObject source, TacticCard tacticCard);
        public event RequestUpgradeTacticEventHandler RequestUpgradeTactic;

        public delegate void GoToMapDelegate();
        public GoToMapDelegate GoToMap;

        #endregion

        #region Unity lifecycle

        /// <summary>
        /// Subscribes to the radio group, the toolbox buttons and the switch-deck signal, hides the
        /// toolbox and swap card, and moves the scroll content to x 0 while keeping its y.
        /// </summary>
        public override void Initialise()
        {
            snapTargetName = DECK_CONTAINER;
            deckSelectionGroup.RadioButtonGroupChanged += OnDeckChangeRequest;

            tacticCardToolboxView.Hide();
            tacticCardToolboxView.InfoButtonClick += OnToolboxInfoButtonClick;
            tacticCardToolboxView.UseButtonClick += OnToolboxUseButtonClick;
            tacticCardToolboxView.UpgradeButtonClick += OnToolboxUpgradeButtonClick;
            
            switchDeckSignal.Event += ChangeDeckFromPopUp;

            HideSwapCard();
            scrollContainer.localPosition = new Vector3(0f, scrollContainer.localPosition.y);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // cardPool is null if PreloadCards never ran.
            if (cardPool != null)
                cardPool.Clear();
        }

        #endregion

        #region Population

        /// <summary>
        /// Reset destroys every deck selection button, so PopulateDeckSelectionButtons must run
        /// again before the view is shown next time.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            Reset();
        }

        /// <summary>
        /// Builds one button per selectable fighter class, in the order the static model dictionary
        /// enumerates, so radio button indices follow that order. Unlocked classes get a button
        /// named with the fighter id. Locked ones get an empty button named with the running index,
        /// which counts only selectable classes: with A unlocked, B not selectable and C locked,
        /// the buttons are DeckSelectionButton_A and EmptyDeckSelectionButton_1.
        /// </summary>
        public void PopulateDeckSelectionButtons()
        {
            Dictionary<string, SMFighterClass> staticModel = StaticModelManager.GetStaticModel<SMFighterClass>();

            int index = 0;
            foreach (KeyValuePair<string, SMFighterClass> entry in staticModel)
            {
                string fighterId = entry.Key;
                SMFighterClass fighterClass = entry.Value;

                if (!fighterClass.Selectable)
                    continue;

                GameObject deckSelectionButton;
                if (FighterUnlocked(fighterId))
                {
                    deckSelectionButton = GameObjectUtils.InstantiatePrefab("Meta/DeckSelectionButton", string.Format("DeckSelectionButton_{0}", fighterId), deckSelectionGroup.transform);
                    var buttonScript = deckSelectionButton.GetComponent<DeckSelectionButtonView>();
                    buttonScript.Init(StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterId));
                }
                else
                {
                    deckSelectionButton = GameObjectUtils.InstantiatePrefab("Meta/EmptyDeckSelectionButton", string.Format("EmptyDeckSelectionButton_{0}", index), deckSelectionGroup.transform);
                    var buttonScript = deckSelectionButton.GetComponent<LockedDeckSelectionButtonView>();
                    buttonScript.Init(StaticModelManager.GetStaticModelObject<SMFighterClass>(fighterId));
                    buttonScript.OnButtonClick += OnLockedDeckButtonClick;
                }

                index++;
            }

            // The group is updated after all buttons are created, so it registers the new
            // children.
            deckSelectionGroup.UpdateButtons();
            deckSelectionGroup.EnableAll();
        }

        /// <summary>
        /// The level shown is the Index of the first map node that unlocks this class, plus one; a
        /// node with Index 4 gives 5. If no node matches, the level stays 0.
        /// </summary>
        private void OnLockedDeckButtonClick(string fighterId)
        {
            int level = 0;
            var mapNodes = StaticModelManager.GetStaticModel<SMMapNode>();
            foreach (var mapNode in mapNodes.Values)
            {
                var fighterClass = mapNode.FighterClassUnlock;
                if (fighterClass != null && fighterClass.Id == fighterId)
                {
                    level = mapNode.Index + 1;
                    break;
                }
            }

            var data = new ErrorPopupView.Data(
                            LocalisationManager.GetLocale("fighter_locked_popup_title"),
                            LocalisationManager.GetFormattedLocale("fighter_locked_popup_content", level),
                            LocalisationManager.GetLocale("go_to_map_label"), FighterClassGoToMap,
                            LocalisationManager.GetLocale("cancel"), null, true
                        );
                        
            // The confirm button calls FighterClassGoToMap, and cancel has no callback.
            popupFactory.CreatePopup<ErrorPopupView.Data>(data);
        }

        void FighterClassGoToMap()
        {
            if (GoToMap != null)
                GoToMap();
        }

        /// <summary>
        /// Linear scan of the class ids the user owns, compared as strings.
        /// </summary>
        private bool FighterUnlocked(string fighterId)
        {
            UserFighter userFighter = Global.User.Fighter;
            for (int i = 0; i < userFighter.ClassIds.Length; ++i)
            {
                if (userFighter.ClassIds[i] == fighterId)
                {
                    return true;
                }
            }
            return false;
        }

        public void ScrollToDeck()
        {
            scrollContainer.anchoredPosition = new Vector2(0f, scrollContainer.anchoredPosition.y);
        }

        public void HideCardsFound()
        {
            cardsFoundContainer.gameObject.SetActive(false);
        }

        public void HideCardsToDiscover()
        {
            cardsToDiscoverContainer.gameObject.SetActive(false);
        }

        public void RemoveHighlightFromDeckCards()
        {
            cardsInDeck.ForEach(delegate (TacticCardView card)
            {
                card.RemoveSwapHighlight();
                card.Enable();
            });
        }

        /// <summary>
        /// Cards whose id is in the set get the swap highlight and every other deck card is
        /// disabled; RemoveHighlightFromDeckCards undoes both for all cards.
        /// </summary>
        public void AddHighlightToDeckCards(IEnumerable<string> cardsToHighlight)
        {
            cardsInDeck.ForEach(delegate (TacticCardView card)
            {
                if (cardsToHighlight.Contains(card.Card.Id))
                    card.AddSwapHighlight();
                else
                    card.Disable();
            });
        }

        /// <summary>
        /// Reuses the deck view that holds cardToRemove, so the new card keeps the same slot. First
        /// throws if no deck view holds that card.
        /// </summary>
        public void SwapCards(TacticCard cardToRemove, TacticCard cardToAdd)
        {
            var tacticCardViewToRemove = cardsInDeck.First(tacticCardView => tacticCardView.Card == cardToRemove);

            tacticCardViewToRemove.SetCard(cardToAdd);
        }

        /// <summary>
        /// The found container is shown only when at least one available card is found.
        /// </summary>
        public void ShowCardsFound()
        {
            Refresh();
            var availableCardsFound = availableCards.Where(tactic => tactic.Card.IsFound).ToList();
            cardsFoundContainer.gameObject.SetActive(availableCardsFound.Count > 0);
        }

        public void ShowCardsToDiscover()
        {
            Refresh();
            cardsToDiscoverContainer.gameObject.SetActive(true);
        }

        public void ShowSwapCard(TacticCard tacticCard)
        {
            tacticCardSwapView.Show(tacticCard);
        }

        public void HideSwapCard()
        {
            tacticCardSwapView.Hide();
        }

        /// <summary>
        /// Uses the saved scroll x if one was set, otherwise goes back to x 0, and in both cases
        /// destroys the deck selection buttons.
        /// </summary>
        public void Reset()
        {
            if (initialScrollXPosition != 0f)
            {
                scrollContainer.anchoredPosition = new Vector2(initialScrollXPosition, scrollContainer.anchoredPosition.y);
                initialScrollXPosition = 0f;
            } else {
                ScrollToDeck();
            }

            GameObjectUtils.DestroyAllChildren(deckSelectionGroup.gameObject);
            tacticCardToolboxView.Hide();
            HideSwapCard();
        }

        /// <summary>
        /// Clear the deck.
        /// </summary>
        public void ClearDeck()
        {
            // The handler is removed before the view goes back to the pool, so a reused view does
            // not raise selection twice. Because CardFactory.Return is empty, the views stay
            // active under their slots.
            foreach (TacticCardView tacticCardView in cardsInDeck)
            {
                tacticCardView.TacticCardSelect -= OnTacticCardSelect;
                cardPool.Return(tacticCardView.gameObject);
            }
            cardsInDeck.Clear();
        }

        public void ClearAvailableCards()
        {
            foreach (var tacticCardView in availableCards)
            {
                tacticCardView.TacticCardSelect -= OnTacticCardSelect;
                cardPool.Return(tacticCardView.gameObject);
            }

            availableCards.Clear();
        }

        /// <summary>
        /// Each slot is expected to hold at most one card, since the DLS_ methods act only on a
        /// slot's first child.
        /// </summary>
        public void AddCardToDeck(int index, TacticCard tacticCard)
        {
            Transform parent = tacticCardSlots[index];

            TacticCardView tacticCardView = InstantiateTacticCard(tacticCard, parent);
            tacticCardView.TacticCardSelect += OnTacticCardSelect;
            tacticCardView.SetCard(tacticCard);

            cardsInDeck.Add(tacticCardView);
        }

        public void AddAvailableCard(TacticCard tacticCard)
        {
            // Both available and not-yet-found cards start under cardsFoundContainer;
            // OrganiseCards later moves the not-found ones to cardsToDiscoverContainer.
            var tacticCardView = InstantiateTacticCard(tacticCard, cardsFoundContainer);
            tacticCardView.TacticCardSelect += OnTacticCardSelect;
            tacticCardView.SetCard(tacticCard);
            tacticCardView.ShowDarkBackground();
            tacticCardView.Enable();
            availableCards.Add(tacticCardView);
        }

        public void AddCardToFind(TacticCard tacticCard)
        {
            // Unlike AddAvailableCard, this does not call Enable on the view.
            var tacticCardView = InstatiateCardToFind(tacticCard, cardsFoundContainer);
            tacticCardView.TacticCardSelect += OnTacticCardSelect;
            tacticCardView.SetCard(tacticCard);
            tacticCardView.ShowDarkBackground();
            availableCards.Add(tacticCardView);
        }

        public void ShowTacticCardToolbox(TacticCardToolboxData data)
        {
            tacticCardToolboxView.Populate(data);
            tacticCardToolboxView.Show();
        }

        /// <summary>
        /// Returns the first special card in the deck, or null when there is none.
        /// </summary>
        public TacticCardView GetDeckSpecial()
        {
            foreach (TacticCardView tacticCardView in cardsInDeck)
            {
                if (tacticCardView.Card.IsSpecial)
                    return tacticCardView;
            }

            return null;
        }
        
        public void HideTacticCardToolbox()
        {
            tacticCardToolboxView.Hide();
        }

        public float GetScrollPosition()
        {
            return scrollContainer.anchoredPosition.x;
        }
        
        /// <summary>
        /// Organise the cards in the scrollable container. Available cards first.
        /// </summary>
        public void OrganiseCards()
        {
            var availableCardsFound = availableCards.Where(tactic => tactic.Card.IsFound).ToList();
            availableCardsFound = availableCardsFound.OrderBy(o => o.Card.IsSpecial).ToList();
            var availableCardsNotFound = availableCards.Where(tactic => !tactic.Card.IsFound).ToList();
            availableCardsNotFound = availableCardsNotFound.OrderByDescending(o => o.Card.UnlockRank).ToList();

            cardsFoundContainer.DetachChildren();
            cardsToDiscoverContainer.DetachChildren();

            foreach (var tacticCardView in availableCardsFound)
            {
                tacticCardView.transform.SetParent(cardsFoundContainer);
            }

            foreach (var tacticCardView in availableCardsNotFound)
            {
                tacticCardView.transform.SetParent(cardsToDiscoverContainer);
            }
        }

        public void Refresh()
        {
            availableCards.ForEach(delegate (TacticCardView tactic)
            {
                tactic.Refresh();
            });
            cardsInDeck.ForEach(delegate(TacticCardView card)
            {
                card.Refresh();
            });
        }

        public void DisableScroll()
        {
            scrollRect.enabled = false;
        }

        public void EnableScroll()
        {
            scrollRect.enabled = true;
        }

        public void SelectDeck(int deckIndex)
        {
            deckSelectionGroup.SetActiveButton(deckIndex);
        }

        #endregion
        #region Private

        /// <summary>
        /// Subtracting offset plus padding from the content x scrolls toward the card. A card 30
        /// units past the left edge gives -30 + -40, which raises x by 70; a card 25 units past the
        /// right edge gives 25 + 40, which lowers x by 65. The normalized position is then clamped
        /// to 0..1 so the content cannot scroll past either end.
        /// </summary>
        public void AutoScroll(float offset, float padding)
        {
            var currentPosition = scrollRect.content.anchoredPosition;
            currentPosition.x -= offset + padding;
            scrollRect.content.anchoredPosition = currentPosition;
            scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
        }

        private TacticCardView InstantiateTacticCard(TacticCard tacticCard, Transform parent)
        {
            var tacticCardView = cardPool.Get<TacticCardView>();
            tacticCardView.name = tacticCard.TacticNameKey;

            // false keeps the pooled view's local position, rotation and scale rather than its
            // world placement.
            tacticCardView.transform.SetParent(parent, false);

            return tacticCardView;
        }

        private TacticCardView InstatiateCardToFind(TacticCard tacticCard, Transform parent)
        {
            var tacticCardView = cardPool.Get<TacticCardView>();
            tacticCardView.name = tacticCard.TacticNameKey;

            tacticCardView.transform.SetParent(parent, false);
    
            return tacticCardView;
        }

        /// <summary>
        /// Info and Upgrade raise their event before the toolbox hides, while Use hides it first,
        /// so listeners see a different toolbox state in each case.
        /// </summary>
        private void OnToolboxInfoButtonClick(TacticCardToolboxView source, TacticCard tacticCard)
        {
            if (RequestTacticInfo != null)
                RequestTacticInfo(source.gameObject, tacticCard);

            source.Hide();
        }

        private void OnToolboxUseButtonClick(TacticCardToolboxView source, TacticCard tacticCard)
        {
            source.Hide();

            if (RequestUseTactic != null)
                RequestUseTactic(this, tacticCard);
        }

        private void OnToolboxUpgradeButtonClick(TacticCardToolboxView source, TacticCard tacticCard)
        {
            if (RequestUpgradeTactic != null)
                RequestUpgradeTactic(source.gameObject, tacticCard);

            source.Hide();
        }

        /// <summary>
        /// The snap target name is used for one request and then reset, so only a change that
        /// started from the switch popup carries a custom name.
        /// </summary>
        void OnDeckChangeRequest(int index)
        {
            if (DeckChangeRequest != null)
                DeckChangeRequest(snapTargetName, index);

            snapTargetName = DECK_CONTAINER;
        }

        /// <summary>
        /// The name is stored before the button is selected so that, if the group reports the
        /// change, the request that follows carries this name.
        /// </summary>
        void ChangeDeckFromPopUp(string snapTargetName, int index)
        {
            this.snapTargetName = snapTargetName;
            deckSelectionGroup.SetActiveButton(index);
        }

        /// <summary>
        /// Animates to position 0 over half a second, and only when the current normalized position
        /// is above 0.
        /// </summary>
        public void SnapToObject(string targetPanelName)
        {
            if (scrollRect.horizontalNormalizedPosition > 0f)
            {
                scrollRect.AnimateHorizontalNormalisedPosition(0f, 0.5f);
            }
        }

        /// <summary>
        /// Does nothing when the current normalized position is 0 or lower, even if xPosition
        /// differs from it.
        /// </summary>
        public void ScrollToPosition(float xPosition, float seconds)
        {
            if (scrollRect.horizontalNormalizedPosition > 0f)
            {
                scrollRect.AnimateHorizontalNormalisedPosition(xPosition, seconds);
            }
        }

        public void SetInitialPosition(float xPosition)
        {
            initialScrollXPosition = xPosition;
        }

        /// <summary>
        /// Both bounds are measured in this view's space, so their edges can be compared directly;
        /// a card that sticks out on either side is scrolled into view.
        /// </summary>
        private void OnTacticCardSelect(TacticCardView source)
        {
            var containerBounds = RectTransformUtils.CalculateRelativeRectTransformBounds(this.GetComponent<RectTransform>(), scrollRect.GetComponent<RectTransform>(), false);
            var sourceBounds = RectTransformUtils.CalculateRelativeRectTransformBounds(this.GetComponent<RectTransform>(), source.GetComponent<RectTransform>(), true);

            var distanceLeft = sourceBounds.min.x - containerBounds.min.x;
            if (distanceLeft < 0)
                AutoScroll(distanceLeft, -autoScrollPadding);

            var distanceRight = sourceBounds.max.x - containerBounds.max.x;
            if (distanceRight > 0)
                AutoScroll(distanceRight, autoScrollPadding);

            // Forces the layout to update after the scroll, so listeners that receive
            // source.transform read its new position.
            Canvas.ForceUpdateCanvases();

            if (TacticCardSelect != null)
                TacticCardSelect(this, source.Card, source.transform);
        }

        private VanishingTextView lockedTextView = null;
        /// <summary>
        /// Only one unlock text exists at a time, so the previous one is destroyed first. An active
        /// object named PopupLayer must exist, and an SMRank whose Rank equals the card's
        /// UnlockRank must be found.
        /// </summary>
        public void ShowUnlockText(TacticCard tacticCard)
        {
            if (lockedTextView != null)
                Destroy(lockedTextView.gameObject);

            lockedTextView = GameObjectUtils.InstantiatePrefab<VanishingTextView>(vanishingTextPrefab, "tactic_locked_text", GameObject.Find("PopupLayer").transform);
            var rank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", tacticCard.UnlockRank);
            lockedTextView.Init("reach_rank_label", LocalisationManager.GetLocale(rank.Name.Id));
            lockedTextView.frameFadeDelay = 20;
            lockedTextView.fadeFactor = 0.8f;
        }

        /// <summary>
        /// The popup receives the class's localised name, its InitialIndex as the deck index, and
        /// the tactic id.
        /// </summary>
        public void ShowSwitchClassPopUp(SMFighterClass classToSwitchTo, string tacticId)
        {
            popupFactory.CreatePopup(
                    new SwitchDeckPopupView.Data(
                        LocalisationManager.GetLocale(classToSwitchTo.Name.Id),
                        classToSwitchTo.InitialIndex, tacticId
                    )
                );
        }

        #endregion

        /// <summary>
        /// Creates a new pool on each call. It takes all the cards first and only then returns
        /// them, because taking and returning one at a time could reuse the same object; this way
        /// the pool ends up holding one inactive card per tactic. The static icon cache is shared
        /// by all card views and keyed by both the tactic id and the disabled icon id, and entries
        /// that already exist are kept.
        /// </summary>
        public void PreloadCards(List<SMTactic> tactics)
        {
            cardPool = new GameObjectPool(new CardFactory(tacticCardViewPrefab.gameObject));
            GameObject[] cardsToPool = new GameObject[tactics.Count];
            for (int i = 0; i < tactics.Count; i++)
            {
                GameObject card = cardPool.Get();
                card.transform.SetParent(transform, false);
                cardsToPool[i] = card;
            }

            for (int i = 0; i < tactics.Count; i++)
            {
                cardPool.Return(cardsToPool[i]);
                cardsToPool[i].SetActive(false);
            }

            foreach (SMTactic tactic in tactics)
            {
                if (!TacticCardView.iconCache.ContainsKey(tactic.Id))
                {
                    TacticCardView.iconCache.Add(tactic.Id, AssetManager.GetUnityAsset<Sprite>(tactic.Icon.Id));
                }

                if (!TacticCardView.iconCache.ContainsKey(tactic.DisabledIcon.Id))
                {
                    TacticCardView.iconCache.Add(tactic.DisabledIcon.Id, AssetManager.GetUnityAsset<Sprite>(tactic.DisabledIcon.Id));
                }
            }
        }

        /// <summary>
        /// The DLS_ methods act on the first child of a slot and do nothing when the slot is empty.
        /// </summary>
        public void DLS_HideDeckCard(int index)
        {
            Transform parent = tacticCardSlots[index];
            if (parent.childCount > 0)
                parent.GetChild(0).gameObject.SetActive(false);
        }

        public void DLS_ShowDeckCard(int index)
        {
            Transform parent = tacticCardSlots[index];
            if (parent.childCount > 0)
                parent.GetChild(0).gameObject.SetActive(true);
        }

        public void DLS_RemoveFakeCardToFind(string tacticId)
        {
            foreach (var tacticCardView in availableCards)
            {
                // Only a found card with a GumPressable goes back to the pool; it is hidden and
                // removed from availableCards, and only the first match is taken.
                if (tacticCardView.Card.Id == tacticId && tacticCardView.Card.IsFound && tacticCardView.GetComponent<GumPressable>() != null)
                {
                    tacticCardView.TacticCardSelect -= OnTacticCardSelect;
                    cardPool.Return(tacticCardView.gameObject);
                    tacticCardView.gameObject.SetActive(false);
                    availableCards.Remove(tacticCardView);
                    // The break also ends the foreach right after Remove, which is needed because
                    // continuing to enumerate a list after changing it throws.
                    break;
                }
            }
        }

        public void DLS_ShowPulseEffect(int index)
        {
            Transform parent = tacticCardSlots[index];
            if (parent.childCount > 0)
                parent.GetComponentInChildren<TacticCardView>().EnablePulse();
        }

        public void DLS_HidePulseEffect(int index)
        {
            Transform parent = tacticCardSlots[index];
            if (parent.childCount > 0)
                parent.GetComponentInChildren<TacticCardView>().DisablePulse();
        }
    }
}
