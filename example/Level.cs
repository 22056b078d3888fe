using Prime31;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds in code the objects that a level's scene holds in the game: ground, the hero, the camera with
/// its HUD, notes and letters. The example and the tests use it.
/// </summary>
public static class Level
{
	/// <summary>Empties the scene, the sounds and the GameManager, as a fresh start of the game would.</summary>
	public static void Clear()
	{
		Engine.Reset();
		SoundManager.Reset();
		GameManager.Instance.OnApplicationQuit();
	}

	/// <summary>Runs frames of 1/60 s for the given seconds.</summary>
	public static void Run(float seconds)
	{
		for (int i = 0; i < (int)(seconds * 60 + 0.5f); i++)
		{
			Engine.Frame(1f / 60f);
		}
	}

	public static GameObject Box(string name, float x, float y, float width, float height, string layer = "Default")
	{
		var box = new GameObject(name) { layer = LayerMask.NameToLayer(layer) };
		box.transform.position = new Vector3(x, y, 0);
		box.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
		return box;
	}

	public static AudioClip Clip(string name)
	{
		return new AudioClip { name = name };
	}

	/// <summary>The hero: a 16 x 32 box named Player on layer Player, standing with his feet at y.</summary>
	public static PlayerController2d Hero(float x, float y)
	{
		var hero = Box("Player", x, y + 16, 16, 32, "Player");
		hero.tag = "Player";
		hero.AddComponent<SpriteRenderer>();
		hero.AddComponent<Animator>();
		hero.AddComponent<AudioSource>();
		var audio = hero.AddComponent<AudioController>();
		foreach (var field in typeof(AudioController).GetFields())
		{
			if (field.FieldType == typeof(AudioClip)) field.SetValue(audio, Clip(field.Name));
		}
		var controller = hero.AddComponent<CharacterController2D>();
		controller.platformMask = LayerMask.GetMask("Default");
		controller.oneWayPlatformMask = LayerMask.GetMask("OneWayPlatform");
		hero.AddComponent<MovingPlatformController>();
		return hero.AddComponent<PlayerController2d>();
	}

	public static Text Label(string name, Transform parent)
	{
		var label = new GameObject(name);
		label.transform.parent = parent;
		return label.AddComponent<Text>();
	}

	/// <summary>The Main Camera following the target inside a box of the given size, with the HUD texts.</summary>
	public static CameraController MainCamera(Transform target, float width, float height)
	{
		var camera = new GameObject("Main Camera") { tag = "MainCamera" };
		camera.transform.position = target.position;
		camera.AddComponent<Camera>().orthographicSize = 90;
		var bounds = Box("Camera Bounds", width / 2, height / 2, width, height, "Ignore Raycast");
		bounds.GetComponent<BoxCollider2D>().isTrigger = true;

		var hud = new GameObject("HUD").transform;
		var letters = new GameObject("Letters").transform;
		letters.parent = hud;
		for (int i = 1; i <= 5; i++)
		{
			var letter = new GameObject("Letter" + i).transform;
			letter.parent = letters;
			Label("Image", letter).gameObject.AddComponent<Image>().enabled = false;
		}
		var overlay = new GameObject("Camera Color");
		overlay.transform.parent = hud;
		overlay.AddComponent<Animator>();

		camera.SetActive(false);
		var cc = camera.AddComponent<CameraController>();
		cc.target = target;
		cc.Bounds = bounds.GetComponent<BoxCollider2D>();
		cc.Margin = new Vector2(40, 40);
		cc.Smoothing = new Vector2(5, 5);
		cc.timeText = Label("Time", hud);
		cc.timeChangeText = Label("Time Change", hud);
		cc.notesText = Label("Notes", hud);
		cc.notesChangeText = Label("Notes Change", hud);
		cc.notesTotalText = Label("Notes Total", hud);
		cc.letterPanel = letters;
		cc.CameraColorImage = overlay.AddComponent<Image>();
		camera.SetActive(true);
		return cc;
	}

	/// <summary>A collectable (tag Note or Letter) named as the game names it, a trigger on layer Notes.</summary>
	public static GameObject Pickup(string name, string tag, float x, float y)
	{
		var pickup = Box(name, x, y, 8, 8, "Notes");
		pickup.tag = tag;
		pickup.GetComponent<BoxCollider2D>().isTrigger = true;
		return pickup;
	}
}
