using Prime31;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: opens the start screen, clicks Level01 as the menu button does, builds a small Level01 and
/// plays it with the right axis held and one jump, printing the HUD once a second.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Level.Clear();
		SceneManager.LoadScene("StartScreen");
		var menu = new GameObject("Menu");
		menu.AddComponent<StartScreenController>();
		var switcher = menu.AddComponent<SwitchScenesController>();
		Level.Run(0.5f);
		System.Console.WriteLine("Start screen: music " + SoundManager.CurrentMusic + ", signed in " + GameManager.Instance.IsUserLogged);

		switcher.LoadScene("Level01");
		Object.Destroy(menu);
		Level.Run(0.1f);
		System.Console.WriteLine("Scene " + SceneManager.GetActiveScene().name + ", state " + GameManager.Instance.GameState);

		Level.Box("Ground", 500, -10, 1000, 20);
		Level.Box("Wall", 1000, 50, 20, 100);
		var hero = Level.Hero(40, 0);
		var camera = Level.MainCamera(hero.transform, 1000, 400);
		for (int i = 1; i <= 4; i++)
		{
			Level.Pickup("Note" + i, "Note", 80 + i * 100, 8);
		}
		Level.Pickup("Letter3", "Letter", 700, 8);

		// The level's notes and letters hand the hero's touch to him, as their objects do in the game.
		hero.GetComponent<CharacterController2D>().onTriggerEnterEvent += col =>
		{
			if (col.gameObject.tag == "Note") hero.GetNote(col.gameObject);
			if (col.gameObject.tag == "Letter") hero.GetLetter(col.gameObject);
		};

		Engine.SetAxis("Horizontal", 1);
		for (int second = 1; second <= 8; second++)
		{
			if (second == 3)
			{
				Engine.PressButton("Jump");
			}
			Level.Run(1);
			System.Console.WriteLine("time " + camera.timeText.text + "  notes " + camera.notesText.text + camera.notesTotalText.text
				+ "  hero x " + hero.transform.position.x.ToString("0") + " y " + hero.transform.position.y.ToString("0"));
		}

		var gm = GameManager.Instance;
		System.Console.WriteLine("GameManager: state " + gm.GameState + ", level " + gm.Level + ", score " + gm.Score
			+ ", time " + gm.Time.ToString(@"mm\:ss") + ", letters " + string.Join(" ", System.Array.ConvertAll(gm.Letters, l => l ? "x" : "-")));
	}
}
