/*
 * Holds one guild chat message, with the sender's id, name and fighter rank plus the text and
 * date; all are set once by the constructor and are read-only from outside.
 */
using System;

namespace Pellabex.Quaneno
{
	public class GuildChatMessageData
	{
		public int UserId { get; private set; }

		public string UserName { get; private set; }

		public int FighterRank { get; private set; }

		public string Message { get; private set; }

		public DateTime Date { get; private set; }

		public GuildChatMessageData(int userId, string userName, int fighterRank, string message, DateTime date)
		{
			UserId = userId;
			UserName = userName;
			FighterRank = fighterRank;
			Message = message;
			Date = date;
		}
	}
}
