/*
 * These tests check how the game manager keeps its records while the scene engine's state is
 * static. They cover letters collected by name, the score and drum counters that feed achievements
 * in the Play Games service, and scene loads that reset or keep a level's state.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GameManagerTests : SceneTest
{
	/// <summary>
	/// Social.Active is cast so the tests can read the Achievements dictionary, keyed by
	/// achievement id, that the reporting calls fill.
	/// </summary>
	private static PlayGamesPlatform Service { get { return (PlayGamesPlatform)Social.Active; } }

	[Fact]
	public void LetterNamesOutsideTheSlotsFillNoSlotButStillCount()
	{
		SceneManager.LoadScene("Level01");
		var camera = Level.MainCamera(new GameObject("Target").transform, 1000, 400);
		// Letter9 and Star fall outside the five slots, so only Letter5 sets a flag, at index 4.
		// The achievement still reads 3, one for each of the three calls.
		GM.ChangeLetter("Letter9");
		GM.ChangeLetter("Star");
		GM.ChangeLetter("Letter5");
		Assert.Equal(new[] { false, false, false, false, true }, GM.Letters);
		Assert.Equal(3, Service.Achievements["YOUR_ACHIEVEMENT_ID_5"]);
		Assert.True(camera.letterPanel.Find("Letter5").GetChild(0).GetComponent<UnityEngine.UI.Image>().enabled);
	}

	[Fact]
	public void TheAllNotesAchievementNeedsTheExactTotalAndASignedInUser()
	{
		SceneManager.LoadScene("Level01");
		GM.Load();
		// With a total of 20, scores of 15 and then 10 reach 25 and report nothing. Only the drop
		// back to exactly 20 reports that achievement at 100.
		GM.SetTotalScore(20);
		GM.ChangeScore(15);
		GM.ChangeScore(10);
		Assert.False(Service.Achievements.ContainsKey("YOUR_ACHIEVEMENT_ID_3"));
		GM.ChangeScore(-5);
		Assert.Equal(100, Service.Achievements["YOUR_ACHIEVEMENT_ID_3"]);

		// After logout, a further 7 points and the drum change are not reported: the score
		// achievement keeps 20 and the drum one stays absent.
		GM.Logout();
		GM.ChangeScore(7);
		GM.SetDrumsScore(1);
		GM.ChangeDrumScore();
		Assert.Equal(15 + 10 - 5, Service.Achievements["YOUR_ACHIEVEMENT_ID_2"]);
		Assert.False(Service.Achievements.ContainsKey("YOUR_ACHIEVEMENT_ID_1"));
	}

	[Fact]
	public void ALevelMissingFromTheLetterTableKeepsTheLettersAndANamelessLoadStaysPut()
	{
		GM.LoadScene("Level01");
		GM.ChangeLetter("Letter1");
		GM.ChangeScore(4);
		// BonusLevel is absent from the letter table, so the load keeps the five letters and the
		// Letter1 flag but still resets the score to 0.
		GM.LoadScene("BonusLevel");
		Assert.Equal(("Level", "BonusLevel", 0, 5, true), (GM.GameState, GM.Level, GM.Score, GM.Letters.Length, GM.Letters[0]));

		// With the empty scene active, LoadScene without a name returns null and leaves the active
		// scene as it is.
		SceneManager.LoadScene(string.Empty);
		Assert.Null(GM.LoadScene());
		Assert.Equal(string.Empty, SceneManager.GetActiveScene().name);
	}
}
