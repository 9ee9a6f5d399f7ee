/*
 * Provides a standalone move preview tool. Start runs the bootstrap, and nothing in Update happens
 * until bootstrap completion sets initialized. Completion builds one Fisherman fighter at the
 * origin and binds all four fighter views to it. Whenever MovePreviewConfig reports a selected
 * move, SetMove forces that move and rebuilds the timeline keys. DoStep advances the fighter one
 * frame, updates the active view, ages the tracked impacts and redraws the blocking volume through
 * DebugManager. Fighter events create impacts, chosen by event type, that are kept in a list
 * alongside debug frames, and they spawn pooled effects and projectile views.
 */
using UnityEngine;
using Pellabex.Quaneno.Enjin;
using Pellabex.UI;
using System.Collections.Generic;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Pellabex.Quaneno;

namespace Pellabex.Quaneno
{
    public class MovePreviewController : MonoBehaviour
    {
        #region Public members

        /// <summary>
        /// This is the view that stepping and rewinding act on; SelectFighter reassigns it.
        /// </summary>
        public FighterView fighterView;

        /// <summary>
        /// Holds one key object per frame of the current move level; SetMove rebuilds it.
        /// </summary>
        public GameObject timelineKeyContainer;
        public GameObject timelineKeyPrefab;

        public GameObject timelineNeedle;

        public Text frameIndicator;

        public FighterView fisherman;
        public FighterView gladiator;
        public FighterView rogue;
        public FighterView sackman;

        #endregion

        #region Private members

        /// <summary>
        /// A single fighter shared by all four views.
        /// </summary>
        private Fighter fighter;
        private bool initialized = false;
        private DebugManager debugManager;
        /// <summary>
        /// Each impact here is also registered with debugManager; UpdateImpacts removes it from
        /// both once its life runs out.
        /// </summary>
        private List<Impact> impacts;
        /// <summary>
        /// currentBlock is the rectangle last drawn for blocking. Once blocking is true, each later
        /// step removes that rectangle before possibly drawing a new one.
        /// </summary>
        private Rectangle currentBlock;
        private bool blocking;

        /// <summary>
        /// The move level used by SetMove and DoStep. It is set to 0 after the first SetMove, which
        /// already sees the default value of 0.
        /// </summary>
        private int selectedLevel;

        #endregion 

        #region Monobehaviour

        void Start() 
        {
            // Keeps Update from touching the fighter before bootstrap completion creates it.
            initialized = false;
            BootstrapManager.Init();
            BootstrapManager.OnComplete += BootstrapManager_OnComplete;
            BootstrapManager.OnError += BootstrapManager_OnError;
        }

        void BootstrapManager_OnError(BootstrapError error)
        {
            Debug.Log("Bootstrap error: " + error);
        }

        void BootstrapManager_OnComplete(InitType initType)
        {
            initialized = true;

            fighter = new Fighter(new Point3D(0f,0f,0f), 
                                  new Point3D(90f, 180f, 90f),
                                  true,
                                  "Fisherman",
                                  new Team(new TeamConfig(0, 0), null),
                                  null,
                                  1,
                                  -1);

            fighter.ResetForRound();

            fighter.OnPositionChanged += Fighter_OnPositionChanged;
            fighter.OnImpactCreated += Fighter_OnImpactCreated;
            fighter.OnVfxTriggered += Fight_OnVfxTriggered;

            // All four views are bound to the same fighter, but DoStep only updates whichever view
            // is active.
            fisherman.Initialize(fighter, null, null, false, false, new List<FighterEquipmentInstance>());
            gladiator.Initialize(fighter, null, null, false, false, new List<FighterEquipmentInstance>());
            rogue.Initialize(fighter, null, null, false, false, new List<FighterEquipmentInstance>());
            sackman.Initialize(fighter, null, null, false, false, new List<FighterEquipmentInstance>());

            SetMove(fighter.CurrentMove);

            selectedLevel = 0;

            impacts = new List<Impact>();

            // DebugManager must sit on the same GameObject; every debug frame call below depends
            // on it.
            debugManager = GetComponent<DebugManager>();

            fighterView.PauseAnimation();

            // The fighter is drawn in black, impacts in red and blocking volumes in cyan.
            debugManager.AddFrame(fighter, Color.black, null);
        }

