/*
 * These tests check three instruments the hero stands on, each built by the Instrument helper as a
 * 40-wide edge on a chosen layer, with an Animator and a sound. The drum parents the hero, turns
 * horizontal input into its own roll, and rolls out notes up to its capacity. The hi-hat closes,
 * drops out from under the hero and comes back up. The piano key presses and sounds once for each
 * stay.
 */
using GooglePlayGames;
using Prime31;
using UnityEngine;
using Xunit;

public class InstrumentTests : SceneTest
{
	/// <summary>An instrument the hero stands on: an edge 40 wide at x, y with an Animator and a sound.</summary>
	private static T Instrument<T>(string name, float x, float y, string layer) where T : Component
	{
		var instrument = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
		instrument.transform.position = new Vector3(x, y, 0);
		instrument.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-20, 0), new Vector2(20, 0) };
		instrument.AddComponent<Animator>();
		instrument.AddComponent<AudioSource>().clip = Level.Clip(name);
		return instrument.AddComponent<T>();
	}

	[Fact]
	public void DrumHoldsTheHeroRollsOutNotesUpToItsCapacityAndAJumpLeavesIt()
	{
		// The drum is on the OneWayPlatform layer, and a capacity of 2 bounds how many Note1
		// children it ever spawns.
		var drum = Instrument<DrumController>("Drum", 100, 20, "OneWayPlatform");
		(drum.noteCapacity, drum.notePrefab) = (2, Engine.Prefab("Note1"));
		var hero = LevelWithHero(100, 20, out _);
		// Each collected drum note lowers this counter of 2. The test later expects it at 0 and
		// the drum achievement reported at 100.
		GM.SetDrumsScore(2);
		Level.Run(0.2f);
		Assert.Equal(drum.transform, hero.transform.parent);

		// While the hero is on the drum, right input leaves him at x 100 and shows up instead as a
		// run value of -1 on the drum's Animator, with its sound playing.
		Engine.SetAxis("Horizontal", 1);
		Level.Run(0.2f);
		Assert.Equal(100, hero.transform.position.x);
		Assert.Equal(-1, drum.GetComponent<Animator>().GetFloat("run"));
		Assert.True(drum.GetComponent<AudioSource>().isPlaying);
		for (int i = 0; i < 2; i++)
		{
			// Each note must appear as a child within half a second and move on the next frame
			// before the hero collects it.
			Assert.True(RunUntil(() => drum.transform.Find("Note1") != null, 0.5f));
			var note = drum.transform.Find("Note1");
			var start = note.position;
			Engine.Frame();
			Assert.NotEqual(start, note.position);
			hero.GetNote(note.gameObject);
			Engine.Frame();
		}
		// Once two notes are out the capacity is spent, so no third note appears within a second.
		Assert.False(RunUntil(() => drum.transform.Find("Note1") != null, 1));
		Assert.Equal(0, GM.DrumsRemainScore);
		Assert.Equal(100, ((PlayGamesPlatform)Social.Active).Achievements["YOUR_ACHIEVEMENT_ID_1"]);

		// Releasing the input sets run back to 0 and stops the drum's sound.
		Engine.SetAxis("Horizontal", 0);
		Engine.Frame();
		Assert.Equal(0, drum.GetComponent<Animator>().GetFloat("run"));
		Assert.False(drum.GetComponent<AudioSource>().isPlaying);
		Engine.PressButton("Jump");
		Level.Run(0.2f);
		Assert.Null(hero.transform.parent);
		// The hero rests 16 above the surface he stands on, as on the ground at y 0. This check
		// needs him more than 10 above his standing height on the drum top at y 20.
		Assert.True(hero.transform.position.y > 16 + 20 + 10);
	}

	[Fact]
	public void HihatClosesUnderTheHeroFallsRisesBackAndReopens()
	{
		var hihat = Instrument<HihatController>("Hihat", 100, 40, "Default");
		var hero = LevelWithHero(100, 40, out _);
		var animator = hihat.GetComponent<Animator>();
		var edge = hihat.GetComponent<EdgeCollider2D>();
		Level.Run(0.1f);
		// On contact the Animator plays the closed state and the Hihat clip sounds.
		Assert.Equal(Animator.StringToHash("Hi-hat Closed"), animator.playedState);
		Assert.Equal("Hihat", LastPlayed(hihat));

		// The steps run in order. The edge turns off within 0.2 s, the hi-hat sinks below y 6
		// within 0.5 s, and the edge turns back on within 2 s, back at y 40 in the open state.
		Assert.True(RunUntil(() => !edge.enabled, 0.2f));
		Assert.True(RunUntil(() => hihat.transform.position.y < 6, 0.5f));
		Assert.True(RunUntil(() => edge.enabled, 2));
		Assert.Equal(40, hihat.transform.position.y);
		Assert.Equal(Animator.StringToHash("Hi-hat Open"), animator.playedState);

		// Putting the hero at y 56 (40 + 16) stands him on it again and closes it. Moving him away
		// to x 300 lets it reopen with the edge on at y 40.
		hero.transform.position = new Vector3(100, 56, 0);
		Level.Run(0.1f);
		Assert.Equal(Animator.StringToHash("Hi-hat Closed"), animator.playedState);
		hero.transform.position = new Vector3(300, 16, 0);
		Level.Run(0.5f);
		Assert.Equal((Animator.StringToHash("Hi-hat Open"), true, 40f), (animator.playedState, edge.enabled, hihat.transform.position.y));
	}

	[Fact]
	public void PianoKeyIsPressedAndSoundsOnceWhileTheHeroStandsOnIt()
	{
		var key = Instrument<PianoKeyController>("Key", 100, 20, "OneWayPlatform");
		// What plays is the key's own sound field (C4), not the Key clip that the helper put on
		// the AudioSource.
		key.sound = Level.Clip("C4");
		var hero = LevelWithHero(100, 20, out _);
		Level.Run(0.5f);
		Assert.True(key.GetComponent<Animator>().GetBool("pressed"));
		Assert.Equal(new[] { "C4" }, key.GetComponent<AudioSource>().played.ConvertAll(c => c.name));

		// Walking right carries the hero off the key onto the ground below y 17. The key then
		// releases and its sound is not repeated.
		Engine.SetAxis("Horizontal", 1);
		Assert.True(RunUntil(() => hero.GetComponent<CharacterController2D>().isGrounded && hero.transform.position.y < 17, 2));
		Engine.Frame();
		Assert.False(key.GetComponent<Animator>().GetBool("pressed"));
		Assert.Single(key.GetComponent<AudioSource>().played);
	}
}
