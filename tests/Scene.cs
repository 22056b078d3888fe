using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts on an empty scene: the engine's state is static.</summary>
public abstract class SceneTest
{
	protected SceneTest()
	{
		Level.Clear();
	}

	protected static GameManager GM { get { return GameManager.Instance; } }

	/// <summary>Level01 with ground at y 0, the hero standing at x, y and the camera following him.</summary>
	protected static PlayerController2d LevelWithHero(float x, float y, out CameraController camera)
	{
		SceneManager.LoadScene("Level01");
		Level.Box("Ground", 500, -10, 1000, 20);
		var hero = Level.Hero(x, y);
		camera = Level.MainCamera(hero.transform, 1000, 400);
		return hero;
	}

	/// <summary>Runs frames of 1/60 s until the condition holds; false if it did not within the seconds.</summary>
	protected static bool RunUntil(Func<bool> condition, float seconds)
	{
		for (int i = 0; i < seconds * 60; i++)
		{
			if (condition()) return true;
			Engine.Frame(1f / 60f);
		}
		return condition();
	}

	protected static Animator AnimatedWith(GameObject go, string clip, float length)
	{
		var animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = clip, length = length } } };
		return animator;
	}

	protected static string LastPlayed(Component c)
	{
		var played = c.GetComponent<AudioSource>().played;
		return played.Count == 0 ? null : played[played.Count - 1].name;
	}
}
