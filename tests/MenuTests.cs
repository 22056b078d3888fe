/*
 * These tests check the menu work of SwitchScenesController on a fresh Menu object. They cover
 * pausing time and music, the sign-in buttons, the pop-up messages backed by the Play Games
 * service, the choice of control scheme and click sounds.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : SceneTest
{
	/// <summary>
	/// xUnit builds a new instance per test, and the SceneTest constructor clears the scene before
	/// this one runs, so each test gets its own Menu object and switcher.
	/// </summary>
	private readonly GameObject _menu;
	private readonly SwitchScenesController _switcher;

	public MenuTests()
	{
		_menu = new GameObject("Menu");
		_switcher = _menu.AddComponent<SwitchScenesController>();
	}

	[Fact]
	public void PauseStopsTimeAndMusicAndHidingRestoresThem()
	{
		var panel = new GameObject("PausePanel");
		panel.SetActive(false);
		_switcher.PausePanel = panel;
		SoundManager.PlayMusic("Level music");
		// A time scale of 0.5 is the value that hiding the panel must restore.
		Time.timeScale = 0.5f;

		// While paused, Time.time stays 0 over 0.5 s. After hiding, 0.5 s at scale 0.5 adds 0.25
		// s.
		_switcher.ShowPausePanel();
		Level.Run(0.5f);
		Assert.Equal((0f, 0f, true, true), (Time.timeScale, Time.time, SoundManager.MusicPaused, panel.activeSelf));
		_switcher.HidePausePanel();
		Level.Run(0.5f);
		Assert.Equal((0.5f, false, false), (Time.timeScale, SoundManager.MusicPaused, panel.activeSelf));
		Assert.InRange(Time.time, 0.249f, 0.251f);

		// With no panel, ShowPausePanel toggles: the first call pauses and the second restores
		// 0.5.
		_switcher.PausePanel = null;
		_switcher.ShowPausePanel();
		Assert.Equal(0f, Time.timeScale);
		_switcher.ShowPausePanel();
		Assert.Equal(0.5f, Time.timeScale);
	}

	[Fact]
	public void SignInFollowsTheButtonsAndThePopUpTellsWhatHappened()
	{
		var login = new GameObject("Login");
		var logout = new GameObject("Logout");
		var popUp = Engine.Prefab("PopUp");
		new GameObject("Message").transform.parent = popUp.transform;
		// The pop-up prefab gets a Message child with a Text, which is where the switcher's
		// messages appear.
		popUp.transform.GetChild(0).gameObject.AddComponent<Text>();
		(_switcher.ButtonLogin, _switcher.ButtonLogout, _switcher.PopUpMessagePrefab) = (login, logout, popUp);
		var service = (PlayGamesPlatform)Social.Active;
		// After the first frame the user counts as signed in, so only the logout button shows.
		Engine.Frame();
		Assert.Equal((true, false, true), (GM.IsUserLogged, login.activeSelf, logout.activeSelf));

		// While signed in, both calls open the service's achievements and leaderboard views
		// instead of showing the message text.
		_switcher.ShowAchievements("Sign in first");
		_switcher.ShowLeaderBoard("Sign in first");
		Assert.Equal(new[] { "achievements", "leaderboard" }, service.Shown);
		Assert.Equal("LEADERBOARD_ID_PLACEHOLDER", service.DefaultLeaderboard);

		// Logout is reported in a pop-up and swaps the buttons. A second logout says the user is
		// not logged in, and a signed-out leaderboard request shows its message without opening
		// the view.
		_switcher.Logout();
		Engine.Frame();
		Assert.Equal("You have logged out", _menu.GetComponentInChildren<Text>().text);
		Assert.Equal((true, false), (login.activeSelf, logout.activeSelf));
		_switcher.Logout();
		Assert.Equal("You are not logged", _menu.GetComponentInChildren<Text>().text);
		_switcher.ShowLeaderBoard("Sign in to see the leaderboard");
		// Only one pop-up exists at a time, because each new message replaces the last one.
		Assert.Equal(1, _menu.transform.childCount);
		Assert.Equal("Sign in to see the leaderboard", _menu.GetComponentInChildren<Text>().text);
		Assert.Equal(2, service.Shown.Count);
		_switcher.ShowAltText("Coming soon");
		Assert.Equal(1, _menu.transform.childCount);
		Assert.Equal("Coming soon", _menu.GetComponentInChildren<Text>().text);

		// Space dismisses the pop-up.
		Engine.Press(KeyCode.Space);
		Engine.Frame();
		Assert.Equal(0, _menu.transform.childCount);

		_switcher.Login();
		Engine.Frame();
		Assert.Equal((true, false, true), (GM.IsUserLogged, login.activeSelf, logout.activeSelf));
	}

	[Fact]
	public void ChosenControlsShowAndTheOthersHideAndClicksSound()
	{
		// The setup makes three control groups of two Image children each, with B starting hidden
		// and the others shown.
		foreach (var name in new[] { "J", "B", "BB" })
		{
			var control = new GameObject(name);
			for (int i = 0; i < 2; i++)
			{
				var button = new GameObject(name + i);
				button.transform.parent = control.transform;
				button.AddComponent<Image>().enabled = name != "B";
			}
		}
		// Choosing B enables its images and disables those of the other groups.
		_switcher.ChangeControlElements("B");
		Assert.All(GameObject.Find("B").GetComponentsInChildren<Image>(), image => Assert.True(image.enabled));
		Assert.All(GameObject.Find("J").GetComponentsInChildren<Image>(), image => Assert.False(image.enabled));
		Assert.All(GameObject.Find("BB").GetComponentsInChildren<Image>(), image => Assert.False(image.enabled));

		// An empty name plays nothing, so only click is played, once, at volume 1.
		_switcher.PlayClickSound("click");
		_switcher.PlayClickSound("");
		var sound = Assert.Single(SoundManager.Sounds);
		Assert.Equal(("click", 1f), (sound.Name, sound.Volume));
	}
}
