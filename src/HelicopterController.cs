/*
 * Moves a helicopter down toward a helipad in stages as the score rises, and back up if it falls.
 * It carries the player away once they board, and ends the game when the player waits at the pad
 * but can no longer earn enough to bring it low. Awake totals all points still collectable in the
 * scene and hands the totals to GameManager; score events then shrink that remainder. Each frame,
 * Update adjusts engine volume, checks the helipad, and advances a state machine in which Landing
 * and UnLanding move toward _destination and then ask CheckLevel for the next step.
 */
using UnityEngine;

public class HelicopterController : MonoBehaviour
{
    /// <summary>
    /// Score thresholds for reaching the ground, the Jumped height and the DoubleJumped height
    /// respectively.
    /// </summary>
    public int landedScore;
    public int jumpedScore;
    public int doubleJumpedScore;
    public float velocity = 30;
    public GameObject helicopter;
    public GameObject helipad;
    public GameObject player;

    private HelicopterState state;
    private HelicopterLevel waitingLevel;
    private AudioSource sound;
    private float _destination;
    /// <summary>
    /// Height of the helicopter as placed in the scene, used as ground level; Start then lifts it
    /// to the No height.
    /// </summary>
    private float _landPosition;
	/// <summary>
	/// Points still collectable; starts as the scene total and drops with each positive score
	/// event.
	/// </summary>
	private int _ScoreRemain;

    /// <summary>
    /// Values double as height offsets above the landing position: No is 200 units up, DoubleJumped
    /// 100, Jumped 30 and Landed 0.
    /// </summary>
    public enum HelicopterLevel
    {
        Landed = 0,
        Jumped = 30,
        DoubleJumped = 100,
        No = 200
    }

    public enum HelicopterState
    {
        Waiting,
        TakeOff,
        Landing,
        UnLanding
    }

    GameManager GM
    {
        get { return GameManager.Instance; }
    }

    void Awake()
    {
		// GameManager must be loaded before the score event is subscribed and the totals are set.
		if (!GM.IsLoaded) 
		{
			GM.LoadScene(null, false);
		}
		GM.OnScoreChanged += HandleOnScoreChange;
		_ScoreRemain = 0;
		GameObject[] notes = GameObject.FindGameObjectsWithTag ("Note");
		foreach(GameObject note in notes)
		{
			// Notes are weighted by object name, and names not listed add nothing. For example,
			// two Note1 and one Note3 with drums holding 20 give 2 + 10 + 20 + 15 = 47.
			switch(note.name)
			{
				case "Note1":
				_ScoreRemain += 1;
				break;
				case "Note2":
				_ScoreRemain += 5;
				break;
				case "Note3":
				_ScoreRemain += 10;
				break;
				case "Note4":
				_ScoreRemain += 15;
				break;
			}
		}
		GameObject[] drums = GameObject.FindGameObjectsWithTag ("Drum");
		int drumsScore = 0;
		foreach(GameObject drum in drums)
		{
			// Every Drum-tagged object must carry a DrumController.
			drumsScore += drum.GetComponent<DrumController>().noteCapacity;
		}
		_ScoreRemain += drumsScore;

		//последний барабан - 10 за приземление + 5 за его закрытие
		_ScoreRemain += 15;

		GM.SetTotalScore(_ScoreRemain);
		GM.SetDrumsScore(drumsScore);
		GM.SetScoreToFlyAway (jumpedScore);
    }

    
    // Use this for initialization
    void Start()
    {
		state = HelicopterState.Waiting;
		waitingLevel = HelicopterLevel.No;
        _landPosition = helicopter.transform.position.y;
		helicopter.transform.position = new Vector3(helicopter.transform.position.x, _landPosition + (int)HelicopterLevel.No ,helicopter.transform.position.z);
        sound = helicopter.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing runs without a player reference.
        if (player == null)
            return;

        ChangeSoundVolume();
        CheckPlayerOnHelipad();
		switch (state) {
		case HelicopterState.Waiting:
			// Boarding overrides everything and switches to TakeOff, which climbs every frame with
			// no further checks.
			if (CheckPlayerOnBoard()) 
			{
                    return ;
			}
            // Re-evaluated every frame while waiting, so a score change starts movement on the
            // next frame.
            state = CheckLevel();
            break;
        case HelicopterState.TakeOff:
			var height = velocity * Time.deltaTime;
			helicopter.transform.position = new Vector3(
					helicopter.transform.position.x, helicopter.transform.position.y + height,
						helicopter.transform.position.z);
			break;
        case HelicopterState.Landing:
            if (CheckPlayerOnBoard()) {
				return;
			}
			// The helicopter moves in steps of velocity times deltaTime, so it can stop slightly
			// below _destination; CheckLevel may then return Landing again to chain a further
			// descent.
			if(helicopter.transform.position.y <= _destination)
			{
				state = CheckLevel();
			}
			else 
			{
				height = velocity * Time.deltaTime;
				helicopter.transform.position = new Vector3(
					helicopter.transform.position.x, helicopter.transform.position.y - height,
						helicopter.transform.position.z);
			}
			
			break;
        case HelicopterState.UnLanding:
            if (CheckPlayerOnBoard())
			{
                return;
			}
            // Mirrors Landing upward: it climbs until reaching _destination and then asks
            // CheckLevel for the next step.
            if (helicopter.transform.position.y >= _destination)
            {
                state = CheckLevel();
            }
            else
            {
                height = velocity * Time.deltaTime;
                helicopter.transform.position = new Vector3(
                    helicopter.transform.position.x, helicopter.transform.position.y + height,
                        helicopter.transform.position.z);
            }

            break;
        }
    }

