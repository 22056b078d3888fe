/*
 * These tests check terrain the hero moves through: a ladder trigger, green and blue water with
 * sinking respawn, and moving blue platforms. Each test sets up Level01 through LevelWithHero and
 * drives input with Engine axes and buttons. It then steps 1/60 s frames and checks position,
 * sorting order, animator flags and game time.
 */
using System;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class PlatformTests : SceneTest
{
	/// <summary>
	/// The ladder is a 40-wide, 120-tall trigger box around x 100 on the Ladder layer and tag, so
	/// its sides lie at x 80 and 120.
	/// </summary>
	private static GameObject Ladder()
	{
		var ladder = Level.Box("Ladder", 100, 60, 40, 120, "Ladder");
		ladder.tag = "Ladder";
		ladder.GetComponent<BoxCollider2D>().isTrigger = true;
		return ladder;
	}

	[Fact]
	public void HeroClimbsALadderBehindOtherSpritesAndLeavesIt()
	{
		Ladder();
		var hero = LevelWithHero(100, 0, out _);
		var sprite = hero.GetComponent<SpriteRenderer>();
		var animator = hero.GetComponent<Animator>();
		Level.Run(0.1f);

		// Climbing raises the sorting order to 1 and sets Is Climbing. Half a second up puts the
		// hero about 29 units above his standing height.
		Engine.SetAxis("Vertical", 1);
		Level.Run(0.5f);
		Assert.Equal((1, true), (sprite.sortingOrder, animator.GetBool("Is Climbing")));
		Assert.InRange(hero.transform.position.y, 16 + 28f, 16 + 30f);
		// Climbing back down to the ground restores the hero's own order and clears the flag.
		Engine.SetAxis("Vertical", -1);
		Assert.True(RunUntil(() => sprite.sortingOrder == hero.order, 1));
		Assert.False(animator.GetBool("Is Climbing"));

		Engine.SetAxis("Vertical", 1);
		Level.Run(0.5f);
		Engine.SetAxis("Vertical", 0);
		// A jump with right input leaves the ladder at once but keeps order 1 until the hero lands
		// past its side at x 120.
		Engine.SetAxis("Horizontal", 1);
		Engine.PressButton("Jump");
		Engine.Frame();
		Assert.Equal((1, false), (sprite.sortingOrder, animator.GetBool("Is Climbing")));
		Assert.True(RunUntil(() => hero.GetComponent<CharacterController2D>().isGrounded, 2));
		Engine.Frame();
		Assert.Equal(hero.order, sprite.sortingOrder);
		Assert.True(hero.transform.position.x > 120);
	}

	[Fact]
	public void LadderControllerTakesOverInsideALadderAndTheDetectorSeesIt()
	{
		Ladder();
		var hero = LevelWithHero(40, 0, out _);
		// Inside the ladder this component turns off the hero's own controller and sets Climbing
		// State.
		var ladderController = hero.gameObject.AddComponent<PlayerLadderController2d>();
		Engine.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => !hero.enabled, 1));
		Assert.True(hero.GetComponent<Animator>().GetBool("Climbing State"));

		Engine.SetAxis("Horizontal", 0);
		Engine.SetAxis("Vertical", 1);
		float y = hero.transform.position.y;
		// Ten frames move the hero exactly 10 × climbingSpeed, which is one climbingSpeed for each
		// 1/60 s frame.
		Level.Run(10 / 60f);
		Assert.Equal(y + 10 * ladderController.climbingSpeed, hero.transform.position.y, 3);
		Engine.SetAxis("Vertical", 0);
		Engine.Frame();
		// With no vertical input the animation freezes at speed 0. Leaving sideways restores speed
		// 1 and turns the hero's controller back on.
		Assert.Equal(0, hero.GetComponent<Animator>().speed);

		Engine.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => hero.enabled, 1));
		Assert.Equal(1, hero.GetComponent<Animator>().speed);
		Assert.True(hero.transform.position.x > 120);

		// The detector sees the ladder at x 79.5, just left of its side at 80, but not at x 75.
		var detector = new GameObject("Detector").AddComponent<LadderDetector>();
		detector.transform.position = new Vector3(75, 50, 0);
		Engine.Frame();
		Assert.False(detector.ladderDetected);
		detector.transform.position = new Vector3(79.5f, 50, 0);
		Engine.Frame();
		Assert.True(detector.ladderDetected);
	}

	[Fact]
	public void WaterSlowsOrHastensAndSinkingRespawnsTheHeroAtThePoint()
	{
		var hero = LevelWithHero(0, 0, out var camera);
		Level.Run(0.1f);
		// Green water halves the run velocity from 120 to 60 and drops the music pitch to 0.8,
		// with waterIn and waterOut as the sounds.
		hero.SetGreenWaterMode(true);
		Assert.Equal((60f, 0.8f, "waterIn"), (hero.runVelocity, SoundManager.MusicPitch, LastPlayed(hero)));
		hero.SetGreenWaterMode(false);
		Assert.Equal((120f, 1f, "waterOut"), (hero.runVelocity, SoundManager.MusicPitch, LastPlayed(hero)));

		// Blue water makes game time run 1.5 times as fast, turns the time text red and raises the
		// pitch to 1.2.
		hero.SetBlueWaterMode(true);
		var before = GM.Time;
		Level.Run(1);
		Assert.InRange((GM.Time - before).TotalSeconds, 1.49, 1.51);
		Assert.Equal((Color.red, 1.2f), (camera.timeText.color, SoundManager.MusicPitch));
		hero.SetBlueWaterMode(false);
		Engine.Frame();
		Assert.Equal((Color.white, 1f), (camera.timeText.color, SoundManager.MusicPitch));

		// A box off the Water layer gets no respawn: the call returns false and the hero keeps
		// running normally.
		Assert.False(hero.WaterRespawn(Level.Box("LakeCollider", 0, 0, 10, 10)));
		Engine.SetAxis("Horizontal", 1);
		Level.Run(0.5f);
		Assert.InRange(hero.transform.position.x, 58f, 62f);
		Engine.SetAxis("Horizontal", 0);

		// The respawn target for this pool is the PoolPoint object at x 300, y 100.
		new GameObject("PoolPoint").transform.position = new Vector3(300, 100, 0);
		var pool = Level.Box("PoolCollider", 0, 0, 10, 10, "Water");
		pool.AddComponent<AudioSource>();
		hero.transform.position += new Vector3(0, 30, 0);
		Engine.Frame();
		// While sinking, input is ignored and the hero only drops, with the pool's sound playing
		// and his Animator off.
		hero.WaterRespawn(pool);
		Engine.SetAxis("Horizontal", 1);
		before = GM.Time;
		float x = hero.transform.position.x;
		Level.Run(0.5f);
		Assert.Equal(x, hero.transform.position.x);
		Assert.True(hero.transform.position.y < 16 + 30);
		Assert.True(pool.GetComponent<AudioSource>().isPlaying);
		Assert.False(hero.GetComponent<Animator>().enabled);

		// Within 3 s the hero is placed at x 300 and 15 s is added to game time, shown as +00:15.
		Assert.True(RunUntil(() => hero.transform.position.x == 300, 3));
		Assert.InRange((GM.Time - before).TotalSeconds, 15, 17);
		Assert.Equal("+00:15", camera.timeChangeText.text);
		Assert.False(pool.GetComponent<AudioSource>().isPlaying);
		// He then stays put for about 1.9 s more before input moves him again and the Animator
		// comes back on.
		Level.Run(1.9f);
		Assert.Equal(300, hero.transform.position.x);
		Level.Run(0.5f);
		Assert.True(hero.transform.position.x > 300);
		Assert.True(hero.GetComponent<Animator>().enabled);
	}

	[Fact]
	public void BluePlatformTurnsAtItsEndsAndBeforeAWallAndCarriesTheHero()
	{
		var hero = LevelWithHero(100, 54, out _);
		var platform = Level.Box("Platform", 100, 50, 32, 8, "OneWayPlatform");
		var blue = platform.AddComponent<BluePlatformController>();
		(blue.PlatformType, blue.Velocity, blue.OffsetMin, blue.OffsetMax) = (BluePlatformController.MovementType.Horizontal, 30, 1, 2);
		var walled = Level.Box("Walled", 100, 150, 32, 8, "OneWayPlatform").AddComponent<BluePlatformController>();
		(walled.PlatformType, walled.Velocity, walled.OffsetMin, walled.OffsetMax) = (BluePlatformController.MovementType.Horizontal, 30, 1, 2);
		// The wall at x 150 makes the walled platform turn early, between x 127 and 129 instead of
		// at 164.
		Level.Box("Wall", 150, 150, 10, 20);
		var elevator = Level.Box("Lift", 400, 50, 32, 8, "OneWayPlatform").AddComponent<BluePlatformController>();
		(elevator.PlatformType, elevator.Velocity, elevator.OffsetMax) = (BluePlatformController.MovementType.Vertical, 30, 1);

		Level.Run(0.5f);
		Assert.Equal(platform.transform, hero.transform.parent);
		float riding = hero.transform.position.x - platform.transform.position.x;

		float min = 100, max = 100, y = 50, walledMax = 100;
		for (int i = 0; i < 8 * 60; i++)
		{
			Engine.Frame();
			min = Math.Min(min, platform.transform.position.x);
			max = Math.Max(max, platform.transform.position.x);
			y = Math.Max(y, elevator.transform.position.y);
			walledMax = Math.Max(walledMax, walled.transform.position.x);
		}
		Assert.InRange(min, 67.5f, 68.5f);
		Assert.InRange(max, 163.5f, 164.5f);
		Assert.InRange(y, 81.5f, 82.5f);
		Assert.InRange(walledMax, 127f, 129f);
		// The hero keeps his offset from the platform through eight seconds of swinging, because
		// it carries him as its child.
		Assert.Equal(riding, hero.transform.position.x - platform.transform.position.x, 3);

		// Walking left takes him off the platform, leaving him with no parent, and he falls to the
		// ground below y 17.
		Engine.SetAxis("Horizontal", -1);
		Assert.True(RunUntil(() => hero.transform.parent == null, 1));
		Assert.True(RunUntil(() => hero.GetComponent<CharacterController2D>().isGrounded && hero.transform.position.y < 17, 2));
	}
}
