/*
 * Draws one gate on the scrolling map for a node that needs a rank, a level or currency, and turns
 * taps on it into click events carrying its index. Initialize stores the node data and status, and
 * Refresh draws the text, icons, door textures, pulse and animator state from them; only SetStatus
 * plays the opening animation. SetAnchor puts the gate on a scene placeholder, after which Update
 * keeps its canvas turned to the map camera, and drags are passed up the hierarchy so the map
 * still scrolls when a drag starts on the gate.
 */
namespace Pellabex.Quaneno
{
	using System;

	using TMPro;

	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	using Pellabex.Assets;
	using Pellabex.DLS;

	public class MapRankGate : MonoBehaviour, IMapNodeView, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField]
		private Animator animator;

		/// <summary>
		/// Hashed once for all gates: OpenedId is the bool that SetOpen and SetClosed set, and
		/// OpenId is the trigger that AnimateOpen fires.
		/// </summary>
		private static readonly int OpenedId = Animator.StringToHash("Opened");
		private static readonly int OpenId = Animator.StringToHash("Open");

		public event ClickHandler OnClick;

		private int index;
		private string type;
		private SMMapNode smMapNode;
		private MapNodeStatus status;
		public Sprite openSprite;
		public Sprite selectedSprite;
		public Sprite closedSprite;
		public Sprite levelNodeSprite;
		public Sprite levelNodeSpriteDisabled;
		public Sprite currencyNodeSprite;
		public Sprite currencyNodeSpriteDisabled;
		public UnityEngine.UI.Image icon;
		public UnityEngine.UI.Image iconFront;
		public TMP_Text text;

		public GameObject doorLeftGO;
		public GameObject doorRightGO;
		public GameObject gateGO;
		public Texture blueTexture;
		public Texture yellowTexture;

		[SerializeField]
		private MapNodeClicker mapNodeClicker;

		[SerializeField]
		private GameObject gateObject;

		[SerializeField]
		private GumPulse gatePulse;

		[SerializeField]
		private GumPulse canvasPulse;

		private GameObject anchor;
		private Camera cam;
		private Canvas canvas;
		/// <summary>
		/// Set when a drag begins and cleared on pointer down, pointer up and drag end; a pointer
		/// up while it is set raises no click.
		/// </summary>
		private bool dragging;

		private void Awake()
		{
			// Pulses are stopped first so a new gate is still, whatever state its prefab was saved
			// in, until EnablePulse runs.
			DisablePulse();

			canvas = GetComponentInChildren<Canvas>();
			mapNodeClicker.ClickEventHandler += OnMapNodeClick;
		}

		private void Start()
		{
			Refresh();
		}

		public void AnimateOpen()
		{
            animator.SetTrigger(OpenId);
        }

		public void SetOpen()
		{
			animator.SetBool(OpenedId, true);
		}

		public void SetClosed()
		{
			animator.SetBool(OpenedId, false);
		}

		public int GetIndex()
		{
			return index;
		}

		public void DisablePulse()
		{
			// Stop the gate and icons from pulsing
			if (gatePulse.enabled)
			{
				// Only a running pulse is touched; clearing its tweens and setting its scale back
				// to one keeps the gate from freezing partly enlarged.
				gatePulse.ClearAllTweensAndTimers();
				gatePulse.enabled = false;

				// Reset to normal scale
				gatePulse.transform.localScale = Vector3.one;
			}

			if (canvasPulse.enabled)
			{
				canvasPulse.ClearAllTweensAndTimers();
				canvasPulse.enabled = false;

				// Reset to normal scale
				canvasPulse.transform.localScale = Vector3.one;
			}
		}

		public void EnablePulse()
		{
			if (!gatePulse.enabled)
			{
				// Only a stopped pulse is started, so repeated calls don't restart one that is
				// already running.
				gatePulse.ClearAllTweensAndTimers();
				gatePulse.enabled = true;

				// Reset to normal scale
				gatePulse.transform.localScale = Vector3.one;
			}

			if (!canvasPulse.enabled)
			{
				canvasPulse.ClearAllTweensAndTimers();
				canvasPulse.enabled = true;

				// Reset to normal scale
				canvasPulse.transform.localScale = Vector3.one;
			}
		}

		private void OnMapNodeClick()
		{
			Click();
		}

		public void SetAnchor(GameObject anchor, Camera cam)
		{
			transform.position = anchor.transform.position;

			// The gate rotation is +90 degrees up so move it -90 to point it back down to the ground
			gateObject.transform.rotation = anchor.transform.rotation * Quaternion.Euler(-90, 0, 0);

			this.anchor = anchor;
			this.cam = cam;

			canvas.worldCamera = cam;
			canvas.transform.LookAt(cam.gameObject.transform, Vector3.up);
		}

		public void SetStatus(MapNodeStatus status)
		{
			// Open goes through AnimateOpen before Refresh calls SetOpen, so a node opened here
			// plays the opening, while Initialize with Open only sets the bool.
			this.status = status;

			if (status == MapNodeStatus.Open)
            {
				AnimateOpen();
            }

			Refresh();
		}
		public void Initialize(int index, SMMapNode node, MapNodeStatus status)
		{
			this.index = index;
			smMapNode = node;
			this.status = status;
			Refresh();
		}

		private void Update()
        {
			// Update the orientation of the canvas
			if (anchor != null)
			{
				// LookAt aims the canvas's forward axis at the camera using the camera's own up,
				// so the canvas follows camera roll; the half turn about its own up axis then
				// points that axis away from the camera.
				canvas.transform.LookAt(cam.gameObject.transform, cam.transform.rotation * Vector3.up);
				canvas.transform.Rotate(Vector3.up, 180, Space.Self);
			}
		}

		private void Refresh()
		{
			if (smMapNode == null)
			{
				return;
			}

			// The node's own Type picks the look: rank shows the required rank and the rank's
			// icon, half transparent while closed; level and currency texture the doors and frame
			// blue or yellow and pick an enabled or disabled icon; any other type just clears the
			// text.
			switch (smMapNode.Type)
			{
				case "rank":
					text.text = smMapNode.RequiredRank.ToString();
					iconFront.sprite = GetGateRankIcon();
					iconFront.color = status == MapNodeStatus.Closed ? new Color(1,1,1,0.5f) : Color.white;
					break;
				case "level":
					text.text = smMapNode.RequiredLevel.ToString();

					doorLeftGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", blueTexture);
					doorRightGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", blueTexture);
					gateGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", blueTexture);

					iconFront.sprite = status == MapNodeStatus.Closed ? levelNodeSpriteDisabled : levelNodeSprite;
					break;
				case "currency":
					text.text = string.Empty;

					doorLeftGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", yellowTexture);
					doorRightGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", yellowTexture);
					gateGO.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", yellowTexture);

					iconFront.sprite = status == MapNodeStatus.Closed ? currencyNodeSpriteDisabled : currencyNodeSprite;
					break;
				default:
					text.text = string.Empty;
					break;
			}

			// Closed leaves the animator as it is; Selected pulses and sets Opened to false; Open
			// stops the pulse and sets Opened to true.
			switch (status)
			{
				case MapNodeStatus.Closed:
					DisablePulse();
					icon.sprite = closedSprite;
					break;
				case MapNodeStatus.Selected:
					EnablePulse();
					icon.sprite = selectedSprite;
					SetClosed();
					break;
				case MapNodeStatus.Open:
					DisablePulse();
					icon.sprite = openSprite;
					SetOpen();
					break;
			}
		}

		public Sprite GetGateRankIcon()
        {
			int rank = smMapNode.RequiredRank;
			// Looks up the SMRank entry whose Rank equals the node's required rank and loads the
			// sprite of that entry's small icon.
			var statRank = (SMRank)StaticModelManager.GetStaticModelObjectByProperty("Pellabex.Quaneno.SMRank", "Rank", rank);
			var icon = AssetManager.GetUnityAsset<Sprite>(statRank.IconSmall.Id);

			return icon;
		}

        public void SetNodeType(string type)
        {
            this.type = type;
            Refresh();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
            // Sent upwards from the parent so that ancestors, such as the draggable area holding
            // the nodes, still get drags that start on the gate; no receiver is required.
            transform.parent.SendMessageUpwards("OnBeginDrag", eventData, SendMessageOptions.DontRequireReceiver);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
            transform.parent.SendMessageUpwards("OnEndDrag", eventData, SendMessageOptions.DontRequireReceiver);
        }

        public void OnDrag(PointerEventData eventData)
        {
            transform.parent.SendMessageUpwards("OnDrag", eventData, SendMessageOptions.DontRequireReceiver);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            dragging = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!dragging)
            {
                if (OnClick != null)
                {
                    OnClick(this, GetIndex());
                }
            }

            dragging = false;
        }

        public void Click()
        {
            if (OnClick != null)
            {
                OnClick(this, GetIndex());
            }
        }
    }
}
