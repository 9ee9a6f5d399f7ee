/*
 * A CameraData subtype with no members of its own beyond an empty constructor.
 */
using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno {
  public class MainMenuCameraData : CameraData {
    public MainMenuCameraData() {
    }
  }
}
