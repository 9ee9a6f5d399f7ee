/*
 * Serializable chat payload with an outgoing message string, per-user chat data and a string log.
 * Each user's two date strings are exposed as UTC DateTimes shifted by DateUtils.ServerDateOffset,
 * falling back to DateTime.MinValue when unset.
 */
using System;
using Pellabex.Utils;

namespace Pellabex.Quaneno.Net
{
	[Serializable]
	public class GuildChatUserData
	{
		public int userId;
		public string userName;
		public int fighterRank;
		public string role;
		public string requestedTacticId;
		public int requestedTacticTotalXp;
		public int requestedTacticXp;
		public string requestedTacticDate;
		public string nextRequestTacticDate;

		public DateTime RequestedTacticDateTime
		{
			get
			{
				// A null or empty date yields DateTime.MinValue rather than reaching
				// DateTime.Parse. Otherwise the parsed value is converted to UTC first and then
				// has the server offset subtracted.
				return String.IsNullOrEmpty(requestedTacticDate) ? DateTime.MinValue : DateTime.Parse(requestedTacticDate).ToUniversalTime() - DateUtils.ServerDateOffset;
			}
		}

		public DateTime NextRequestTacticDateTime
		{
			get
			{
				return String.IsNullOrEmpty(nextRequestTacticDate) ? DateTime.MinValue : DateTime.Parse(nextRequestTacticDate).ToUniversalTime() - DateUtils.ServerDateOffset;
			}
		}
	}

	[Serializable]
	public class GuildChatMessage
	{

		/** client sends message to server to be inserted */
		public string message;

		/** static information on users */
		public GuildChatUserData[] users;

		/** logs from server, only sent the first time */
		public string[] log;
	}
}