    /// <summary>
    /// Picks the next target from the current level and score. Rising one level when the score is
    /// below the current threshold is checked first; otherwise it descends one level when the score
    /// reaches the next threshold, and returns Waiting when neither applies. For example, waiting
    /// at Jumped with a score of at least jumpedScore and landedScore sets _destination to the
    /// ground and returns Landing.
    /// </summary>
    HelicopterState CheckLevel()
    {
        var value = GM.Score;

        switch (waitingLevel)
        {
            case HelicopterLevel.Landed:
                if (value < landedScore)
                {
                    _destination = _landPosition + (int)HelicopterLevel.Jumped;
                    waitingLevel = HelicopterLevel.Jumped;
                    return HelicopterState.UnLanding;
                }
                break;
            case HelicopterLevel.Jumped:
                if (value < jumpedScore)
                {
                    _destination = _landPosition + (int)HelicopterLevel.DoubleJumped;
                    waitingLevel = HelicopterLevel.DoubleJumped;
                    return HelicopterState.UnLanding;
                }
				if (value >= landedScore)
				{
					_destination = _landPosition;
					waitingLevel = HelicopterLevel.Landed;
					return HelicopterState.Landing;
				}
                break;
            case HelicopterLevel.DoubleJumped:
                if (value < doubleJumpedScore)
                {
                    _destination = _landPosition + (int)HelicopterLevel.No;
                    waitingLevel = HelicopterLevel.No;
                    return HelicopterState.UnLanding;
                }
                if (value >= jumpedScore)
                {
                    _destination = _landPosition + (int)HelicopterLevel.Jumped;
                    waitingLevel = HelicopterLevel.Jumped;
                    return HelicopterState.Landing;
                }
                break;
            case HelicopterLevel.No:
                if (value >= doubleJumpedScore)
                {
                    _destination = _landPosition + (int)HelicopterLevel.DoubleJumped;
                    waitingLevel = HelicopterLevel.DoubleJumped;
                    return HelicopterState.Landing;
                }
                break;
        }
        return HelicopterState.Waiting;
    }

    bool CheckPlayerOnBoard()
    {
        // The player counts as aboard when a child named Player exists under the helicopter's
        // transform.
        BoxCollider2D boardCollider = helicopter.GetComponent<BoxCollider2D>();
        if (boardCollider.transform.FindChild("Player") != null)
        {
            player.GetComponent<PlayerController2d>().SetHelicopterState();
            state = HelicopterState.TakeOff;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only checked while waiting. At the two upper levels, if the current score plus all remaining
    /// points is below jumpedScore, the helicopter can never come low enough, so the game ends; at
    /// DoubleJumped it also takes off.
    /// </summary>
    void CheckPlayerOnHelipad()
    {
        if (state != HelicopterState.Waiting)
            return;
        
        BoxCollider2D helipadCollider = helipad.GetComponent<BoxCollider2D>();
        if (helipadCollider.transform.FindChild("Player") != null)
        {
            switch (waitingLevel)
            {
                case HelicopterLevel.Landed:
                case HelicopterLevel.Jumped:
                    return;

                case HelicopterLevel.DoubleJumped:
                    if (GM.Score + _ScoreRemain < jumpedScore)
                    {
                        state = HelicopterState.TakeOff;
                        player.GetComponent<PlayerController2d>().SetGameOver("HelicopterAngry");
                    }
                    break;

                case HelicopterLevel.No:
                    if (GM.Score + _ScoreRemain < jumpedScore)
                    {
                        player.GetComponent<PlayerController2d>().SetGameOver("HelicopterCry");
                    }
                    break;
            }
        }
    }

    void ChangeSoundVolume()
    {
		var isOnRoof = false;
		if (sound == null)
			return;
       
		// Depends on a GameObject named Main Camera carrying a CameraController.
		isOnRoof = GameObject.Find ("Main Camera").GetComponent<CameraController> ().IsOnRoof ();
		if (!isOnRoof) {
			sound.volume = 0f;
			return;
		}
		if (waitingLevel == HelicopterLevel.No) {
			sound.volume = 0f;
			return;
		}
        
		// Volume drops with the square of horizontal distance: 500 units away gives 1 - 0.25 =
		// 0.75.
		sound.volume = 1 - (Mathf.Pow ((player.transform.position.x - helicopter.transform.position.x) / 1000, 2));
    }

	/// <summary>
	/// Subscribed in Awake; zero and negative values leave the remainder unchanged.
	/// </summary>
	public void HandleOnScoreChange (int score)
	{
		if (score > 0) {
			_ScoreRemain -= score;
		}
	}

   
}
