/*
 * Draws one map node marker in the world. Its base and mode icons come from status and node type,
 * an unlock portrait appears when the node unlocks a fighter class, and a pulse runs only while
 * the node is Selected. After SetAnchor, Update keeps the marker just above the anchor and turns
 * its canvas toward the camera each frame. Taps arrive through the MapNodeClicker, which stops the
 * pulse and raises OnClick with this view and its index. Each setter stores its value and rebuilds
 * the visuals through Refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Assets;

namespace Pellabex.Quaneno
{
	public class MapNodeView : MonoBehaviour, IMapNodeView
	{
		public Sprite openSprite;
		public Sprite selectedSprite;
		public Sprite closedSprite;
		public Sprite rankModeSprite;
		public Sprite scrollerModeSprite;
		public Sprite oneVsOneModeSprite;
		public Sprite rankModeSpriteDisabled;
		public Sprite scrollerModeSpriteDisabled;
		public Sprite oneVsOneModeSpriteDisabled;

		public Image icon;
		public Image iconFront;

		[SerializeField] private MapNodeClicker mapNodeClicker;
		[SerializeField] private Transform shadow;
		[SerializeField] private GumPulse pulse;
		[SerializeField] private GameObject fighterUnlockIcon;
		[SerializeField] private Image fighterUnlockPortrait;

		private int index;

		private bool focus;

		private SMMapNode node;
		private string type;
		private MapNodeStatus status;

		private GameObject anchor;
		private Camera cam;

		private Canvas canvas;

		public event ClickHandler OnClick;

		private void Awake()
		{
			// The pulse starts off. The canvas is looked up among the children and must exist
			// before SetAnchor or Update use it.
			DisablePulse();

			canvas = GetComponentInChildren<Canvas>();
			
			mapNodeClicker.ClickEventHandler += OnMapNodeClick;
		}

		public void DisablePulse()
		{
			// Guarded, so repeated calls do nothing; each switch resets the pulse transform to
			// scale 1.
			if (pulse.enabled)
			{
				pulse.ClearAllTweensAndTimers();
				pulse.enabled = false;
				pulse.transform.localScale = Vector3.one;
			}
		}

		public void EnablePulse()
		{
			if (!pulse.enabled)
			{
				pulse.ClearAllTweensAndTimers();
				pulse.enabled = true;
				pulse.transform.localScale = Vector3.one;
			}
		}

		public int GetIndex()
		{
			return index;
		}

		private void OnMapNodeClick()
		{
			DisablePulse();
			Click();
		}

		public void SetAnchor(GameObject anchor, Camera cam)
		{
			this.anchor = anchor;
			this.cam = cam;

			canvas.worldCamera = cam;
			canvas.transform.LookAt(cam.gameObject.transform,Vector3.up);

			shadow.rotation = anchor.transform.rotation;
		}

		public void SetStatus(MapNodeStatus status)
		{
			this.status = status;
			Refresh();
		}

		/// <summary>
		/// Does not set the type, so until SetNodeType runs the type is null and Refresh falls
		/// through to the default rank sprites.
		/// </summary>
		public void Initialize(int index, SMMapNode node, MapNodeStatus status)
		{
			this.index = index;
			this.node = node;
			this.status = status;
			Refresh();
		} 

		public void SetNodeType(string type)
		{
			this.type = type;
			Refresh();
		}

		private void Refresh()
		{
			// Stopping the pulse first means only the Selected case turns it back on, from a fresh
			// state.
			DisablePulse();

			switch(status)
			{
				case MapNodeStatus.Closed:
					icon.sprite = closedSprite;
					switch(type)
					{
						case "1vs1":
							iconFront.sprite = oneVsOneModeSpriteDisabled;
							break;
						case "rank":
						case "level":
						case "currency":
							iconFront.sprite = rankModeSpriteDisabled;
							break;
						case "scroll":
							iconFront.sprite = scrollerModeSpriteDisabled;
							break;
						case "tutorial":
							iconFront.sprite = oneVsOneModeSpriteDisabled;
							break;
						default:
							iconFront.sprite = rankModeSpriteDisabled;
							break;
					}
					break;
				case MapNodeStatus.Open:
					icon.sprite = openSprite;
					switch(type)
					{
						case "1vs1":
							iconFront.sprite = oneVsOneModeSprite;
							break;
						case "rank":
						case "level":
						case "currency":
							iconFront.sprite = rankModeSprite;
							break;
						case "scroll":
							iconFront.sprite = scrollerModeSprite;
							break;
						case "tutorial":
							iconFront.sprite = oneVsOneModeSprite;
							break;
						default:
							iconFront.sprite = rankModeSprite;
							break;
					}
					break;
				case MapNodeStatus.Selected:
					EnablePulse();
					icon.sprite = selectedSprite;
					switch(type)
					{
						case "1vs1":
							iconFront.sprite = oneVsOneModeSprite;
							break;
						case "rank":
						case "level":
						case "currency":
							iconFront.sprite = rankModeSprite;
							break;
						case "scroll":
							iconFront.sprite = scrollerModeSprite;
							break;
						case "tutorial":
							iconFront.sprite = oneVsOneModeSprite;
							break;
						default:
							iconFront.sprite = rankModeSprite;
							break;
					}
					break;
			}

			if(node != null && node.FighterClassUnlock != null)
			{
				string assetId;
				// Closed nodes show the inactive unlock portrait; open and selected nodes show the
				// normal one.
				if(status == MapNodeStatus.Closed)
				{
					assetId = node.FighterClassUnlock.PortraitInactiveAsset.Id;
				}
				else
				{
					assetId = node.FighterClassUnlock.PortraitAsset.Id;
				}
				fighterUnlockPortrait.sprite = AssetManager.GetUnityAsset<Sprite>(assetId);
				fighterUnlockIcon.SetActive(true);
			}
			else
			{
				fighterUnlockIcon.SetActive(false);
			}
		}

		private void Update()
		{
			if(anchor != null)
			{
				// Follows the anchor 0.2 units above it. LookAt points the canvas's forward axis
				// at the camera using the camera's up, and the 180-degree turn leaves the canvas's
				// front face, not its back, toward the camera.
				Vector3 newPosition = anchor.transform.position + new Vector3(0f,0.2f,0f);
				transform.position = newPosition;
				canvas.transform.LookAt(cam.gameObject.transform,cam.transform.rotation * Vector3.up);
				canvas.transform.Rotate(Vector3.up, 180f, Space.World);
			}
		}

		public void Click()
		{
			if(OnClick != null)
			{
				OnClick(this, GetIndex());
			}
		}
	}
}
