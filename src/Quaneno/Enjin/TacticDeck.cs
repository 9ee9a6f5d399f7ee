/*
 * Manages a fighter's tactic cards: a draw pile, a special pile, a fixed-size hand, a back hand
 * holding the card waiting behind each slot, and one drawn special card. Initialize builds the
 * piles and the level table from the user's fighter. FillHand and DrawSpecialTactic deal from the
 * front of the piles, and RotateHand returns, shuffles and deals again. Using a card runs through
 * BurnTactic, then UpdateAll draining its energy on each call, then RotateTacticInHand, which
 * sends it to the back of the draw pile and promotes the back card. Slot changes made through the
 * private setters reset the card and raise the matching callback.
 */
using System;
using System.Collections.Generic;

namespace Pellabex.Quaneno.Enjin
{
	public class TacticDeck
	{
		public TacticDeck ()
		{
		}

		/// <summary>
		/// Ids whose burn was put off because the draw pile was empty; UpdateAll tries them again.
		/// </summary>
		private readonly List<string> tacticPendingBurning = new List<string>();

		public delegate void TacticReplacedEventHandler(int index, Tactic newTactic);
		/// <summary>
		/// Called with the slot index and the new card, which is null when a slot is cleared.
		/// </summary>
		public TacticReplacedEventHandler OnTacticReplaced;

		public delegate void BackTacticReplacedEventHandler(int index, Tactic newTactic);
		public BackTacticReplacedEventHandler OnBackTacticReplaced;

		public delegate void SpecialTacticChangedEventHandler(Tactic specialTactic);
		public SpecialTacticChangedEventHandler OnSpecialTacticChanged;

		private List<Tactic> specialTactics;
		private List<Tactic> tactics;
		
		private List<Tactic> hand;
		
		private List<Tactic> backHand;

		private Tactic specialTactic;

		private int handSize;

		private Dictionary<string,int> tacticLevels;

		private TacticDeckMode mode;

		private User user;

		public Tactic SpecialTactic {
			get {
				return this.specialTactic;
			}
		}

		public List<Tactic> Hand {
			get {
				return this.hand;
			}
		}

		public List<Tactic> BackHand {
			get {
				return this.backHand;
			}
		}

		public List<Tactic> SpecialTactics {
			get {
				return this.specialTactics;
			}
		}

		public int GetLevelForTactic(string tacticId)
		{
			if (this.tacticLevels.ContainsKey(tacticId)) {
				return this.tacticLevels[tacticId];
			} else {
				// Ids that Initialize did not record default to level 1.
				return 1;
			}
		}

		private void StoreTactic(Tactic tactic)
		{
			// Special cards go to the special pile even when they are also selectable. Cards that
			// are neither special nor selectable are dropped, and so is null.
			if (tactic != null) {
				if (tactic.Special) {
					this.SpecialTactics.Add(tactic);
				} else if (tactic.Selectable) {
					this.tactics.Add(tactic);
				}
			}
		}

		private bool applyTutorialHack;
		private bool isCustomDeckSet;
		public void Initialize(User user, int handSize)
		{
			// True only when the deck belongs to the global current user and the tutorial is not
			// complete. Together with a custom deck, it enables deferred burns.
			applyTutorialHack = Pellabex.Quaneno.Global.TutorialComplete == false && user.Id == Pellabex.Quaneno.Global.User.Id;
			this.user = user;
			this.tacticLevels = new Dictionary<string, int>();
			this.specialTactics = new List<Tactic>();
			this.tactics = new List<Tactic>();

			if (user.Fighter != null) {
				List<FighterTactic> fighterTactics = user.Fighter.tactics;
				// The first pass records the level of each known id and passes non-selectable
				// cards to StoreTactic, which keeps only the special ones.
				for (int i = 0; i < fighterTactics.Count; i ++) {
					Tactic tactic = TacticManager.GetTactic(fighterTactics[i].Id, fighterTactics[i].Level);
					// Unknown ids are skipped, and a repeated id keeps the last level listed.
					if (tactic != null) {
						this.tacticLevels[tactic.Id] = tactic.Level;
					}
					if (tactic != null && !tactic.Selectable) {
						this.StoreTactic(tactic);
					}
				}
				for (int i = 0; i < fighterTactics.Count; i ++) {
					// The second pass adds a fresh instance for every entry whose index for the
					// fighter's class is not negative.
					if (fighterTactics[i].Indices[user.Fighter.ClassIndex] > -1) {
						this.StoreTactic(TacticManager.GetTactic(fighterTactics[i].Id, fighterTactics[i].Level));
					}
				}
			} else {
				// Without a fighter, every registered tactic whose static model has no fighter
				// class is used at level 1.
				Dictionary<string, SMTactic> tacticsCollection = StaticModelManager.GetStaticModel<SMTactic>();
				foreach (string key in TacticManager.Tactics.Keys) {
					if (tacticsCollection.ContainsKey(key)) {
						SMTactic smTactic = tacticsCollection[key];
						if (smTactic.FighterClass == null || smTactic.FighterClass.Length == 0) {
							this.StoreTactic(TacticManager.GetTactic(key, 1));
						}
					}
				}
			}

			this.handSize = handSize;
			// Both hands start as handSize empty slots; nothing is dealt until FillHand.
			this.hand = this.CreateEmptyHand(handSize);
			this.backHand = this.CreateEmptyHand(handSize);
			this.mode = TacticDeckMode.NORMAL;
		}

