/*
 * Builds and runs the row of tactic buttons for a TacticDeck hand. Initialize creates one back
 * button per hand slot under the container and nests a front button inside each one, so index k in
 * both lists always means the same slot. It then subscribes to deck events so that a replaced
 * tactic redraws its matching button. While the tutorial is incomplete, it also registers named
 * DLSManager actions that a script can call to enable, pulse, show, hide or retarget buttons.
 * Presses on front buttons reach TacticButtonView_OnPressed, which checks with the GameController
 * before queueing the tactic, and FinalizeAll releases the buttons, the timers and the registered
 * actions.
 */
using System.Collections.Generic;
using Pellabex.Audio;
using UnityEngine;
using UnityEngine.UI;
using Pellabex.Extensions;
using Pellabex.Quaneno.Enjin;
using Pellabex.DLS;
using Pellabex.Utils;

namespace Pellabex.Quaneno
{
	public class LaunchButtonsView : MonoBehaviour
	{
		[SerializeField] private RectTransform buttonContainer;
		[SerializeField] private BurndownTimersView burndownTimersView;

		private GameController gameController;
		private TacticDeck    deck;
		/// <summary>
		/// Parallel lists indexed by hand slot and filled once in Initialize, one entry per card in
		/// deck.Hand at that moment.
		/// </summary>
		private List<TacticButtonView> tacticButtons;
		private List<TacticButtonView> backTacticButtons;
		/// <summary>
		/// The special tactic's button lives outside the slot lists and is replaced whole each time
		/// the deck reports a new special tactic.
		/// </summary>
		private TacticButtonView specialTacticView;

		/// <summary>
		/// Stays false until Initialize finishes, so UpdateAll called before then does nothing
		/// instead of reading lists that do not exist yet.
		/// </summary>
		private bool initialized = false;

		public void Initialize(GameController gameController, TacticDeck deck)
		{
			this.gameController = gameController;
			this.deck = deck;

			backTacticButtons = new List<TacticButtonView>();
			tacticButtons = new List<TacticButtonView>();

			// The slot count is fixed here, and later handlers index deck.Hand and deck.BackHand
			// by these positions, so both hands need at least this many entries.
			int handSize = deck.Hand.Count;

			// Clears earlier children so that calling Initialize again does not stack a second set
			// of buttons.
			buttonContainer.RemoveAllChildren();

			for (int k = 0; k < handSize; ++k)
			{
				var back = CreateTacticButtonView(back: true, parent: buttonContainer);
				backTacticButtons.Add(back);
			}

			for (int k = 0; k < handSize; ++k)
			{
				// The front button is a child of its back button at local origin, so it sits on
				// top of it and moves with it.
				var button = CreateTacticButtonView(back: false, parent: backTacticButtons[k].transform);
				button.transform.localPosition = new Vector3(0, 0, 0);
				button.Initialize(deck.Hand[k], k, false);
				tacticButtons.Add(button);
			}

			// Subscribed only after both lists are built, because the handlers index into them.
			deck.OnTacticReplaced += TacticDeck_OnTacticReplaced;
			deck.OnSpecialTacticChanged += TacticDeck_OnSpecialTacticChanged;
			deck.OnBackTacticReplaced += TacticDeck_OnBackTacticReplaced;

			// FinalizeAll unregisters under the same flag, so the flag is read at both points.
			if(!Global.TutorialComplete)
			{
				DLSManager.RegisterAction<int>("LaunchButtonsView.EnableButton", EnableButton);
				DLSManager.RegisterAction<int>("LaunchButtonsView.DisableButton", DisableButton);
				DLSManager.RegisterAction<int>("LaunchButtonsView.EnableButtonPulse", EnableButtonPulse);
				DLSManager.RegisterAction<int>("LaunchButtonsView.DisableButtonPulse", DisableButtonPulse);
				DLSManager.RegisterAction<int, bool>("LaunchButtonsView.ShowButton", ShowButton);
				DLSManager.RegisterAction<int>("LaunchButtonsView.HideButton", HideButton);
				DLSManager.RegisterAction("LaunchButtonsView.EnableAllButtons", EnableAllButtons);
				DLSManager.RegisterAction("LaunchButtonsView.DisableAllButtons", DisableAllButtons);
				DLSManager.RegisterAction("LaunchButtonsView.ShowAllButtons", ShowAllButtons);
				DLSManager.RegisterAction("LaunchButtonsView.HideAllButtons", HideAllButtons);
				DLSManager.RegisterAction<int, bool, string>("LaunchButtonsView.SetButtonTactic", SetButtonTactic);
				DLSManager.RegisterAction<string>("LaunchButtonsView.SetCardReplacementMode", SetCardReplacementMode);
				DLSManager.RegisterAction<List<object>>("LaunchButtonsView.SetDeck", SetDeck);
			}

			burndownTimersView.Initialize(deck);

			initialized = true;

		}

