/*
 * These tests run at scene level and cover the flow between screens, the HUD text the camera
 * shows, hero movement and pickups. The scene switcher and game manager are driven together. Each
 * level load sets GameState, Level, score, time and letters and picks the music, and the win and
 * lose calls change both the scene and the state.
 */
using System;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LevelTests : SceneTest
{
	[Fact]
	public void SceneFlowGoesFromStartScreenToLevelWinAndLoseScreens()
	{
		// The start screen controller loads the game manager within its first frames and starts
		// the menu theme, while GameState stays null outside a level.
		SceneManager.LoadScene("StartScreen");
		var menu = new GameObject("Menu");
		menu.AddComponent<StartScreenController>();
		var switcher = menu.AddComponent<SwitchScenesController>();
		Level.Run(0.1f);
		Assert.True(GM.IsLoaded);
		Assert.Null(GM.GameState);
		Assert.Equal(SoundManagerSettings.MenuTheme, SoundManager.CurrentMusic);

		// A level load sets the state to Level with zero score and time, five letters and no
		// music.
		switcher.LoadScene("Level01");
		Assert.Equal("Level01", SceneManager.GetActiveScene().name);
		Assert.Equal(("Level", "Level01", 0, TimeSpan.Zero, 5), (GM.GameState, GM.Level, GM.Score, GM.Time, GM.Letters.Length));
		Assert.Null(SoundManager.CurrentMusic);

		// A sound still playing when the start screen loads is cleared along with it.
		SoundManager.PlaySound(Level.Clip("drum"));
		switcher.LoadScene("StartScreen");
		Assert.Empty(SoundManager.Sounds);
		Assert.Null(GM.GameState);

		GM.SetWinLevel();
		Assert.Equal(("WinScreen", "Win", SoundManagerSettings.WinTheme), (SceneManager.GetActiveScene().name, GM.GameState, SoundManager.CurrentMusic));
		// Each EGameLose value loads the scene named after it, with state Lose and the lose theme.
		foreach (EGameLose lose in Enum.GetValues(typeof(EGameLose)))
		{
			GM.SetLoseLevel(lose);
			Assert.Equal((lose.ToString(), "Lose", SoundManagerSettings.LoseTheme), (SceneManager.GetActiveScene().name, GM.GameState, SoundManager.CurrentMusic));
		}

		// PreloadScene puts the loading prefab under the menu as its first child and still ends on
		// the requested scene.
		switcher.LoadingPrefab = Engine.Prefab("Loading");
		switcher.PreloadScene("Level01");
		Assert.Equal("Loading(Clone)", menu.transform.GetChild(0).name);
		Assert.Equal("Level01", SceneManager.GetActiveScene().name);

		switcher.Exit();
		Assert.True(Application.quitRequested);
	}

	[Fact]
	public void HudShowsScoreTimeAndLettersAndAchievementsAreReported()
	{
		SceneManager.LoadScene("Level01");
		var camera = Level.MainCamera(new GameObject("Target").transform, 1000, 400);
		GM.SetScoreToFlyAway(10);
		Level.Run(0.1f);

		// The score shows as three digits. A gain shows +5 in green while the total stays white,
		// and the change text is cleared after 1.1 s.
		GM.ChangeScore(5);
		Assert.Equal(("005", "+5", Color.green, Color.white), (camera.notesText.text, camera.notesChangeText.text, camera.notesChangeText.color, camera.notesText.color));
		Level.Run(1.1f);
		Assert.Null(camera.notesChangeText.text);
		// The running total of 5 - 8 = -3 shows as 000 with -8 in red, and the +12 that follows
		// turns the total text green.
		GM.ChangeScore(-8);
		Assert.Equal(("000", "-8", Color.red), (camera.notesText.text, camera.notesChangeText.text, camera.notesChangeText.color));
		GM.ChangeScore(12);
		Assert.Equal(Color.green, camera.notesText.color);

		// A time of 65 s shows as 01:05 in red. Adding 15 with the other flags gives 01:20 in
		// white, with +00:15 as the change text.
		GM.ChangeTime(65, true, false);
		Assert.Equal(("01:05", Color.red), (camera.timeText.text, camera.timeText.color));
		GM.ChangeTime(15, false, true);
		Assert.Equal(("01:20", Color.white, "+00:15"), (camera.timeText.text, camera.timeText.color, camera.timeChangeText.text));

		GM.ChangeLetter("Letter3");
		Assert.Equal(new[] { false, false, true, false, false }, GM.Letters);
		Assert.True(camera.letterPanel.Find("Letter3").GetChild(0).GetComponent<UnityEngine.UI.Image>().enabled);
		Assert.False(camera.letterPanel.Find("Letter2").GetChild(0).GetComponent<UnityEngine.UI.Image>().enabled);

		// Adding twenty minutes reports the achievements: the score one gets the running total 5 -
		// 8 + 12 = 9, ID_5 counts the one letter call, and ID_4 gets 100.
		GM.ChangeTime(20 * 60, false, false);
		var achievements = ((PlayGamesPlatform)Social.Active).Achievements;
		Assert.Equal(5 - 8 + 12, achievements["YOUR_ACHIEVEMENT_ID_2"]);
		Assert.Equal(1, achievements["YOUR_ACHIEVEMENT_ID_5"]);
		Assert.Equal(100, achievements["YOUR_ACHIEVEMENT_ID_4"]);
	}

	[Fact]
	public void HeroRunsStopsAtAWallJumpsOnlyFromTheGroundAndLands()
	{
		SceneManager.LoadScene("Level01");
		// Ground top is at y 0 and a wall stands in the path at x 200, so the hero stands at y 16
		// and runs about 60 units in 0.5 s before the wall stops him near x 181.5.
		Level.Box("Ground", 0, -10, 1000, 20);
		Level.Box("Wall", 200, 50, 20, 100);
		var hero = Level.Hero(0, 0);
		Level.Run(0.1f);

		Engine.SetAxis("Horizontal", 1);
		Level.Run(0.5f);
		Assert.InRange(hero.transform.position.x, 58f, 62f);
		Level.Run(2);
		Assert.InRange(hero.transform.position.x, 181f, 182f);
		Engine.SetAxis("Horizontal", 0);

		// The second press lands mid-air and must add no height. Over the next second the peak
		// stays between 56 and 58, and the hero lands back at y 16.
		Engine.PressButton("Jump");
		float top = 0;
		Level.Run(0.2f);
		Engine.PressButton("Jump");
		for (int i = 0; i < 60; i++)
		{
			Engine.Frame(1f / 60f);
			top = Math.Max(top, hero.transform.position.y);
		}
		Assert.InRange(top, 56f, 58f);
		Assert.InRange(hero.transform.position.y, 15.9f, 16.1f);
		Assert.True(hero.GetComponent<Prime31.CharacterController2D>().isGrounded);
		// Game time counts the time run in the level: 0.1 + 0.5 + 2 + 0.2 + 1 = 3.8 s.
		Assert.InRange(GM.Time.TotalSeconds, 3.7, 3.9);

		GM.ChangeScore(5);
		// R reloads Level01 with the score reset to 0, and F goes straight to the win screen with
		// state Win.
		Engine.Press(KeyCode.R);
		Engine.Frame();
		Assert.Equal(("Level01", 0), (SceneManager.GetActiveScene().name, GM.Score));
		Engine.Press(KeyCode.F);
		Engine.Frame();
		Assert.Equal(("WinScreen", "Win"), (SceneManager.GetActiveScene().name, GM.GameState));
	}

	[Fact]
	public void PickupsPayTheirNotesVanishAndSound()
	{
		SceneManager.LoadScene("Level01");
		var hero = Level.Hero(0, 0);
		Level.Run(0.1f);
		// Note1 to Note4 pay 1, 5, 10 and 15, for a total of 31, each with its own sound. The
		// pickups are gone the frame after.
		for (int i = 1; i <= 4; i++)
		{
			hero.GetNote(Level.Pickup("Note" + i, "Note", 0, 0));
		}
		Assert.Equal(1 + 5 + 10 + 15, GM.Score);
		Engine.Frame();
		Assert.Null(GameObject.Find("Note1"));
		Assert.Equal(new[] { "note1", "note2", "note3", "note4" }, hero.GetComponent<AudioSource>().played.Select(c => c.name));

		hero.GetLetter(Level.Pickup("Letter2", "Letter", 0, 0));
		Assert.True(GM.Letters[1]);
		Assert.Equal("letter", LastPlayed(hero));

		// A star pays 15 once even when collected twice, moves onto the hero's position, and is
		// removed after its LivingTime of one second.
		var star = new GameObject("Star");
		star.AddComponent<SpriteRenderer>();
		star.AddComponent<Animator>();
		var wish = star.AddComponent<ColorStarController>();
		wish.LivingTime = 1;
		hero.GetStar(star);
		hero.GetStar(star);
		Assert.Equal(31 + 15, GM.Score);
		Assert.Equal(hero.transform.position, star.transform.position);
		Level.Run(1.1f);
		Assert.Null(GameObject.Find("Star"));

		// Unknown or empty clip names play nothing, so the count stays at six: four notes, the
		// letter and the star once.
		var audio = hero.GetComponent<AudioController>();
		audio.Play("unknown");
		audio.Play("");
		Assert.Equal(6, hero.GetComponent<AudioSource>().played.Count);
	}
}