		public void SetDeck(string[] ids)
		{
			// Replaces both piles with the given ids, using only ids that have a recorded level; a
			// repeated id adds one card for each time it appears. isCustomDeckSet enables the
			// deferred burns in BurnTactic and UpdateAll.
			this.isCustomDeckSet = true;
			this.tactics.Clear();
			this.specialTactics.Clear();
			for (int i = 0; i < ids.Length; i++) {
				if (this.tacticLevels.ContainsKey(ids[i])) {
					Tactic t = TacticManager.GetTactic(ids[i], this.tacticLevels[ids[i]]);
					this.StoreTactic(t);
				}
			}
		}

		public void SetCardReplacementMode(TacticDeckMode mode)
		{
			// Rebuilds the piles and empty hands from the user's fighter, so cards chosen by
			// SetDeck are replaced. The hand is dealt before the new mode takes effect.
			this.Initialize(this.user, this.handSize);
			this.FillHand();
			this.mode = mode;
		}

		private List<Tactic> CreateEmptyHand(int size)
		{
			List<Tactic> result = new List<Tactic>();
			
			for (int i = 0; i < size; i++) {
				result.Add(null);
			}

			return result;
		}

		private void ShuffleDeck (List<Tactic> deck)
		{
			// Makes deck.Count random swaps, for example five swaps for five cards; a swap may
			// pick the same index twice.
			if (deck.Count > 1) {
				for (int i = 0; i < deck.Count; i ++) {
					// Random.Next excludes its upper bound, so deck.Count lets every card be
					// picked by a swap.
					int rnd1 = SeededRandom.R.Next(0, deck.Count);
					int rnd2 = SeededRandom.R.Next(0, deck.Count);
					Tactic t = deck[rnd1];
					deck[rnd1] = deck[rnd2];
					deck[rnd2] = t;
				}
			}
		}

		private Tactic DequeueTacticFromDeck(List<Tactic> deck)
		{	if (deck == null || deck.Count == 0) {
				return null;
			}
			Tactic result = deck [0];
			deck.RemoveAt(0);
			result.Energy = result.EnergyCost;
			result.Burning = false;
			return result;
		}
		
		private void EnqueueTacticInDeck (List<Tactic> deck, Tactic tactic)
		{
			deck.Add(tactic);
		}

		public int GetSpecialCost()
		{
			// Returns the lowest SpecialCost among the special cards, or int.MaxValue when there
			// are none.
			int result = int.MaxValue;
			foreach (Tactic tactic in this.SpecialTactics) {
				if (tactic.SpecialCost < result) {
					result = tactic.SpecialCost;
				}
			}
			return result;
		}

		private void ResetTactic(Tactic tactic, bool available)
		{
			// Sets the card back to full energy, not burning and not triggered.
			tactic.SetAvailability(available);
			tactic.Energy = tactic.EnergyCost;
			tactic.Burning = false;
			tactic.triggered = false;
		}

		private void SetHandCard(int index, Tactic tactic, bool availability)
		{
			this.hand[index] = tactic;
			if (tactic != null) {
				this.ResetTactic(tactic, availability);
			}
			if (this.OnTacticReplaced != null) {
				this.OnTacticReplaced(index, this.hand[index]);
			}
		}

		private void SetBackHandCard(int index, Tactic tactic)
		{
			// Back-hand cards stay unavailable until RotateTacticInHand promotes them.
			this.backHand[index] = tactic;
			if (tactic != null) {
				this.ResetTactic(tactic, false);
			}
			if (this.OnBackTacticReplaced != null) {
				this.OnBackTacticReplaced(index, this.backHand[index]);
			}
		}

