/*
 * Base class for tactics. Subclasses override GetMove to name a move on each call and
 * GetVirtualMovement to give a step. This class holds energy, availability, level and the finished
 * and triggered flags. Initialize binds the fighter and fight and clears finished and triggered;
 * Finish runs FinalizeAll, sets finished and raises OnTacticFinished. Energy starts at EnergyCost,
 * and CanTrigger needs at least that much, no burning and no earlier trigger.
 */
namespace Pellabex.Quaneno.Enjin
{
	public class Tactic
	{
		public event TacticFinishedEventHandler OnTacticFinished;
		public delegate void TacticFinishedEventHandler(Tactic tactic, bool complete);

		public event TacticAlertChangedEventHandler OnTacticAlertChanged;
		public delegate void TacticAlertChangedEventHandler(Tactic tactic, bool value);

		public int VirtualEnergize
		{
			// Reading clears the value: after Energize(5) the first read returns 5 and the next
			// returns 0. A negative amount is not cleared.
			get {
				int attack= virtualEnergize;
				if (virtualEnergize > 0) {
					virtualEnergize = 0;
				}
				return attack;
			}
		}

		public bool Available {
			get {
				return available;
			}
		}
		
		public void SetAvailability(bool value)
		{
			this.available = value;
		}

		/// <summary>
		/// Raises OnTacticAlertChanged; nothing happens when no listener is attached.
		/// </summary>
		protected void SetAlert(bool value)
		{
			if (this.OnTacticAlertChanged != null) {
				this.OnTacticAlertChanged(this, value);
			}
		}
		
		public bool CanTrigger()
		{
			return !this.burning && this.energy >= this.energyCost && !this.triggered;
		}

		public bool Burning {
			get {
				return this.burning;
			}
			set {
				this.burning = value;
			}
		}

		private int energyCost;
		protected bool finished;
		private bool selectable;
		private bool special;
		private int specialCost;
		
		protected Fighter fighter;
		protected Fight fight;
		
		private int energy;
		private bool burning;
		private bool available;
		private int level;	
		private int virtualEnergize;
		
		public bool triggered;
	
		public Tactic (string id, string label, int requiredEnergy, bool selectable, bool special, int specialCost)
		{
			this.Id = id;
			this.Label = label;
			this.TacticEnergyCost = requiredEnergy;
			// For example, requiredEnergy 3 gives an energy cost of 180. A new tactic starts with
			// that much energy, so CanTrigger passes.
			this.energyCost = requiredEnergy * 60;
			this.energy = this.energyCost;
			this.burning = false;
			this.selectable = selectable;
			this.special = special;
			this.specialCost = specialCost;
			this.level = 0;
			this.available = true;
			this.triggered = false;
		}

		public int Energy {
			get {
				return this.energy;
			}
			set {
				this.energy = value;
			}
		}

		public int SpecialCost {
			get {
				return specialCost;
			}
		}

		public string Id {
			get;
			protected set;
		}

		public string Label {
			get;
			protected set;
		}

		public int TacticEnergyCost {
			get;
			private set;
		}

		// <summary>
		// Multiplied by match update frequency
		// </summary>
		public int EnergyCost {
			get {
				return this.energyCost;
			}
		}

		public bool Cancellable {
			get;
			protected set;
		}

		public bool Selectable {
			get {
				return this.selectable;
			}
		}

		public bool Special {
			get {
				return this.special;
			}
		}

		public int Level {
			get {
				return this.level;
			}
		}

		public virtual void SetLevel(int level)
		{
			this.level = level;
		}

		public virtual string GetMove ()
		{
			return null;
		}

     	public virtual bool ProcessSwipe(Side direction)
		{
			return false;
		}

		public virtual bool ProcessGroundTap(Point3D position)
		{
			return false;
		}

		public virtual bool FaceToPoint()
		{
			return false;
		}

		public virtual Point3D GetPointToFace()
		{
			return new Point3D();
		}

		public virtual void Reset()
		{
		}

		public void Finish (bool complete)
		{
			// FinalizeAll runs first, so subclass cleanup happens before finished is set and
			// before listeners get the result.
			this.FinalizeAll();
			this.finished = true;
			if (this.OnTacticFinished != null) {
				this.OnTacticFinished(this, complete);
			}
		}

		public virtual void Initialize (Fighter fighter, Fight fight)
		{
			this.fighter = fighter;
			this.fight = fight;
			this.finished = false;
			this.triggered = false;
		}

		public virtual void FinalizeAll ()
		{
		}

		public virtual Point2D GetVirtualMovement()
		{
			return new Point2D(0, 0);
		}
		
		public void Energize(int amount)
		{
			// Lowers the remaining energy and keeps the amount for VirtualEnergize.
			this.Energy -= amount;
			this.virtualEnergize = amount;
		}
	}
}
