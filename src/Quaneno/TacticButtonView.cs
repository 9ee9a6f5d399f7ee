/*
 * Drives one tactic button: its icon, name, charge fill, fire marker and press handling.
 * Initialize binds a tactic and index, loads the normal and disabled icons from static model data,
 * then calls UpdateAll. UpdateAll turns the tactic's energy into a fill fraction and moves the
 * button between uncharged, charged and triggered looks. PressButton raises OnPressed only after
 * UpdateAll has set charged and while the button is neither disabled nor triggered. The triggered
 * and charged flags are reset only by Initialize.
 */
using Pellabex.Assets;
using Pellabex.Quaneno.Enjin;
using Pellabex.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pellabex.Quaneno
{
	public class TacticButtonView : MonoBehaviour 
	{
		public delegate void PressedEventHandler(TacticButtonView source, int index, Tactic tactic);

		public PressedEventHandler OnPressed;

		public Image tacticIconImage;
		public Image tacticDisabledIconImage;
		public TextMeshProUGUI moveNameText;
		public Material triggeredMaterial;
		public Image triggeredImage;
		public GumPulse gumPulse;
		public GameObject nameContainer;
		public Image mask;
		public GameObject fire;
		public RectTransform innerContainer;
		public bool onMoveStack;

		private Tactic tactic;

		private bool triggered = false;
		private bool charged = false;
		public Tactic Tactic
		{
			get
			{
				return tactic;
			}
		}

		private int index;
		
		private Tween tween;
		private bool disabled = false;

		private float tacticHeight;
		private float blinkPhase;
		
		/// <summary>
		/// Energy used for display. A non-predictive UpdateAll copies it from the tactic;
		/// predictive calls keep counting down from the last value.
		/// </summary>
		private int virtualEnergy;
		private RectTransform fireRectTransform;
		private GumPressable innerContainerGumPressable;

		private void Awake()
		{
			fireRectTransform = fire.GetComponent<RectTransform>();
			innerContainerGumPressable = innerContainer.GetComponent<GumPressable>();
		}

		public void Initialize(Tactic tactic, int index, bool isBack = false)
		{
			this.tactic = tactic;
			this.index = index;
			
			triggered = false;
			charged = false;

			// Hides fire one frame later, not now, through the coroutine manager's DelayFrame.
			fireRectTransform = fire.GetComponent<RectTransform>();
			PersistentSingleton<CoroutineManager>.Instance.DelayFrame(() => { fire.SetActive(false); });
			tacticDisabledIconImage.enabled = false;
			mask.fillAmount = 1f;
			virtualEnergy = 0;
			
			// Forces a canvas layout pass so the height read next is current; UpdateAll uses it to
			// place the fire marker.
			Canvas.ForceUpdateCanvases();
			tacticHeight = GetComponent<RectTransform>().rect.height;

			if (onMoveStack)
			{
				innerContainerGumPressable.enabled = false;
				gumPulse.enabled = false;
			}

			if (tactic != null)
			{
				if (tactic.Special)
				{
					// A special tactic leaves the layout group, gets a minimum width of 140 and
					// starts pulsing.
					var layout = GetComponent<LayoutElement>();
					layout.ignoreLayout = true;
					layout.minWidth = 140;
					layout.gameObject.SetActive(true);
					gumPulse.enabled = true;
					gumPulse.ClearAllTweensAndTimers();
					gumPulse.StartCoroutine(gumPulse.StartPulse());
				}

				moveNameText.text = tactic.Label.ToUpper();
				
				var smTactic = StaticModelManager.GetStaticModelObject<SMTactic>(tactic.Id);
                var sprite = AssetManager.GetUnityAsset<Sprite>(smTactic.Icon.Id);
				var disabledSprite = AssetManager.GetUnityAsset<Sprite>(smTactic.DisabledIcon.Id);
				
				tacticIconImage.sprite = sprite;
				tacticDisabledIconImage.sprite = disabledSprite;
				
				gameObject.name = tactic.Special ? "TacticButtonSpecial" : string.Format("TacticButton{0}", index);
			}

			if (!isBack)
				nameContainer.gameObject.SetActive(true);

			// Passing false copies the tactic's real energy before the first draw.
			UpdateAll(false);
		}
		
		public void SetDisabledStatus(bool disabled)
		{
			this.disabled = disabled;
			innerContainerGumPressable.enabled = !disabled;
			gumPulse.enabled = false;
		}
		
		public void EnablePulse(bool isEnabled)
		{
			gumPulse.enabled = isEnabled;
		}
		
		public void UpdateAll(bool predictive)
		{
			var percent = 1f;
			
			if (tactic != null)
			{
				if (!predictive)
					virtualEnergy = tactic.Energy;
				
				if (disabled)
				{
					tacticIconImage.enabled = false;
					tacticDisabledIconImage.enabled = true;
					mask.fillAmount = 1f;
					
					// The fraction is computed here but not shown; a disabled button keeps a full
					// mask and no fire.
					percent = tactic.EnergyCost == 0 ? 1f : (float)virtualEnergy / tactic.EnergyCost;
					fire.SetActive(false);
				}
				else
				{
					tacticIconImage.enabled = true;
					
					// A zero cost counts as full. For example, energy 3 with cost 6 gives 0.5;
					// energy 8 with cost 6 gives 1.33, which is clamped to 1 below.
					percent = tactic.EnergyCost == 0 ? 1f : (float)virtualEnergy / tactic.EnergyCost;
					
					if (percent >= 1f)
					{
						percent = 1f;
						
						// The grow-and-settle tween (to 1.1 over 8, then back to 1 over 3) runs
						// once per charge. The charged flag blocks it on later calls and is
						// cleared when the fraction drops below 1.
						if (!charged && !triggered && !onMoveStack)
						{
							innerContainerGumPressable.enabled = !disabled;
							charged = true; //we need this, as the below function gets called again and again, since percent is always > 1
							
							tacticIconImage.enabled = true;
							tacticIconImage.material = tacticIconImage.defaultMaterial;
							tacticDisabledIconImage.enabled = false;
							
							tween = new Tween(transform, "localScale", new Vector3(1.1f, 1.1f, 1.1f), 8, TweenFunction.OutQuad);
							tween.Link(new Tween(transform, "localScale", new Vector3(1f, 1f, 1f), 3, TweenFunction.Linear));
							TweenSystem.AddTween(tween);
						}
						else if (triggered && charged)
						{
							tacticIconImage.material = triggeredMaterial;
							transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
							tacticDisabledIconImage.enabled = false;
							triggeredImage.enabled = true;
							gumPulse.enabled = false;
						}
					}
					else
					{
						charged = false;
						
						tacticDisabledIconImage.enabled = true;
						tacticIconImage.enabled = false;
						triggeredImage.enabled = false;
						
						transform.localScale = new Vector3(1f, 1f, 1f);

						HandleTacticCountdown();
						
						// At 0.5 with a height of 100, the fire sits at y = 50. At zero energy it
						// is neither moved nor shown.
						if (percent > 0f)
						{
							fireRectTransform.anchoredPosition = new Vector3(0f, tacticHeight * percent, 0f);
							fire.SetActive(true);
						}
					}

					// Buttons on the move stack are forced back to scale 1 and the disabled icon,
					// and cannot be pressed, whatever their charge.
					if (onMoveStack)
					{
						transform.localScale = new Vector3(1f, 1f, 1f);
						innerContainer.transform.localScale = new Vector3(1f, 1f, 1f);
						
						innerContainerGumPressable.enabled = false;
						tacticDisabledIconImage.enabled = true;
						tacticIconImage.enabled = false;

						if (tactic.Special)
						{
							gumPulse.ClearAllTweensAndTimers();
							gumPulse.enabled = false;
							innerContainer.transform.localScale = new Vector3(1f, 1f, 1f);
						}
					}
					
					mask.fillAmount = percent;
				}

				// For a burning tactic each call lowers virtualEnergy by 1 plus VirtualEnergize.
				// From 5 with VirtualEnergize 1, the next predictive call starts at 3.
				if (virtualEnergy > 0 && tactic.Burning)
				{
					virtualEnergy--;
					virtualEnergy -= tactic.VirtualEnergize;
				}
			}
		}

		public void UpdateState(bool burning)
		{
			if (!burning && innerContainer.gameObject.activeSelf)
				innerContainer.gameObject.SetActive(false);
			else if (burning && !innerContainer.gameObject.activeSelf)
				innerContainer.gameObject.SetActive(true);
		}

		public void OnButtonUp()
		{
			// Only non-burning, untriggered buttons react to release. Release turns the inner Mask
			// back on, which OnButtonDown turned off, and stops pressing and pulsing.
			if (!tactic.Burning && !triggered)
			{
				innerContainer.GetComponent<Mask>().enabled = true;
				innerContainerGumPressable.enabled = false;
				gumPulse.enabled = false;
			}
		}

		public void OnButtonDown()
		{
			if (!tactic.Burning && !triggered)
			{
				innerContainer.GetComponent<Mask>().enabled = false;
			}
		}
		
		private void HandleTacticCountdown()
		{
			nameContainer.gameObject.SetActive(false);
		}
		
		public void Trigger()
		{
			// Only selectable tactics can be triggered, and only once per Initialize.
			if (tactic != null && tactic.Selectable && !triggered)
			{
				triggered = true;
			}
		}

		public void PressButton()
		{
			// charged is set only inside UpdateAll, so a button that has not been updated to full
			// charge ignores presses.
			if (tactic != null && !disabled && !triggered && charged)
			{
				if (OnPressed != null)
				{
					OnPressed(this, index, tactic);
				}
			}
		}

		/// <summary>
		/// Restarts the pulse and removes the charge tween from the tween system.
		/// </summary>
		public void FinalizeAll()
		{
			gumPulse.ClearAllTweensAndTimers();
			gumPulse.StartCoroutine(gumPulse.StartPulse());
			TweenSystem.RemoveTween(tween);
		}
	}
}
