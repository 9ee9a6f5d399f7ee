/*
 * Renders one fighter on screen from a simulated Fighter. It listens to the fighter's events,
 * steps the Animator by hand in 60 fps frames, places the object from simulation coordinates, and
 * manages skin dye, special glow, stencil layering, equipment and effects. Setup runs through
 * Initialize, or ResetForLobby/ResetForMenu outside a fight; SetFighter or ChangeFighter then
 * wires the event handlers. UpdateAll runs once per simulation step and leaves animator.speed at
 * zero between calls, so only the simulation moves animation time. Whenever equipment changes, the
 * shared caches (renderers, then materialsCache, then stencil layer) must be rebuilt in that
 * order. Update smooths the position each render frame and keeps head effects attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.DLS;
using Pellabex.Extensions;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;
using Pellabex.Utils.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Audio;
using Pellabex.Bezier;

namespace Pellabex.Quaneno
{
	public class FighterView : MonoBehaviour
	{

        private const float IDLE_CYCLE_DURATION = 84;

        /// <summary>
        /// Normalized start offsets that DetermineStartTime gives to CrossFade when the "sackman"
        /// class returns to "stand" from a step: 7/12 ≈ 0.583 after step_forward, 10/12 ≈ 0.833
        /// after step_back.
        /// </summary>
        private const float STEP_FORWARD_IDLE_TIME = 7f/12f;
        private const float STEP_BACK_IDLE_TIME = 10f / 12f;

        /// <summary>
        /// Move ids compared against currentId in DetermineStartTime.
        /// </summary>
        private const string STEP_FORWARD = "step_forward";
        private const string STEP_BACK = "step_back";
        private const string IDLE = "stand";

		public Transform Head { get; private set; }

		public bool ContainerRotated 
		{ 
			get
			{
				return containerRotated;
			}
		}

		public bool ZFlipped
		{
			get
			{
				return zFlipped;
			}
		}

		/// <summary>
		/// Uses the bound fighter's class when one is set, otherwise the class string stored by
		/// ResetForLobby/ResetForMenu.
		/// </summary>
		public string FighterClass
		{
			get
			{
				return fighter != null ? fighter.Class : fighterClass;
			}
		}

		protected Animator animator;

		public Fighter fighter;

		/// <summary>
		/// Id of the last move started; used to spot a restart of the same non-looping move and by
		/// DetermineStartTime.
		/// </summary>
		private string currentId;

		/// <summary>
		/// Remaining frames of hit shake, set from freezeFrames on impact and counted down once per
		/// Update.
		/// </summary>
		private int vibratingPhase = 0;

		/// <summary>
		/// Local position in Unity units (simulation units divided by 100) that Update moves the
		/// object to.
		/// </summary>
		private Vector3 targetPosition;

		public Transform flipObject;

		public ParticleSystem specialExecuteEffect;

		public Transform cameraTarget;

		public GameObject[] hideableObjects;

		public Material colorisingMaterial;

		/// <summary>
		/// Cache of Animator.StringToHash results keyed by state name, so each name is hashed once.
		/// </summary>
		private Dictionary<string,int> animationHashMap = new Dictionary<string, int>();

		/// <summary>
		/// Loaded on first use from Resources; AddSpecialMaterial inserts it as the first material
		/// of each renderer that has a special-tagged material.
		/// </summary>
		private Material specialGlowMaterial;

		/// <summary>
		/// Last speed reported by the fighter; only ResumeAnimation applies it, because stepping
		/// keeps animator.speed at zero.
		/// </summary>
		private float speed;

		private GameObject stunStars;
		private GameObject shield;
		private Canvas overlayCanvas;

		private bool containerRotated;
		private bool zFlipped;

		private VfxReflectShield reflectShield;

		private Material cloneMaterial;

		/// <summary>
		/// Flat list of every shared material on the cached renderers, one entry per use, so a
		/// material shared by two renderers appears twice; SetUpper and SetLower walk it.
		/// </summary>
		private List<Material> materialsCache;
		/// <summary>
		/// Rebuilt by CacheRenderers: the animator object's own renderer, the skinned meshes under
		/// the animator, then equipmentRenderers.
		/// </summary>
		private List<Renderer> renderers = new List<Renderer>();
		private List<Renderer> equipmentRenderers = new List<Renderer>();

		/// <summary>
		/// OnDestroy destroys cloneMaterial and its main texture only while this is true.
		/// </summary>
		private bool usingCompositedMaterial;

		private string fighterClass;

		public bool Initialised { get; set; }

		public Material CloneMaterial
		{
			get
			{
				return cloneMaterial;
			}
		}

		/// <summary>
		/// Hips bone on humanoid rigs; equipment locators are searched under it and Update keeps
		/// the camera target at or above its height.
		/// </summary>
		private Transform animationRoot;

		private EquipmentLocator[] equipmentLocators;

		private Transform leftFinger;
		private Transform rightFinger;
		private Transform rightHand;

		/// <summary>
		/// Animation name last started; a virtual move only crossfades when its animation differs.
		/// ResetForRound clears it.
		/// </summary>
		private string lastVirtualMove;

		public RuntimeAnimatorController menuController;

		/// <summary>
		/// Keyed by the primary bone's enum name, e.g. "RightHand", so each bone holds at most one
		/// item.
		/// </summary>
		private Dictionary<string, EquippedItem> equippedItems = new Dictionary<string, EquippedItem>();

		public FighterSwipeArrow swipeArrow;

		/// <summary>
		/// The single equipped item currently reparented to the right hand, or null.
		/// </summary>
		private EquippedItem graspedEquipment;
		/// <summary>
		/// Shield energy shown by UpdateAll; refilled to MaxBlockEnergy on round reset and counted
		/// down locally during predictive updates.
		/// </summary>
		private int virtualShieldEnergy = 0;

		private FighterBlink fighterBlink;

        /// <summary>
        /// -1 until the first move starts; GoToAnimatorTime does nothing while it is -1.
        /// </summary>
        private int currentHash = -1;
	    /// <summary>
	    /// Fighter move frame that the animator was last advanced to; UpdateAll steps by the gap to
	    /// the current frame.
	    /// </summary>
	    private int lastFrame;
	    private bool currentAnimationIsLooped;

	    /// <summary>
	    /// Bone-attached effects that stop on request; cleared on move change, impact or detach.
	    /// </summary>
	    private List<IManualReleaseObject> manualReleaseVfxObjects = new List<IManualReleaseObject>();

		void Awake ()
		{
			// The animator must exist before any reset path, since CacheRenderers reads from it.
			InitialiseAnimator();
			fighterBlink = GetComponentInChildren<FighterBlink>();
		}

	    /// <summary>
	    /// Clears per-round visuals; it is subscribed to the fighter's OnResetForRound and also
	    /// runs at the end of Initialize and at the start of ResetForLobby.
	    /// </summary>
	    public void ResetForRound()
		{
			if (stunStars != null)
			{
				// Stun stars come from the effect pool and go back to it, while the shield was
				// instantiated from Resources and is destroyed.
				FightEffectPoolManager.Release(stunStars);
				stunStars = null;
			}

			if (shield != null)
			{
				Destroy(shield);
				shield = null;	
			}

			speed = 1f;
			RemoveSpecialMaterial();

			if (specialExecuteEffect != null)
			{
				specialExecuteEffect.Stop(true);
			}

			lastVirtualMove = string.Empty;

			if(graspedEquipment != null)
			{
				ReleaseEquipmentItem();
			}

			// Without a fighter or tactic runner the shield energy starts at 0.
			if (fighter != null && fighter.tacticRunner != null)
			{
				virtualShieldEnergy = fighter.tacticRunner.MaxBlockEnergy;
			}
			else
			{
				virtualShieldEnergy = 0;
			}
		}

		/// <summary>
		/// Rebuilds the renderer list, turns off the glow keyword on every shared material, and
		/// strips the glow material from any renderer that carries it. Because these are shared
		/// materials, the keyword change reaches every renderer using them.
		/// </summary>
		private void RemoveSpecialMaterial()
		{
			CacheRenderers();

			for (int i = 0; i < renderers.Count; i++)
			{
				Renderer renderer = renderers [i];
				// sharedMaterials returns an array copy, so edits are made on a list and assigned
				// back for Unity to apply them.
				List<Material> materialsList = renderer.sharedMaterials.ToList();

				foreach (Material material in materialsList)
				{
					material.DisableKeyword(ShaderKeywords.SPECIAL_GLOW_ON);
				}

				if(specialGlowMaterial != null)
				{
					// Only one copy is removed; AddSpecialMaterial never inserts a second one.
					int index = materialsList.IndexOf(specialGlowMaterial);

					if (index > -1)
					{
						materialsList.RemoveAt(index);
						renderer.sharedMaterials = materialsList.ToArray();
					}
				}
			}
		}

		/// <summary>
		/// Unlike RemoveSpecialMaterial it does not refresh the renderer list, so it works on the
		/// renderers from the last cache.
		/// </summary>
		private void AddSpecialMaterial()
		{
            if (specialGlowMaterial == null)
            {
                specialGlowMaterial = Resources.Load<Material>("Materials/SpecialGlow");
            }

			for (int i = 0; i < renderers.Count; i++)
			{
				Renderer renderer = renderers [i];
				List<Material> materialsList = renderer.sharedMaterials.ToList();

				bool isSpecial = false;

				foreach (Material material in materialsList)
				{
					// GetTag returns an empty string when the tag is absent, so untagged materials
					// are skipped; the value is lower-cased before comparing.
					if (material.GetTag(Utils.ShaderTags.Special, false).ToLower() != ShaderTagValues.True)
					{
						continue;
					}

					isSpecial = true;
					material.EnableKeyword(ShaderKeywords.SPECIAL_GLOW_ON);
				}

				// Renderers with no special material are left alone, and the Contains check keeps
				// repeated calls (OnSpecialFull, then Show) from stacking the glow slot.
				if(!isSpecial || materialsList.Contains(specialGlowMaterial))
				{
					continue;
				}

				materialsList.Insert(0, specialGlowMaterial);
				renderer.sharedMaterials = materialsList.ToArray();
			}
		}

		/// <summary>
		/// Places the fighter for the lobby: the position is set directly, the left side faces Y
		/// -90 and the right side Y +90, and the right side is mirrored, with the equipment
		/// locators updated to match.
		/// </summary>
		public void ResetForLobby(string fighterClass, Vector3 position, Side side, FighterDye dyeA, FighterDye dyeB, List<FighterEquipmentInstance> equipmentItems)
		{
            ResetForRound();

			targetPosition = position;

            ResetNonFight(dyeA, dyeB, equipmentItems, fighterClass);

			bool isLeft = (side == Side.Left);

			gameObject.transform.localRotation=Quaternion.Euler(0,isLeft ? -90 : 90,0);
			animator.Mirror(!isLeft);

			for (int i = 0; i < equipmentLocators.Length; i++)
			{
				equipmentLocators[i].UpdateTransform(!isLeft);
			}
		}

        public void ResetForMenu(string fighterClass, FighterDye dyeA, FighterDye dyeB, List<FighterEquipmentInstance> equipmentItems)
        {
            ResetNonFight(dyeA, dyeB, equipmentItems, fighterClass);
        }

        /// <summary>
        /// The order matters: dye first, then equipment, then locators and renderers, which must
        /// exist before materials are cached, and finally SetLower applies the stencil layer to the
        /// cached materials.
        /// </summary>
        private void ResetNonFight(FighterDye dyeA, FighterDye dyeB, List<FighterEquipmentInstance> equipmentItems, string fighterClass)
        {
            this.fighterClass = fighterClass;

            InitialiseAnimator();
            UpdateColorisedMaterial(dyeA, dyeB);
            AddEquipmentItems(equipmentItems);
            CacheEquipmentLocators();
            CacheRenderers();
            CacheMaterials();
            RemoveSpecialMaterial();

            if (swipeArrow != null)
            {
                swipeArrow.Hide();
            }

            SetLower();
            ResetShadows();
            EnableBlink();
        }


		/// <summary>
		/// Body skin gets both dyes, while equipment is re-dyed only with dyeA and only for items
		/// flagged Colorise.
		/// </summary>
		public void UpdateDyes(FighterDye dyeA, FighterDye dyeB)
		{
			UpdateColorisedMaterial(dyeA, dyeB);
			UpdateEquipmentDyes(dyeA);
		}

		/// <summary>
		/// Moves every handler from the current fighter to newFighter. A fighter must already be
		/// bound, because the old one is dereferenced, and this list must match SetFighter's so the
		/// old fighter stops driving the view. Unlike SetFighter it does not reposition the object.
		/// </summary>
		public void ChangeFighter(Fighter newFighter)
		{
			fighter.OnMoveStarted -= Fighter_OnMoveStarted;
			fighter.OnAnimationSpeedChanged -= Fighter_OnAnimationSpeedChanged;
			fighter.OnImpactReceived -= Fighter_OnImpactReceived;
			fighter.OnSpecialFull -= Fighter_OnSpecialFull;
			fighter.OnResetForRound -= ResetForRound;
			fighter.OnProjectileCatched -= Fighter_OnProjectileCatched;
			fighter.OnRunningTacticChanged -= Fighter_OnUserTacticChanged;
			fighter.OnTimedTacticsChange -= Fighter_OnTimedTacticsChange;
            fighter.OnBlockPenalyStun -= Fighter_OnBlockPenalyStun;
            fighter.OnStunStart -= Fighter_OnStunStart;
            fighter.OnStunEnd -= Fighter_OnStunEnd;
            fighter.OnVfxTriggered -= Fighter_OnVfxTriggered;
            fighter.OnSwooshTriggered -= Fighter_OnSwooshTriggered;
            fighter.OnResetSpecial -= Fighter_OnResetSpecial;
            fighter.OnReflectActivated -= Fighter_OnReflectActivated;
            fighter.virtualFighter.OnMoveFinished -= VirtualFighter_OnMoveFinished;
            fighter.OnVirtualMoveStarted -= Fighter_OnVirtualMoveStarted;
			fighter.OnEquipmentGrasped -= Fighter_OnEquipmentGrasped;
			fighter.OnEquipmentReleased -= Fighter_OnEquipmentReleased;
            fighter.OnSwipe -= Fighter_OnSwipe;

			fighter = newFighter;

			fighter.OnMoveStarted += Fighter_OnMoveStarted;
			fighter.OnAnimationSpeedChanged += Fighter_OnAnimationSpeedChanged;
			fighter.OnImpactReceived += Fighter_OnImpactReceived;
			fighter.OnSpecialFull += Fighter_OnSpecialFull;
			fighter.OnResetForRound += ResetForRound;
			fighter.OnProjectileCatched += Fighter_OnProjectileCatched;
			fighter.OnRunningTacticChanged += Fighter_OnUserTacticChanged;
			fighter.OnTimedTacticsChange += Fighter_OnTimedTacticsChange;
            fighter.OnBlockPenalyStun += Fighter_OnBlockPenalyStun;
            fighter.OnStunStart += Fighter_OnStunStart;
            fighter.OnStunEnd += Fighter_OnStunEnd;
            fighter.OnVfxTriggered += Fighter_OnVfxTriggered;
            fighter.OnSwooshTriggered += Fighter_OnSwooshTriggered;
            fighter.OnResetSpecial += Fighter_OnResetSpecial;
            fighter.OnReflectActivated += Fighter_OnReflectActivated;
            fighter.virtualFighter.OnMoveFinished += VirtualFighter_OnMoveFinished;
            fighter.OnVirtualMoveStarted += Fighter_OnVirtualMoveStarted;
			fighter.OnEquipmentGrasped += Fighter_OnEquipmentGrasped;
			fighter.OnEquipmentReleased += Fighter_OnEquipmentReleased;
            fighter.OnSwipe += Fighter_OnSwipe;
		}

		/// <summary>
		/// Prepares the view for a fight before any fighter is bound: it caches hand and finger
		/// bones, attaches equipment, builds the skin material, applies the lower stencil layer and
		/// resets round state.
		/// </summary>
		public void Initialize(FighterDye dyeA, FighterDye dyeB, bool containerRotated, bool zFlipped, List<FighterEquipmentInstance> equipmentInstances)
		{
			overlayCanvas = GetComponentInChildren<Canvas>();
			speed = 1f;
			this.zFlipped = zFlipped;
			this.containerRotated = containerRotated;

			if(swipeArrow != null)
			{
				swipeArrow.Hide();
			}

			InitialiseAnimator();
			
			rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
			rightFinger = animator.GetBoneTransform(HumanBodyBones.RightIndexProximal);
			leftFinger = animator.GetBoneTransform(HumanBodyBones.LeftIndexProximal);

			// RemoveSpecialMaterial refreshes the renderer list internally, so the newly added
			// equipment renderers are included before glow is stripped.
			CacheEquipmentLocators();
			AddEquipmentItems(equipmentInstances);
			RemoveSpecialMaterial();
			CacheRenderers();

			// With no colorising material the first renderer's shared material becomes
			// cloneMaterial, which requires at least one renderer. Later keyword or texture
			// changes made through it then affect that shared material.
			if (colorisingMaterial == null)
			{
				cloneMaterial = renderers[0].sharedMaterial;
			}
			else
			{
				// With either dye missing, a plain copy of colorisingMaterial is used without any
				// dye.
				if (dyeA == null || dyeB == null)
				{
					usingCompositedMaterial = false;

					// An existing cloneMaterial is reused on re-initialisation, so the dyes passed
					// here are not reapplied; UpdateColorisedMaterial handles re-dyeing.
					if(cloneMaterial == null)
					{
						cloneMaterial = new Material(colorisingMaterial);
					}

					// Same stencil values as SetLower.
					SetFighterLayer(cloneMaterial, 2003, 7, 6, 2);
					FighterDye.ApplyDyeMaterial(renderers, cloneMaterial);
				}
				else
				{
					usingCompositedMaterial = false;

					if(cloneMaterial == null)
					{
						cloneMaterial = FighterDye.CreateDyeMaterial(colorisingMaterial, dyeA, dyeB);
					}

					SetFighterLayer(cloneMaterial, 2003, 7, 6, 2);
					FighterDye.ApplyDyeMaterial(renderers, cloneMaterial);
				}
			}

			// Caching runs after the dye material is applied, so materialsCache holds
			// cloneMaterial and SetLower reaches it.
			CacheMaterials();
			SetLower();
			// No fighter is bound yet at this point, so virtualShieldEnergy is reset to 0.
			ResetForRound();

			Initialised = true;
		}


		/// <summary>
		/// Binds the simulation fighter and subscribes every handler, then positions the object at
		/// once. Calling it twice without unsubscribing doubles every handler; use ChangeFighter to
		/// switch fighters.
		/// </summary>
		public void SetFighter(Fighter fighter)
		{
			this.fighter = fighter;

			fighter.OnMoveStarted += Fighter_OnMoveStarted;
			fighter.OnAnimationSpeedChanged += Fighter_OnAnimationSpeedChanged;
			fighter.OnImpactReceived += Fighter_OnImpactReceived;
			fighter.OnSpecialFull += Fighter_OnSpecialFull;
			fighter.OnResetForRound += ResetForRound;
			fighter.OnProjectileCatched += Fighter_OnProjectileCatched;
			fighter.OnRunningTacticChanged += Fighter_OnUserTacticChanged;
			fighter.OnTimedTacticsChange += Fighter_OnTimedTacticsChange;
            fighter.OnBlockPenalyStun += Fighter_OnBlockPenalyStun;
            fighter.OnStunStart += Fighter_OnStunStart;
            fighter.OnStunEnd += Fighter_OnStunEnd;
            fighter.OnVfxTriggered += Fighter_OnVfxTriggered;
            fighter.OnSwooshTriggered += Fighter_OnSwooshTriggered;
            fighter.OnResetSpecial += Fighter_OnResetSpecial;
            fighter.OnReflectActivated += Fighter_OnReflectActivated;
            fighter.virtualFighter.OnMoveFinished += VirtualFighter_OnMoveFinished;
			fighter.OnVirtualMoveStarted += Fighter_OnVirtualMoveStarted;
			fighter.OnEquipmentGrasped += Fighter_OnEquipmentGrasped;
			fighter.OnEquipmentReleased += Fighter_OnEquipmentReleased;
            fighter.OnSwipe += Fighter_OnSwipe;

			UpdateGameObject();
		}

        public void Initialize(Fighter fighter, FighterDye dyeA, FighterDye dyeB, bool containerRotated, bool zFlipped, List<FighterEquipmentInstance> equipmentInstances, bool disableDyes = false, SMAsset overrideAlbedoTexture = null)
		{
			Initialize (dyeA, dyeB, containerRotated, zFlipped, equipmentInstances);
			SetFighter (fighter);

            // Runs after dyeing, so turning off the colourise keyword leaves the clone material
            // without tint.
            if (disableDyes)
            {
                cloneMaterial.DisableKeyword(Utils.ShaderKeywords.COLOURISE_ON);
            }

            if (overrideAlbedoTexture != null)
            {
                cloneMaterial.SetTexture(Utils.ShaderPropertyIDs._MainTex, overrideAlbedoTexture.ToUnityAsset<Texture>());
            }
		}

        public void Initialize(FighterDye dyeA, FighterDye dyeB, bool containerRotated, bool zFlipped, List<FighterEquipmentInstance> equipmentInstances, bool disableDyes, SMAsset overrideAlbedoTexture)
        {
            Initialize(dyeA, dyeB, containerRotated, zFlipped, equipmentInstances);

            if (disableDyes)
            {
                cloneMaterial.DisableKeyword(Utils.ShaderKeywords.COLOURISE_ON);
            }

            if (overrideAlbedoTexture != null)
            {
                cloneMaterial.SetTexture(Utils.ShaderPropertyIDs._MainTex, overrideAlbedoTexture.ToUnityAsset<Texture>());
            }
        }

        /// <summary>
        /// The arrow's X scale is 1 for a right swipe and -1 otherwise, mirroring the same graphic.
        /// </summary>
        private void Fighter_OnSwipe(Side direction)
        {
            if (swipeArrow == null)
            {
                return;
            }

            swipeArrow.SetScale(new Vector3(direction == Enjin.Side.Right ? 1 : -1, 1, 1));
            swipeArrow.Show();
        }

		private void Fighter_OnEquipmentReleased()
		{
			ReleaseEquipmentItem();
		}

		private void Fighter_OnEquipmentGrasped(string bone, Point3D pos, Point3D rot)
		{
			GraspEquipmentItem(bone,pos,rot);
		}

		/// <summary>
		/// The crossfade lasts 5 frames at 60 fps (≈0.083 s) and only starts when the animation
		/// name changes, so repeated virtual moves of one animation don't restart it.
		/// </summary>
		protected virtual void Fighter_OnVirtualMoveStarted(Fighter fighter, string move)
		{
			SMMove virtualMove = StaticModelManager.GetStaticModelObject<SMMove>(move);
			string animationName = virtualMove.Animation;

			if(lastVirtualMove != animationName)
			{
				animator.CrossFade(animationName, 5/60f);
				lastVirtualMove = animationName;
			}
		}

		/// <summary>
		/// An empty array when there is no animation root, so loops over the locators need no null
		/// check.
		/// </summary>
		private void CacheEquipmentLocators()
		{
			if (animationRoot == null)
			{
				equipmentLocators = new EquipmentLocator[0];
				return;
			}

			equipmentLocators = animationRoot.GetComponentsInChildren<EquipmentLocator>();
		}

		void VirtualFighter_OnMoveFinished ()
		{
			
		}
			
		private void InitialiseAnimator()
		{
			// The true argument also finds an animator on an inactive child.
			animator = GetComponentInChildren<Animator>(true);

			if(animator.isHuman)
			{
				Head = animator.GetBoneTransform (HumanBodyBones.Head);
				animationRoot = animator.GetBoneTransform(HumanBodyBones.Hips);
			}
			else
			{
				// On non-humanoid rigs both Head and animationRoot are taken from a child named
				// "Head".
				Head = gameObject.FindChildRecursiveByName("Head").transform;
				animationRoot = gameObject.FindChildRecursiveByName("Head").transform;
			}
		}

		/// <summary>
		/// Rebuilds the renderer list, then flattens their shared materials into materialsCache.
		/// Renderers that compare equal to null, such as destroyed ones, are skipped.
		/// </summary>
		public void CacheMaterials()
		{
			CacheRenderers();

			if (materialsCache == null)
			{
				materialsCache = new List<Material>();
			}

			materialsCache.Clear();

			for (int i = 0; i < renderers.Count; i++)
			{
				Renderer renderer = renderers[i];

				if (renderer == null)
				{
					continue;
				}

				Material[] materials = renderer.sharedMaterials;

				foreach (Material material in materials)
				{
					materialsCache.Add(material);
				}
			}
		}

	    /// <summary>
	    /// Flags every shadow updater under this object so it recalculates against the floor.
	    /// </summary>
	    private void ResetShadows()
	    {
	        UpdateShadowMaterial[] shadows = GetComponentsInChildren<UpdateShadowMaterial>();

	        foreach (UpdateShadowMaterial shadow in shadows)
	        {
	            shadow.FloorDirty = true;
	        }
	    }

		/// <summary>
		/// Order: the renderer on the animator's own object first, which Initialize relies on as
		/// renderers[0] when there is no colorising material, then the skinned meshes, then the
		/// equipment renderers.
		/// </summary>
		private void CacheRenderers()
		{
			renderers.Clear();
            if(animator.GetComponent<Renderer>() != null)
			    renderers.Add(animator.GetComponent<Renderer>());
			renderers.AddRange(animator.transform.GetComponentsInChildren<SkinnedMeshRenderer>());
			renderers.AddRange(equipmentRenderers);
		}
			
		/// <summary>
		/// The first "reflect" flag shows or updates the pooled reflect shield, parented to
		/// flipObject so it turns with the fighter, and returns. With no reflect flag, an enabled
		/// shield is disabled with its end sound. The shield object is kept for reuse.
		/// </summary>
		void Fighter_OnTimedTacticsChange(TimedActiveTactic activeTactic, TimedPassiveTactic timedpassivetactic,SetFlag[] flagtactics)
		{
			
			for(int flag=0; flag<flagtactics.Length; flag++)
			{
				if(flagtactics[flag].Flag=="reflect")
				{
					if(reflectShield==null)
					{
						reflectShield=FightEffectPoolManager.Get("reflect_shield_vfx").GetComponent<VfxReflectShield>();
						reflectShield.transform.SetParent(flipObject,false);
					}
					reflectShield.SetTactic(flagtactics[flag]);
					return;
				}
			}

			if (reflectShield != null && reflectShield.IsEnabled())
			{
				reflectShield.Disable();
				AudioManager.TriggerAudioEvent("SFX_Reflect_End", string.Empty);
			}
		}

	    /// <summary>
	    /// Relies on reflectShield having been created by an earlier reflect flag in
	    /// Fighter_OnTimedTacticsChange.
	    /// </summary>
	    void Fighter_OnReflectActivated(Fighter fighter1, Point3D position, Projectile projectile)
	    {
	        AudioManager.TriggerAudioEvent("SFX_Reflect_Use", string.Empty);

			reflectShield.ActivateShield ();
	    }
			
		void Fighter_OnResetSpecial()
		{
			// Glow is removed whenever the fighter's special meter resets.
			RemoveSpecialMaterial();
		}

		/// <summary>
		/// Builds a swoosh trail from the event's control points: they become a Bezier spline, then
		/// the line decorator and fader render it, and the trail is parented to flipObject at its
		/// origin and turned 90 degrees about its own Y.
		/// </summary>
		void Fighter_OnSwooshTriggered (Fighter fighter, MoveEventSwoosh vfxEvent)
		{
			GameObject vfx = FightEffectPoolManager.Get(vfxEvent.prefabId);

            Point3D[] points = vfxEvent.points;

            Vector3[] swooshPoints = new Vector3[4];
		    for (int i = 0; i < points.Length; i++)
		    {
		        Point3D point = points[i];
		        swooshPoints[i] = new Vector3(point.x, point.y, point.z);
		    }

            BezierSpline spline = vfx.GetComponent<BezierSpline>();
            spline.SetPoints(swooshPoints);

            LineSegmentDecorator decorator = vfx.GetComponent<LineSegmentDecorator>();
            decorator.Render();

            VfxFader fader = vfx.GetComponent<VfxFader>();
            fader.Render();

			vfx.transform.SetParent(flipObject.transform, false);
			vfx.transform.localPosition = Vector3.zero;
            vfx.transform.localRotation = Quaternion.identity;

            vfx.transform.Rotate(0, 90, 0, Space.Self);
		}

		/// <summary>
		/// Places a pooled effect on a bone: the offset is local, the rotation is set in world
		/// space, and the scale comes from worldScale. Events marked worldSpace are not placed by
		/// this view. Effects that must be stopped by hand are tracked for later release.
		/// </summary>
		void Fighter_OnVfxTriggered (Fighter fighter, MoveEventVfx vfx)
		{
            if (vfx.worldSpace)
            {
                return;
            }

		    GameObject gameObject = FightEffectPoolManager.Get(vfx.vfxId);

		    if (gameObject == null)
		    {
		        Debug.LogError(string.Format("Unable to create VFX ID: {0}", vfx.vfxId));
		        return;
		    }

		    // A LastBone value maps to this view's own transform through GetBodyPart.
		    Transform bodyPart = this.GetBodyPart(vfx.bone);

			gameObject.transform.SetParent(bodyPart, false);
			gameObject.transform.localPosition = vfx.positionOffset;
			gameObject.transform.rotation = Quaternion.Euler(vfx.worldRotation);
            gameObject.transform.localScale = vfx.worldScale;

			IManualReleaseObject manualReleaseObject = gameObject.GetComponent<IManualReleaseObject>();

			if (manualReleaseObject != null)
			{
				manualReleaseVfxObjects.Add(manualReleaseObject);
			}
		}

		/// <summary>
		/// Needs both dyes and a colorising material. The first call creates the dyed clone and
		/// later calls re-dye it in place; the clone is then applied to every SkinnedMeshRenderer
		/// under this view.
		/// </summary>
		public void UpdateColorisedMaterial(FighterDye dyeA, FighterDye dyeB)
		{
			if(dyeA == null || dyeB == null || colorisingMaterial == null)
			{
				return;
			}

			if(cloneMaterial == null)
			{
				cloneMaterial = FighterDye.CreateDyeMaterial(colorisingMaterial, dyeA, dyeB);
			}
			else
			{
				FighterDye.ApplyDyeToMaterial(cloneMaterial, dyeA, dyeB);
			}

			cloneMaterial.name = "Skin";

			FighterDye.ApplyDyeMaterial<SkinnedMeshRenderer>(this, cloneMaterial);
		}

		void Fighter_OnStunEnd(Fighter fighter)
		{
			AudioManager.TriggerAudioEvent ("fightFighterStunComplete", fighter.Class);
		}

		void Fighter_OnStunStart(Fighter fighter)
		{
			AudioManager.TriggerAudioEvent ("fightFighterStunStart", fighter.Class);
		}

		/// <summary>
		/// The tutorial event fires only while the tutorial is incomplete; the "Stunned" state
		/// fades in over 0.1.
		/// </summary>
		void Fighter_OnBlockPenalyStun(Fighter fighter)
		{
			if(!Global.TutorialComplete)
			{
				DLSManager.DispatchEvent ("ON_BLOCK_STUN", null);
			}

			this.PlayAnimation("Stunned", 0.1f);

			AudioManager.TriggerAudioEvent ("fightBlockEndStun", fighter.Class);
		}

		/// <summary>
		/// A special tactic spends the meter, so glow is stripped and the execute effect plays; the
		/// audio event fires for every tactic, keyed by its id.
		/// </summary>
		void Fighter_OnUserTacticChanged (Fighter fighter, Tactic tactic)
		{
			if(tactic.Special)
			{
				RemoveSpecialMaterial();

				if (specialExecuteEffect != null)
				{
					specialExecuteEffect.Play(true);
				}
			}

			AudioManager.TriggerAudioEvent ("fightTacticStarted", tactic.Id);
		}

		/// <summary>
		/// Existing finger attachments are cleared first, so at most one caught projectile is held.
		/// </summary>
		void Fighter_OnProjectileCatched (Fighter fighter, MoveEventFire fire)
		{
			DetachPrefabFromFingers();

			//HACK: Couldn't find the right attachment point for projectile. Attaching it to a finger.
			if (fire != null && !(fire is MoveEventPulse))
			{
				AttachPrefabToFinger(fire.prefabId, fire.hand);
			}
		}

		void Fighter_OnSpecialFull (Fighter fighter)
		{
			AddSpecialMaterial();
		}

		/// <summary>
		/// Places a pooled effect at the chosen index finger with a zeroed local position. Its
		/// ProjectileView, if present, is disabled while it sits on the finger.
		/// </summary>
		public void AttachPrefabToFinger(string name, Side side)
		{
			Transform parent = (side == Side.Right) ? rightFinger : leftFinger;

            GameObject prefab = FightEffectPoolManager.Get(name);
			
			prefab.transform.SetParent(parent);
			prefab.transform.localPosition = Vector3.zero;
			prefab.transform.localRotation = new Quaternion();

			ProjectileView projectile = prefab.GetComponent<ProjectileView>();

			if(projectile != null)
			{
				projectile.enabled = false;
			}
        }

		/// <summary>
		/// Also stops and forgets every manual-release effect, regardless of StopOnMoveChange.
		/// </summary>
		public void DetachPrefabFromFingers()
		{
			DetachFromFinger(leftFinger);
			DetachFromFinger(rightFinger);

			// The list is walked from the end.
			for (int i = (manualReleaseVfxObjects.Count - 1); i >= 0; i--)
			{
				manualReleaseVfxObjects[i].Stop();
			}

			manualReleaseVfxObjects.Clear();
		}

		private void DetachFromFinger(Transform parent)
		{
			if(parent == null)
			{
				return;
			}

			//HACK: Child(0) is an empty GameObject inserted automatically by Mecanim, we skip it

			if (parent.childCount <= 1)
			{
				return;
			}

			for (int i = 1; i < parent.childCount; i++)
			{
				GameObject childObject = parent.GetChild(i).gameObject;

				// Pooled objects go back to the pool; anything the pool does not take is
				// destroyed.
				if (FightEffectPoolManager.Release(childObject) == false)
				{
					Destroy(childObject);
				}
			}
		}


		/// <summary>
		/// The freeze-frame count doubles as the shake length in Update; effects flagged
		/// StopOnMoveChange are also stopped on impact.
		/// </summary>
		virtual protected void Fighter_OnImpactReceived (Fighter fighter, Impact impact, int damage, bool blocked, int freezeFrames, bool electrified)
		{
			vibratingPhase=freezeFrames;

			// Walked backwards so RemoveAt doesn't skip the next entry.
			for (int i = (manualReleaseVfxObjects.Count - 1); i >= 0; i--)
			{
				if (manualReleaseVfxObjects[i].StopOnMoveChange == false)
				{
					continue;
				}

				manualReleaseVfxObjects[i].Stop();
				manualReleaseVfxObjects.RemoveAt(i);
			}
		}

		void Fighter_OnAnimationSpeedChanged (float speed)
		{
			this.speed=speed;
        }

		/// <summary>
		/// Starts the animation for a new simulation move, then freezes the animator so UpdateAll
		/// can step it frame by frame. The tactic level (0 without a tactic) selects the MoveLevel
		/// holding the loop flag and crossfade length.
		/// </summary>
		virtual protected void Fighter_OnMoveStarted (Fighter fighter, Move move)
		{
			int level=0;
			
			if(fighter.CurrentTactic!=null)
			{
				level=fighter.CurrentTactic.Level;
			}

			SMMove staticMove=StaticModelManager.GetStaticModelObject<SMMove>(move.id);

			lastVirtualMove=staticMove.Animation;

			if(!animationHashMap.ContainsKey(staticMove.Animation))
			{
				animationHashMap.Add(staticMove.Animation, Animator.StringToHash(staticMove.Animation));
			}

			currentHash = animationHashMap[staticMove.Animation];

			// During an Any State transition the state is jumped to its start and evaluated at
			// zero time instead of being crossfaded.
			if (animator.GetAnimatorTransitionInfo(0).anyState)
			{
				if (animator.HasState(0, currentHash))
				{
					animator.Play(currentHash, 0, 0);
				}

				animator.Update(0);
				animator.speed = 0;
				lastFrame = 0;
			}
			else
			{
				MoveLevel moveLevel;

				moveLevel = move.GetLevel(level);

				if(moveLevel.loop)
				{
					EnableBlink();
				}
				else
				{
					DisableBlink();
				}

				// Restarting the same non-looping move rebinds the animator to its default pose,
				// so the repeat starts fresh instead of blending from itself.
				if(currentId==move.id && !moveLevel.loop)
				{
					animator.Rebind();
				}

				currentAnimationIsLooped = moveLevel.loop;
				// Example: a non-looping move with crossFadeFrames 8 sets lastFrame to 9; at move
				// frame 12 UpdateAll then advances the animator by 3/60 s.
				if (currentAnimationIsLooped)
				{
					lastFrame = 0;
				}
				else
				{
					//Cross fade frames is zero index i.e. a value of 8 is actually the 9th frame
					//But because the next state is a transition state, we need to start the animation on the next frame anyway.

					lastFrame = moveLevel.crossFadeFrames + 1;
				}

				if(animator.HasState(0,currentHash))
				{
					// For "sackman", a non-negative start time means a 1/60 normalized crossfade
					// starting at that normalized offset; otherwise, and for other classes, the
					// fixed-time fade lasts crossFadeFrames/60 s and starts crossFadeFrames+1
					// frames in (8 frames → 8/60 s fade, 9/60 s offset).
					if(FighterClass == "sackman")
					{
						float startTime = DetermineStartTime(move.id);
						
						if(startTime > -1 )
						{
							animator.CrossFade(currentHash, 1 / 60f, 0, startTime); 
						}
						else
						{
			                animator.CrossFadeInFixedTime(currentHash, moveLevel.crossFadeFrames / 60f, 0, (moveLevel.crossFadeFrames + 1) / 60f);
						}
					}
					else
					{
						animator.CrossFadeInFixedTime(currentHash, moveLevel.crossFadeFrames / 60f, 0, (moveLevel.crossFadeFrames + 1) / 60f);
					}
				}

				// Held at zero so animation time moves only through UpdateAll.
				animator.speed = 0;
			}

			currentId = move.id;

			// Any move whose id lacks "dash_" fades the swipe arrow.
			if (swipeArrow != null && !move.id.Contains("dash_"))
			{
				swipeArrow.FadeOut();
			}

			for (int i = (manualReleaseVfxObjects.Count - 1); i >= 0; i--)
			{
				if (manualReleaseVfxObjects[i].StopOnMoveChange == false)
				{
					continue;
				}

				manualReleaseVfxObjects[i].Stop();
				manualReleaseVfxObjects.RemoveAt(i);
			}
		}

		/// <summary>
		/// Gives the normalized start for "sackman" moves: 0 for either step, for "stand" the
		/// matching idle time after a step or 0 otherwise, and -1 for any other move, which tells
		/// the caller to use the normal crossfade.
		/// </summary>
		private float DetermineStartTime(string newMoveId)
		{
            if (newMoveId == "step_forward" || newMoveId == "step_back")
            {
                return 0;
            }

            if (newMoveId == "stand")
            {
                if (currentId == STEP_FORWARD)
                {
                    return STEP_FORWARD_IDLE_TIME;
                }

                if (currentId == STEP_BACK)
                {
                    return STEP_BACK_IDLE_TIME;
                }

                return 0;
            }

            return -1f;
		}

        /// <summary>
        /// The time is normalized (1 = one full pass of the state) and matches what GetAnimatorTime
        /// returns, for layer 0.
        /// </summary>
        public void GoToAnimatorTime(double time)
        {
            if (currentHash != -1)
            {
                animator.Play(currentHash, 0, (float)time);
            }
        }

	    public double GetAnimatorTime()
	    {
	        return animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
	    }

		/// <summary>
		/// Runs once per simulation step. It advances the animator by the move frames elapsed since
		/// the last call at 60 fps, then refreshes the transform, stun stars and block shield.
		/// predictive only decides whether shield energy is read from the runner or counted down
		/// locally.
		/// </summary>
		public void UpdateAll(bool predictive)
		{
		    // The speed is made nonzero only for the manual step and set back to zero afterwards,
		    // so nothing advances between calls.
		    animator.speed = Time.timeScale;

		    //BUGFIX: IF for some reason we jump several frames (e.g. game is paused) we need to catch up
		    if (lastFrame > fighter.CurrentMoveFrame)
		    {
		        // A lower current frame, such as after a move restart, makes the next step exactly
		        // one frame.
		        lastFrame = fighter.CurrentMoveFrame - 1;
		    }

            if (currentAnimationIsLooped == false)
            {
                animator.Update((fighter.CurrentMoveFrame - lastFrame) / 60f);
            }
            else
            {
                //BUGFIX: We don't want to be at the END of the VERY FIRST frame
                if (lastFrame == fighter.CurrentMoveFrame)
                {
                    animator.Update(1 / 60f);
                }
                else
                {
                    animator.Update((fighter.CurrentMoveFrame - lastFrame) / 60f);
                }
            }

            animator.speed = 0;

		    lastFrame = fighter.CurrentMoveFrame;

			UpdateGameObject();

			// Stars are pooled, parented to this view's parent, placed 0.5 above the head, and
			// released as soon as the stun ends.
			if (fighter.IsStunned ()) 
			{
				if (Head != null && stunStars == null)
				{
					stunStars = FightEffectPoolManager.Get ("stunstars");
					stunStars.transform.SetParent (transform.parent);
					stunStars.transform.position = Head.transform.position + new Vector3 (0, 0.5f, 0);
				}
			} 
			else 
			{
				if (stunStars != null)
				{
					FightEffectPoolManager.Release(stunStars);
					stunStars = null;
				}
			}

			// The shield shows while holding block or serving a block penalty; it is created once
			// under the overlay canvas, 0.6 above the head.
			if (fighter.tacticRunner != null && (fighter.tacticRunner.HoldBlocking || fighter.tacticRunner.BlockPenalty > 0))
			{
				if (Head != null && shield == null && overlayCanvas != null)
				{
					shield = Instantiate(Resources.Load<GameObject>("Prefabs/Shield"));
					shield.transform.SetParent(overlayCanvas.transform);
					shield.transform.position = Head.transform.position + new Vector3(0, 0.6f, 0);
				}

				if (shield != null)
				{
				    if (predictive == false)
				    {
                        virtualShieldEnergy = fighter.tacticRunner.BlockEnergy;
                    }

				    // Example: 30 energy of a 60 maximum gives a fill of 0.5. An empty shield (0)
				    // is still shown so the player sees it drained.
				    float energyPercent = virtualShieldEnergy / (float) fighter.tacticRunner.MaxBlockEnergy;

					if(fighter.EffectiveBlock() || energyPercent == 0)
					{
                        shield.gameObject.SetActive(true);
                        shield.GetComponent<HeadShieldView>().SetFill(energyPercent);
					}
					else
					{
						shield.gameObject.SetActive(false);
					}

					// Outside predictive mode this value is overwritten on the next call, so the
					// decrement only matters while predicting.
					virtualShieldEnergy--;
				}
			}
			else if(shield != null)
			{
				Destroy(shield);
				shield = null;
			}
		}

		/// <summary>
		/// Converts simulation coordinates to Unity units by dividing by 100, using the virtual
		/// fighter in predictive mode, and negates Z when zFlipped: (250, 0, 40) becomes (2.5, 0,
		/// 0.4) or (2.5, 0, -0.4). The root rotation is reset, facing comes from flipObject, and
		/// mirroring follows the looking side, inverted when the container is rotated.
		/// </summary>
		private void UpdateGameObject()
		{
			bool isLeft = (this.fighter.LookingSide() == Side.Left);
			
			if(this.containerRotated) isLeft = !isLeft;

			if(fighter.fight != null && fighter.fight.IsInPredictiveMode)
			{
				targetPosition = new Vector3(fighter.virtualFighter.position.x/100, fighter.virtualFighter.position.y/100, (zFlipped? -1 : 1)*fighter.virtualFighter.position.z/100);
			}
			else
			{
				targetPosition = new Vector3(fighter.Position.x/100, fighter.Position.y/100, (zFlipped? -1 : 1)*fighter.Position.z/100);
			}

			gameObject.transform.localRotation=Quaternion.Euler(0,0,0);

			gameObject.transform.Rotate(0, 0, 0, Space.Self);
			
			if(flipObject!=null)
			{
			    flipObject.transform.localRotation = new Quaternion();
                // fighter.Angle is in radians, converted to degrees: π/2 gives 90.
                flipObject.transform.Rotate(0, fighter.Angle * 180/Mathf.PI, 0);

                animator.Mirror(isLeft);

				for (int i = 0; i < equipmentLocators.Length; i++)
				{
					equipmentLocators[i].UpdateTransform(isLeft);
				}
			}
        }

		/// <summary>
		/// Removes only these two handlers; the other subscriptions stay in place.
		/// </summary>
		public void FinalizeAll()
		{
			fighter.OnMoveStarted -= Fighter_OnMoveStarted;
			fighter.OnAnimationSpeedChanged -= Fighter_OnAnimationSpeedChanged;
		}

			
		/// <summary>
		/// Runs every render frame. The object moves to targetPosition, with X clamped to within 20
		/// units of its current spot, plus a decaying hit shake. Stun stars and the shield are then
		/// kept above the head.
		/// </summary>
		void Update()
		{
			Vector3 target = targetPosition;

			if (target.x>gameObject.transform.localPosition.x+20)
			{
				target.x=gameObject.transform.localPosition.x+20;
			}
			
			if (target.x<gameObject.transform.localPosition.x-20)
			{
				target.x=gameObject.transform.localPosition.x-20;
			}

			if (vibratingPhase > 0)
			{
				// The offset is vibratingPhase/500·sin(vibratingPhase): at 10 that is 0.02·sin(10)
				// ≈ -0.011. It is recomputed from targetPosition each frame, so it does not build
				// up.
				target.x+=vibratingPhase/500.0f*Mathf.Sin(vibratingPhase);
				vibratingPhase--;
			}

			gameObject.transform.localPosition=target;

			if (Head != null && stunStars != null)
			{
				stunStars.transform.position = Head.transform.position + new Vector3 (0, 0.5f, 0);
			}

			if (Head != null && shield != null)
			{
				shield.transform.position = Head.transform.position + new Vector3 (0, 0.6f, 0);
			}

            //BUGFIX: For deformed sprites, we don't want the camera bouncing on the ground
            cameraTarget.localPosition = new Vector3(0, Mathf.Max(1f, animationRoot.position.y), 0);
		}
		
		
		public void ResetAnimation()
		{
			// A tiny step evaluates the current pose before the animator is frozen again.
			animator.Update(0.0001f); //Reset back to default pose
			animator.speed = 0;

		}
		
		public void PauseAnimation()
		{
		    animator.speed=0;
		}

		public void ResumeAnimation()
		{
		    animator.speed = speed;
		}

		/// <summary>
		/// A crossfade of 0 switches immediately; any other value is a normalized transition
		/// length. Hashes are cached on first use.
		/// </summary>
		public void PlayAnimation(string animationStateName, float crossfade = 0)
		{
			if(!animationHashMap.ContainsKey(animationStateName))
			{
				animationHashMap.Add(animationStateName, Animator.StringToHash(animationStateName));
			}

			if (crossfade == 0f)
			{
            animator.Play(animationHashMap[animationStateName]);
			}
			else
			{
				animator.CrossFade(animationHashMap[animationStateName], crossfade);
			}
		}

		/// <summary>
		/// Finger attachments, hideable objects, the animator's children and head effects are
		/// removed. Show restores only the hideables and children; UpdateAll recreates the shield
		/// and stars when needed.
		/// </summary>
		public void Hide()
		{
			DetachPrefabFromFingers ();

			foreach(GameObject hideable in hideableObjects)
			{
				hideable.SetActive(false);
			}

            animator.transform.DisableAllChildren();

            if (shield != null)
			{
				Destroy(shield);
				shield = null;
			}

			if (stunStars != null)
			{
				FightEffectPoolManager.Release(stunStars);
				stunStars = null;
			}

			if (reflectShield != null)
			{
				reflectShield.Disable ();
			}
		}

		public void Show()
		{
			foreach(GameObject hideable in hideableObjects)
			{
				hideable.SetActive(true);
			}

            animator.transform.EnableAllChildren();
            
		    // Reapplies the glow when the special meter is already full.
		    HandleSpecialGlow();
		}

        public void HandleSpecialGlow()
        {
            if (fighter != null)
            {
                if (fighter.SpecialIsFull())
                {
                    AddSpecialMaterial();
                }
            }
        }

        /// <summary>
        /// LastBone works as a marker for the view's own transform rather than a bone.
        /// </summary>
        public Transform GetBodyPart(HumanBodyBones bodyPart)
		{
			if(bodyPart == HumanBodyBones.LastBone)
			{
				return transform;
			}

			return animator.GetBoneTransform(bodyPart);
		}

		/// <summary>
		/// The upper layer uses render queue 2002 with stencil reference 7, comparison 8 and write
		/// mask 7; SetLower uses 2003, 7, 6 and 2. Only materials already in materialsCache change.
		/// </summary>
		public void SetUpper()
		{
			if (materialsCache != null)
			{
				foreach (Material material in materialsCache)
				{
					SetFighterLayer(material, 2002, 7, 8, 7);
				}
			}
		}

		public void SetLower()
		{
			if (materialsCache != null)
			{
				foreach (Material material in materialsCache)
				{
					SetFighterLayer(material, 2003, 7, 6, 2);
				}
			}
		}

		private void SetFighterLayer(Material material, int renderQueue, float reference, float comparison, float writeMask)
		{
			// Transparent materials keep their own queue and stencil settings.
			if (material.GetTag(ShaderTags.RenderType, false).ToLower() == ShaderTagValues.Transparent)
			{
				return;
			}

			material.renderQueue = renderQueue;
			material.SetFloat(ShaderPropertyIDs._Stencil, reference);
			material.SetFloat(ShaderPropertyIDs._StencilComp, comparison);
			material.SetFloat(ShaderPropertyIDs._StencilWriteMask, writeMask);
		}

		public void RoundFinished()
		{
			if (reflectShield != null)
			{
				reflectShield.Disable();
			}
		}

		void OnDestroy()
		{
			// Only a composited material, together with its main texture, is destroyed here.
			if (usingCompositedMaterial)
			{
				if (cloneMaterial != null)
				{
					Destroy(cloneMaterial.mainTexture);
					Destroy(cloneMaterial);
				}
			}

			// Runs on every view destruction to free assets no longer referenced.
			Resources.UnloadUnusedAssets();
		}

        /// <summary>
        /// Adds one item and refreshes the caches, the layer and the shadows. AddEquipmentItems
        /// leaves that refresh to its callers.
        /// </summary>
        public void AddEquipmentItem(FighterEquipmentInstance equipmentInstance)
        {
            AddEquipmentItemToBone(equipmentInstance);

            CacheRenderers();
            CacheMaterials();
            SetLower();
            ResetShadows();
        }

		public void AddEquipmentItems(List<FighterEquipmentInstance> equipmentInstances)
		{
			if(equipmentInstances == null)
			{
				return;
			}

			foreach(FighterEquipmentInstance equipmentInstance in equipmentInstances)
			{
				AddEquipmentItemToBone(equipmentInstance);
			}
		}


		/// <summary>
		/// bone is the enum name used as the key in equippedItems, e.g. "RightHand". The item moves
		/// to the right hand with the given local pose, and only one item can be grasped at a time.
		/// </summary>
		public void GraspEquipmentItem(string bone, Point3D pos, Point3D rot)
		{
			if(!equippedItems.ContainsKey(bone) || graspedEquipment != null)
			{
				return; //Can only grasp the hand item for now. And we can only carry one grasped item at a time
			}

			EquippedItem item = equippedItems[bone];

			item.primaryItem.parent = rightHand;
			item.primaryItem.localPosition = new Vector3 (pos.x, pos.y, pos.z);
			item.primaryItem.localRotation = Quaternion.Euler (rot.x, rot.y, rot.z);

			graspedEquipment = item;
		}


		/// <summary>
		/// Puts the grasped item back under its primary locator with the item class's default
		/// position and rotation.
		/// </summary>
		public void ReleaseEquipmentItem()
		{
			if(graspedEquipment == null)
			{
				return;
			}

			Transform primaryItem = graspedEquipment.primaryItem;
			primaryItem.parent = graspedEquipment.primaryLocator;
			primaryItem.localPosition = graspedEquipment.equipmentInstance.FighterEquipmentItemClass.PrimaryPosition;
			primaryItem.localRotation = Quaternion.Euler(graspedEquipment.equipmentInstance.FighterEquipmentItemClass.PrimaryRotation);

			graspedEquipment = null;
		}

		private void AddEquipmentItemToBone(FighterEquipmentInstance equipmentInstance)
		{
			HumanBodyBones primaryBoneId = (HumanBodyBones)equipmentInstance.FighterEquipmentItemClass.PrimaryBoneId;
			HumanBodyBones secondaryBoneId = (HumanBodyBones)equipmentInstance.FighterEquipmentItemClass.SecondaryBoneId;

			// A primary bone of LastBone means "remove whatever item of this type is worn" rather
			// than attaching anything.
			if (primaryBoneId == HumanBodyBones.LastBone)
			{
                RemoveEquippedItemType(equipmentInstance.FighterEquipmentItemClass.EquipmentType);
            }
			else
			{
				CreateNewEquipmentItem(equipmentInstance, primaryBoneId, secondaryBoneId);
			}
		}

		public void RemoveExistingItemTypeAndRefresh(int equipmentType)
		{
			RemoveEquippedItemType(equipmentType);

			CacheRenderers();
			CacheMaterials();
			SetLower();
			ResetShadows();
		}

		/// <summary>
		/// If the primary attachment fails, nothing is recorded. The secondary attachment's result
		/// is not checked. The entry replaces any earlier item on the same primary bone.
		/// </summary>
		private void CreateNewEquipmentItem (FighterEquipmentInstance equipmentInstance, HumanBodyBones primaryBoneId, HumanBodyBones secondaryBoneId)
		{
			Transform primaryItem;
			Transform primaryTransform;
			
			bool success = CreateEquipmentItemOnLocator(equipmentInstance, primaryBoneId, true, out primaryItem, out primaryTransform );
			if (success == false)
			{
				return;
			}

			EquippedItem equippedItem;

			if (equipmentInstance.FighterEquipmentItemClass.UseSecondaryBone == true)
			{
				Transform secondaryItem;
				Transform secondaryTransform;
				CreateEquipmentItemOnLocator (equipmentInstance, secondaryBoneId, false, out secondaryItem, out secondaryTransform);

				equippedItem = new EquippedItem (equipmentInstance, primaryItem, primaryTransform, secondaryItem, secondaryTransform);
			}
			else
			{
				equippedItem = new EquippedItem (equipmentInstance, primaryItem, primaryTransform);
			}

			equippedItems [primaryBoneId.ToString ()] = equippedItem;
		}

		/// <summary>
		/// Finds the first EquipmentLocator child of the bone, loads and textures or copies the
		/// model's materials, applies the item dye, clears the locator and any worn item of the
		/// same type, then parents the model with the primary or secondary pose and attaches
		/// optional particles and material. It returns false only when the bone is missing.
		/// </summary>
		private bool CreateEquipmentItemOnLocator(FighterEquipmentInstance equipmentInstance, HumanBodyBones primaryBoneId, bool isPrimary, out Transform locator, out Transform modelAssetTransform)
		{
			Transform locatorTransform = animator.GetBoneTransform(primaryBoneId);

			if(locatorTransform == null)
			{
				locator = null;
				modelAssetTransform = null;

				return false;
			}
				
			locator = null;

			foreach (Transform child in locatorTransform.transform)
			{
				EquipmentLocator component = child.GetComponent<EquipmentLocator>();

				if(component == null)
				{
					continue;
				}

				locator = component.transform;
				break;
			}

			GameObject asset = FighterEquipmentItem.GetModel(equipmentInstance.FighterEquipmentItemClass);

			Renderer[] renderers = asset.GetComponentsInChildren<Renderer>();

			foreach (Renderer renderer in renderers)
			{
				if (String.IsNullOrEmpty(equipmentInstance.FighterEquipmentItemClass.TextureAssetId) == false)
				{
					Texture  texture = FighterEquipmentItem.GetTexture(equipmentInstance.FighterEquipmentItemClass);

					Material[] materials = renderer.materials;

					foreach (Material material in materials)
					{
						// Only opaque materials take the item texture, so transparent parts keep
						// their own.
						if (material.GetTag(ShaderTags.RenderType, false).ToLower() == ShaderTagValues.Opaque)
						{
							material.mainTexture = texture;
						}
					}

					renderer.materials = materials;
				}
				else
				{
					Material[] materials = renderer.materials;

					for (int i = 0; i < materials.Length; i++)
					{
						Material material = materials[i];
						materials[i] = new Material(material);
					}

					renderer.materials = materials;
				}

				FighterDye.UpdateDyeMaterials<MeshRenderer>(renderer, equipmentInstance.Dye);
			}

			// The new renderers are added before the locator is cleared; the new model is not yet
			// under the locator, so the removal loop below keeps them.
			equipmentRenderers.AddRange (renderers);

			//NB: Usually locator would be an animation element which is empty...
			//But if something already got replaced in the past, we might have something there to remove...

			foreach (Renderer renderer in locator.GetComponentsInChildren<Renderer> ()) 
			{
				if(renderer != null && equipmentRenderers.Contains(renderer))
				{
					equipmentRenderers.Remove (renderer);
				}
			}

			locator.RemoveAllChildren ();

			//Remove existing item type

			RemoveEquippedItemType (equipmentInstance.FighterEquipmentItemClass.EquipmentType);

			//Attach new item
			Transform modelTransform = asset.transform;
			modelAssetTransform = modelTransform;
			modelTransform.SetParent (locator);

			if (isPrimary)
			{
				modelTransform.localPosition = equipmentInstance.FighterEquipmentItemClass.PrimaryPosition;
				modelTransform.localRotation = Quaternion.Euler (equipmentInstance.FighterEquipmentItemClass.PrimaryRotation);
				modelTransform.localScale = equipmentInstance.FighterEquipmentItemClass.PrimaryScale;
			}
			else
			{
				modelTransform.localPosition = equipmentInstance.FighterEquipmentItemClass.SecondaryPosition;
				modelTransform.localRotation = Quaternion.Euler (equipmentInstance.FighterEquipmentItemClass.SecondaryRotation);
				modelTransform.localScale = equipmentInstance.FighterEquipmentItemClass.SecondaryScale;
			}

			//Attach FX
			if (equipmentInstance.FighterEquipmentItemClass.ParticleSystemAssetId != null)
			{
				GameObject particleSystems = FighterEquipmentItem.GetParticleSystem(equipmentInstance.FighterEquipmentItemClass);
				EquipmentFXLocator fxLocator = asset.GetComponentInChildren<EquipmentFXLocator>();

				if (fxLocator != null)
				{
					fxLocator.Attach(particleSystems.transform, equipmentInstance.FighterEquipmentItemClass.UseMeshEmitter);
				}
			}

			if (equipmentInstance.FighterEquipmentItemClass.MaterialAssetId != null)
			{
				Material material = FighterEquipmentItem.GetMaterial(equipmentInstance.FighterEquipmentItemClass);
				EquipmentFXLocator materialLocator = asset.GetComponentInChildren<EquipmentFXLocator>();

				if (materialLocator != null)
				{
					materialLocator.AddMaterial(material);
				}
			}

			return true;
        }

		private void UpdateEquipmentDyes(FighterDye dye)
		{
			foreach (KeyValuePair<string, EquippedItem> kvp in equippedItems)
			{
				if (kvp.Value.equipmentInstance.Colorise == false)
				{
					continue;
				}

				FighterDye.UpdateDyeMaterials<MeshRenderer>(kvp.Value.primaryItem, dye);

				if (kvp.Value.secondaryItem != null)
				{
					FighterDye.UpdateDyeMaterials<MeshRenderer>(kvp.Value.secondaryItem, dye);
				}
			}
		}

		/// <summary>
		/// Removes only the first item of the type. The break is required because the dictionary
		/// was just modified, and continuing the foreach would throw.
		/// </summary>
		private void RemoveEquippedItemType(int equipmentType)
		{
			foreach (KeyValuePair<string, EquippedItem> kvp in equippedItems)
			{
				EquippedItem value = kvp.Value;

				if (value.equipmentInstance.FighterEquipmentItemClass.EquipmentType == equipmentType)
				{
					//Clear both locators (one of them might not be inhabited, doesn't matter)
					RemoveEquippedItemFromLocator(value.primaryLocator);

					if(value.secondaryLocator != null)
					{
						RemoveEquippedItemFromLocator(value.secondaryLocator);
					}

					equippedItems.Remove (kvp.Key);

					break;
				}
			}
		}
			
		private void RemoveEquippedItemFromLocator(Transform locator)
		{
			// Every renderer under the locator is dropped from the list before its
			// children are removed.
			foreach (Renderer renderer in locator.GetComponentsInChildren<Renderer> ())
			{
				if(renderer != null && equipmentRenderers.Contains(renderer))
				{
					equipmentRenderers.Remove (renderer);
				}
			}

			locator.RemoveAllChildren ();
		}

		public void EnableBlink()
		{
			if(fighterBlink != null)
			{
				fighterBlink.Enable();
			}
		}

		public void DisableBlink()
		{
			if(fighterBlink != null)
			{
				fighterBlink.Disable();
			}
		}



        /// <summary>
        /// Only writes a log message.
        /// </summary>
        private void OnClick()
        {
            Debug.Log("Fighter clicked");
        }
    }
}
