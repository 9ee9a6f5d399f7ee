using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// The guild the user joined and its members.
	/// </summary>
	[Serializable]
	public class JoinGuildMessage
	{
		/** The guild joined by the user*/
		public GuildData guild;

		/** the guild users, will be empty if the user has no guild*/
		public GuildUserData[] users;
	}
}