		private void SetSpecialTactic(Tactic tactic)
		{
			this.specialTactic = tactic;
			if (this.specialTactic != null) {
				this.ResetTactic(this.specialTactic, true);
			}
			if (this.OnSpecialTacticChanged != null) {
				this.OnSpecialTacticChanged(tactic);
			}
		}

		public void FillHand()
		{
			// Overwrites every slot without returning its card to the pile, so it is called on
			// empty hands or after ReturnAllCards.
			for (int i= 0; i < this.handSize; i++) {
				this.SetHandCard(i, this.DequeueTacticFromDeck(this.tactics), true);
			}
		}

		public void RotateHand()
		{
			// The special card goes back to its pile but is not drawn again here;
			// DrawSpecialTactic does that.
			this.ReturnAllCards();
			this.ReturnSpecialTactic();
			this.ShuffleDeck(this.tactics);
			this.ShuffleDeck(this.SpecialTactics);
			this.FillHand();
		}

		private void ReturnAllCards()
		{
			// Relies on hand and backHand having the same length, which Initialize gives them. For
			// each slot, the hand card goes to the pile before its back card.
			for (int i = 0; i < this.hand.Count; i ++) {
				if (this.hand[i] != null) {
					this.EnqueueTacticInDeck(this.tactics, this.hand[i]);
					this.SetHandCard(i, null, false);
				}
				if (this.backHand[i] != null) {
					this.EnqueueTacticInDeck(this.tactics, this.backHand[i]);
					this.SetBackHandCard(i, null);
				}
			}
		}

		public int GetTacticInHandIndex(string tacticId)
		{
			for (int i = 0; i < this.hand.Count; i ++) {
				if (this.hand[i] != null && this.hand[i].Id == tacticId) {
					return i;
				}
			}
			return -1;

		}

		/// <summary>
		/// Swaps two ids across the draw pile and both hands, keeping each card's level. The
		/// special pile and the special card are not touched, and no callbacks fire.
		/// </summary>
		public void ReplaceTactic(string tactic, string replace)
		{
			this.ReplaceTacticInternal(tactic, replace, this.tactics);
			this.ReplaceTacticInternal(tactic, replace, this.hand);
			this.ReplaceTacticInternal(tactic, replace, this.backHand);
		}

		public void SetHandTactic(int index, string tactic)
		{
			// Reads the slot's current card, so the slot must not be empty. The wanted id is
			// swapped in from another hand slot, otherwise from the draw pile, otherwise created
			// at the slot's level. The card it displaces takes the other place as a fresh
			// instance.
			if (this.hand[index].Id != tactic) {
				bool found = false;
				for (int i = 0; i < this.hand.Count; i ++) {
					if (i != index && this.hand[i] != null && this.hand[i].Id == tactic) {
						Tactic t = this.hand[i];
						this.hand[i] = TacticManager.GetTactic(this.hand[index].Id, this.hand[index].Level);
						this.hand[index] = TacticManager.GetTactic(t.Id, t.Level);
						found = true;
					}
				}
				if (!found) {
					for (int i = 0; i < this.tactics.Count; i ++) {
						if (this.tactics[i].Id == tactic) {
							Tactic t = this.tactics[i];
							this.tactics[i] = TacticManager.GetTactic(this.hand[index].Id, this.hand[index].Level);
							this.hand[index] = TacticManager.GetTactic(t.Id, t.Level);
							found = true;
						}
					}
					if (!found) {
						this.hand[index] = TacticManager.GetTactic(tactic, this.hand[index].Level);
					}
				}
			}
			this.hand[index].SetAvailability(true);
		}

		public void SetBackHandTactic(int index, string tactic)
		{
			// Needs a non-empty slot. Unlike SetBackHandCard, this marks the new card available
			// and fires no callback.
			this.backHand[index] = TacticManager.GetTactic(tactic, this.backHand[index].Level);
			this.backHand[index].SetAvailability(true);
		}

		private void ReplaceTacticInternal(string tactic, string replace, List<Tactic> list)
		{
			// Both directions are handled in one pass, so tactic "a" and replace "b" turn [a, b]
			// into [b, a].
			for (int i = 0; i < list.Count; i ++) {
				if (list[i] != null) {
					if (list[i].Id == tactic) {
						list[i] = TacticManager.GetTactic(replace, list[i].Level);
						list[i].SetAvailability(true);
					} else if (list[i].Id == replace) {
						list[i] = TacticManager.GetTactic(tactic, list[i].Level);
						list[i].SetAvailability(true);
					}
				}
			}
		}

