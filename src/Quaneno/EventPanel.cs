/*
 * Shows incoming game events in two lanes: a ticker of generic views that scroll left across the
 * container, and a single featured view shown one at a time. Server Events messages reach the
 * panel through NetworkManager while it is enabled; each event is sorted by type, inserted at the
 * front of one of two static queues, and a show attempt is made for that lane. Generic views spawn
 * right of the last live view, move in Update, and are recycled once they leave the left edge,
 * with their data re-queued while the queue is short so the ticker keeps cycling. A new featured
 * view is created only when the slot is empty or the current view reports completion, and the
 * replaced view is destroyed once the new one opens. Because the queues are static, queued events
 * outlive any single panel.
 */
using System.Collections.Generic;
using System.Collections;
using Pellabex.Quaneno.Net;
using Pellabex.UI;
using Pellabex.Utils;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class EventPanel : MonoBehaviour
    {
        /// <summary>
        /// Parent for every spawned generic and featured view; positions are set in its local space
        /// because SetParent is called with worldPositionStays false.
        /// </summary>
        [SerializeField] private RectTransform container = null;
        
        /// <summary>
        /// Injected by Zenject and used only by the featured-view select handler to switch screens.
        /// </summary>
        [Inject] private ChangeViewCommand changeViewCommand = null;
        
        /// <summary>
        /// While this many generic views are alive, TryShowNextGenericEvent leaves data queued
        /// until Update frees a slot.
        /// </summary>
        private const int MAX_GENERIC_EVENT_VIEWS = 5;
        /// <summary>
        /// A scrolled-off generic view's data is appended again only while the queue holds fewer
        /// than this many entries, so a short queue loops old events and a longer one lets them
        /// drop.
        /// </summary>
        private const int GENERIC_EVENT_MIN_BUFFER_SIZE = 3;
        private const int FEATURED_EVENT_MIN_BUFFER_SIZE = 3;
        /// <summary>
        /// Static, so it is shared by every EventPanel and survives a panel being destroyed and
        /// recreated. Index 0 is shown next: new server events are inserted at the front, recycled
        /// ones appended at the back.
        /// </summary>
        private static List<EventData> genericEvents = new List<EventData>();
        /// <summary>
        /// Static queue for the featured lane, consumed one entry at a time, newest first.
        /// </summary>
        private static List<EventData> featuredEvents = new List<EventData>();
        
        /// <summary>
        /// The featured view in the slot, or null before the first one is shown.
        /// </summary>
        private FeaturedEvent featuredEventView;
        /// <summary>
        /// Live generic views in spawn order; the last one is the rightmost and decides where the
        /// next one spawns.
        /// </summary>
        private List<GenericEvent> genericEventViews = new List<GenericEvent>();
        /// <summary>
        /// The replaced featured view, kept only so it can be destroyed when its successor raises
        /// OnOpen.
        /// </summary>
        private FeaturedEvent previousFeaturedEventView;
        /// <summary>
        /// Set by OnEnable and OnDisable; messages that arrive while it is false are dropped rather
        /// than queued.
        /// </summary>
        private bool isEnabled;
        
        private void Start ()
        {
            // NetworkManager's event is static, so OnDestroy must remove this handler or it would
            // keep calling into a destroyed panel.
            NetworkManager.OnGameClientMessage += NetworkManagerOnGameClientMessage;
            // Both lanes are tried at start because the static queues may still hold events from
            // an earlier panel.
            StartCoroutine(TryShowNextGenericEvent());
            TryShowNextFeaturedEvent();
        }

        private void NetworkManagerOnGameClientMessage(ServerCommand command, object data = null)
        {
            if(isEnabled == false) return;
            
            if(command == ServerCommand.Events)
            {
                // The payload arrives as object; the as cast yields null if it is not an
                // EventMessage.
                StartCoroutine(ProcessEventMessage(data as EventMessage));
            }
        }

        /// <summary>
        /// The five listed types go to the scrolling generic lane; every other type, including ones
        /// added later, goes to the featured lane.
        /// </summary>
        private IEnumerator ProcessEventMessage(EventMessage message)
        {
            foreach(EventData eventData in message.events)
            {
                switch(eventData.eventType)
                {
                    case EventType.FightComplete:
                    case EventType.FightRoundPerfect:
                    case EventType.WinStreak:
                    case EventType.LoseStreak:
                    case EventType.TutorialComplete:
                        // Inserting at the front lets the newest event jump ahead of older and
                        // recycled entries.
                        genericEvents.Insert(0, eventData);
                        // Each generic event starts one attempt, which shows at most one view.
                        StartCoroutine(TryShowNextGenericEvent());
                        break;

                    default:
                        featuredEvents.Insert(0, eventData);
                        // Shows at once only if the slot is free; otherwise the event waits until
                        // the current view completes.
                        TryShowNextFeaturedEvent();
                        break;
                }

                // Spreads events across frames. ShowGenericEvent places a new view using the
                // previous view's Width, which is only measured at the end of the frame that view
                // was created in.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Waits until the end of the frame, then shows the front queued event if fewer than five
        /// generic views exist. Several attempts started in one frame each show at most one view.
        /// </summary>
        private IEnumerator TryShowNextGenericEvent()
        {
            yield return new WaitForEndOfFrame();

            if(genericEvents.Count > 0 && genericEventViews.Count < MAX_GENERIC_EVENT_VIEWS)
            {
                EventData currentData = genericEvents[0];
                ShowGenericEvent(currentData);
                // Remove takes out the first matching entry, which here is the one just read from
                // index 0.
                genericEvents.Remove(currentData);
            }
        }

        /// <summary>
        /// Called on arrival of a featured event and again from OnComplete, so the queue drains one
        /// view at a time.
        /// </summary>
        private void TryShowNextFeaturedEvent()
        {
            if(featuredEvents.Count > 0)
            {
                // IsComplete frees the slot even though the old view still exists; it is destroyed
                // later in OnFeaturedEventViewOnOpen.
                if(featuredEventView == null || featuredEventView.IsComplete)
                {
                    EventData currentData = featuredEvents[0];
                    ShowFeaturedEvent(currentData);
                    featuredEvents.Remove(currentData);
                }
            }
        }

        /// <summary>
        /// Places the new view directly right of the rightmost live view, but never left of screen
        /// center. With ScreenWidth 1080: previous view at x 300 with Width 400 gives 700, kept as
        /// is; previous at x -200 with Width 200 gives 0, clamped to 540; with no views x is 540.
        /// </summary>
        private void ShowGenericEvent(EventData data)
        {
            float x;

            if(genericEventViews.Count > 0)
            {
                GenericEvent previousView = genericEventViews[genericEventViews.Count - 1];
                x = previousView.rectTransform.anchoredPosition.x + previousView.Width;
            }
            else
            {
                x = ViewUtils.ScreenWidth / 2f;
            }

            // Rounding keeps the spawn position on whole units.
            x = Mathf.Round(Mathf.Max(x, ViewUtils.ScreenWidth / 2f));

            GameObject viewPrefab = Resources.Load("Prefabs/Meta/Events/GenericEvent") as GameObject;
            GameObject anObject = Instantiate(viewPrefab);

            anObject.transform.SetParent(container, false);
            anObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, 0f);
            
            GenericEvent genericEvent = anObject.GetComponent<GenericEvent>();
            // Init caches the anchored position, so the position must be set on the line above
            // before it runs.
            genericEvent.Init(data, GetIconIndex(data), GetText(data));
            genericEventViews.Add(genericEvent);
        }

        private void ShowFeaturedEvent(EventData data)
        {
            if(featuredEventView != null)
            {
                previousFeaturedEventView = featuredEventView;
            }

            GameObject viewPrefab = Resources.Load("Prefabs/Meta/Events/FeaturedEvent") as GameObject;
            GameObject anObject = Instantiate(viewPrefab);

            anObject.transform.SetParent(container, false);
            // Featured views sit at a fixed offset of 50 units below the container's anchor.
            anObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -50f);
            featuredEventView = anObject.GetComponent<FeaturedEvent>();
            featuredEventView.Init(data, GetIconIndex(data), GetText(data), GetViewDuration(data)); 
            // These three handlers are removed in OnFeaturedEventViewOnComplete, or in OnDestroy
            // if the panel goes first.
            featuredEventView.OnOpen += OnFeaturedEventViewOnOpen;
            featuredEventView.OnSelect += OnFeaturedEventViewOnSelect;
            featuredEventView.OnComplete += OnFeaturedEventViewOnComplete;
        }

        /// <summary>
        /// The replaced view stays on screen until its successor opens, and is destroyed only then.
        /// </summary>
        private void OnFeaturedEventViewOnOpen(FeaturedEvent source)
        {
            if(previousFeaturedEventView != null)
            {
                Destroy(previousFeaturedEventView.gameObject);
            }
        }

        /// <summary>
        /// Unsubscribing first makes a view navigate at most once. StreamStart, Highlight,
        /// FightStart and any unlisted type do nothing when selected.
        /// </summary>
        private void OnFeaturedEventViewOnSelect(FeaturedEvent source, bool isAction)
        {
            source.OnSelect -= OnFeaturedEventViewOnSelect;
            
            switch(source.data.eventType)
            {
                case EventType.Reward:
                    changeViewCommand.Execute(ViewType.ShopPanel, null, false);
                    break;

                case EventType.Tactic:
                    changeViewCommand.Execute(ViewType.DojoPanel, null, false);
                    break;

                case EventType.RankChange:
                    // The leaderboard is the only target that is passed the currently active view
                    // as its second argument.
                    changeViewCommand.Execute(ViewType.LeaderboardPanel, PersistentSingleton<App>.Instance.activeView, false);
                    break;

                case EventType.StreamStart:
                    break;

                case EventType.Highlight:
                    break;

                case EventType.FightStart:
                    break;

                case EventType.TournamentFightStart:
                    changeViewCommand.Execute(ViewType.TournamentView, null, false);
                    break;

                case EventType.TournamentFightComplete:
                    changeViewCommand.Execute(ViewType.TournamentView, null, false);
                    break;

                case EventType.TournamentFightOdds:
                    changeViewCommand.Execute(ViewType.TournamentView, null, false);
                    break;

                case EventType.Tournament:
                    changeViewCommand.Execute(ViewType.TournamentView, null, false);
                    break;
            }
        }

        /// <summary>
        /// Detaches every handler from the finished view, then tries the next queued featured
        /// event. The finished view stays in featuredEventView, and its IsComplete is what lets the
        /// slot check pass.
        /// </summary>
        private void OnFeaturedEventViewOnComplete(FeaturedEvent source)
        {
            source.OnOpen -= OnFeaturedEventViewOnOpen;
            source.OnSelect -= OnFeaturedEventViewOnSelect;
            source.OnComplete -= OnFeaturedEventViewOnComplete;

            TryShowNextFeaturedEvent();
        }

        /// <summary>
        /// Moves each generic view left every frame, walking the list backwards. The break means at
        /// most one off-screen view is recycled per frame; any others wait for the next frame.
        /// </summary>
        private void Update()
        {
            for(int i = genericEventViews.Count - 1; i >= 0; i--)
            {
                GenericEvent genericEvent = genericEventViews[i];
                
                genericEvent.Translate();

                // A view counts as off-screen once it is a full Width past the left edge; with
                // ScreenWidth 1080 and Width 300 the threshold is x -840.
                if(genericEvent.rectTransform.anchoredPosition.x < -ViewUtils.ScreenWidth / 2f - genericEvent.Width)
                {
                    // Add the event data back into the generic event queue for later reuse.

                    if(genericEvents.Count < GENERIC_EVENT_MIN_BUFFER_SIZE)
                    {
                        // Appended at the back, so fresh server events inserted at the front still
                        // show first.
                        genericEvents.Add(genericEvent.data);
                    }
                    
                    // Free this view and generate a new generic event if there are any remaining.

                    genericEventViews.Remove(genericEvent);
                    Destroy(genericEvent.gameObject);
                    // One show attempt for the slot just freed.
                    StartCoroutine(TryShowNextGenericEvent());
                    break;
                }
            }
        }

        /// <summary>
        /// Duration passed to FeaturedEvent.Init; unlisted types, including the generic-lane types,
        /// get 1.
        /// </summary>
        private float GetViewDuration(EventData eventData)
        {
            float result = 1f;

            switch(eventData.eventType)
            {
                case EventType.Reward:
                    result = 2.5f;
                    break;
                
                case EventType.Tactic:
                    result = 2.5f;
                    break;
                
                case EventType.RankChange:
                    result = 2.5f;
                    break;
                
                case EventType.StreamStart:
                    result = 2.5f;
                    break;
                
                case EventType.Highlight:
                    result = 3f;
                    break;
                
                case EventType.FightStart:
                    result = 1f;
                    break;
                
                case EventType.TournamentFightStart:
                    result = 2f;
                    break;
                
                case EventType.TournamentFightComplete:
                    result = 2f;
                    break;
                
                case EventType.TournamentFightOdds:
                    result = 2f;
                    break;
                
                case EventType.Tournament:
                    result = 3f;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Fills a localised format string with the event's parameters, uppercasing most string
        /// parameters. Unlisted types return an empty string.
        /// </summary>
        private string GetText(EventData eventData)
        {
            string result = string.Empty;
            string locale;
            
            switch(eventData.eventType)
            {
                case EventType.TutorialComplete:
                    locale = LocalisationManager.GetLocale("event_tutorial_complete");
                    result = string.Format(locale, eventData.sParam0.ToUpper());
                    break;

                case EventType.Reward:
                    locale = LocalisationManager.GetLocale("event_reward");
                    // sParam1 is the key for the static model lookup, and that model's Id is then
                    // used as a localisation key.
                    string rewardName = LocalisationManager.GetLocale(StaticModelManager.GetStaticModelObject<SMReward>(eventData.sParam1).Id);
                    result = string.Format(locale, eventData.sParam0.ToUpper(), rewardName.ToUpper());
                    break;
                
                case EventType.Tactic:
                    locale = LocalisationManager.GetLocale("event_tactic");
                    string tacticName = LocalisationManager.GetLocale(StaticModelManager.GetStaticModelObject<SMTactic>(eventData.sParam1).Id);
                    result = string.Format(locale, eventData.sParam0.ToUpper(), tacticName.ToUpper(), eventData.iParam0);
                    break;

                case EventType.RankChange:
                    locale = LocalisationManager.GetLocale("event_rank_change");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.iParam0);
                    break;

                case EventType.StreamStart:
                    locale = LocalisationManager.GetLocale("event_stream_start");
                    result = string.Format(locale, eventData.sParam0.ToUpper());
                    break;

                case EventType.Highlight:
                    locale = LocalisationManager.GetLocale("event_highlight");
                    result = locale;
                    break;
                
                case EventType.FightStart:
                    locale = LocalisationManager.GetLocale("event_fight_start");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                    break;
                
                case EventType.FightComplete:
                    // iParam0 picks the outcome: 0 and 1 share the win string with the two names
                    // swapped, 2 uses the draw string, and any other value leaves the text empty.
                    switch(eventData.iParam0)
                    {
                        case 0:
                            locale = LocalisationManager.GetLocale("event_fight_complete_win");
                            result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                            break;

                        case 1:
                            locale = LocalisationManager.GetLocale("event_fight_complete_win");
                            result = string.Format(locale, eventData.sParam1.ToUpper(), eventData.sParam0.ToUpper());
                            break;

                        case 2:
                            locale = LocalisationManager.GetLocale("event_fight_complete_draw");
                            result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                            break;
                    }
                    break;

                case EventType.FightRoundPerfect:
                    locale = LocalisationManager.GetLocale("event_fight_round_perfect");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                    break;
                
                case EventType.TournamentFightStart:
                    locale = LocalisationManager.GetLocale("event_tournament_fight_start");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                    break;
                
                case EventType.TournamentFightComplete:
                    // Same outcome scheme as FightComplete, but the names are not uppercased here.
                    switch(eventData.iParam0)
                    {
                        case 0:
                            locale = LocalisationManager.GetLocale("event_tournament_fight_complete_win");
                            result = string.Format(locale, eventData.sParam0, eventData.sParam1);
                            break;

                        case 1:
                            locale = LocalisationManager.GetLocale("event_tournament_fight_complete_win");
                            result = string.Format(locale, eventData.sParam1, eventData.sParam0);
                            break;

                        case 2:
                            locale = LocalisationManager.GetLocale("event_tournament_fight_complete_draw");
                            result = string.Format(locale, eventData.sParam0, eventData.sParam1);
                            break;
                    }
                    break;
                
                case EventType.TournamentFightOdds:
                    locale = LocalisationManager.GetLocale("event_tournament_fight_odds");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper(), eventData.iParam0);
                    break;

                case EventType.WinStreak:
                    locale = LocalisationManager.GetLocale("event_win_streak");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.iParam0);
                    break;

                case EventType.LoseStreak:
                    locale = LocalisationManager.GetLocale("event_lose_streak");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.iParam0);
                    break;

                case EventType.Tournament:
                    locale = LocalisationManager.GetLocale("event_tournament");
                    result = string.Format(locale, eventData.sParam0.ToUpper(), eventData.sParam1.ToUpper());
                    break;
            }

            return result;
        }

        /// <summary>
        /// GenericEvent uses the result to index its icons array, so that prefab needs at least
        /// three icons for the generic-lane types, whose highest index is 2.
        /// </summary>
        private int GetIconIndex(EventData eventData)
        {
            int result = 0;
            
            switch(eventData.eventType)
            {
                case EventType.TutorialComplete:
                    result = 0;
                    break;
                
                case EventType.Reward:
                    result = 0;
                    break;
                
                case EventType.Tactic:
                    result = 1;
                    break;
                
                case EventType.RankChange:
                    result = 2;
                    break;
                
                case EventType.StreamStart:
                    result = 3;
                    break;
                
                case EventType.Highlight:
                    result = 3;
                    break;
                
                case EventType.FightStart:
                    result = 3;
                    break;
                
                case EventType.FightComplete:
                    result = 0;
                    break;
                
                case EventType.FightRoundPerfect:
                    result = 0;
                    break;
                
                case EventType.TournamentFightStart:
                    result = 5;
                    break;
                
                case EventType.TournamentFightComplete:
                    result = 4;
                    break;
                
                case EventType.TournamentFightOdds:
                    result = 6;
                    break;
                
                case EventType.WinStreak:
                    result = 1;
                    break;
                
                case EventType.LoseStreak:
                    result = 2;
                    break;
                
                case EventType.Tournament:
                    result = 6;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Update also stops while the component is disabled, so live generic views stop moving.
        /// </summary>
        private void OnDisable()
        {
            isEnabled = false;
        }

        private void OnEnable()
        {
            isEnabled = true;
        }

        /// <summary>
        /// Detaches from the current and the replaced featured view, then from the static network
        /// event.
        /// </summary>
        private void OnDestroy()
        {
            if(featuredEventView != null)
            {
                featuredEventView.OnOpen -= OnFeaturedEventViewOnOpen;
                featuredEventView.OnSelect -= OnFeaturedEventViewOnSelect;
                featuredEventView.OnComplete -= OnFeaturedEventViewOnComplete;
            }

            if(previousFeaturedEventView != null)
            {
                previousFeaturedEventView.OnOpen -= OnFeaturedEventViewOnOpen;
                previousFeaturedEventView.OnSelect -= OnFeaturedEventViewOnSelect;
                previousFeaturedEventView.OnComplete -= OnFeaturedEventViewOnComplete;
            }

            NetworkManager.OnGameClientMessage -= NetworkManagerOnGameClientMessage;
        }
    }
}
