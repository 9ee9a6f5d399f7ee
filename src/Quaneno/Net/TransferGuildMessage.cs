using System;

namespace Pellabex.Quaneno.Net
{
	/// <summary>
	/// The guild after its ownership changed, with its members.
	/// </summary>
	[Serializable]
	public class TransferGuildMessage
	{
		public GuildData guild;

		/** the leftover guild users*/
		public GuildUserData[] users;
	}
}