		public void ReturnSpecialTactic()
		{
			if (this.specialTactic != null) {
				// The card stays marked as burning while in the pile; DequeueTacticFromDeck clears
				// that on the next draw.
				this.specialTactic.Burning = true;
				this.EnqueueTacticInDeck(this.SpecialTactics, this.specialTactic);
				this.SetSpecialTactic(null);
			}
		}

		public void DrawSpecialTactic()
		{
			if (this.specialTactic == null) {
				// Draws only into an empty special slot; an empty pile leaves it null.
				this.SetSpecialTactic(this.DequeueTacticFromDeck(this.SpecialTactics));
			}
		}

		public void RotateTacticInHand(int index)
		{
			// Needs both a hand card and a waiting back card. The spent card goes to the back of
			// the draw pile with its spent state, which is refreshed when it is drawn again.
			if (this.hand[index] != null && this.backHand[index] != null) {
				this.EnqueueTacticInDeck (this.tactics, this.hand [index]);
				this.SetHandCard(index, this.backHand [index], true);
				this.SetBackHandCard(index, null);
			}
		}

		public void UpdateAll()
		{
			for (int i = 0; i < this.hand.Count; i ++) {
				Tactic tactic = this.hand[i];
				if (tactic != null && tactic.Burning) {
					// Drains one unit per call, so a card with EnergyCost 120 rotates out 120
					// calls after burning unless Energize drains it faster. If its slot has no
					// back card, it stays burning.
					tactic.Energy --;
					if (tactic.Energy <= 0) {
						this.RotateTacticInHand(i);        
					}
				}
			}

//we do this, because tactic cards couldn't be added to hand at the beginning of the match, so we add it later, when it's possible
			if (applyTutorialHack && isCustomDeckSet)
			{
				// The list is walked from the end because each successful burn removes its id from
				// the list.
				for (int i = this.tacticPendingBurning.Count-1; i>=0; i--)
				{
					if (this.tactics.Count>0)
					{
						this.BurnTactic(this.tacticPendingBurning[i]);
					}
				}
			}
		}

		public void Energize(int energyIncrement)
		{
			for (int i = 0; i < this.hand.Count; i ++) {
				if (this.hand[i] != null && this.hand[i].Burning) {
					this.hand[i].Energize(energyIncrement);
				}
			}
		}

		public void BurnTactic(string tacticId)
		{
			if (this.applyTutorialHack && isCustomDeckSet) {
				// Under the tutorial condition, a burn asked for while the draw pile is empty is
				// put off, unless it names the current special card.
				if ((this.specialTactic == null || tacticId != this.specialTactic.Id) && this.tactics.Count== 0) {
					tacticPendingBurning.Add(tacticId);
					return;
				}
				if (tacticPendingBurning.Contains(tacticId))
					tacticPendingBurning.Remove(tacticId);
			}

			// Ids not in the hand give -1, which the index overload ignores.
			this.BurnTactic(this.GetTacticInHandIndex(tacticId));
		}
		public void BurnTactic(int index)
		{
			// A card that is already burning is ignored, so it never queues a second back card.
			// NORMAL queues the next pile card, which may be null. SAME_CARD queues a fresh copy
			// of the same tactic at its level and leaves the pile alone.
			if (index > -1 && this.hand[index] != null && !this.hand[index].Burning) {
				this.hand[index].Burning = true;
				switch (this.mode) {
				case TacticDeckMode.NORMAL:
					this.SetBackHandCard(index, this.DequeueTacticFromDeck(this.tactics));
					break;
				case TacticDeckMode.SAME_CARD:
					this.SetBackHandCard(index, TacticManager.GetTactic(this.hand[index].Id, this.hand[index].Level));
					break;
				}
			}
		}

		public bool IsTacticReady(string tacticId)
		{
			// The special card counts as ready whatever its energy. Hand cards use CanTrigger on
			// the first matching slot.
			if (this.specialTactic != null && this.specialTactic.Id == tacticId) {
				return true;
			}

			int index = this.GetTacticInHandIndex(tacticId);
			if (index > -1) {
				return this.hand[index].CanTrigger();
			}
			return false;
		}

		public void TriggerTactic(string tacticId)
		{
			// Marks the special card and every hand card with this id; ResetTactic and Initialize
			// clear the mark.
			if (this.specialTactic != null && this.specialTactic.Id == tacticId) {
				this.specialTactic.triggered = true;
			}
			for (int i = 0; i < this.hand.Count; i ++) {
				if (this.hand[i] != null && this.hand[i].Id == tacticId) {
					this.hand[i].triggered = true;
				}
			}
		}
	}
}
