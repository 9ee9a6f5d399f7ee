/*
 * Starts the bootstrap when enabled, in the editor as well as in play mode. It marks itself ready
 * once the bootstrap completes and logs any error.
 */
using UnityEngine;
using Pellabex.Quaneno.Director;

namespace Pellabex.Quaneno
{ 
[ExecuteInEditMode]
public class CutscenePreviewController : MonoBehaviour {
	[SerializeField] CutsceneRoot CutsceneRoot;

	private bool initialized;

    private void OnEnable ()
    {
		// After a completed bootstrap, enabling the component again skips the bootstrap.
		if (initialized)
			return;
		
		initialized = false;

		BootstrapManager.Init();

		BootstrapManager.OnComplete += BootstrapManager_OnComplete;
		BootstrapManager.OnError += BootstrapManager_OnError;
    }

    void BootstrapManager_OnError (BootstrapError error)
    {
		Debug.Log("Bootstrap error: " + error);
    }

    void BootstrapManager_OnComplete (InitType initType)
    {
		Debug.Log("<color=red>CutscenePreviewController.Ready</color>");
		initialized = true;
	}
}
}
