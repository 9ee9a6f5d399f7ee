/*
 * Spawns debug frame prefabs under one container and tracks them by source object. Removing a
 * frame hands its destruction to the frame's autoDestruct setting. FinalizeAll destroys the frames
 * still tracked and the container. Start must run before AddFrame.
 */
using System.Collections.Generic;
using Pellabex.Quaneno.Enjin;
using UnityEngine;

namespace Pellabex.Quaneno {
	public class DebugManager : MonoBehaviour {
		private GameObject debugContainer;

		private Dictionary<object, GameObject> frames;

		private void Start() {
			debugContainer = new GameObject("DebugContainer");

			frames = new Dictionary<object, GameObject>();
		}

		public void AddFrame(object source, Color color, Fight fight) {
			var frame = Instantiate(Resources.Load<DebugFrame>("Prefabs/Debug/DebugFrame"));

			frame.transform.SetParent(debugContainer.transform);
			frame.Initialize(source, fight, color);

			// A second frame for the same source is still created and parented, but only the first
			// one is tracked.
			if (!frames.ContainsKey(source)) {
				frames.Add(source, frame.gameObject);
			}
		}

		public void RemoveFrame(object source) {
			if (frames.ContainsKey(source)) {
				frames[source].GetComponent<DebugFrame>().autoDestruct = 10;

				frames.Remove(source);
			}
		}

		public void FinalizeAll() {
			foreach (var frame in frames.Values) {
				// Frames already removed from tracking are not destroyed here.
				Destroy(frame);
			}

			frames.Clear();

			Destroy(debugContainer);
		}
	}
}
