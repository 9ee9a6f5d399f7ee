/*
 * Builds and drives the visual side of a fight. It creates a FighterView for each fighter in the
 * Fight model, subscribes to that model's events, and turns them into effects, bot and projectile
 * views, camera changes and cutscenes. It has two modes. Duel mode uses two fighters, the fight
 * camera and cutscenes. Scroller mode uses ground taps, the raid camera, loot views and fighter
 * views preloaded per stage. Initialize must run first, because every other method relies on the
 * containers, views and dictionaries it fills. After that, UpdateAll pushes state to the views
 * each update, and FinalizeAll tears everything down and unregisters the tracked-message actions
 * that Initialize registered with DLSManager.
 */
namespace Pellabex.Quaneno {
    using Pellabex.Audio;
    using Pellabex.DLS;
    using Zenject;
    using Pellabex.Quaneno.Enjin;
    using System.Collections.Generic;
    using UnityEngine;
    using Pellabex.Utils;
    using Pellabex.Quaneno.Director;

    public class FightGameView : GameViewBase {
        /// <summary>
        /// Taps are wired only in scroller mode. AddPreloadFighter hands it every preloaded view
        /// whatever the mode. FinalizeAll null-checks it before finalising.
        /// </summary>
        public GroundInteractable groundInteractable;
        public CutsceneController cutsceneController;

        /// <summary>
        /// Set from views[0] and views[1], swapped when flipFighters is true. Message bubbles
        /// anchor to the right head when trackOpponent is set and to the left head otherwise.
        /// </summary>
        private Transform leftFighterHead;
        private Transform rightFighterHead;

        /// <summary>
        /// Holds every bubble shown through the DLS actions. HideMessages hides and drops plain
        /// bubbles but only advances chained ones, so chained bubbles stay in this list.
        /// </summary>
        private List<TrackedMessageBubbleView> trackedMessageBubbleViews;

        /// <summary>
        /// Keyed by SMMapNodeLoot.Id and filled by PreloadLoots. Each view starts hidden until
        /// AnimateLoot pairs it with a death trigger.
        /// </summary>
        private Dictionary<string, FightLootView> lootViews = new Dictionary<string, FightLootView>();
        /// <summary>
        /// In scroller mode, one trigger is appended for each non-user fighter that dies.
        /// AnimateLoot gives a loot to the earliest trigger that has none.
        /// </summary>
        private List<DeathVfxTrigger> deathTriggers = new List<DeathVfxTrigger>();

        private Fight fight;

        [Inject]
        public CameraController cameraController;
        
        [Inject]
        private Pellabex.Signals.CutsceneStart.Trigger cutsceneStartTrigger;

        [Inject]
        private Pellabex.Signals.CutsceneEnd.Trigger cutsceneEndTrigger;

        /// <summary>
        /// Fighters are appended in team order: all of teams[0], then teams[1]. In duel mode
        /// views[0] and views[1] are read as the two duelling fighters in that order.
        /// </summary>
        private List<Fighter> fighters;
        private List<FighterView> views;
        private Dictionary<Fighter, FighterView> fighterViews;
        /// <summary>
        /// Parent of fighter views, effects, bots and projectiles. Effect positions are set as
        /// local positions inside it, so rotating it 180° about Y mirrors all of them together.
        /// </summary>
        private GameObject fighterContainer;
        /// <summary>
        /// Active doppelgangers keyed by the model Fighter. An entry is added on activation and
        /// removed when that fighter finalises.
        /// </summary>
        private Dictionary<Fighter, DoppelgangerView> doppelgangerViews;
        /// <summary>
        /// Views preloaded and kept inactive, keyed by UserFighter. They are never removed here, so
        /// a later activation for the same UserFighter reuses the same view.
        /// </summary>
        private Dictionary<UserFighter, FighterView> doppelgangerCacheViews;
        private List<BotView> botViews;
        private List<GameObject> fighterContainers;
        /// <summary>
        /// When true, the user is the first fighter of teams[1] instead of teams[0].
        /// </summary>
        private bool flipFighters;
        private Fighter userFighter;
        private Fighter opponentFighter;
        /// <summary>
        /// False while the cutscene controller is still loading cutscenes. ShowIntroCamera waits on
        /// this flag before switching to the intro camera.
        /// </summary>
        private bool cutscenesReady;
        private bool scrollerMode;
        private SideScrollerArenaView sideScrollerArenaView;

        /// <summary>
        /// Views for every stage opponent, built ahead of time by InitialiseScrollMode and looked
        /// up by AddPreloadFighter through fighter.UserFighter.
        /// </summary>
        private Dictionary<UserFighter, FighterView> preloadedFighterViews = new Dictionary<UserFighter, FighterView>();
        /// <summary>
        /// Keyed by impact. An entry is marked with autoDestruct 1 when its impact is removed, and
        /// every entry is marked that way in FinalizeAll.
        /// </summary>
        private Dictionary<object, DebugFrame> debugFrames = new Dictionary<object, DebugFrame>();
        
        public Transform LeftFighterHead {
            get { return leftFighterHead; }
        }

        public Transform RightFighterHead {
            get { return rightFighterHead; }
        }

        public delegate void FighterSelectedEventHandler(Fighter fighter);
        /// <summary>
        /// Raised when a fighter is tapped in scroller mode; it just relays GroundInteractable's
        /// tap.
        /// </summary>
        public event FighterSelectedEventHandler OnFighterSelected;

        public delegate void TapOnGroundEventHandler(Vector3 position);
        public event TapOnGroundEventHandler OnTapOnGround;

        public delegate void CutscenesInitialisedEventHandler();
        /// <summary>
        /// Raised when the cutscene controller reports it is ready. In scroller mode it is raised
        /// straight from Initialize, because no cutscenes are loaded there.
        /// </summary>
        public event CutscenesInitialisedEventHandler CutscenesInitialised;

