/*
 * Builds and drives one ColorTimer per tactic in the deck's hand. Initialize clears existing
 * children and creates a timer from the prefab for each hand slot, all with the same maximum time.
 * Only after that does it set the flag that lets UpdateAll tick them. Later calls address timers
 * by the same slot index as deck.Hand, so re-binding, replacing, disabling and showing a tactic
 * all rely on the timer list and the hand staying aligned.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;


namespace Pellabex.Quaneno
{
	using Extensions;
	using Enjin;

    public class BurndownTimersView : MonoBehaviour
    {
        private TacticDeck deck;
		private List<ColorTimer> timers;
		private bool initialized = false;

        public void Initialize(TacticDeck deck)
        {
			this.deck = deck;

			transform.RemoveAllChildren();

			int count = deck.Hand.Count;
			// TacticManager.MaxEnergyCost() times 60; a result of 5 gives 300 for every timer.
			int maxTime = TacticManager.MaxEnergyCost() * 60;
			
			// setup tactic timers
			timers = new List<ColorTimer>(count);
			for (int i = 0; i < count; i++)
				AddTacticTimer(deck.Hand[i], i, maxTime);
			
			// don't do the timers until we're initialized!
			initialized = true;
        }

        public void UpdateAll(bool predictive)
        {
			if (initialized == false) return;
			
			for (int i = 0; i < timers.Count; i++)
				timers[i].UpdateAll(predictive);

		}


		public void FinalizeAll()
		{
			FinalizeButtons();
		}

        public void SetButtonTactic()
        {
            for (int i = 0;  i < timers.Count; i++)
            {
				timers[i].Initialise(deck.Hand[i], i);
            }
        }
		
		public void ReplaceTactic(Tactic newTactic, int index)
		{
			timers[index].Initialise(newTactic, index);
		}

        public void SetDisabledStatus(int index, bool disabled)
        {
            timers[index].SetDisabledStatus(disabled);
        }

        public void SetButtonVisibility(int index, bool visible)
        {
			// Indices past the end of the timer list are ignored here, whereas SetDisabledStatus
			// and ReplaceTactic index the list directly.
			if(timers.Count > index)
			{
				if (visible == true)
				{
					timers[index].Show();
				}
				else
				{
					timers[index].Hide();
				}
			}
        }

		private void FinalizeButtons()
		{
			foreach (var colorTimer in timers)
			{
				colorTimer.FinalizeAll();
			}
		}

		private ColorTimer CreateColorTimer(Transform parent) 
		{
			// Loads the prefab from Resources on each call and instantiates a copy; SetParent with
			// worldPositionStays false keeps the copy's local layout under the parent.
			var prefab = Instantiate(Resources.Load<ColorTimer>("Prefabs/Fight/ColorTimer"));
			prefab.transform.SetParent(parent, false);
			return prefab;
		}

		private void AddTacticTimer(Tactic tactic, int index, int maxTime)
		{
			var colorTimer = CreateColorTimer(transform);
			colorTimer.SetMaxTime(maxTime);
			colorTimer.Initialise(tactic, index);
			timers.Add(colorTimer);
		}
    }
}
