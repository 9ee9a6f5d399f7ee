using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// hasGuild says whether guild is set. The users array is empty when there is no guild.
	/// </summary>
	[Serializable]
	public class GetUserGuildMessage
	{
		public bool hasGuild;

		/** The guild of the user, null if the user doesn't belong to a guild*/
		public GuildData guild;

		/** the guild users, will be empty if the user has no guild*/
		public GuildUserData[] users;
	}
}