        /// <summary>
        /// The order matters. userFighter must be set before InitializeTeam, because AddFighter
        /// compares against it to choose handlers. fighterContainer must exist before any view is
        /// created, because views are parented to it. Views must exist before the camera and
        /// cutscene controller receive views[0] and views[1].
        /// </summary>
        public void Initialize(Fight fight, bool flipFighters, Team[] teams, bool scrollerMode, GameController gameController) {
            fighterContainers = new List<GameObject>();
            
            this.fight = fight;

            this.flipFighters = flipFighters;
            this.scrollerMode = scrollerMode;

            fighters = new List<Fighter>();
            views = new List<FighterView>();
            fighterViews = new Dictionary<Fighter, FighterView>();

            if (scrollerMode)
            {
                groundInteractable.Initialize(cameraController.CurrentCamera);
                groundInteractable.OnTapOnGround += GroundInteractable_OnTapOnGround;
                groundInteractable.OnTapOnFighter += GroundInteractable_OnTapOnFighter;
            }

            // Example: with flipFighters true and teams [A, B], the user is B.Fighters[0] and the
            // opponent is A.Fighters[0].
            this.userFighter = flipFighters ? teams[1].Fighters[0] : teams[0].Fighters[0];
            // In scroller mode opponentFighter keeps its earlier value, which is null on a fresh
            // view, so the doppelganger check below returns false for it.
            if(!scrollerMode)
            {
                this.opponentFighter = flipFighters ? teams[0].Fighters[0] : teams[1].Fighters[0];
            }

            // Created under this view's transform so that FinalizeAll's single Destroy removes
            // every fighter, effect and bot parented to it.
            fighterContainer = new GameObject("FighterContainer");
            fighterContainer.transform.SetParent(transform);

            for (int i = 0; i < teams.Length; ++i) {
                InitializeTeam(teams[i]);
            }

            if (!scrollerMode)
            {
                FighterView flFighter;
                FighterView frFighter;
                
                // Rotating the container mirrors the scene, so head and camera roles are read from
                // the swapped views. The camera's left view is views[1] when flipped.
                if (flipFighters) {
                    fighterContainer.transform.Rotate(0f, 180f, 0f, Space.Self);
                    leftFighterHead = views[1].Head;
                    rightFighterHead = views[0].Head;
                    flFighter = views[1];
                    frFighter = views[0];
                } else {
                    leftFighterHead = views[0].Head;
                    rightFighterHead = views[1].Head;
                    flFighter = views[0];
                    frFighter = views[1];
                }

                cameraController.Initialize(new FightCameraData(userFighter, opponentFighter, flFighter, frFighter, flipFighters));
            }
            else
            {
                // The raid camera receives the full fighter and view lists rather than a single
                // left/right pair.
                cameraController.Initialize(new RaidCameraData(userFighter, fighters, views));
            }

            fight.OnRoundFinished += Fight_OnRoundFinished;
            fight.OnRoundStarted += Fight_OnRoundStarted;
            fight.OnImpactAdded += Fight_OnImpactAdded;
            fight.OnImpactRemoved += Fight_OnImpactRemoved;
            fight.OnImpactHit += Fight_OnImpactHit;
            fight.OnImpactBlock += Fight_OnImpactBlock;
            fight.OnProjectileAnihilation += Fight_OnProjectileAnihilation;
            fight.OnGrenadeExplode += Fight_OnGrenadeExplode;
            fight.OnGrenadeArmed += Fight_OnGrenadeArmed;
            fight.OnMortarExplode += Fight_OnMortarExplode;
            fight.OnBotAdded += Fight_OnBotAdded;
            fight.OnDoppelgangerActivated += Fight_OnDoppelgangerActivated;
            fight.OnCutsceneTriggered += Fight_OnCutsceneTriggered;
            fight.OnCutsceneFinished += Fight_OnCutsceneFinished;
            fight.OnVfxTriggered += Fight_OnVfxTriggered;
            fight.OnFighterHitGround += Fight_OnFighterHitGround;
            fight.OnEndKnockoutPause +=  Fight_OnEndKnockoutPause;
            fight.OnFighterDead += OnFighterDead;

            // These collections are created after the teams are built. UpdateAll null-checks
            // doppelgangerViews and botViews before using them.
            doppelgangerViews = new Dictionary<Fighter, DoppelgangerView>();
            doppelgangerCacheViews = new Dictionary<UserFighter, FighterView>();
            botViews = new List<BotView>();

            // Cleared before AddCutsceneId registers this fight's cutscene ids, so ids from a
            // previous fight are not kept.
            cutsceneController.ClearCutscenes();

            // RequiresDoppelganger returns false for a null fighter or deck. That covers the null
            // opponent in scroller mode.
            if (this.RequiresDoppelganger(userFighter)) {
                PreloadDoppelganger(userFighter);
            }

            if (this.RequiresDoppelganger(opponentFighter))
            {
                PreloadDoppelganger(opponentFighter);
            }
            

            if (!scrollerMode) {
                bool ufCutscenes = this.AddCutsceneId(userFighter);
                bool ofCutscenes = this.AddCutsceneId(opponentFighter);

                // The flag is ready at once only when neither fighter registered a cutscene.
                // Example: the user adds one and the opponent none, so ufCutscenes is true and
                // cutscenesReady stays false until OnCutscenesInitialised sets it.
                this.cutscenesReady = !(ufCutscenes || ofCutscenes);

                // The handlers are attached before Initialise is called, so a CutscenesInitialised
                // raised while Initialise runs still reaches OnCutscenesInitialised.
                cutsceneController.CutsceneEnd += OnCutsceneEnd;
                cutsceneController.CutsceneStart += OnCutsceneStart;
                cutsceneController.CutscenesInitialised += OnCutscenesInitialised;

                cutsceneController.Initialise(views[0], views[1], flipFighters);
            } else
            {
                if(CutscenesInitialised != null)
                {
                    CutscenesInitialised();
                }

                // In scroller mode gameController must be a MapScrollerGameController; the
                // explicit cast throws InvalidCastException otherwise.
                PreloadLoots(((MapScrollerGameController)gameController).GetLoots());
            }

            this.trackedMessageBubbleViews = new List<TrackedMessageBubbleView>();
            // Each action is registered under a string name that FinalizeAll unregisters by the
            // same literal, so a name changed here must also be changed there.
            DLSManager.RegisterAction<string, float, bool, string>("FightGameView.ShowTrackedMessage", ShowTrackedMessage);
            DLSManager.RegisterAction<string, float, bool, string>("FightGameView.ShowTrackedLocalisedMessage", ShowTrackedLocalisedMessage);
            DLSManager.RegisterAction<string, float, bool, string>("FightGameView.ShowTrackedLocalisedNameMessage", ShowTrackedLocalisedNameMessage);
            DLSManager.RegisterAction<List<object>, bool, bool, string>("FightGameView.ShowChainedTrackedMessages", ShowChainedTrackedMessages);
            DLSManager.RegisterAction<List<object>, bool, bool, string>("FightGameView.ShowChainedTrackedLocalisedMessages", ShowChainedTrackedLocalisedMessages);            
            DLSManager.RegisterAction("FightGameView.HideMessages", HideMessages);
        }

        private void Fight_OnGrenadeArmed(Grenade grenade)
        {
            AudioManager.TriggerAudioEvent("SFX_Grenade_Drop", string.Empty);
        }

        private void GroundInteractable_OnTapOnFighter(Fighter fighter)
        {
            if(OnFighterSelected != null)
            {
                OnFighterSelected(fighter);
            }
        }

        private void GroundInteractable_OnTapOnGround(Vector3 position)
        {
            if(OnTapOnGround != null)
            {
                OnTapOnGround(position);
            }
        }

        /// <summary>
        /// An empty array leaves no loot views. Dictionary.Add throws ArgumentException if two
        /// loots share an Id.
        /// </summary>
        private void PreloadLoots(SMMapNodeLoot[] smLoots)
        {
            lootViews.Clear();
            for (int i = 0; i < smLoots.Length; i++)
            {
                FightLootView lootView = Instantiate(Resources.Load<FightLootView>("Prefabs/Fight/FightLootView"));
                lootView.transform.SetParent(transform, false);
                lootView.Initialise(smLoots[i]);
                lootView.Hide();

                lootViews.Add(smLoots[i].Id, lootView);
            }
        }

