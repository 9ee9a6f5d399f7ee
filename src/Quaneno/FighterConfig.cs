using Pellabex.Quaneno.Enjin;

namespace Pellabex.Quaneno
{
	/// <summary>
	/// One fighter of a team: its user, body size, class and starting health (-1 takes the
	/// configured health).
	/// </summary>
	public class FighterConfig
	{
		public User user;
		public Point3D size;
		public string Class;
		public bool knockable;
		public int health;

		public FighterConfig(User user, Point3D size, string Class, bool knockable, int health = -1)
		{
			this.user = user;
			this.size = size;
			this.Class = Class;
			this.knockable = knockable;
			this.health = health;
		}
	}
}
