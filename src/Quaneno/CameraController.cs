/*
 * Drives the scene cameras by running one camera movement at a time plus any number of camera
 * modifiers, all collected from child components when the object wakes. Initialize fills a
 * caller-supplied CameraData with this object's cameras and post effects, then hands it to every
 * movement and modifier. Later calls write fighter and tactic state into that same object. Each
 * frame, Update advances the current movement, runs pre-sequence modifiers, applies the movement,
 * then runs post-sequence modifiers. Movements request their successors and modifiers through
 * events that SwitchTo wires up and ClearCurrentMovement removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pellabex.Effects;
using UnityEngine;

namespace Pellabex.Quaneno {

  public class CameraController : MonoBehaviour {

    [SerializeField]
    Camera fightCamera;

    [SerializeField]
    Camera effectsCamera;

    [SerializeField]
    Transform sharedCameraContainer;

    [SerializeField]
    Camera uiCamera;

    private CameraMovement currentCameraMovement;
    private string currentTacticId;
    private CameraData cameraData;

    /// <summary>
    /// Keyed by each component's exact runtime type, so a lookup by a base type finds nothing, and
    /// two children of the same type make Awake throw on Add.
    /// </summary>
    private readonly Dictionary<Type, CameraMovement> cameraMovementMap = new Dictionary<Type, CameraMovement>();
    private readonly Dictionary<Type, CameraModifier> cameraModifierMap = new Dictionary<Type, CameraModifier>();
    /// <summary>
    /// Modifiers started through ExecuteModifier and not yet finished; Update ignores this list and
    /// picks modifiers by their game object's activeSelf instead.
    /// </summary>
    private readonly List<CameraModifier> activeCameraModifiers = new List<CameraModifier>();
    public Vector3 CameraPosition { get { return cameraData.currentCameraPosition; } }
    public Camera CurrentCamera { get { return cameraData.fightCamera; } }
    public Camera UiCamera { get { return uiCamera; } }
    /// <summary>
    /// When true, SwitchTo to a different movement type is ignored unless forced; Initialize,
    /// OnRoundChanged and OnMovementComplete reset it to false.
    /// </summary>
    public bool LockCamera { get; set; }

    void Awake() {
      transform.position = Vector3.zero;
      transform.rotation = Quaternion.identity;
      transform.localScale = Vector3.one;

      // The true argument includes inactive children, so movements and modifiers that start
      // disabled are still registered.
      CameraMovement[] cameraMovements = GetComponentsInChildren<CameraMovement>(true);

      foreach (CameraMovement cameraMovement in cameraMovements) {
        cameraMovement.Deactivate();
        cameraMovementMap.Add(cameraMovement.GetType(), cameraMovement);
      }

      CameraModifier[] cameraModifiers = GetComponentsInChildren<CameraModifier>(true);

      foreach (CameraModifier cameraModifier in cameraModifiers)
      {
        cameraModifier.Deactivate();
        cameraModifierMap.Add(cameraModifier.GetType(), cameraModifier);
      }
    }

    public void Initialize(CameraData cameraData) {
      // The caller's data object is filled in and shared by reference with every movement and
      // modifier, so later field writes reach all of them.
      cameraData.fightCamera = fightCamera;
      cameraData.effectsCamera = effectsCamera;
      cameraData.sharedCameraTransform = sharedCameraContainer;
      cameraData.postEffects = new List<IPostEffect>();
      cameraData.postEffects.AddRange(fightCamera.GetComponents<IPostEffect>().ToList());
      cameraData.postEffects.AddRange(effectsCamera.GetComponents<IPostEffect>().ToList());
      cameraData.postEffects.AddRange(effectsCamera.GetComponents<IPostEffect>().ToList());

      // Deactivate follows Initialize so every movement starts idle until SwitchTo activates one.
      foreach (CameraMovement cameraMovement in cameraMovementMap.Values) {
        cameraMovement.Initialize(cameraData);
        cameraMovement.Deactivate();
      }

      foreach (CameraModifier cameraModifier in cameraModifierMap.Values)
      {
        cameraModifier.Initialise(cameraData);
        cameraModifier.Deactivate();
      }

      // These actions are registered only while the tutorial is incomplete, and all of them bind
      // to the NormalCamera child.
      if (!Global.TutorialComplete) {
        DLS.DLSManager.RegisterAction("CameraController.EnableCloseUpShots", GetCamera<NormalCamera>().EnableCloseUpShots);
        DLS.DLSManager.RegisterAction("CameraController.DisableCloseUpShots", GetCamera<NormalCamera>().DisableCloseUpShots);
        DLS.DLSManager.RegisterAction<string>("CameraController.ForceCameraShot", GetCamera<NormalCamera>().SetForcedCameraShot);
        DLS.DLSManager.RegisterAction("CameraController.ClearForceCameraShot", GetCamera<NormalCamera>().ClearForceCameraShot);
      }

      // Until this assignment, CameraPosition and CurrentCamera throw because cameraData is null,
      // while EnableCameras and DisableCameras return early.
      this.cameraData = cameraData;
      currentCameraMovement = null;
      LockCamera = false;
    }

    /// <summary>
    /// Requires data initialised as FightCameraData; for other kinds the as-cast yields null and
    /// the first field write throws. Every movement is told to reread the data, whether it is
    /// active or not.
    /// </summary>
    public void UpdateCameraData(Enjin.Fighter userFighter, Enjin.Fighter opponentFighter, FighterView userFighterView, FighterView opponentFighterView, bool flipFighters) {
      FightCameraData fightCameraData = cameraData as FightCameraData;
      fightCameraData.userFighter = userFighter;
      fightCameraData.opponentFighter = opponentFighter;
      fightCameraData.userFighterView = userFighterView;
      fightCameraData.opponentFighterView = opponentFighterView;
      fightCameraData.flipFighters = flipFighters;

      foreach (CameraMovement cameraMovement in cameraMovementMap.Values) {
        cameraMovement.UpdateCameraData();
      }
    }


    /// <summary>
    /// The tactic is stored only for fight data, but the current movement is notified without a
    /// null check, so a movement must already be active.
    /// </summary>
    public void OnRunningTacticChanged(Enjin.Tactic tactic) {
      FightCameraData fightCameraData = cameraData as FightCameraData;
      if (fightCameraData != null) {
        fightCameraData.currentTactic = tactic;
      }
      currentCameraMovement.TacticChanged();
    }

    public void OnRoundChanged() {
      FightCameraData fightCameraData = cameraData as FightCameraData;
      if (fightCameraData != null) {
        fightCameraData.currentTactic = null;
      }

      // A new round turns off all effects and unlocks the camera, so the next SwitchTo to another
      // type takes effect.
      cameraData.DisableAllEffects();
      LockCamera = false;

      if (currentCameraMovement != null)
      {
        currentCameraMovement.TacticChanged();
      }
    }

    public void ExecuteModifier<TModifier>(object settingsOverride = null) where TModifier : CameraModifier
    {
      ExecuteModifier(typeof(TModifier), settingsOverride);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a type with no child instance.
    /// </summary>
    public void ExecuteModifier(Type modifierType, object settingsOverride = null)
    {
      CameraModifier cameraModifier = cameraModifierMap[modifierType];
      cameraModifier.ModifierFinished += OnModifierFinished;
      cameraModifier.Activate(settingsOverride);
      activeCameraModifiers.Add(cameraModifier);
    }

    public void StopModifier<TModifier>() where TModifier: CameraModifier
    {
      StopModifier(typeof(TModifier));
    }

    public void StopModifier(Type modifierType)
    {
      // Only drops list entries of exactly that type; it does not call Deactivate or detach the
      // finished handler.
      activeCameraModifiers.RemoveAll(m => m.GetType() == modifierType);
    }

    public TModifier GetModifier<TModifier>() where TModifier : CameraModifier
    {
      if (cameraModifierMap.ContainsKey(typeof(TModifier)))
      {
        CameraModifier cameraModifier = cameraModifierMap[typeof(TModifier)];
        return cameraModifier as TModifier;
      }

      return null;
    }

    /// <summary>
    /// Undoes what ExecuteModifier set up: detaches this handler, deactivates the modifier and
    /// removes it from the active list.
    /// </summary>
    void OnModifierFinished(CameraModifier source)
    {
      source.ModifierFinished -= OnModifierFinished;
      source.Deactivate();
      activeCameraModifiers.Remove(source);
    }

    public TCameraMovement GetCamera<TCameraMovement>() where TCameraMovement : CameraMovement {
      return GetCamera(typeof(TCameraMovement)) as TCameraMovement;
    }

    public CameraMovement GetCamera(Type cameraMovementType) {
      // Returns null rather than throwing when no child of exactly that type exists; the generic
      // overload passes that null through its cast.
      return !cameraMovementMap.ContainsKey(cameraMovementType) ? null : cameraMovementMap[cameraMovementType];
    }

    public void SwitchTo<TCameraMovement>(object data = null, bool force = false) where TCameraMovement : CameraMovement {
      SwitchTo(typeof(TCameraMovement), data, force);
    }

    public void SwitchTo(Type cameraMovementType, object data, bool force = false) {
      // Requesting the current type again just reactivates it with the new data, and this bypasses
      // the lock because the check comes first.
      if (currentCameraMovement != null && currentCameraMovement.GetType() == cameraMovementType) {
        currentCameraMovement.Activate(data);
        return;
      }

      if (!force && LockCamera) {
        return;
      }

      // The old movement is cleared before the type is validated, so an unknown type throws with
      // no movement left current.
      ClearCurrentMovement();

      if (!cameraMovementMap.ContainsKey(cameraMovementType)) {
        throw new Exception(string.Format("Camera movement of type {0} is not a child of this controller", cameraMovementType));
      }

      currentCameraMovement = cameraMovementMap[cameraMovementType];
      // Handlers are attached before Activate, so events the movement raises while activating
      // already reach the controller.
      currentCameraMovement.MovementComplete += OnMovementComplete;
      currentCameraMovement.StartModifier += OnStartModifier;
      currentCameraMovement.StopModifier += OnStopModifier;
      currentCameraMovement.Activate(data);
    }

    void OnStopModifier(CameraMovement source, Type modifiertype)
    {
      StopModifier(modifiertype);
    }

    void OnStartModifier(CameraMovement source, Type modifiertype, object settingsOverride)
    {
      ExecuteModifier(modifiertype, settingsOverride);
    }

    void OnMovementComplete(object source, Type nextCameraMovementType, object data) {      
      // Unlocking first ensures that the movement the finished one chains to is not blocked by
      // LockCamera.
      LockCamera = false;
      SwitchTo(nextCameraMovementType, data);
    }

    public void Update() {
      if (currentCameraMovement == null) {
        return;
      }

      // Order matters: the movement updates, pre-sequence modifiers run, the movement applies, and
      // post-sequence modifiers run after that. Within one sequence, modifiers follow dictionary
      // enumeration order.
      currentCameraMovement.UpdateAll();

      foreach (CameraModifier modifier in cameraModifierMap.Values) {
        if (modifier.gameObject.activeSelf && modifier.sequence == ModifierSequence.Pre ) {
          modifier.UpdateAll();
        }
      }

      currentCameraMovement.Apply();

      foreach (CameraModifier modifier in cameraModifierMap.Values) {
        if (modifier.gameObject.activeSelf && modifier.sequence == ModifierSequence.Post) {
          modifier.UpdateAll();
        }
      }
    }

    public void FinalizeAll() {
      ClearCurrentMovement();

      // Only the finished handlers are detached here; the modifiers themselves are not
      // deactivated.
      for (int i = 0; i < activeCameraModifiers.Count; i++)
      {
        activeCameraModifiers[i].ModifierFinished -= OnModifierFinished;
      }
      activeCameraModifiers.Clear();

      cameraData.ClearEffects();

      if (!Global.TutorialComplete) {
        DLS.DLSManager.Unregister("CameraController.EnableCloseUpShots");
        DLS.DLSManager.Unregister("CameraController.DisableCloseUpShots");
      }
    }

    void ClearCurrentMovement() {
      if (currentCameraMovement == null) {
        return;
      }

      // Detaching the handlers before Deactivate keeps a retired movement's events from switching
      // cameras or starting modifiers.
      currentCameraMovement.MovementComplete -= OnMovementComplete;
      currentCameraMovement.StartModifier -= OnStartModifier;
      currentCameraMovement.StopModifier -= OnStopModifier;
      currentCameraMovement.Deactivate();
      currentCameraMovement = null;
    }

    public void OnImpactHit(Vector3 position, bool isUser, string tacticId) {
      // Forwarded to the current movement without a null check, so a movement must be active.
      currentCameraMovement.OnImpactHit(position, isUser, tacticId);
    }

    public void OnProjectileAnnihilation() {
      currentCameraMovement.CancelCamera();
    }

    public void DisableCameras() {
      // Guards against calls made before Initialize has stored the data.
      if (cameraData == null) {
        return;
      }

      cameraData.DisableSharedCamera(true);
    }

    public void EnableCameras() {
      if (cameraData == null) {
        return;
      }

      cameraData.EnableSharedCamera(true);
    }
  }
}