		/// <summary>
		/// Entries that are not strings become null through the as cast before the array goes to
		/// the deck.
		/// </summary>
		void SetDeck(List<object> ids)
		{
			string[] tacticIds = new string[ids.Count];
			for(int i = 0; i < ids.Count; i++)
			{
				tacticIds[i] = ids[i] as string;
			}
			deck.SetDeck(tacticIds);
		}

		/// <summary>
		/// An unrecognised mode leaves the deck mode as it was, but every button is still redrawn.
		/// </summary>
		void SetCardReplacementMode(string mode)
		{
			switch(mode)
			{
				case "normal":
					deck.SetCardReplacementMode(TacticDeckMode.NORMAL);
					break;
				case "same_card":
					deck.SetCardReplacementMode(TacticDeckMode.SAME_CARD);
					break;
			}
			RefreshButtons();
		}

		/// <summary>
		/// Collects the back buttons whose GameObject is active, in slot order, into a list local
		/// to this call.
		/// </summary>
		void ArrangeButtons()
		{
			var activeBackButtons = new List<TacticButtonView>();

			for(int i = 0; i < backTacticButtons.Count; i++)
			{
				if(backTacticButtons[i].gameObject.activeSelf)
				{
					activeBackButtons.Add(backTacticButtons[i]);
				}
			}
		}

		void ShowButton(int index, bool firstAppearance = false)
		{
			SetButtonVisibility(index, true, firstAppearance);
			ArrangeButtons();
		}

		void HideButton(int index)
		{
			SetButtonVisibility(index, false, false);
			ArrangeButtons();
		}

		void ShowAllButtons()
		{
			SetAllButtonsVisibility(true);
			ArrangeButtons();
		}

		void HideAllButtons()
		{
			SetAllButtonsVisibility(false);
			ArrangeButtons();
		}

		/// <summary>
		/// Chooses the back or the front hand to change, then redraws every slot rather than only
		/// the one at this index.
		/// </summary>
		void SetButtonTactic(int index, bool backButton, string tacticId)
		{
			if(backButton)
				deck.SetBackHandTactic(index, tacticId);
			else
				deck.SetHandTactic(index, tacticId);
			RefreshButtons();
		}

		/// <summary>
		/// Rebuilds each front and back button from the deck's current hands, then tells the timers
		/// to resync.
		/// </summary>
		void RefreshButtons()
		{
			for(int i = 0; i < tacticButtons.Count; i++)
			{
				tacticButtons[i].Initialize(deck.Hand[i], i, false);
				backTacticButtons[i].Initialize(deck.BackHand[i], i, true);
			}
			burndownTimersView.SetButtonTactic();
		}

		void EnableButton(int index)
		{
			SetButtonDisabledStatus(index, false);
		}

		void DisableButton(int index)
		{
			SetButtonDisabledStatus(index, true);
		}

