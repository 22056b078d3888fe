// Plain stand-in for the Play Games sign-in service that src/ uses. No account server exists here: the
// user signs in when asked, SignOut signs out, achievements' progress is recorded and answered with
// success, and what was asked to be shown is recorded for the host to read. Written from its callers.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform, ILocalUser
	{
		public static bool DebugLogEnabled;

		/// <summary>Each achievement's progress: percent for ReportProgress, steps for IncrementAchievement.</summary>
		public readonly Dictionary<string, double> Achievements = new Dictionary<string, double>();

		/// <summary>The UIs asked to be shown, in order: "achievements" or "leaderboard".</summary>
		public readonly List<string> Shown = new List<string>();

		public string DefaultLeaderboard { get; private set; }
		public bool authenticated { get; private set; }
		public ILocalUser localUser { get { return this; } }

		/// <summary>Makes the platform Social.Active, keeping the one already active.</summary>
		public static PlayGamesPlatform Activate()
		{
			if (!(Social.Active is PlayGamesPlatform))
			{
				Social.Active = new PlayGamesPlatform();
			}
			return (PlayGamesPlatform)Social.Active;
		}

		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			callback(true);
		}

		public void SignOut() { authenticated = false; }

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			Achievements[achievementID] = progress;
			callback(true);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			Achievements.TryGetValue(achievementID, out var current);
			Achievements[achievementID] = current + steps;
			callback(true);
		}

		public void SetDefaultLeaderboardForUI(string leaderboardId) { DefaultLeaderboard = leaderboardId; }
		public void ShowAchievementsUI() { Shown.Add("achievements"); }
		public void ShowLeaderboardUI() { Shown.Add("leaderboard"); }
	}
}
