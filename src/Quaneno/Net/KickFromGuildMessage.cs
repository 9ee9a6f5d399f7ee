using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// The guild as it is after the kick, with the members who are left.
	/// </summary>
	[Serializable]
	public class KickFromGuildMessage
	{
		/** The kicked guild */
		public GuildData guild;
		/** the leftover guild users*/
		public GuildUserData[] users;
	}
}