		void EnableButtonPulse(int index)
		{
			SetButtonPulseEnabledStatus(index, true);
		}

		void DisableButtonPulse(int index)
		{
			SetButtonPulseEnabledStatus(index, false);
		}

		void EnableAllButtons()
		{
			SetAllButtonsDisabledStatus(false);
		}

		void DisableAllButtons()
		{
			SetAllButtonsDisabledStatus(true);
		}

		/// <summary>
		/// Does nothing unless the controller reports the tactic ready. A special tactic raises
		/// ON_SPECIAL_TRIGGERED before the general ON_MOVE_TRIGGERED, and the request is queued
		/// before the button is triggered.
		/// </summary>
		void TacticButtonView_OnPressed(TacticButtonView source, int index, Tactic tactic)
		{
			if(gameController.TacticReady(tactic.Id))
			{
				if(tactic.Special)
					DLSManager.DispatchEvent("ON_SPECIAL_TRIGGERED", null);
				DLSManager.DispatchEvent("ON_MOVE_TRIGGERED", null);

				gameController.AddRequest(tactic.Id);
				source.Trigger(); // make button unusable

				AudioManager.TriggerAudioEvent("fightTactic", tactic.Id);
			}
		}

		/// <summary>
		/// Loads and instantiates the prefab on each call. Passing false to SetParent keeps the
		/// prefab's local layout, and only front buttons subscribe to OnPressed, so back buttons
		/// never queue tactics.
		/// </summary>
		TacticButtonView CreateTacticButtonView(bool back, Transform parent)
		{
			var button = GameObject.Instantiate(Resources.Load<TacticButtonView>("Prefabs/TacticButton"));
			button.transform.SetParent(parent, false);
			button.transform.localScale = new Vector3(1, 1, 1);

			if (!back)
			{
				button.OnPressed += TacticButtonView_OnPressed;
			}

			return button;
		}

		/// <summary>
		/// The old view is unsubscribed before it is destroyed, so its press event no longer
		/// reaches this view. A null argument only removes the old view.
		/// </summary>
		void TacticDeck_OnSpecialTacticChanged(Tactic specialTactic)
		{
			if (specialTacticView != null)
			{
				specialTacticView.OnPressed -= TacticButtonView_OnPressed;
				specialTacticView.FinalizeAll();
				GameObject.Destroy(specialTacticView.gameObject);
				specialTacticView = null;
			}

			if (specialTactic != null)
			{
				// instantiate special tactic
				specialTacticView = CreateTacticButtonView(back: false, parent: buttonContainer);
				specialTacticView.Initialize(specialTactic, 0, false);
			}
		}

		/// <summary>
		/// A null tactic still reaches the button and the timers, but the audio event fires only
		/// for a real tactic.
		/// </summary>
		void TacticDeck_OnTacticReplaced(int index, Tactic newTactic)
		{
			tacticButtons[index].Initialize(newTactic, index, false);
			burndownTimersView.ReplaceTactic(newTactic, index);
			if(newTactic != null)
				AudioManager.TriggerAudioEvent("fightTacticBurnComplete", newTactic.Id);
		}

		void TacticDeck_OnBackTacticReplaced(int index, Tactic newTactic)
		{
			backTacticButtons[index].Initialize(newTactic, index, true);
		}

		/// <summary>
		/// An index at or past the slot count is ignored. For example, index 5 with a 4-slot hand
		/// changes nothing.
		/// </summary>
		void SetButtonDisabledStatus(int index, bool disabled)
		{
			if(tacticButtons.Count > index)
			{
				backTacticButtons[index].SetDisabledStatus(disabled);
				tacticButtons[index].SetDisabledStatus(disabled);
				burndownTimersView.SetDisabledStatus(index, disabled);
			}
		}

		void SetButtonPulseEnabledStatus(int index, bool enabled)
		{
			if(tacticButtons.Count > index)
			{
				backTacticButtons[index].EnablePulse(enabled);
				tacticButtons[index].EnablePulse(enabled);
			}
		}

