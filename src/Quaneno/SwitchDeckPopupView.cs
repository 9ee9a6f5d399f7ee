/*
 * Shows a popup that asks whether to switch to another fighter class's deck. The Factory creates
 * the view, fills it through Populate and makes it the popup layer's active view. Accepting fires
 * the switch signal for the deck container with the class index and destroys the popup. The close
 * button or the back key only destroys it. The back key handler is registered on Start and removed
 * in OnDestroy.
 */
using Pellabex.Quaneno.Controller;
using Pellabex.Signals;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// A tactic tapped in the deck view belongs to another fighter class: offers to switch to that
	/// class's deck (SwitchDeckSignal, heard by DeckView).
	/// </summary>
	public class SwitchDeckPopupView : PopupViewBase<SwitchDeckPopupView.Data>
	{
		public class Data
		{
			public Data(string className, int classIndex, string tacticNameKey)
			{
				ClassName = className;
				ClassIndex = classIndex;
				TacticNameKey = tacticNameKey;
			}

			/// <summary>
			/// Already localised.
			/// </summary>
			public string ClassName { get; private set; }
			public int ClassIndex { get; private set; }
			public string TacticNameKey { get; private set; }
		}

		public class Factory : GameObjectFactory<SwitchDeckPopupView>, IPopupViewFactory<Data>
		{
			[Inject("PopupLayer")]
			private IViewContainer popupLayerContainer;

			public void Create(Data data)
			{
				SwitchDeckPopupView view = Create();
				view.Populate(data);
				popupLayerContainer.SetActiveView(view);
			}
		}

		[SerializeField] private TextMeshProUGUI titleText;
		[SerializeField] private TextMeshProUGUI bodyText;

		[Inject] private SwitchDeckSignal.Trigger switchDeckTrigger;

		private Data data;

		public override void Populate(Data data)
		{
			this.data = data;
			titleText.SetLocale("switch_deck_title", true);
			// The tactic key is passed with the flag set and the class name without it, because
			// ClassName arrives already localised.
			bodyText.SetLocale("switch_deck_body", false, new LocaleParam(data.TacticNameKey, true), new LocaleParam(data.ClassName));
		}

		public override void Initialise()
		{
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		private void Start()
		{
			BackButtonManager.Register(OnCloseClick, 3);
		}

		private void OnDestroy()
		{
			BackButtonManager.Unregister(OnCloseClick);
		}

		public void OnAcceptClick()
		{
			// This needs data from Populate; the Factory always calls Populate before the view is
			// shown.
			switchDeckTrigger.Fire(DeckView.DECK_CONTAINER, data.ClassIndex);
			Destroy(gameObject);
		}

		public void OnCloseClick()
		{
			Destroy(gameObject);
		}
	}
}
