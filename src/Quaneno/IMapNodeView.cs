/*
 * Map node view contract covering setup from an index, node and status, camera anchoring, node
 * type, pulsing and click events.
 */
using UnityEngine;

namespace Pellabex.Quaneno
{
	public interface IMapNodeView
	{
		void SetAnchor (GameObject anchor, Camera cam);
		void SetStatus (MapNodeStatus status);
		void Initialize (int index, SMMapNode node, MapNodeStatus status);
		void SetNodeType (string type);
		void EnablePulse ();
		void DisablePulse ();

		int GetIndex ();

		event ClickHandler OnClick;
	}
}
