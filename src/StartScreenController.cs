using UnityEngine;

public class StartScreenController : MonoBehaviour {

	private GameManager GM { get { return GameManager.Instance; } }

	//Awake Called when the script instance is being loaded.
	//Start Called on the frame when a script is enabled just before any of the Update methods are called the first time.
	
	void Awake () 
	{
		// Makes sure GameManager has loaded before this screen runs, as the hero does in its
		// Awake.
		if (!GM.IsLoaded)
		{
			GM.LoadScene(null, false);
		}
	}

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
