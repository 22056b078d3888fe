/*
 * Runs enemy and hazard controllers in small built scenes: falling stars spawned in an area, a
 * cupid that patrols and shoots freezing arrows, a girl that walks, blinks, turns and either takes
 * the hero's score or ends the game, and a laser that cycles through its states. Each test sets
 * the controller's public fields, advances time with Level.Run or RunUntil, and checks positions,
 * animator parameters, sprite state, sounds, GM.Score and GM.Time, the colour overlay and the
 * active scene. The helpers build star prefabs and girls and read back the stars' placement and
 * visibility.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EnemyTests : SceneTest
{
	private static GameObject StarPrefab(string name)
	{
		// A star prefab with a sprite, a one-second Falling animation and the star controller.
		var star = Engine.Prefab(name);
		star.AddComponent<SpriteRenderer>();
		AnimatedWith(star, "Falling", 1);
		star.AddComponent<ColorStarController>();
		return star;
	}

	private static Transform[] FallingStars(int seed)
	{
		// Clears the level first, so two calls with the same seed can be compared.
		Level.Clear();
		// The area spans x 0 to 200 and y 50 to 150, the range Inside checks.
		var area = Level.Box("Stars", 100, 100, 200, 100);
		var stars = area.AddComponent<FallingStarController>();
		(stars.prefabColor, stars.countColor, stars.maxTimeColor) = (StarPrefab("Color"), 3, 1);
		(stars.prefabWhite, stars.countWhite, stars.maxTimeWhite) = (StarPrefab("White"), 2, 1);
		(stars.canFlip, stars.seed) = (true, seed);
		Engine.Frame();
		// One frame is enough for the stars to be placed and the area's collider to be disabled.
		Assert.False(area.GetComponent<BoxCollider2D>().enabled);
		// Returns the stars as the area's children, in child order.
		return Enumerable.Range(0, area.transform.childCount).Select(i => area.transform.GetChild(i)).ToArray();
	}

	private static bool Inside(Transform star)
	{
		var p = star.position;
		return p.x >= 0 && p.x <= 200 && p.y >= 50 && p.y <= 150;
	}

	private static bool Shown(Transform star)
	{
		return star.GetComponent<SpriteRenderer>().enabled && star.GetComponent<Animator>().enabled;
	}

	[Fact]
	public void FallingStarsAppearInTheirAreaHideAndComeBackElsewhere()
	{
		// Two runs with seed 5 must place the stars alike, the three colour stars first and then
		// the two white ones.
		var layout = FallingStars(5).Select(s => s.position).ToArray();
		var stars = FallingStars(5);
		Assert.Equal(layout, stars.Select(s => s.position));
		Assert.Equal(new[] { "Color", "Color", "Color", "White", "White" }, stars.Select(s => s.name));
		Assert.All(stars, s => Assert.True(Inside(s) && Shown(s)));

		// Every star hides within 1.1 s, only after time 1, then all reappear within another 1.1
		// s, inside the area but away from their first positions.
		Assert.True(RunUntil(() => stars.All(s => !Shown(s)), 1.1f));
		Assert.True(Time.time > 1);
		Assert.True(RunUntil(() => stars.All(Shown), 1.1f));
		Assert.All(stars, s => Assert.True(Inside(s) && !layout.Contains(s.position)));
		// With canFlip set, some star gets mirrored, shown by a negative x scale, within 10 s.
		Assert.True(RunUntil(() => stars.Any(s => s.localScale.x < 0), 10));
	}

	[Fact]
	public void CupidPatrolsTurnsAtAWallAndItsArrowFreezesTheHero()
	{
		// The wall spans x 125 to 135, to the right of the cupid starting at x 100.
		Level.Box("Wall", 130, 100, 10, 40);
		var hero = LevelWithHero(0, 0, out _);
		hero.heartPrefab = Engine.Prefab("Heart");
		var arrow = Engine.Prefab("Arrow");
		arrow.AddComponent<CupidArrowController>();
		var cupid = Level.Box("Cupid", 100, 100, 16, 16, "Enemy");
		cupid.AddComponent<Rigidbody2D>();
		var animator = AnimatedWith(cupid, "CupidShooting", 0.5f);
		var cc = cupid.AddComponent<CupidController>();
		(cc.OffsetMin, cc.OffsetMax, cc.Velocity, cc.ArrowPrefab, cc.ArrowVelocity) = (2, 2, 60, arrow, 200);

		float maxX = 0;
		// Tracks the furthest x the cupid reaches before it faces the other way; being 16 wide, it
		// turns near the wall's face at x 125, so its centre peaks between 110 and 118.
		Assert.True(RunUntil(() => { maxX = Math.Max(maxX, cupid.transform.position.x); return cupid.transform.localScale.x < 0; }, 3));
		Assert.InRange(maxX, 110f, 118f);
		Assert.True(RunUntil(() => animator.GetBool("IsShoot"), 3));
		float shotX = cupid.transform.position.x;
		// The cupid stays at the x where it began shooting until the arrow exists.
		Assert.True(RunUntil(() => GameObject.Find("Arrow") != null, 1));
		Assert.Equal(shotX, cupid.transform.position.x);

		// A hit disables the hero, turns him red, plays the arrow sound and adds a Heart child,
		// and the arrow is gone; the heart lasts under a second and the hero is free again after
		// about 2 s.
		Assert.True(RunUntil(() => hero.IsDisabled(), 2));
		Assert.Equal(Color.red, hero.GetComponent<SpriteRenderer>().color);
		Assert.Contains(hero.GetComponent<AudioSource>().played, clip => clip.name == "arrow");
		Assert.NotNull(hero.transform.Find("Heart"));
		Assert.Null(GameObject.Find("Arrow"));
		Level.Run(1);
		Assert.Null(hero.transform.Find("Heart"));
		Assert.True(hero.IsDisabled());
		Level.Run(1.1f);
		Assert.False(hero.IsDisabled());
		Assert.Equal(Color.white, hero.GetComponent<SpriteRenderer>().color);
	}

	private static GirlController Girl(float x, bool fatal)
	{
		// 16 by 32 at y 16, so the girl spans y 0 to 32.
		var girl = Level.Box("Girl", x, 16, 16, 32, "Enemy");
		girl.AddComponent<Rigidbody2D>();
		AnimatedWith(girl, "Girl_Blink", 0.3f);
		var gc = girl.AddComponent<GirlController>();
		(gc.Velocity, gc.OffsetMax, gc.StopCount, gc.Note, gc.Fatal) = (60, 5, 1, 5, fatal);
		gc.heartPrefab = Engine.Prefab("Heart");
		return gc;
	}

	[Fact]
	public void GirlWalksBlinksTurnsLovesTheHeroAndTakesHisNotes()
	{
		var hero = LevelWithHero(200, 0, out var camera);
		var girl = Girl(100, false);
		var animator = girl.GetComponent<Animator>();
		Level.Run(0.05f);
		Assert.Equal((true, 0f), (animator.enabled, girl.GetComponent<Rigidbody2D>().gravityScale));

		// Going from x 100 to about 140 at velocity 60 takes about 0.67 s; there she blinks and
		// stands still for at least 0.2 s, then turns near x 180 and shows a heart that is gone
		// within 7 s.
		Assert.True(RunUntil(() => animator.GetBool("IsBlink"), 2));
		Assert.InRange(girl.transform.position.x, 138f, 142f);
		Level.Run(0.2f);
		Assert.InRange(girl.transform.position.x, 138f, 142f);
		Assert.True(RunUntil(() => girl.transform.localScale.x < 0, 3));
		Assert.InRange(girl.transform.position.x, 178f, 181f);
		Assert.NotNull(girl.transform.Find("Heart"));
		Assert.True(RunUntil(() => girl.transform.Find("Heart") == null, 7));

		// A harmless girl takes the 3 points down to 0 and plays the girl sound, and the hero's
		// sprite blinks off and is back on within about 2.5 s.
		GM.ChangeScore(3);
		hero.SetGirlInjured(girl.gameObject);
		Assert.Equal((0, "girl"), (GM.Score, LastPlayed(hero)));
		Assert.True(RunUntil(() => !hero.GetComponent<SpriteRenderer>().enabled, 0.5f));
		Level.Run(2);
		Assert.True(hero.GetComponent<SpriteRenderer>().enabled);

		// A fatal girl nearly pauses time, plays whiteGirl and starts a red blink; the fade
		// follows by 3.1 s and the wedding screen by 6.1 s, with time back at scale 1.
		hero.SetGirlInjured(Girl(400, true).gameObject);
		var overlay = camera.CameraColorImage.GetComponent<Animator>();
		Assert.Equal((GameManager.TimeScaleAlmostPause, "whiteGirl", 1, Color.red), (Time.timeScale, LastPlayed(hero), overlay.GetInteger("State"), camera.CameraColorImage.color));
		Level.Run(3.1f);
		Assert.Equal(2, overlay.GetInteger("State"));
		Assert.Equal("Level01", SceneManager.GetActiveScene().name);
		Level.Run(3);
		Assert.Equal(("GameOverScreenWedding", 1f), (SceneManager.GetActiveScene().name, Time.timeScale));
	}

	[Fact]
	public void LaserCyclesThroughItsStatesAndAHitCostsItsPenalty()
	{
		var hero = LevelWithHero(0, 0, out var camera);
		var laser = Level.Box("Laser", 300, 50, 16, 16, "Enemy");
		var sprite = laser.AddComponent<SpriteRenderer>();
		sprite.color = Color.green;
		var animator = laser.AddComponent<Animator>();
		var lc = laser.AddComponent<LaserController>();
		(lc.InactiveTime, lc.StartTime, lc.ActiveTime, lc.EndTime, lc.Penalty) = (1, 0.5f, 1, 0.5f, 10);
		// Collider enabled, animator enabled and the animator's state number, read together.
		Func<(bool, bool, int)> state = () => (laser.GetComponent<BoxCollider2D>().enabled, animator.enabled, animator.GetInteger("state"));

		// With InactiveTime 1, StartTime 0.5, ActiveTime 1 and EndTime 0.5 the cycle lasts 3 s and
		// starts inactive: the checks at 0.5, 1.2, 1.7, 2.7, 3.2 and 4.2 s fall in inactive, start
		// (1), active (2), end (3), inactive again with the state left at 3, and the next start.
		Level.Run(0.5f);
		Assert.Equal((false, false, 0), state());
		// While inactive, the laser's sprite is transparent.
		Assert.Equal(0f, sprite.color.a);
		Level.Run(0.7f);
		Assert.Equal((true, true, 1), state());
		Level.Run(0.5f);
		Assert.Equal((true, true, 2), state());
		Level.Run(1);
		Assert.Equal((true, true, 3), state());
		Level.Run(0.5f);
		Assert.Equal((false, false, 3), state());
		Level.Run(1);
		Assert.Equal((true, true, 1), state());

		var before = GM.Time;
		// A second hit at once adds no more time: the 10-second penalty is counted once.
		hero.SetLaserInjured(laser);
		hero.SetLaserInjured(laser);
		Assert.Equal(before + TimeSpan.FromSeconds(10), GM.Time);
		var overlay = camera.CameraColorImage.GetComponent<Animator>();
		Assert.Equal(("+00:10", "laser", 1), (camera.timeChangeText.text, LastPlayed(hero), overlay.GetInteger("State")));
		// The overlay's red and green match the laser's green sprite.
		Assert.Equal((0f, 1f), (camera.CameraColorImage.color.r, camera.CameraColorImage.color.g));
		Assert.True(RunUntil(() => !hero.GetComponent<SpriteRenderer>().enabled, 0.5f));
		Level.Run(2);
		// The overlay is idle and black 2 s later, and after another 0.5 s the sprite shows and a
		// fresh hit costs 10 s again.
		Assert.Equal((0, Color.black), (overlay.GetInteger("State"), camera.CameraColorImage.color));
		Level.Run(0.5f);
		Assert.True(hero.GetComponent<SpriteRenderer>().enabled);
		before = GM.Time;
		hero.SetLaserInjured(laser);
		Assert.Equal(before + TimeSpan.FromSeconds(10), GM.Time);
	}
}
