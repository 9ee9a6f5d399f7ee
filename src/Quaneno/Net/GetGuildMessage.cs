/*
 * Serializable payload pairing one guild's data with an array of guild user records.
 */
using System;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GetGuildMessage
	{
		public GuildData guild;
		public GuildUserData[] users;
	}
}