        private void Fight_OnVfxTriggered(Fighter fighter, MoveEventVfx vfx)
        {
            GameObject vfxInstance = FightEffectPoolManager.Get(vfx.vfxId);

            // The effect is detached to the scene root, and its transform is then set in absolute
            // terms.
            vfxInstance.transform.SetParent(null, false);

            vfxInstance.transform.localScale = vfx.worldScale;
            // Fighter coordinates are divided by 100 for world placement; for example, x = 250
            // becomes 2.5 before the effect's offset is added.
            vfxInstance.transform.position = new Vector3(fighter.Position.x / 100f, fighter.Position.y / 100f, fighter.Position.z / 100f) + vfx.positionOffset;
            vfxInstance.transform.rotation = Quaternion.Euler(vfx.worldRotation);
        }

        private void Fighter_OnImpactCreated(Fighter fighter, MoveEventImpact ev, MortarBot mortarBot)
        {
            Impact impact = null;

            // Defaults to false when the fighter has no current tactic.
            bool special = fighter.CurrentTactic != null ? fighter.CurrentTactic.Special : false;

            // The event type is tested in this order and the first match wins; any other event
            // becomes a plain Impact.
            if (ev is MoveEventPulse)
            {
                impact = new Pulse(null, fighter, ev as MoveEventPulse, fighter.CurrentTactic, special);
            }
            else if (ev is MoveEventMortar)
            {
                impact = new Mortar(null, fighter, ev as MoveEventMortar, mortarBot, fighter.CurrentTactic, special);
            }
            else if (ev is MoveEventGrenade)
            {
                impact = new Grenade(null, fighter, ev as MoveEventGrenade, fighter.CurrentTactic, special);
            }
            else if (ev is MoveEventFire)
            {
                impact = new Projectile(null, fighter, ev as MoveEventFire, fighter.CurrentTactic, special);
            }
            else
            {
                impact = new Impact(fighter, ev, fighter.CurrentTactic, special);
            }

            Impact imp = new Impact(fighter, ev, fighter.CurrentTactic, special);

            if (impact != null)
            {
                debugManager.AddFrame(impact, Color.red, null);
                impacts.Add(impact);
            }

            // A projectile view is created only for Projectile impacts that are not Pulse. Its
            // prefab is loaded from Resources under "Prefabs/Fight/" plus the event's prefabId.
            if (impact is Projectile && !(impact is Pulse))
            {
                ProjectileView projectileView = Instantiate<ProjectileView>(Resources.Load<ProjectileView>("Prefabs/Fight/" + (impact.ev as MoveEventFire).prefabId));

                projectileView.Initialize(impact as Projectile);
            }
        }

        /// <summary>
        /// Each call takes one life from every impact. Survivors are copied into a new list, so
        /// nothing is removed from the list while it is being iterated. An impact with life 1
        /// reaches 0 on this step: it is finalised if it is a projectile and its debug frame is
        /// removed.
        /// </summary>
        private void UpdateImpacts()
        {
            List<Impact> updatedImpacts = new List<Impact>();

            for (int i = 0; i < impacts.Count; i++)
            {
                Impact impact = impacts[i];
                impact.life--;

                if (impact.life > 0)
                {
                    updatedImpacts.Add(impact);

                    if (impact is Projectile)
                    {
                        (impact as Projectile).Update();
                    }
                }
                else
                {
                    if (impact is Projectile)
                    {
                        (impact as Projectile).FinalizeAll();
                    }

                    debugManager.RemoveFrame(impact);
                }
            }

            impacts = updatedImpacts;
        }

        private void Fighter_OnPositionChanged(Fighter fighter, Point3D delta)
        {
            // The reported delta is applied straight to the fighter's position.
            fighter.Translate(delta);
        }

