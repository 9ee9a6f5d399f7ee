/*
 * Runs the main menu's sidebar: button clicks become Selected events carrying this view, and
 * per-button visibility, enabled, pulse and rooster requests are forwarded to the MenuSidebarView
 * fetched from buttonContainer on every call. It also tracks which button is active, switches
 * every button's look and slides a caret background to the active one with a tween. The guild
 * button is gated by the "guild_enabled" config both at Initialise and in every guild visibility
 * or enabled call. Child panels go to menuViewManager, and user info views are reparented under
 * this view.
 */
using Pellabex.Extensions;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Pellabex.Quaneno
{
	public class MenuButtonsView : ViewBase
	{
        public delegate void DojoSelectedEventHandler(MenuButtonsView source);
        public event DojoSelectedEventHandler DojoSelected;
		
		public delegate void ShopSelectedEventHandler(MenuButtonsView source);
		public event ShopSelectedEventHandler ShopSelected;
		
		public delegate void CustomiseSelectedEventHandler(MenuButtonsView source);
		public event CustomiseSelectedEventHandler CustomiseSelected;
		
		public delegate void GuildSelectedEventHandler(MenuButtonsView source);
		public event GuildSelectedEventHandler GuildSelected;
		
		public delegate void FightMenuSelectedEventHandler(MenuButtonsView source);
		public event FightMenuSelectedEventHandler FightMenuSelected;

		public delegate void MapSelectedEventHandler(MenuButtonsView source);
		public event MapSelectedEventHandler MapSelected;

		[SerializeField]
		private MenuViewManager	menuViewManager;
		[SerializeField]
		private RectTransform	caretBackground;
		[SerializeField]
		private VerticalLayoutGroup buttonContainer;
		[SerializeField]
		private TextMeshProUGUI unlockedText;
		[SerializeField]
		private GameObject background;
		[SerializeField]
		private GameObject caret;
		[SerializeField]
		private Image vignette;
		
		/// <summary>
		/// Tween moving caretBackground; it is kept so that a new move can destroy the running one
		/// first.
		/// </summary>
		private GoTween caretBackgroundTween;

		public class Factory : GameObjectFactory<MenuButtonsView>, IViewFactory
		{
			[Inject(Id = "UpperLayer")]
			private IViewContainer parent;

			public override MenuButtonsView Create()
			{
				MenuButtonsView view = base.Create();
				parent.SetActiveView(view);
				return view;
			}

			public IView Build()
			{
				return Create();
			}
		}

		/// <summary>
		/// Child index of the currently active button; SetButtonStates reads it before it is
		/// updated, to tell the direction of a change.
		/// </summary>
		private int			activeButtonIndex;

		public override ViewType ViewType
		{
			get
			{
				return ViewType.MenuButtons;
			}
		}

		
		public override void Initialise()
		{
			base.Initialise();

			// Forces a layout pass so button positions are current before SetActiveButton reads
			// them; index 5 is the slot ChangeActiveButton uses for ViewType.MainMenu.
			Canvas.ForceUpdateCanvases();
			SetActiveButton(5, true);

			if (!ConfigManager.GetConfig<bool>("guild_enabled")) SetGuildButtonVisibility(false);
		}

		public void AddPanel(IView view)
		{
			menuViewManager.SetActiveView(view);
		}

		public void AddUserInfo(IView view)
		{
			// worldPositionStays false keeps the view's local position, scale and rotation
			// relative to this transform.
			view.transform.SetParent (this.transform, false);
		}

		public void AddRooster(RoosterMenuType roosterMenuType)
		{
			buttonContainer.GetComponent<MenuSidebarView>().ShowRooster(roosterMenuType, true);
		}
		public void RemoveRooster(RoosterMenuType roosterMenuType)
		{
			buttonContainer.GetComponent<MenuSidebarView>().ShowRooster(roosterMenuType, false);
		}

		public void ShowMenuVignette(string unlockedLocale)
		{
			unlockedText.SetLocale(unlockedLocale);
			vignette.gameObject.SetActive (true);
		}
		public void HideMenuVignette()
		{
			vignette.gameObject.SetActive (false);
		}
	
		public void SetGuildButtonVisibility(bool visible)
		{
			// Config gate: with "guild_enabled" false the button is hidden even when visible is
			// true.
			buttonContainer.GetComponent<MenuSidebarView>().SetVisibility(MenuSidebarItem.GuildButton, visible && ConfigManager.GetConfig<bool>("guild_enabled"));
		}


		public void SetShopButtonVisibility(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetVisibility(MenuSidebarItem.ShopButton, visible);
		}


		public void SetCustomiseButtonVisibility(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetVisibility(MenuSidebarItem.CustomiseButton, visible);
		}


		public void SetMovesButtonVisibility(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetVisibility(MenuSidebarItem.MovesButton, visible);
		}

		public void SetFightButtonVisibility(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetVisibility(MenuSidebarItem.FightButton, visible);
		}
		
		public void SetGuildButtonEnabled(bool visible)
		{
			// Same config gate as visibility, applied to the enabled state.
			buttonContainer.GetComponent<MenuSidebarView>().SetEnabled(MenuSidebarItem.GuildButton, visible && ConfigManager.GetConfig<bool>("guild_enabled"));
		}


		public void SetShopButtonEnabled(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetEnabled(MenuSidebarItem.ShopButton, visible);
		}


		public void SetCustomiseButtonEnabled(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetEnabled(MenuSidebarItem.CustomiseButton, visible);
		}


		public void SetMovesButtonEnabled(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetEnabled(MenuSidebarItem.MovesButton, visible);
		}

		public void SetFightButtonEnabled(bool visible)
		{
			buttonContainer.GetComponent<MenuSidebarView>().SetEnabled(MenuSidebarItem.FightButton, visible);
		}
		
		public void SetGuildButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.GuildButton, isEnabled);
		}


		public void SetShopButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.ShopButton, isEnabled);
		}


		public void SetCustomiseButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.CustomiseButton, isEnabled);
		}


		public void SetMovesButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.MovesButton, isEnabled);
		}

		public void SetMapButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.MapButton, isEnabled);
		}
		
		public void SetFightButtonPulseEnabled(bool isEnabled)
		{
			buttonContainer.GetComponent<MenuSidebarView>().EnablePulse(MenuSidebarItem.FightButton, isEnabled);
		}

		/// <summary>
		/// Turns the container, its background and the caret on or off together. When hiding,
		/// zeroing both offsets makes the panel rect's edges meet its anchors, so it matches its
		/// anchor area exactly; only the hide path changes these offsets.
		/// </summary>
		public void SetSidebarVisibility(bool isEnabled)
		{
			buttonContainer.gameObject.SetActive(isEnabled);
			background.SetActive(isEnabled);
			caret.SetActive(isEnabled);
			
			if (!isEnabled)
			{
				menuViewManager.GetComponent<RectTransform>().offsetMax = Vector2.zero;
				menuViewManager.GetComponent<RectTransform>().offsetMin = Vector2.zero;
			}
		}


		public void OnFightMenuClick(RectTransform source)
		{
			// The source rectangle is not used; the event reports this view, and with no
			// subscribers the click does nothing.
			if (FightMenuSelected != null)
				FightMenuSelected.Invoke(this);
		}

		public void OnDojoClick(RectTransform source)
		{
			if (DojoSelected != null)
				DojoSelected.Invoke(this);
		}
		
		public void OnShopClick(RectTransform source)
		{
			if (ShopSelected != null)
				ShopSelected.Invoke(this);
		}
		
		public void OnGuildClick(RectTransform source)
		{
			if (GuildSelected != null)
				GuildSelected.Invoke(this);
		}
		
		public void OnCustomiseClick(RectTransform source)
		{
			if (CustomiseSelected != null)
				CustomiseSelected.Invoke(this);
		}
		
		public void OnMapClick(RectTransform source)
		{
			if (MapSelected != null)
				MapSelected.Invoke(this);
		}

		/// <summary>
		/// Maps view types to sidebar child indices 0 to 5, e.g. DojoPanel to 3; any other view
		/// type leaves the active button unchanged.
		/// </summary>
		public void ChangeActiveButton(ViewType viewType)
		{
			switch (viewType)
			{
			case ViewType.Guild:
				SetActiveButton(0);
				break;
			case ViewType.ShopPanel:
				SetActiveButton(1);
				break;
			case ViewType.Customise:
				SetActiveButton(2);
				break;
			case ViewType.DojoPanel:
				SetActiveButton(3);
				break;
			case ViewType.MapView:
				SetActiveButton(4);
				break;
			case ViewType.MainMenu: //main menu
				SetActiveButton(5);
				break;
			}
		}

		/// <summary>
		/// SetButtonStates runs before activeButtonIndex is assigned, so it still sees the previous
		/// index; swapping these lines would make every transition compare an index with itself and
		/// never count as upward.
		/// </summary>
		public void SetActiveButton(int index, bool useFade = true)
		{
			SetButtonStates(index, useFade);
			activeButtonIndex = index;
		}

		/// <summary>
		/// Every child of buttonContainer must hold a MenuButtonView (searched including inactive
		/// objects), and newActiveButtonIndex must be below the child count, otherwise
		/// newActiveButton stays null and the SetActive call fails.
		/// </summary>
		private void SetButtonStates(int newActiveButtonIndex, bool useFade)
		{
			MenuButtonView newActiveButton = null;

			// Loop through all buttons
			for (int i = 0; i < buttonContainer.transform.childCount; i++)
			{
				Transform buttonTransform = buttonContainer.transform.GetChild(i);
				MenuButtonView buttonView = buttonTransform.GetComponentInChildren<MenuButtonView>(true);

				// Record the selected, destination button
				if (i == newActiveButtonIndex)
					newActiveButton = buttonView;

				// Set every button to appear inactive
				buttonView.SetInActive(useFade);
			}
			
			// Set the button to appear active
			newActiveButton.SetActive(useFade);

			Canvas.ForceUpdateCanvases();
			// Example: moving from index 5 to 2 passes true as upwardTransition; the canvas update
			// before it makes the layout group's positions current.
			SetCarat(newActiveButton.GetComponent<RectTransform>(), newActiveButtonIndex < activeButtonIndex);
		}

		/// <summary>
		/// Replaces any running caret tween with a 0.4-second QuadOut move to the button's y,
		/// keeping the current x. It then sizes the caret to the button's width and height
		/// immediately, without tweening.
		/// </summary>
		private void SetCarat(RectTransform buttonRect, bool upwardTransition)
		{
			if (caretBackgroundTween!=null)
				caretBackgroundTween.destroy();
			caretBackgroundTween = caretBackground.anchoredPositionTo(0.4f, new Vector2(caretBackground.anchoredPosition.x, buttonRect.anchoredPosition.y));
			caretBackgroundTween.easeType = GoEaseType.QuadOut;

            var caretRecTransform = caret.GetComponent<RectTransform>();
			caretRecTransform.sizeDelta = new Vector2(buttonRect.sizeDelta.x, buttonRect.rect.height);
		}
	}
}
