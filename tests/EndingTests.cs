/*
 * Exercises the end-of-level code through whole scenes run in time steps: a helicopter whose
 * height follows the score and whose helipad can end the game, the win fade, the elevator that
 * brings the hero in, and the camera's following, level music and colour overlay. Each test builds
 * its objects in code, advances time with Level.Run or RunUntil, and checks positions, animator
 * parameters, played sounds, the time scale and the active scene name. The helpers attach camera
 * levels to the camera controller and build a helicopter and its pad from boxes on the
 * OneWayPlatform layer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EndingTests : SceneTest
{
	/// <summary>
	/// Adds a camera level at height y whose AudioSource holds the named clip, appending it to the
	/// controller's cameraLevels and creating that array on the first call.
	/// </summary>
	private static Transform CameraLevel(CameraController camera, float y, string music)
	{
		var level = new GameObject("Camera Level " + music);
		level.transform.position = new Vector3(0, y, 0);
		level.AddComponent<AudioSource>().clip = Level.Clip(music);
		camera.cameraLevels = camera.cameraLevels == null ? new[] { level.transform } : camera.cameraLevels.Append(level.transform).ToArray();
		return level.transform;
	}

	/// <summary>A helicopter landing at x 500, 20 above the ground, and its helipad at x 0.</summary>
	private static HelicopterController Helicopter(PlayerController2d hero, int landed, int jumped, int doubleJumped)
	{
		var controller = new GameObject("Helicopter Controller");
		// The object stays inactive while the controller's fields are filled in, so it is switched
		// on only once the scores, velocity, helicopter, helipad and player are all set.
		controller.SetActive(false);
		var heli = controller.AddComponent<HelicopterController>();
		(heli.landedScore, heli.jumpedScore, heli.doubleJumpedScore, heli.velocity) = (landed, jumped, doubleJumped, 100);
		heli.helicopter = Level.Box("Helicopter", 500, 20, 40, 20, "OneWayPlatform");
		heli.helicopter.AddComponent<AudioSource>();
		heli.helipad = Level.Box("Helipad", 0, -2, 40, 4, "OneWayPlatform");
		heli.player = hero.gameObject;
		controller.SetActive(true);
		return heli;
	}

	private static float Height(HelicopterController heli)
	{
		// Height above y 20, where the helicopter lands, so 0 means landed and the 200 seen after
		// the first step is its waiting height.
		return heli.helicopter.transform.position.y - 20;
	}

	[Fact]
	public void HelicopterComesDownAsTheScoreRisesGoesUpWhenItFallsAndTakesTheHeroAway()
	{
		Level.Pickup("Note4", "Note", 300, 8);
		Level.Pickup("Note2", "Note", 350, 8);
		var hero = LevelWithHero(100, 0, out var camera);
		var drum = new GameObject("Drum") { tag = "Drum" };
		drum.AddComponent<EdgeCollider2D>();
		drum.AddComponent<Animator>();
		drum.AddComponent<DrumController>().noteCapacity = 5;
		CameraLevel(camera, 0, "Roof");
		camera.SetMusicOnOff(true);
		var heli = Helicopter(hero, 40, 30, 20);
		Assert.Equal((15 + 5 + 5 + 15, 5, 30), (GM.TotalScore, GM.DrumsRemainScore, GM.ScoreToFlyAway));
		Level.Run(0.1f);
		Assert.Equal(200, Height(heli));
		// The rotor is silent while the helicopter waits at its highest point.
		var rotor = heli.helicopter.GetComponent<AudioSource>();
		Assert.Equal(0, rotor.volume);

		// At velocity 100 the helicopter covers at most about 110 units in 1.1 s, enough for the
		// drop from 200 to 100; each lower bound leaves 1.7 units for overshoot past the target
		// height.
		GM.ChangeScore(20);
		Level.Run(1.1f);
		Assert.InRange(Height(heli), 98.3f, 100);
		Assert.Equal(1 - 0.16f, rotor.volume, 3);
		GM.ChangeScore(10);
		Level.Run(1.1f);
		Assert.InRange(Height(heli), 28.3f, 30);
		GM.ChangeScore(10);
		Level.Run(0.5f);
		Assert.InRange(Height(heli), -1.7f, 0);
		// Losing 15 points sends it back up, to at least 100.
		GM.ChangeScore(-15);
		Level.Run(1.5f);
		Assert.InRange(Height(heli), 100, 101.7f);

		GM.ChangeScore(15);
		Level.Run(1.5f);
		// Puts the hero 20 above the helicopter's centre; boarding shows as the helicopter
		// becoming the hero's parent.
		hero.transform.position = heli.helicopter.transform.position + new Vector3(0, 20, 0);
		Assert.True(RunUntil(() => hero.transform.parent == heli.helicopter.transform, 0.5f));
		var time = GM.Time;
		float height = Height(heli);
		Level.Run(1);
		// Once the hero is aboard the game clock stops, and the helicopter climbs about 100 in one
		// second, its velocity.
		Assert.Equal(time, GM.Time);
		Assert.InRange(Height(heli) - height, 98, 102);
	}

	[Fact]
	public void OnTheHelipadWithTheScoreOutOfReachTheHelicopterCriesOrIsAngry()
	{
		// The hero starts at x 0, on the helipad, with a score that reaches no threshold.
		var hero = LevelWithHero(0, 0, out _);
		Helicopter(hero, 40, 30, 20);
		Level.Run(0.1f);
		Assert.Equal(GameManager.TimeScaleAlmostPause, Time.timeScale);
		// The cry screen comes between 2.9 and 3.1 seconds after the start.
		Level.Run(2.8f);
		Assert.Equal("Level01", SceneManager.GetActiveScene().name);
		Level.Run(0.2f);
		Assert.Equal("GameOverScreenCry", SceneManager.GetActiveScene().name);

		// Second case: the double-jump score of 10 is reached and the helicopter comes down to 100
		// or below, then the hero standing on the pad at (0, 16) sends it up again, and the angry
		// screen comes only after more than 7.5 s.
		Level.Clear();
		hero = LevelWithHero(100, 0, out _);
		var heli = Helicopter(hero, 40, 30, 10);
		Level.Run(0.1f);
		GM.ChangeScore(10);
		Assert.True(RunUntil(() => Height(heli) <= 100, 2));
		hero.transform.position = new Vector3(0, 16, 0);
		Assert.True(RunUntil(() => Height(heli) > 100, 0.5f));
		Level.Run(7.5f);
		Assert.Equal(("Level01", GameManager.TimeScaleAlmostPause), (SceneManager.GetActiveScene().name, Time.timeScale));
		Level.Run(0.6f);
		Assert.True(Height(heli) > 100 + 7);
		Assert.Equal("GameOverScreenAngry", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void WinningFadesOpensTheWinScreenAndLaterEndingsAreIgnored()
	{
		var hero = LevelWithHero(0, 0, out var camera);
		Level.Run(0.1f);
		// The second ending is ignored, as the check after 3 more seconds shows.
		hero.SetGameOver("Win");
		hero.SetGameOver("HelicopterCry");
		var overlay = camera.CameraColorImage.GetComponent<Animator>();
		Assert.Equal((2, Color.black), (overlay.GetInteger("State"), camera.CameraColorImage.color));
		Assert.True(hero.IsDisabled());
		Level.Run(1.1f);
		Assert.Equal(("WinScreen", "Win", 1f), (SceneManager.GetActiveScene().name, GM.GameState, Time.timeScale));
		Level.Run(3);
		Assert.Equal("WinScreen", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ElevatorBringsTheHeroInWhileTimeNearlyStops()
	{
		var hero = LevelWithHero(50, 0, out var camera);
		CameraLevel(camera, 0, "Ground floor");
		var elevator = new GameObject("Elevator");
		var animator = elevator.AddComponent<Animator>();
		animator.runtimeAnimatorController.animationClips = new[] { new AnimationClip { name = "ElevatorOpen", length = 1 }, new AnimationClip { name = "ElevatorClose", length = 1 } };
		var ec = elevator.AddComponent<ElevatorController>();
		(ec.BellSound, ec.OpenSound, ec.CloseSound) = (Level.Clip("Bell"), Level.Clip("Open"), Level.Clip("Close"));
		// Adding the controller alone moves the hero to the elevator and deactivates him, before
		// any frame runs.
		Assert.Equal(hero.transform.position, elevator.transform.position);
		Assert.False(hero.gameObject.activeSelf);

		Engine.Frame();
		Assert.Equal((GameManager.TimeScaleAlmostPause, false), (Time.timeScale, animator.enabled));
		// The bell sounds within 0.55 s with the animator still off; by 1.05 s the doors open with
		// the animator speed near 1000 and the hero still inactive.
		Level.Run(0.55f);
		Assert.Equal(new[] { "Bell" }, SoundManager.Sounds.Select(s => s.Name));
		Level.Run(0.5f);
		Assert.Equal((true, true, false), (animator.enabled, animator.GetBool("Opening"), hero.gameObject.activeSelf));
		Assert.InRange(animator.GetFloat("Speed"), 999.9f, 1000.1f);
		Level.Run(1);
		// After the doors close the hero is active but still disabled with no music; a second
		// later time is back at scale 1 and the ground floor's music plays.
		Assert.Equal((true, true, true), (animator.GetBool("Closing"), hero.gameObject.activeSelf, hero.IsDisabled()));
		Assert.Null(SoundManager.CurrentMusic);
		Level.Run(1);
		Assert.Equal((1f, false, "Ground floor"), (Time.timeScale, hero.IsDisabled(), SoundManager.CurrentMusic));
		Assert.Equal(new[] { "Bell", "Open", "Close" }, SoundManager.Sounds.Select(s => s.Name));
	}

	[Fact]
	public void CameraFollowsTheHeroPastItsMarginChangesLevelsWithTheirMusicAndBlinks()
	{
		var hero = LevelWithHero(100, 0, out var camera);
		CameraLevel(camera, 90, "Ground floor");
		CameraLevel(camera, 300, "Roof");
		Engine.Frame();
		// For a hero at x 100 the camera starts at x 160 and at the first camera level's height,
		// 90.
		Assert.Equal((160f, 90f), (camera.transform.position.x, camera.transform.position.y));
		Assert.Null(SoundManager.CurrentMusic);
		camera.SetMusicOnOff(true);
		// A move to x 190 stays within the camera's margin, so its x stays 160.
		hero.transform.position = new Vector3(190, 16, 0);
		Level.Run(0.5f);
		Assert.Equal((160f, "Ground floor", false), (camera.transform.position.x, SoundManager.CurrentMusic, camera.IsOnRoof()));

		hero.transform.position = new Vector3(400, 250, 0);
		// With the hero controller disabled the hero stays where he is put, and the camera ends
		// about 40 short of him in x and at the roof level's height 300.
		hero.enabled = false;
		Level.Run(1.5f);
		Assert.InRange(camera.transform.position.x, 359f, 362f);
		Assert.InRange(camera.transform.position.y, 299f, 300f);
		Assert.Equal(("Roof", true), (SoundManager.CurrentMusic, camera.IsOnRoof()));

		var overlay = camera.CameraColorImage.GetComponent<Animator>();
		// The overlay speeds asserted next are read with the time scale at 0.5.
		Time.timeScale = 0.5f;
		camera.StartBlinkScene(1, Color.red, 2);
		Assert.Equal((1, 4f, Color.red), (overlay.GetInteger("State"), overlay.GetFloat("Speed"), camera.CameraColorImage.color));
		Level.Run(2.1f);
		Assert.Equal((0, Color.black), (overlay.GetInteger("State"), camera.CameraColorImage.color));
		camera.CameraFadingScene(Color.white);
		Assert.Equal((2, 2f, Color.white), (overlay.GetInteger("State"), overlay.GetFloat("Speed"), camera.CameraColorImage.color));
	}
}
