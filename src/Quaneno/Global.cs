/*
 * Process-wide static state shared across scenes: the current user, map position and last-node
 * results, tutorial progress and debug flags.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;

using Pellabex.Assets;
using Pellabex.Quaneno.Net;
using Pellabex.Quaneno.Model;

namespace Pellabex.Quaneno
{
	public class Global
	{
		public static int NetworkTickFrequency = 6;

		public static int AILevel = 1;
		
		private static User user;
		public static User User
		{
			get
			{
				// Created on first read with id 0 and an empty name, so User never returns null.
				if(user == null)
					user = new User(0, string.Empty);
					
				return user;
			}
		}

		// Used to locate a postion on the map for the player
		public static int mapNodeIndex;
		public static string mapNodeDate;

		#region Mainly Used for animations when node completes
		public static bool mapLastNodeSuccessful;
		public static int mapLastNodeIndex = -1;
		public static object mapLastNodeLoot;
		public static int mapOldClassIndex;
		public static UserFighter mapLastResultUserFighter;
		public static string mapLastUnlockClassId;
		#endregion

		public static bool tryingNode;

		public static string debugLine = string.Empty;
		public static bool debugFrames;

		public static int TutorialChapterCount = 4;

		public static bool TutorialComplete
		{
			get
			{
				// With the default of 4 chapters, map node indexes 0 to 3 still count as tutorial.
				return mapNodeIndex >= TutorialChapterCount;
			}
		}

		public static bool HasMapNodeDate
		{
			get
			{
				return !string.IsNullOrEmpty(mapNodeDate);
			}
		}

		/// <summary>
		/// DateTime.Parse throws on a null, empty or malformed string, so check HasMapNodeDate
		/// first; the parsed time is then converted to UTC.
		/// </summary>
		public static DateTime MapNodeDate
		{
			get
			{
				return DateTime.Parse(mapNodeDate).ToUniversalTime();
			}
		}

		public static string Groups;
		public static bool TrainingMode;

		public static bool RunningStepByStep;
	}
}
