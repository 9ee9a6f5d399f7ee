/*
 * Panel with localised title and training labels, a deck view and a training button; it raises
 * BackgroundClick and TrainingSelected for outside handlers and switches its tab container on tab
 * requests. The list overload of Initialise sets the labels first and then has the deck view
 * preload cards from the tactic list.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Pellabex.UI;
using TMPro;
using UnityEngine;
using Zenject;

namespace Pellabex.Quaneno
{
    public class DojoView : ViewBase
    {
        [SerializeField]
        private ModalViewContainer tabContainer;

        [SerializeField]
        private TextMeshProUGUI titleText;

        [SerializeField]
        private TextMeshProUGUI trainingText;

        [SerializeField]
        private DeckView deckView;

        [SerializeField]
        private Button trainingButton;

        public override ViewType ViewType
        {
            get { return ViewType.DojoPanel; }
        }
        
        public event BackgroundClickEventHandler<DojoView> BackgroundClick;
        public event TrainingSelectedEventHandler TrainingSelected;

        public override void Initialise()
        {
            titleText.SetLocale("dojo_label");
            trainingText.SetLocale("training_label");
        }

        public void HandleTrainingButtonVisibility()
        {
            // The button stays visible and is only made non-interactive until the tutorial is
            // complete.
            trainingButton.interactable = Global.TutorialComplete;
        }
        public void Initialise(List<SMTactic> tacticCount)
        {
            Initialise();
            deckView.PreloadCards(tacticCount);
        }

        public void OnTrainingClick()
        {
            if (TrainingSelected != null)
            {
                TrainingSelected.Invoke(this);
            }
        }

        private void OnTabChangeRequest(int index)
        {
            // Only index 0 is handled; any other index is ignored.
            switch (index)
            {
                case 0:
                    OnTacticSelectionTabClick();
                    break;
            }
        }

        public void OnTacticSelectionTabClick()
        {
            tabContainer.ChangeTo(ViewType.TacticSelection);
        }

        public void OnBackgroundClick()
        {
            if (BackgroundClick != null)
            {
                BackgroundClick.Invoke(this);
            }
        }

        public void SetInitialPosition(float xPosition)
        {
            deckView.SetInitialPosition(xPosition);
        }
        
        public class Factory : GameObjectFactory<DojoView>, IViewFactory
        {
            /// <summary>
            /// Build returns the base factory's Create result as an IView, without placing it in
            /// any container.
            /// </summary>
            public IView Build()
            {
                return Create();
            }
        }
    }
}