        /// <summary>
        /// The loot goes to the first death trigger that has no loot view yet, so a trigger is
        /// never handed two loots; an empty, null or unknown id does nothing.
        /// </summary>
        public void AnimateLoot(string lootId)
        {
            if (!string.IsNullOrEmpty(lootId) && lootViews.ContainsKey(lootId))
            {
                for (int i = 0; i < deathTriggers.Count; i++)
                {
                    // If every trigger already holds a loot view, or no fighter has died yet, the
                    // loot view stays hidden and nothing is queued for later.
                    if(!deathTriggers[i].HasLootView)
                    {
                        lootViews[lootId].SetDeathTrigger(deathTriggers[i]);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Death effects and loot triggers exist only in scroller mode and only for enemies. The
        /// dead fighter must have an entry in fighterViews, or the indexer throws.
        /// </summary>
        private void OnFighterDead(Fighter fighter)
        {
            if (scrollerMode) {
                if (fighter != userFighter) {
                    // The offset is turned by the fighter's orientation and added to the fighter's
                    // position inside CreateVfx. The DeathVfxTrigger must be on the pooled
                    // "death_explosion_vfx" object.
                    GameObject go = CreateVfx(fighter, "death_explosion_vfx", new Vector3(0, 0.01f, 0));
                    DeathVfxTrigger trigger = go.GetComponent<DeathVfxTrigger>();
                    FighterView fighterView = fighterViews[fighter];
                    trigger.SetFighterView(fighterView);
                    deathTriggers.Add(trigger);
                }
            }
        }

        /// <summary>
        /// Does nothing unless both fighters have regular views. Otherwise it creates a FightLine
        /// object at the scene root, turned 45° about Y, and moves both views under it.
        /// </summary>
        public void SetFighterContainer(Fighter fighterA, Fighter fighterB)
        {
           
            if (fighterViews.ContainsKey(fighterA) && fighterViews.ContainsKey(fighterB))
            {
                GameObject fightLine = new GameObject("FightLine");

                fightLine.transform.Rotate(0f, 45f, 0f, Space.Self);

                FighterView viewToParentA = fighterViews[fighterA];
                FighterView viewToParentB = fighterViews[fighterB];

                // Passing true keeps each view's world position, so only its parent and local
                // transform change, not where it appears.
                viewToParentA.transform.SetParent(fightLine.transform, true);
                viewToParentB.transform.SetParent(fightLine.transform, true);

                // Tidy up empty cointainers
                for (int i = fighterContainers.Count - 1; i >= 0; i--)
                {
                    if (fighterContainers[i].transform.childCount == 0)
                    {
                        fighterContainers.RemoveAt(i);
                    }
                }

                fighterContainers.Add(fightLine);
            }

          

        }

        /// <summary>
        /// Listeners are notified before the flag flips. A ShowIntroCamera called from a listener
        /// would therefore still take the waiting path.
        /// </summary>
        private void OnCutscenesInitialised() {
            if(CutscenesInitialised != null)
            {
                CutscenesInitialised();
            }

            cutscenesReady = true;
        }
        
        /// <summary>
        /// Only views[0] and views[1] are detached, which matches the duel layout.
        /// </summary>
        private void Fight_OnEndKnockoutPause() {
            cutsceneController.StopAllCutscenes();
            views[0].DetachPrefabFromFingers();
            views[1].DetachPrefabFromFingers();
        }

        /// <summary>
        /// Each fighter is looked up among regular views first, then among active doppelgangers. If
        /// either has no view, nothing happens. Otherwise the slave's animator jumps to the
        /// master's current time.
        /// </summary>
        public void SynchronizeAnimations(Fighter master, Fighter slave)
        {
            FighterView masterView = null;
            FighterView slaveView = null;

            if(fighterViews.ContainsKey(master))
            {
                masterView = fighterViews[master];
            }
            else if(doppelgangerViews.ContainsKey(master))
            {
                masterView = doppelgangerViews[master].GetFighterView();
            }

            if(fighterViews.ContainsKey(slave))
            {
                slaveView = fighterViews[slave];
            }
            else if(doppelgangerViews.ContainsKey(slave))
            {
                slaveView = doppelgangerViews[slave].GetFighterView();
            }

            if(masterView != null && slaveView != null)
            {
                slaveView.GoToAnimatorTime(masterView.GetAnimatorTime());
            }

        }

        /// <summary>
        /// Only regular views are found; doppelganger views return null.
        /// </summary>
        public FighterView GetViewForFighter(Fighter fighter)
        {
            if(fighterViews.ContainsKey(fighter))
            {
                return fighterViews[fighter];
            }
            return null;
        }
        
        /// <summary>
        /// Example with flipFighters false: views [user, old] becomes [user] after removal, then
        /// [user, new]. So views[1] is the new opponent when the camera and heads are refreshed.
        /// </summary>
        public void ReplaceOpponent(Fighter oldFighter, Fighter newFighter)
        {
            RemoveFighter(oldFighter);
            AddFighter(newFighter);

            // update opponent fighter
            opponentFighter = newFighter;
            if(!scrollerMode)
            {
                // update camera data
                cameraController.UpdateCameraData(userFighter, opponentFighter, views[0], views[1], flipFighters);
            }

            // update head displays
            if (flipFighters)
            {
                fighterContainer.transform.Rotate(0f, 180f, 0f, Space.Self);
                leftFighterHead = views[1].Head;
                rightFighterHead = views[0].Head;
            }
            else
            {
                leftFighterHead = views[0].Head;
                rightFighterHead = views[1].Head;
            }

        }

        /// <summary>
        /// Plays a teleport effect where the view stood, finalises and destroys the view, and
        /// removes it from every lookup. The handler removal must mirror AddFighter: the user
        /// fighter had three handlers and any other fighter two. If the fighter has no view, it is
        /// still unsubscribed and dropped from fighters.
        /// </summary>
        private void RemoveFighter(Fighter fighter)
        {
            FighterView fighterToRemove = GetViewForFighter(fighter);
            if (fighterToRemove != null)
            {
                // VFX (new)
                GameObject go = FightEffectPoolManager.Get("teleport_build_up_vfx");
                go.transform.position = fighterToRemove.transform.position;
                go.gameObject.SetActive(true);

                fighterToRemove.FinalizeAll();

                if(scrollerMode)
                {
                    // This must run before fighterViews.Remove, because it reads the view through
                    // that dictionary.
                    groundInteractable.RemoveFighter(fighterViews[fighter]);
                }

                fighterViews.Remove(fighter);
                views.Remove(fighterToRemove);
                Destroy(fighterToRemove.gameObject);
            }

            if (fighter == userFighter)
            {
                fighter.OnRunningTacticChanged -= OnUserTacticChanged;
                fighter.OnTacticFinished -= UserFighter_OnTacticFinished;
                fighter.OnMoveStarted -= OnMoveStarted;
            }
            else
            {
                fighter.OnRunningTacticChanged -= OnOpponentTacticChanged;
                fighter.OnMoveStarted -= OnMoveStarted;
            }

            fighters.Remove(fighter);
        }

        /// <summary>
        /// Which handlers are attached depends on whether the fighter equals userFighter at call
        /// time. Only the user gets the tactic-finished sound.
        /// </summary>
        private void AddFighter(Fighter fighter)
        {
            fighters.Add(fighter);

            if (fighter == userFighter)
            {
                fighter.OnRunningTacticChanged += OnUserTacticChanged;
                fighter.OnTacticFinished += UserFighter_OnTacticFinished;
                fighter.OnMoveStarted += OnMoveStarted;
            }
            else
            {
                fighter.OnRunningTacticChanged += OnOpponentTacticChanged;
                fighter.OnMoveStarted += OnMoveStarted;
            }


            CreateFighterView(fighter);
        }

        /// <summary>
        /// Handlers are attached as in AddFighter, but the view comes from preloadedFighterViews
        /// instead of being built. It throws KeyNotFoundException if InitialiseScrollMode did not
        /// preload this UserFighter. SetFighter binds the model to the view that PreloadFighterView
        /// initialised without one.
        /// </summary>
        private void AddPreloadFighter(Fighter fighter)
        {
            fighters.Add(fighter);

            if (fighter == userFighter)
            {
                fighter.OnRunningTacticChanged += OnUserTacticChanged;
                fighter.OnTacticFinished += UserFighter_OnTacticFinished;
                fighter.OnMoveStarted += OnMoveStarted;
            }
            else
            {
                fighter.OnRunningTacticChanged += OnOpponentTacticChanged;
                fighter.OnMoveStarted += OnMoveStarted;
            }

            FighterView fighterView = preloadedFighterViews[fighter.UserFighter];
            fighterView.SetFighter(fighter);
            fighterView.gameObject.SetActive(true);
            views.Add(fighterView);

            if (scrollerMode)
            {
                // The view is reachable through fighterViews only in scroller mode, yet it always
                // joins views and the ground interactable.
                fighterViews.Add(fighter, fighterView);
            }

            groundInteractable.AddFighter(fighterView);
        }
        
        public void InitializeTeam(Team team) {
            for (int i = 0; i < team.Fighters.Length; ++i) {
                AddFighter(team.Fighters[i]);
            }
        }

        public void InitializePreloadedTeam(Team team)
        {
            for (int i = 0; i < team.Fighters.Length; ++i)
            {
                AddPreloadFighter(team.Fighters[i]);
            }
        }

        /// <summary>
        /// A fighter whose User.Fighter is null gets its class defaults. The dyes come from the
        /// class's first two InitialDyes, so the class needs at least two, and the equipment comes
        /// from GetDefaultEquipmentFor. Otherwise the user's own dyes and selected equipment are
        /// used.
        /// </summary>
        private void CreateFighterView(Fighter fighter) {
            FighterView fv = StaticModelUtils.InstantiateFighterPrefabByClassId(fighter.Class);
            fv.gameObject.SetActive(true);
            fv.transform.SetParent(fighterContainer.transform);
            var defaultEquipment = fighter.User.Fighter == null;
            FighterDye dyeA;
            FighterDye dyeB;
            if (defaultEquipment) {
                SMFighterClass fighterClass = StaticModelManager.GetStaticModelObject<SMFighterClass>(fighter.Class);
                SMDye foregroundDye = StaticModelManager.GetStaticModelObject<SMDye>(fighterClass.InitialDyes[0]);
                SMDye backgroundDye = StaticModelManager.GetStaticModelObject<SMDye>(fighterClass.InitialDyes[1]);
                dyeA = new FighterDye(foregroundDye);
                dyeB = new FighterDye(backgroundDye);
            } else {
                dyeA = fighter.User.Fighter.DyeA;
                dyeB = fighter.User.Fighter.DyeB;
            }
            var selectedEquipment = defaultEquipment ? GetDefaultEquipmentFor(fighter.Class) : fighter.User.Fighter.GetSelectedEquipmentItemsForCurrentClass();
            fv.Initialize(fighter, dyeA, dyeB, flipFighters, false, selectedEquipment, fighter.UserFighter.DisableDyes, fighter.UserFighter.OverrideAlbedoTexture);
            views.Add(fv);
            // Dictionary.Add throws ArgumentException if the same fighter is added twice.
            fighterViews.Add(fighter, fv);

            if (scrollerMode)
            {
                groundInteractable.AddFighter(fv);
            }
        }

        /// <summary>
        /// Returns an empty list before the tutorial is complete or in training mode. Otherwise it
        /// collects an instance for each initially selected item that applies to classId.
        /// </summary>
        private List<FighterEquipmentInstance> GetDefaultEquipmentFor(string classId) {
            List<FighterEquipmentInstance> defaultEquipment = new List<FighterEquipmentInstance>();
            if (!Global.TutorialComplete || Global.TrainingMode) {
                return defaultEquipment;
            }
            Dictionary<string, SMEquipment> equipment = StaticModelManager.GetStaticModel<SMEquipment>();
            foreach (var equipmentItem in equipment.Values) {
                if (!equipmentItem.InitialSelected) {
                    continue;
                }
                // An item with no FighterClass list applies to every class, so its level 0 entries
                // are added whatever classId is.
                if (equipmentItem.FighterClass == null) {
                    SMEquipmentLevel preview = equipmentItem.Levels[0];
                    foreach (var fighterClass in preview.FighterClasses) {
                        defaultEquipment.Add(new FighterEquipmentInstance(new FighterEquipmentItemClass(fighterClass, equipmentItem.Type), false, FighterDye.Default));
                    }
                } else {
                    // Example: an item with FighterClass [X, Y] and classId Y adds its level 0
                    // entries once. If Y were listed twice, they would be added twice.
                    foreach (var preciseFighterClass in equipmentItem.FighterClass) {
                        if (preciseFighterClass == null || preciseFighterClass.Id != classId) {
                            continue;
                        }
                        SMEquipmentLevel preview = equipmentItem.Levels[0];
                        foreach (var fighterClass in preview.FighterClasses) {
                            defaultEquipment.Add(new FighterEquipmentInstance(new FighterEquipmentItemClass(fighterClass, equipmentItem.Type), false, FighterDye.Default));
                        }
                    }
                }
            }
            return defaultEquipment;
        }

        /// <summary>
        /// In duel mode, a layer-swapping move puts the mover's view on the upper layer and every
        /// other regular view on the lower one. In any other case only the mover is set lower. The
        /// mover must be in fighterViews.
        /// </summary>
        private void OnMoveStarted(Fighter fighter, Move move) {
            if (move.layerSwap && !scrollerMode) {
                foreach (KeyValuePair<Fighter, FighterView> entry in fighterViews) {
                    if (entry.Key == fighter) {
                        entry.Value.SetUpper();
                    } else {
                        entry.Value.SetLower();
                    }
                }
            } else {
                fighterViews[fighter].SetLower();
            }
        }

        public void ForceFighterAnimation(Fighter fighter, string animationStateName)
        {
            if(fighterViews.ContainsKey(fighter))
            {
                // Plays from normalised time 0. Fighters without a regular view are ignored.
                fighterViews[fighter].PlayAnimation(animationStateName, 0);
            }
        }

        public void AttachFighterToScroller(Fighter fighter)
        {
            if (fighterViews.ContainsKey(fighter))
            {
                // Searches the scene by name on every call and keeps the view's world position. It
                // throws NullReferenceException if no "child_container" object exists.
                fighterViews[fighter].transform.SetParent(GameObject.Find("child_container").transform, true);
            }
        }

        /// <summary>
        /// Hides every view in the views list and turns off the fight cameras while a cutscene
        /// plays. OnCutsceneEnd reverses both steps.
        /// </summary>
        private void OnCutsceneStart() {
            for (int i = 0; i < views.Count; ++i) {
                views[i].Hide();
            }
            cameraController.DisableCameras();
        }

        private void OnCutsceneEnd() {
            // The tutorial listens for ON_CUTSCENE_COMPLETE only until it is complete. The end
            // signal is fired before the views reappear.
            if (!Global.TutorialComplete) {
                DLSManager.DispatchEvent("ON_CUTSCENE_COMPLETE");
            }
            cutsceneEndTrigger.Fire();
            for (int i = 0; i < views.Count; ++i) {
                views[i].Show();
            }
            cameraController.EnableCameras();
        }

        private void UserFighter_OnTacticFinished(Fighter fighter, Tactic tactic) {
            // The tactic id is passed as the audio event's second argument.
            AudioManager.TriggerAudioEvent("fightTacticComplete", tactic.Id);
        }       

        private void Fight_OnFighterHitGround(Fighter fighter) {
            CreateVfx(fighter, "dust_circle_vfx", Vector3.zero);
        }

        /// <summary>
        /// Effects that are not in world space are skipped here.
        /// </summary>
        private void Fight_OnVfxTriggered(Fighter fighter, MoveEventVfx vfx) {
            if (!vfx.worldSpace) {
                return;
            }
            CreateVfx(fighter, vfx.vfxId, vfx.positionOffset);
        }

        /// <summary>
        /// Cutscenes exist only in duel mode. The start signal gets the opponent's head first when
        /// flipped and the user's head first otherwise.
        /// </summary>
        private void Fight_OnCutsceneTriggered(Fighter fighter, string cutsceneId) {
            if(!scrollerMode)
            {
                bool isUserFighter = fighter == userFighter;
                cutsceneController.Play(cutsceneId, isUserFighter, fighter.LookingSide(), fighter.CurrentMoveFrame);

                if (flipFighters)
                {
                    cutsceneStartTrigger.Fire(cutsceneController.OpponentFighterView.head, cutsceneController.UserFighterView.head);
                }
                else
                {
                    cutsceneStartTrigger.Fire(cutsceneController.UserFighterView.head, cutsceneController.OpponentFighterView.head);
                }
            }
        }

        /// <summary>
        /// The cached view for this UserFighter must exist, so PreloadDoppelganger must have run,
        /// or the indexer throws. The first activation fully initialises the view without dyes;
        /// later ones only rebind it with ChangeFighter. Adding the same fighter while it is still
        /// active throws ArgumentException.
        /// </summary>
        private void Fight_OnDoppelgangerActivated(Fighter fighter) {
            FighterView fighterView = doppelgangerCacheViews[fighter.UserFighter];
            fighterView.gameObject.SetActive(true);
            if (!fighterView.Initialised) {
                fighterView.Initialize(fighter, null, null, flipFighters, false, fighter.UserFighter.GetSelectedEquipmentItemsForCurrentClass(), fighter.UserFighter.DisableDyes, fighter.UserFighter.OverrideAlbedoTexture);
            } else {
                fighterView.ChangeFighter(fighter);
            }
            DoppelgangerView doppelgangerView = fighterView.gameObject.AddComponent<DoppelgangerView>();
            doppelgangerView.Initialise(fighter, fighters);
            doppelgangerViews.Add(fighter, doppelgangerView);
            // The handler stays attached until Fighter_OnFinalize removes this fighter's
            // doppelganger.
            fighter.OnFinalize += Fighter_OnFinalize;
        }

        /// <summary>
        /// Assigning through the indexer replaces any earlier cached view for the same UserFighter
        /// instead of throwing.
        /// </summary>
        private void PreloadDoppelganger(Fighter fighter) {
            FighterView fighterView = StaticModelUtils.InstantiateFighterPrefabByClassId(fighter.Class);
            fighterView.transform.SetParent(fighterContainer.transform);
            fighterView.name = "doppelganger";

            //keep object enabled just for 1 frame
            CoroutineManager.Instance.DelayFrame(() => {
                fighterView.gameObject.SetActive(false);
            });
            
            doppelgangerCacheViews[fighter.UserFighter] = fighterView;
        }

        private void Fight_OnCutsceneFinished() {
            cutsceneController.StopAllCutscenes();
        }

        /// <summary>
        /// Acts only for fighters with an active doppelganger. Its cached view stays in
        /// doppelgangerCacheViews for reuse.
        /// </summary>
        private void Fighter_OnFinalize(Fighter fighter) {
            if (doppelgangerViews.ContainsKey(fighter)) {
                fighter.OnFinalize -= Fighter_OnFinalize;
                doppelgangerViews[fighter].AnimateOut();
                doppelgangerViews.Remove(fighter);
                AudioManager.TriggerAudioEvent("SFX_Doppelganger_End", string.Empty);
            }
        }

        /// <summary>
        /// Blocks with no base damage show no effect. The flipper is told whether the scene is
        /// mirrored.
        /// </summary>
        private void Fight_OnImpactBlock(Impact impact, Point3D point) {
            if (impact.ev.baseDamage > 0) {
                GameObject go = CreateVfx("combatblock", impact, point, false);
                VfxDirectionFlipper flipper = go.GetComponent<VfxDirectionFlipper>();
                bool flipped = flipFighters;
                flipper.Flip(flipped);
            }
        }

        private void Fight_OnMortarExplode(Mortar mortar) {
            AudioManager.TriggerAudioEvent("SFX_Mortar_Miss", string.Empty);
            // Mortar and grenade explosions are passed a null impact.
            CreateVfx("explosion", null, mortar.Position, false);
        }

        private void Fight_OnGrenadeExplode(Grenade grenade) {
            AudioManager.TriggerAudioEvent("SFX_Grenade_Miss", string.Empty);
            CreateVfx("explosion", null, grenade.Position, false);
        }

        private void Fight_OnProjectileAnihilation(Point3D point) {
            CreateVfx("explosion", null, point, false);
            if (!scrollerMode) {
                cameraController.OnProjectileAnnihilation();
            }
        }

        /// <summary>
        /// Positions arrive in hundredths of a unit. Example: point (250, 0, -100) becomes local
        /// position (2.5, 0, -1). Vertical effects are turned 90° about X.
        /// </summary>
        private GameObject CreateVfx(string effectId, Impact impact, Point3D point, bool vertical) {
            GameObject go = FightEffectPoolManager.Get(effectId);
            go.transform.parent = fighterContainer.transform;
            go.transform.localScale = new Vector3(1, 1, 1);
            go.transform.localPosition = new Vector3(point.x / 100f, point.y / 100f, point.z / 100f);
            if (vertical) {
                go.transform.localRotation = Quaternion.Euler(90, 0, 0);
            }
            return go;
        }

        /// <summary>
        /// Mortar bots use the "mortar_bot" view and every other type uses "heal_bot". A HealBot
        /// also gets a beam whose start is the owner's head, taken from a regular view or else a
        /// doppelganger view. If the owner has neither, the beam starts at the bot's own tail, so
        /// start and end coincide.
        /// </summary>
        private void Fight_OnBotAdded(Bot bot) {
            string botId;
            switch (bot.Type) {
                case "MortarBot":
                    botId = "mortar_bot";
                    CreateBotView(botId, bot);
                    break;
                case "HealBot":
                    FighterView fighterView = fighterViews.ContainsKey(bot.Owner) ? fighterViews[bot.Owner] : doppelgangerViews.ContainsKey(bot.Owner) ? doppelgangerViews[bot.Owner].GetFighterView() : null;
                    botId = "heal_bot";
                    HealBotView healBot = CreateBotView(botId, bot) as HealBotView;
                    GameObject healBeam = FightEffectPoolManager.Get("heal_beam_vfx");
                    // The beam sits at the scene root with its local transform kept, and the bot
                    // view holds it through AddItem.
                    healBeam.transform.SetParent(null, false);
                    VfxBeamTargetTracker vbt = healBeam.GetComponent<VfxBeamTargetTracker>();
                    vbt.SetEndTarget(healBot.tailTransform);
                    if (fighterView != null) {
                        vbt.SetStartTarget(fighterView.GetBodyPart(HumanBodyBones.Head), false);
                    } else {
                        vbt.SetStartTarget(healBot.tailTransform, false);
                    }
                    healBot.AddItem(healBeam);
                    break;
                default:
                    botId = "heal_bot";
                    CreateBotView(botId, bot);
                    break;
            }
        }

        /// <summary>
        /// The second Initialize argument is false only for MortarBot instances. The pooled object
        /// is reparented, with its scale and rotation reset, so leftovers from earlier use do not
        /// carry over.
        /// </summary>
        private BotView CreateBotView(string botId, Bot bot) {
            GameObject botViewGO = FightEffectPoolManager.Get(botId);
            BotView botView = botViewGO.GetComponent<BotView>();
            botViews.Add(botView);
            botView.Initialize(bot, !(bot is MortarBot));
            botView.transform.SetParent(fighterContainer.transform);
            botView.transform.localScale = new Vector3(1, 1, 1);
            botView.transform.localRotation = new Quaternion();
            botView.BotDestroyed += OnBotDestroyed;
            return botView;
        }

        /// <summary>
        /// Unsubscribes first so a pooled view reused later does not call this twice.
        /// </summary>
        private void OnBotDestroyed(BotView source) {
            source.BotDestroyed -= OnBotDestroyed;
            botViews.Remove(source);
        }

        /// <summary>
        /// Only hits with positive base damage react. The shake input is the base damage, halved in
        /// scroller mode, so 40 becomes 20. The camera gets the hit point in units with z set to 0,
        /// plus whether the user landed it.
        /// </summary>
        private void Fight_OnImpactHit(Impact impact, Point3D point) {
            if (impact.ev.baseDamage > 0) {
                ShakeModifier modifier = cameraController.GetModifier<ShakeModifier>();
                modifier.settings.inputValue = impact.ev.baseDamage;
                if (scrollerMode) {
                    modifier.settings.inputValue /= 2;
                }
                cameraController.ExecuteModifier<ShakeModifier>();
                cameraController.OnImpactHit(new Vector3(point.x / 100f, point.y / 100f, 0f), impact.fighter == userFighter, impact.tactic.Id);
                // Projectiles use "projectilehit" unless their fire event names "combat_hit", and
                // they keep their own vertical flag. Melee hits on a scarecrow use "scarecrowhit",
                // and any other hit uses "combathit".
                if (impact is Projectile) {
                    string explosion = "projectilehit";
                    if (impact.ev is MoveEventFire) {
                        switch ((impact.ev as MoveEventFire).vfx) {
                            case "combat_hit":
                                explosion = "combathit";
                                break;
                        }
                    }
                    CreateVfx(explosion, impact, point, (impact as Projectile).Vertical);
                } else if (impact.fighter.Opponent.Class == "scarecrow") {
                    CreateVfx("scarecrowhit", impact, point, false);
                } else {
                    CreateVfx("combathit", impact, point, false);
                }
            }
        }

        private void Fight_OnImpactAdded(Impact impact, MortarBot mortarBot) {
            // Only non-pulse projectiles get a moving view. ev must be a MoveEventFire, since its
            // prefabId picks the pooled "moving_" object.
            if (impact is Projectile && !(impact is Pulse)) {
                GameObject slugView = FightEffectPoolManager.Get("moving_" + (impact.ev as MoveEventFire).prefabId);
                ProjectileView slugViewInstance = slugView.GetComponent<ProjectileView>();
                slugViewInstance.transform.SetParent(fighterContainer.transform);
                slugViewInstance.Initialize(impact as Projectile);

                // Mortar shots add a target marker driven by the same projectile, plus the launch
                // and incoming sounds.
                if (mortarBot != null) {
                    GameObject slugMortarTarget = FightEffectPoolManager.Get("mortartarget");
                    MortarTargetView slugMortarTargetInstance = slugMortarTarget.GetComponent<MortarTargetView>();
                    slugMortarTargetInstance.transform.SetParent(fighterContainer.transform);
                    slugMortarTargetInstance.Initialize(impact as Projectile);

                    AudioManager.TriggerAudioEvent("SFX_Mortarbot_Launch", string.Empty);
                    AudioManager.TriggerAudioEvent("SFX_Mortarbot_Incoming", string.Empty);
                }
            }
        }

        private void Fight_OnImpactRemoved(Impact impact) {
            if (debugFrames.ContainsKey(impact)) {
                debugFrames[impact].autoDestruct = 1;
                debugFrames.Remove(impact);
            }
        }

        /// <summary>
        /// Fighter views, then doppelgangers, then bots, then cutscenes, then the arena. Only
        /// fighter and doppelganger views receive the predictive flag.
        /// </summary>
        public void UpdateAll(bool predictive) {
            for (int i = 0; i < views.Count; ++i) {
                views[i].UpdateAll(predictive);
            }
            if (doppelgangerViews != null) {
                foreach (DoppelgangerView doppelgangerView in doppelgangerViews.Values) {
                    if (doppelgangerView != null) {
                        doppelgangerView.UpdateAll(predictive);
                    }
                }
            }
            if (botViews != null) {
                for (int i = 0; i < botViews.Count; ++i) {
                    botViews[i].UpdateAll();
                }
            }
            cutsceneController.UpdateAll();
            if (sideScrollerArenaView != null) {
                sideScrollerArenaView.UpdateAll();    
            }
        }

        /// <summary>
        /// Pooled effects are released before the container is destroyed. Destroying the container
        /// also removes any bot, projectile or effect objects still parented to it.
        /// </summary>
        public void FinalizeAll() {
            FightEffectPoolManager.ReleaseAll();
            if (!scrollerMode) {
                cameraController.GetCamera<NormalCamera>().Clear();
            }
            for (int i = 0; i < views.Count; ++i) {
                views[i].FinalizeAll();
                GameObject.Destroy(views[i].gameObject);
            }
            cutsceneController.FinalizeAll();
            GameObject.Destroy(fighterContainer);
            // Only a field of each stored object changes, not the dictionary, so the enumeration
            // stays valid.
            foreach (var entry in debugFrames) {
                debugFrames[entry.Key].autoDestruct = 1;
            }
            debugFrames = null;

            if (groundInteractable != null)
            {
                groundInteractable.FinalizeAll();
            }

            // These names must match the registrations in Initialize exactly.
            DLSManager.Unregister("FightGameView.ShowTrackedMessage");
            DLSManager.Unregister("FightGameView.ShowTrackedLocalisedMessage");
            DLSManager.Unregister("FightGameView.ShowTrackedLocalisedNameMessage");
            DLSManager.Unregister("FightGameView.ShowChainedTrackedMessages");
            DLSManager.Unregister("FightGameView.ShowChainedTrackedLocalisedMessages");
            DLSManager.Unregister("FightGameView.HideMessages");
        }

        public void ShowKnockoutCamera(bool isUserWinner, bool fightFinished) {
            EndOfRoundCamera.EndOfRoundCameraData cameraData;
            // While a cutscene is active, the end-of-round camera reuses the cutscene camera and
            // both heads; otherwise it gets only the finished flag.
            if (cutsceneController.Active) {
                cameraData = new EndOfRoundCamera.EndOfRoundCameraData(fightFinished, cutsceneController.MainCamera, cutsceneController.UserFighterView.head, cutsceneController.OpponentFighterView.head);
            } else {
                cameraData = new EndOfRoundCamera.EndOfRoundCameraData(fightFinished);
            }
            cameraController.SwitchTo<EndOfRoundCamera>(cameraData, true);
        }

        public void ShowNormalCamera(NormalCameraSetup cameraSetup) {
            cameraController.SwitchTo<NormalCamera>(cameraSetup);
        }

        public void ShowIntroCamera() {
            // If cutscenes are still loading, a coroutine checks the flag once per frame and
            // switches when it becomes true.
            if (cutscenesReady) {
                cameraController.SwitchTo<IntroCamera3D>();
            } else {
                CoroutineManager.Instance.StartCoroutine(WaitForCutscenesToInitialise());
            }
        }

        private System.Collections.IEnumerator WaitForCutscenesToInitialise() {
            while (!cutscenesReady) {
                yield return null;
            }
            cameraController.SwitchTo<IntroCamera3D>();
        }

        public void ShowRaidCamera(FightControllerConfig config)
        {
            cameraController.SwitchTo<RaidCamera>(config);
        }

        /// <summary>
        /// Duel mode only. A special tactic fires the tutorial event while the tutorial is running,
        /// then locks the special camera. Any other tactic unlocks and returns to the normal
        /// camera. Its first argument is the snap flag, as ChangeCamera shows, so this switch does
        /// not snap.
        /// </summary>
        private void OnUserTacticChanged(Fighter fighter, Tactic tactic) {
            if(!scrollerMode)
            {
                if (tactic.Special) {
                    if (!Global.TutorialComplete) {
                        DLSManager.DispatchEvent("ON_SPECIAL_EXECUTED");
                    }
                    cameraController.SwitchTo<SpecialCamera>(new SpecialCameraData(true, tactic.Id));
                    cameraController.LockCamera = true;
                } else {
                    cameraController.LockCamera = false;
                    cameraController.SwitchTo<NormalCamera>(new NormalCameraSetup(false, true));
                }
                cameraController.OnRunningTacticChanged(tactic);
            }
        }

        /// <summary>
        /// The opponent's specials lock the camera, but its other tactics leave the camera as it
        /// is; only the user's tactics unlock it.
        /// </summary>
        private void OnOpponentTacticChanged(Fighter fighter, Tactic tactic) {
            if(!scrollerMode)
            {
                if (tactic.Special)
                {
                    cameraController.SwitchTo<SpecialCamera>(new SpecialCameraData(false, tactic.Id));
                    cameraController.LockCamera = true;
                }
            }
        }

        private void Fight_OnRoundStarted() {
            if (!scrollerMode) {
                cameraController.OnRoundChanged();
            }
        }

        /// <summary>
        /// Only regular fighter views are told the round finished; doppelganger views are not.
        /// </summary>
        private void Fight_OnRoundFinished(bool fightFinished, int winnerIndex, ResultIconViewType type) {
            if (!scrollerMode) {
                cameraController.OnRoundChanged();
            }
            foreach (FighterView fv in fighterViews.Values) {
                fv.RoundFinished();
            }
        }

        public void ShowTrackedMessage(string message, float duration, bool trackOpponent, string layoutType) {
            Transform bubbleTrackTransform = trackOpponent ? RightFighterHead : LeftFighterHead;
            // The bubble is created under the object named "TutorialLayer", so that object must
            // exist in the scene.
            GameObject go = GameObjectUtils.InstantiatePrefab("App/UI/TrackedMessageBubbleView", "TrackedMessageBubbleView", GameObject.Find("TutorialLayer").transform);
            TrackedMessageBubbleView bubbleView = go.GetComponent<TrackedMessageBubbleView>();
            bubbleView.Init(message, duration, bubbleTrackTransform, layoutType);
            trackedMessageBubbleViews.Add(bubbleView);
        }

        public void ShowTrackedLocalisedMessage(string locale, float duration, bool trackOpponent, string layoutType) {
            ShowTrackedMessage(LocalisationManager.GetLocale(locale), duration, trackOpponent, layoutType);
        }

        public void ShowTrackedLocalisedNameMessage(string locale, float duration, bool trackOpponent, string layoutType) {
            // The locale string is formatted with the current user's name.
            ShowTrackedMessage(LocalisationManager.GetFormattedLocale(locale, Global.User.Name), duration, trackOpponent, layoutType);
        }

        public void ShowChainedTrackedMessages(List<object> messages, bool trackOpponent, bool pause, string layoutType) {
            Transform bubbleTrackTransform = trackOpponent ? RightFighterHead : LeftFighterHead;
            GameObject go = GameObjectUtils.InstantiatePrefab("App/UI/ChainedTrackedMessageBubbleView", "ChainedTrackedMessageBubbleView", GameObject.Find("TutorialLayer").transform);
            ChainedTrackedMessageBubbleView bubbleView = go.GetComponent<ChainedTrackedMessageBubbleView>();
            // Entries that are not strings become null through the as cast.
            bubbleView.Init(messages.ConvertAll((object message) => { return message as string; }), bubbleTrackTransform, pause, layoutType);
            trackedMessageBubbleViews.Add(bubbleView);
        }

        public void ShowChainedTrackedLocalisedMessages(List<object> locales, bool trackOpponent, bool pause, string layoutType) {
            // Each entry is localised as a string and passed on as an object list, so the chained
            // overload converts it back to strings.
            ShowChainedTrackedMessages(locales.ConvertAll<object>((object message) => { return LocalisationManager.GetLocale(message as string); }), trackOpponent, pause, layoutType);
        }

        public void HideMessages() {
            // Walking backwards means removing the current bubble never shifts one not yet
            // visited.
            for (int i = trackedMessageBubbleViews.Count - 1; i >= 0; --i) {
                TrackedMessageBubbleView messageBubbleView = trackedMessageBubbleViews[i];
                if (messageBubbleView is ChainedTrackedMessageBubbleView) {
                    (messageBubbleView as ChainedTrackedMessageBubbleView).TryNextMessage();
                } else {
                    messageBubbleView.Hide();
                    trackedMessageBubbleViews.Remove(messageBubbleView);
                }
            }
        }

        /// <summary>
        /// Returns null if the container is already destroyed or the pool has no object. The offset
        /// is turned by the fighter's orientation, then the fighter's position in hundredths is
        /// added; a position of (300, 0, 0) contributes (3, 0, 0).
        /// </summary>
        private GameObject CreateVfx(Fighter fighter, string vfxName, Vector3 positionOffset) {
            if (fighterContainer != null) {
                GameObject go = FightEffectPoolManager.Get(vfxName);
                if (go != null) {
                    Point3D position = new Point3D(positionOffset.x, positionOffset.y, positionOffset.z);
                    position = fighter.OrientatePoint(position);
                    position += fighter.Position / 100f;
                    go.transform.SetParent(fighterContainer.transform, false);
                    go.transform.localPosition = new Vector3(position.x, position.y, position.z);
                    go.transform.localRotation = new Quaternion();
                    go.transform.localScale = new Vector3(1, 1, 1);
                    return go;
                }
            }
            return null;
        }

        public void CreateWorldVfx(string vfxName, Vector3 position)
        {
            // The position is used as-is in container space, with no fighter offset or hundredths
            // scaling.
            GameObject go = FightEffectPoolManager.Get(vfxName);
            if (go != null)
            {
                go.transform.SetParent(fighterContainer.transform, false);
                go.transform.localPosition = position;
                go.transform.localRotation = new Quaternion();
                go.transform.localScale = new Vector3(1, 1, 1);
            }
        }

        /// <summary>
        /// Registers at most one cutscene per fighter: the first move, across its special tactics,
        /// that has a CutsceneId. The first tactic with no moves ends the search and returns false,
        /// even if later tactics have cutscenes.
        /// </summary>
        private bool AddCutsceneId(Fighter fighter) {
            foreach (Tactic tactic in fighter.Deck.SpecialTactics) {
                SMTacticParameters parameters = TacticManager.GetTacticParameters(tactic.Id, tactic.Level);
                if (parameters.Moves == null) {
                    return false; // For some reason, there are still tactics without moves
                }
                foreach (SMMove move in parameters.Moves) {
                    MoveTacticInfo moveInfo = TacticManager.GetTacticInfo(move.Id, parameters.Level);
                    if (!string.IsNullOrEmpty(moveInfo.CutsceneId)) {
                        cutsceneController.AddFightCutscene(moveInfo.CutsceneId);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True if any special tactic contains a move with id "doppelganger". Unlike AddCutsceneId,
        /// tactics without moves are skipped rather than ending the search.
        /// </summary>
        private bool RequiresDoppelganger(Fighter fighter) {
            if (fighter == null || fighter.Deck == null) {
                return false;
            }
            foreach (Tactic tactic in fighter.Deck.SpecialTactics) {
                SMTacticParameters parameters = TacticManager.GetTacticParameters(tactic.Id, tactic.Level);
                if (parameters.Moves == null) {
                    continue; // For some reason, there are still tactics without moves
                }
                foreach (SMMove move in parameters.Moves) {
                    if (move.Id == "doppelganger") {
                        return true;
                    }
                }
            }
            return false;
        }

        public void ChangeCamera(bool snap)
        {
            cameraController.SwitchTo<NormalCamera>(new NormalCameraSetup(snap, true));
        }

        /// <summary>
        /// Resets both the regular views and the model fighters to standing at time 0; doppelganger
        /// views are not included.
        /// </summary>
        public void SetFightersToStartPose()
        {
            foreach(var pair in fighterViews)
            {
                pair.Value.PlayAnimation("Stand", 0);
            }
            foreach(var fighter in fighters)
            {
                fighter.ForceMove("stand", 0);
            }
        }

        public void SetArenaScrollSpeed(float speed)
        {
            // The arena view is assigned only by InitialiseScrollMode, so this must come after it.
            sideScrollerArenaView.scrollSpeed = speed;
        }

        /// <summary>
        /// Must follow Initialize, because preloaded views are parented to fighterContainer. The
        /// arena is found and initialised only on the first call. Every opponent of every stage is
        /// preloaded, and a UserFighter appearing twice makes the dictionary Add throw.
        /// </summary>
        public void InitialiseScrollMode(FightControllerConfig config)
        {
            preloadedFighterViews.Clear();

            ShowRaidCamera(config);

            if(sideScrollerArenaView == null)
            {
                sideScrollerArenaView = FindObjectOfType<SideScrollerArenaView>();
                sideScrollerArenaView.Initialise(config);
            }

           

            // preload fighter views
            foreach(var stage in config.scrollerNode.stages)
            {
                foreach(var opponent in stage.fighterUsers)
                {
                    UserFighter uf = opponent.user.Fighter;
                    PreloadFighterView(uf);
                }
            }
        }

        /// <summary>
        /// The view is active while it initialises, then switched off until AddPreloadFighter binds
        /// a fighter and shows it.
        /// </summary>
        private void PreloadFighterView(UserFighter userFighter)
        {
            FighterView fv = StaticModelUtils.InstantiateFighterPrefabByClassId(userFighter.ClassId);
            fv.gameObject.SetActive(true);
            fv.transform.SetParent(fighterContainer.transform);

            FighterDye dyeA = userFighter.DyeA;
            FighterDye dyeB = userFighter.DyeB;

            var equipmentItems = userFighter.GetSelectedEquipmentItemsForCurrentClass();
            fv.Initialize(dyeA, dyeB, flipFighters, false, equipmentItems, userFighter.DisableDyes, userFighter.OverrideAlbedoTexture);
            fv.gameObject.SetActive(false);

            preloadedFighterViews.Add(userFighter, fv);
        }

        public void HideFighter(Fighter fighter)
        {
            // Throws KeyNotFoundException for a fighter without a regular view. ShowFighter below
            // has the same precondition.
            fighterViews[fighter].Hide();
        }

        public void ShowFighter(Fighter fighter)
        {
            fighterViews[fighter].Show();
        }

        public class Factory : GameObjectFactory<FightGameView> {

        }
    }

    
}
