// Stand-in for the rest of Unity that src/ calls: Time, Input, Debug, Application, AsyncOperation, the
// inspector attributes, SceneManager, Social with ISocialPlatform and ILocalUser, and UnityEngine.Events.
// Not Unity's code: written from the calls in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Time
	{
		public static float timeScale = 1;
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Fixed at 0.02 and read-only here, while Unity's fixedDeltaTime, 0.02 by default, can be
		/// set.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		public static float time { get; private set; }

		internal static void Advance(float seconds)
		{
			unscaledDeltaTime = seconds;
			deltaTime = seconds * timeScale;
			time += deltaTime;
		}

		internal static void Reset()
		{
			timeScale = 1;
			deltaTime = unscaledDeltaTime = time = 0;
		}
	}

	public static class Input
	{
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static readonly HashSet<string> pending = new HashSet<string>();
		private static readonly HashSet<string> down = new HashSet<string>();

		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }
		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		/// <summary>
		/// An axis never set gives 0 here, while Unity throws for an axis not defined in its input
		/// settings.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out var v) ? v : 0f; }

		internal static void BeginFrame()
		{
			down.UnionWith(pending);
			pending.Clear();
		}

		internal static void EndFrame() { down.Clear(); }

		internal static void Reset()
		{
			axes.Clear();
			pending.Clear();
			down.Clear();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		/// <summary>
		/// Draws nothing in this stub; Unity draws the ray in the Scene view.
		/// </summary>
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public static class Application
	{
		/// <summary>Whether Quit was called (read by the host).</summary>
		public static bool quitRequested;

		public static void Quit() { quitRequested = true; }
	}

	public class AsyncOperation
	{
		/// <summary>
		/// Always true here; in Unity it stays false until the operation finishes.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
	public class SpaceAttribute : Attribute { public SpaceAttribute(float height) { } }
	public class HideInInspector : Attribute { }

	public static class Social
	{
		private static ISocialPlatform _active;

		/// <summary>The platform in use; by default one whose user is not signed in.</summary>
		public static ISocialPlatform Active
		{
			get { return _active ?? (_active = new LocalPlatform()); }
			set { _active = value; }
		}

		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }

		private sealed class LocalPlatform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public bool authenticated { get { return false; } }
			public void Authenticate(Action<bool> callback) { callback(false); }
			public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback(false); }
			public void ShowAchievementsUI() { }
			public void ShowLeaderboardUI() { }
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		private static string _active = string.Empty;

		public static Scene GetActiveScene() { return new Scene { name = _active }; }

		/// <summary>Makes the named scene the active one.</summary>
		public static void LoadScene(string sceneName) { _active = sceneName; }

		/// <summary>
		/// Switches the active scene before returning, while Unity loads the scene in the
		/// background.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			LoadScene(sceneName);
			return new AsyncOperation();
		}
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction();
}
