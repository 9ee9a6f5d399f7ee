/*
 * Holds the two fighters, their views and the fight state that camera code reads from the shared
 * CameraData, and exposes world-space bounds of each fighter's rendered mesh. The renderers are
 * looked up once in the constructor, so reassigning the view fields later does not change which
 * renderer UserBounds reads.
 */
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno {

  public class FightCameraData : CameraData {
    public Fighter userFighter;
    public Fighter opponentFighter;
    public FighterView userFighterView;
    public FighterView opponentFighterView;
    public bool flipFighters;
    public float positionDamping;
    public float lookAtDamping;

    private SkinnedMeshRenderer userFighterSkinnedMeshRenderer;
    private SkinnedMeshRenderer opponentFighterSkinnedMeshRenderer;

    public Tactic currentTactic;
    public Vector3 cameraPositionVelocity;
    public Vector3 cameraLookAtVelocity;

    public FightCameraData(Fighter userFighter, Fighter opponentFighter, FighterView userFighterView, FighterView opponentFighterView, bool flipFighters) {
      this.userFighter = userFighter;
      this.opponentFighter = opponentFighter;
      this.userFighterView = userFighterView;
      this.opponentFighterView = opponentFighterView;
      this.flipFighters = flipFighters;

      // GetComponentInChildren skips inactive objects by default and may return null; UserBounds
      // then throws, while OpponentBounds falls back.
      userFighterSkinnedMeshRenderer = userFighterView.GetComponentInChildren<SkinnedMeshRenderer>();
      opponentFighterSkinnedMeshRenderer = opponentFighterView.GetComponentInChildren<SkinnedMeshRenderer>();
    }

    public Bounds UserBounds { get { return userFighterSkinnedMeshRenderer.bounds; } }
    public Bounds OpponentBounds {
      get {
        if (opponentFighterSkinnedMeshRenderer != null)
        {
          return opponentFighterSkinnedMeshRenderer.bounds;
        }
        else
        {
          // Fallback for an opponent without a skinned mesh: a plain MeshRenderer is searched on
          // every access and must exist.
          return opponentFighterView.GetComponentInChildren<MeshRenderer>().bounds;
        }
      }
    }
  }
}