		/// <summary>
		/// firstAppearance is accepted here but not read in this method.
		/// </summary>
		void SetButtonVisibility(int index, bool visible, bool firstAppearance = false)
		{
			if(tacticButtons.Count > index)
			{
				backTacticButtons[index].gameObject.SetActive(visible);
				tacticButtons[index].gameObject.SetActive(visible);
				burndownTimersView.SetButtonVisibility(index, visible);
			}
		}

		void SetAllButtonsDisabledStatus(bool disabled)
		{
			for(int i = 0; i < tacticButtons.Count; i++)
			{
				SetButtonDisabledStatus(i, disabled);
			}
		}

		void SetAllButtonsVisibility(bool visible)
		{
			for(int i = 0; i < tacticButtons.Count; i++)
			{
				SetButtonVisibility(i, visible, false);
			}
		}

		public void Jump()
		{
			gameController.Jump();
		}

		/// <summary>
		/// Deactivation waits one frame, so if Show is called in the same frame as Hide, the
		/// delayed call still hides the view afterward.
		/// </summary>
		public void Hide()
		{
			CoroutineManager.Instance.DelayFrame(delegate()
			{
				gameObject.SetActive(false);
			});
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}

		/// <summary>
		/// predictive is passed unchanged to every button and to the timers. Each back button's
		/// state follows the Burning flag of the front button's tactic in the same slot.
		/// </summary>
		public void UpdateAll(bool predictive)
		{
			if(initialized)
			{
				for(int i = 0; i < tacticButtons.Count; i++)
				{
					if(tacticButtons[i] != null)
						tacticButtons[i].UpdateAll(predictive);
					if(backTacticButtons[i] != null)
					{
						backTacticButtons[i].UpdateAll(predictive);
						backTacticButtons[i].UpdateState(tacticButtons[i].Tactic.Burning);
					}
				}
				if(specialTacticView != null)
					specialTacticView.UpdateAll(predictive);
				burndownTimersView.UpdateAll(predictive);
			}
		}

		void FinalizeButtons()
		{
			foreach(TacticButtonView button in tacticButtons)
			{
				if(button != null)
					button.FinalizeAll();
			}
			foreach(TacticButtonView button in backTacticButtons)
			{
				if(button != null)
					button.FinalizeAll();
			}
		}

		/// <summary>
		/// Releases the slot buttons, the timers and the special view, then removes the DLS actions
		/// registered in Initialize.
		/// </summary>
		public void FinalizeAll()
		{
			FinalizeButtons();
			burndownTimersView.FinalizeAll();
			if(specialTacticView != null)
				specialTacticView.FinalizeAll();

			if(!Global.TutorialComplete)
			{
				DLSManager.Unregister("LaunchButtonsView.EnableButton");
				DLSManager.Unregister("LaunchButtonsView.DisableButton");
				DLSManager.Unregister("LaunchButtonsView.EnableAllButtons");
				DLSManager.Unregister("LaunchButtonsView.DisableAllButtons");
				DLSManager.Unregister("LaunchButtonsView.ShowButton");
				DLSManager.Unregister("LaunchButtonsView.HideButton");
				DLSManager.Unregister("LaunchButtonsView.ShowAllButtons");
				DLSManager.Unregister("LaunchButtonsView.HideAllButtons");
				DLSManager.Unregister("LaunchButtonsView.SetButtonTactic");
				DLSManager.Unregister("LaunchButtonsView.SetCardReplacementMode");
				DLSManager.Unregister("LaunchButtonsView.EnableButtonPulse");
				DLSManager.Unregister("LaunchButtonsView.DisableButtonPulse");
				DLSManager.Unregister("LaunchButtonsView.SetDeck");
			}
		}

		public void Update()
		{
		}
	}
}