        /// <summary>
        /// The timeline is 1284 units wide and divided evenly by the level's duration. For example,
        /// with a duration of 30, frame 15 puts the needle at 642.
        /// </summary>
        private void SetMove(Move move)
        {
            fighter.ForceMove(move.id, selectedLevel);

            fighterView.ResetAnimation();

            MoveLevel currentMoveLevel = move.GetLevel(selectedLevel);

            timelineNeedle.GetComponent<RectTransform>().localPosition = new Vector3((1284.0f / currentMoveLevel.duration) * fighter.CurrentMoveFrame, -15.0f, 0.0f);

            frameIndicator.text = "" + fighter.CurrentMoveFrame + "/" + currentMoveLevel.duration;
 
            // Destroy any old time line keys
            for(int i = 0; i < timelineKeyContainer.transform.childCount; i++)
            {
                // Destroy only takes effect later, so childCount stays fixed during this loop and
                // the indexes remain valid.
                Object.Destroy(timelineKeyContainer.transform.GetChild(i).gameObject);
            }

            // Detaching at once keeps the keys due for destruction from mixing with the new keys
            // created below.
            timelineKeyContainer.transform.DetachChildren();

            // Created any new keys
            for(int i = 0; i < currentMoveLevel.duration; i++)
            {
                GameObject timelineKey = Object.Instantiate(timelineKeyPrefab);
                timelineKey.transform.SetParent(timelineKeyContainer.transform);
                RectTransform timelineKeyRect = timelineKey.GetComponent<RectTransform>();

                timelineKeyRect.localPosition = new Vector3((1284.0f / currentMoveLevel.duration) * i, 0.0f, 0.0f);

                // Colour any that containing event to different color
                if(currentMoveLevel.GetEventsAt(i).Count > 0)
                {
                    timelineKey.GetComponent<Image>().color = Color.red;
                }
            }
        }

        void Update()
        {  
            if (initialized)
            {
                // While a move is reported, it is reapplied on every frame, which resets the
                // animation and rebuilds the timeline each time.
                Move move = MovePreviewConfig.MoveSelected;

                if (move != null)
                {
                    SetMove(move);
                }
            }

            // Pending tasks are processed every frame, even before initialisation.
            Evtavan.TaskManager.ProcessPendingTasks();
        }

        public void DoStep()
        {
            MoveLevel moveLevel = fighter.CurrentMove.GetLevel(selectedLevel);

            // A non-looping move steps only up to its second-to-last frame. With a duration of 30,
            // frames 0 to 28 step and frame 29 stops. The needle and the label show the frame
            // before it advances.
            if (moveLevel.loop || fighter.CurrentMoveFrame < moveLevel.duration - 1)
            {
                timelineNeedle.GetComponent<RectTransform>().localPosition = new Vector3((1284.0f / moveLevel.duration) * fighter.CurrentMoveFrame, -15.0f, 0.0f);

                frameIndicator.text = "" + fighter.CurrentMoveFrame + "/" + moveLevel.duration;

                fighter.UpdateAll(null, false);

                fighterView.UpdateAll(false);

                UpdateImpacts();

                // The previous block rectangle is removed first so that at most one is drawn.
                if (blocking)
                {
                    debugManager.RemoveFrame(currentBlock);
                }

                if (fighter.IsBlocking())
                {
                    Cylinder blockingVolume = fighter.GetVolume();

                    // The cylinder becomes a 2D rectangle at its origin's x and y, with the
                    // diameter as width and the cylinder height as height.
                    currentBlock = new Rectangle(new Point2D(blockingVolume.origin.x, blockingVolume.origin.y), blockingVolume.radius * 2, blockingVolume.height);
                    blocking = true;

                    debugManager.AddFrame(currentBlock, Color.cyan, null);
                }
            }
            else
            {
                Debug.Log("You need to link another move to continue");
            }
        }

        public void DoRewind()
        {
            // Only position and forces are reset; the current move and its frame are left
            // unchanged.
            fighter.TranslateTo(new Point3D(0, 0, 0));

            fighter.ResetForces();

            fighterView.UpdateAll(false);
            fighterView.PauseAnimation();
        }

        public void DoLinkSameMove()
        {
            SetMove(fighter.CurrentMove);
        }

        public void SelectFisherman()
        {
            SelectFighter(fisherman);
        }

        public void SelectGladiator()
        {
            SelectFighter(gladiator);
        }

        public void SelectRogue()
        {
            SelectFighter(rogue);
        }

        public void SelectSackman()
        {
            SelectFighter(sackman);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The parameter hides the fighter field inside this method. All four views are hidden, the
        /// chosen one is shown and the fighter is rewound to the origin.
        /// </summary>
        private void SelectFighter(FighterView fighter)
        {
            fisherman.gameObject.SetActive(false);
            gladiator.gameObject.SetActive(false);
            rogue.gameObject.SetActive(false);
            sackman.gameObject.SetActive(false);

            fighterView = fighter;
            fighterView.gameObject.SetActive(true);

            DoRewind();
        }

        #endregion
    }
}
