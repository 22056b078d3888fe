// Stand-in for Unity's animation, sound, sprite, camera and UI components that src/ calls: Animator,
// RuntimeAnimatorController, AnimationClip, AudioSource, AudioClip, SpriteRenderer, Camera, and
// UnityEngine.UI's Text and Image. Nothing is drawn or heard: each keeps the values set on it, and an
// AudioSource lists the clips it played. Not Unity's code: written from the calls in src/.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public float speed = 1;
		public RuntimeAnimatorController runtimeAnimatorController = new RuntimeAnimatorController();

		/// <summary>The hash of the state last started with Play (read by the host).</summary>
		public int playedState;

		public void SetFloat(string name, float value) { Set(name, value); }
		public void SetInteger(string name, int value) { Set(name, value); }
		public void SetBool(string name, bool value) { Set(name, value); }
		public void SetTrigger(string name) { Set(name, true); }
		public float GetFloat(string name) { return _parameters.TryGetValue(name, out var v) ? (float)v : 0f; }
		public int GetInteger(string name) { return _parameters.TryGetValue(name, out var v) ? (int)v : 0; }
		public bool GetBool(string name) { return _parameters.TryGetValue(name, out var v) && (bool)v; }

		// Parameters set while the animator is disabled are lost, as in Unity.
		private void Set(string name, object value) { if (enabled) _parameters[name] = value; }

		public void Play(int stateNameHash) { playedState = stateNameHash; }

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name) hash = (hash ^ c) * 16777619;
				return hash;
			}
		}
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool isPlaying { get; private set; }

		/// <summary>Every clip this source played, in order (read by the host).</summary>
		public readonly List<AudioClip> played = new List<AudioClip>();

		public void Play() { isPlaying = true; played.Add(clip); }
		public void Stop() { isPlaying = false; }
		public void PlayOneShot(AudioClip clip) { played.Add(clip); }
	}

	public class SpriteRenderer : Behaviour
	{
		public Color color = Color.white;
		public int sortingOrder;
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5;

		/// <summary>The first active camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Engine.Live().Where(g => g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text;
		public Color color = Color.white;
	}

	public class Image : Behaviour
	{
		public Color color = Color.white;
	}
}
