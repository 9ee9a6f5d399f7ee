/*
 * Carries the user fighter plus lists of fighters and their views. The lists are stored by
 * reference, so later changes to their contents show through despite readonly.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno {

  public class RaidCameraData : CameraData {
    public readonly List<Fighter> fighters;
    public readonly List<FighterView> fighterViews;
    public readonly Fighter userFighter;

    public RaidCameraData(Fighter userFighter, List<Fighter> fighters, List<FighterView> fighterViews) {
      this.userFighter = userFighter;
      this.fighters = fighters;
      this.fighterViews = fighterViews;
    }
  }
}
