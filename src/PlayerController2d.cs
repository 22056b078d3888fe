/*
 * Drives the player character each frame: it reads input through CnInputManager, runs a two-pass
 * state machine over MovementState that first picks a transition and then moves the Prime31
 * CharacterController2D, and reports elapsed time to GameManager. Other objects call its public
 * methods to report hazards, pickups, water and game-over causes. Those methods set the shared
 * flags _injured, _blinking, _disabled and _invisible, which later Update calls read, and they
 * schedule their own undoing with Invoke. A water respawn takes over Update until WaterRespawn
 * returns true. Game-over sequences are timed with InvokeRealTime because Time.timeScale is
 * lowered while they play.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System.Collections;
using System.Collections.Generic;

using Prime31;
using CnControls;

/// <summary>
/// Start fetches Animator, CharacterController2D, BoxCollider2D and SpriteRenderer from this
/// object, and later code uses them without null checks; AudioController may be absent, since each
/// use of it is null-checked.
/// </summary>
public class PlayerController2d : MonoBehaviour {

	/// <summary>
	/// CreateHeart instantiates this prefab when an arrow hits; if it is left empty, no heart is
	/// shown.
	/// </summary>
	[Tooltip("Prefab of heart, which Hero generate on collide with arrow.\n\nПрефаб сердца, которое появляется у героя при попадании в него стрелы.")]
	public Object heartPrefab;

	private SpriteRenderer _sprite;

	private CharacterController2D _controller;
	private AudioController _audioController;
	private BoxCollider2D _collider;
	private Animator _animator;
	private RaycastHit2D _lastControllerColliderHit;
	private Vector3 _velocity;
	/// <summary>
	/// Holds the single live heart; while it is non-null CreateHeart spawns nothing, and after
	/// DestroyHeart Unity's null check treats it as null again.
	/// </summary>
	private GameObject _Heart;

	/// <summary>
	/// True only while the player's collider lies horizontally inside a Ladder-tagged trigger; the
	/// state machine needs it to enter or stay on a ladder.
	/// </summary>
	private bool _canClimb;
	/// <summary>
	/// Blocks further damage from all three injury methods until SetInjuredFalse runs.
	/// </summary>
	private bool _injured;
	private bool _blinking;
	/// <summary>
	/// When set, Update zeroes all input and damage methods return early; GameOver leaves it set.
	/// </summary>
	private bool _disabled;
	/// <summary>
	/// Stops Blinking from re-enabling a hidden sprite once blinking has ended.
	/// </summary>
	private bool _invisible;
	/// <summary>
	/// Sign of the last nonzero horizontal input; used to mirror the heart.
	/// </summary>
	private bool _directionRight;
	/// <summary>
	/// Lets only the first GetStar call score; it is never reset here.
	/// </summary>
	private bool _starCatched;

	[Header ("Movement config")]
	[Tooltip("How fast do we change direction in ground? Higher means faster. Default value is 10.\n\nКак быстро меняется направление движения на земле. Чем выше значение, тем быстрее. Значение по умолчанию 20.")]
	public float groundDamping = 20f; // how fast do we change direction in ground? higher means faster.
	[Tooltip("How fast do we change direction in air? Higher means faster. Default value is 5.\n\nКак быстро меняется направление движения в воздухе. Чем выше значение, тем быстрее. Значение по умолчанию 5.")]
	public float inAirDamping = 5f;
	[Tooltip("Run velocity. Default value is 120.\n\nСкорость бега. Значение по умолчанию 120.")]
	public float runVelocity = 120f;
	[Tooltip("Jump velocity. Default value is 250.\n\nСкорость прыжка. Значение по умолчанию 250.")]
	public float jumpVelocity = 250f;
	[Tooltip("Ladder climb velocity. Default value is 60.\n\nСкорость движения по лестнице. Значение по умолчанию 60.")]
	public float climbVelocity = 60f;
	[Tooltip("Initial fall velocity in air. Default value is -25.\n\nНачальная скорость падения в воздухе. Значение по умолчанию -800.")]
	public float fallAcceleration = -800f;
	[Tooltip("Initial fall velocity in water. Default value is -25.\n\nНачальная скорость падения в воде. Значение по умолчанию -25.")]
	public float waterFallAcceleration = -25f;

	/// <summary>
	/// Sorting order used outside ladder states; ladder states drop the sprite to order 1 and
	/// restore this value on leaving.
	/// </summary>
	[HideInInspector]
	public int order = 30;

	private float _blinkTime;
	private float _respawnTime;
	/// <summary>
	/// Multiplier on the time CalcTime reports: 1 normally and 1.5 in blue water; whether it
	/// differs from 1 is also passed to GameManager as a flag.
	/// </summary>
	private float _inBlueWaterTimeAcceleration = 1f;
	private GameObject _respawnPoint;
	private AudioSource _respawnAudioSource;

	enum MovementState
	{
		Platform = 0,
		Ladder = 1,
		JumpFromLadder = 2,
		JumpOnLadder = 3,
		Helicopter = 4,
		WaterRespawn = 5,
		Drum = 6,
		GameOver = 7
	}
	/// <summary>
	/// Read by both switches in Update; CalcTime also stops reporting time in Helicopter and
	/// GameOver.
	/// </summary>
	MovementState _movementState;

	private GameManager GM { get { return GameManager.Instance; } }
	
	void Awake()
	{
		// Done in Awake, so the manager is loaded before this component's Start and Update call
		// into GM.
		if (!GM.IsLoaded)
		{
			GM.LoadScene(null, false);
		}
	}

	// Use this for initialization
	void Start ()
	{
		_animator = GetComponent<Animator>();
		_controller = GetComponent<CharacterController2D>();
		_audioController = GetComponent<AudioController>();
		_collider = GetComponent<BoxCollider2D>();
		_sprite = GetComponent<SpriteRenderer>();

		// listen to some events for illustration purposes
		_controller.onControllerCollidedEvent += onControllerCollider;
		// Ladder overlap is tracked through the stay and exit events, so _canClimb is recomputed
		// on every stay callback while the player overlaps a ladder.
		_controller.onTriggerStayEvent += onTriggerStayEvent;
		_controller.onTriggerExitEvent += onTriggerExitEvent;

		_starCatched = false;

		_movementState = MovementState.Platform;

		_sprite.sortingOrder = order;
		_directionRight = true;
	}


	void onControllerCollider(RaycastHit2D hit)
	{
		// bail out on plain old ground hits cause they arent very interesting
		if (hit.normal.y == 1f)
			return;
	}

	void onTriggerEnterEvent(Collider2D col)
	{
		if (col.gameObject.tag == "Ladder")
		{
			_canClimb = true;
		}
	}


	void onTriggerStayEvent(Collider2D col)
	{
		if (col.gameObject.tag == "Ladder")
		{
			// For example, a player spanning x 10..18 on a ladder spanning 8..20 gets true, but a
			// player spanning 6..14 gets false even though the two overlap.
			_canClimb = (_collider.bounds.min.x >= col.bounds.min.x && _collider.bounds.max.x <= col.bounds.max.x);
		}
	}


	void onTriggerExitEvent(Collider2D col)
	{
		if (col.gameObject.tag == "Ladder")
		{
			_canClimb = false;
		}
	}



	// the Update loop contains a very simple example of moving the character around and controlling the animation
	void Update()
	{
		// Runs before the early returns below, so time is still reported on frames spent in a
		// water respawn.
		CalcTime();

		// For debug movement scene
		if (Input.GetKeyDown(KeyCode.R))
		{
			// R reloads the active scene and F forces a win; each ends this frame at once.
			GM.LoadScene(SceneManager.GetActiveScene().name, false);
			return;
		}

		// For debug movement scene and levels
		if (Input.GetKeyDown(KeyCode.F))
		{
			GM.SetWinLevel();
			return;
		}

		// Runs before the respawn gate, so the sprite keeps flashing while WaterRespawn holds
		// control.
		Blinking();

		//waiting on water respawn
		if (!WaterRespawn())
		{
			return;
		}

		float verticalInput = CnInputManager.GetAxisRaw("Vertical");
		float horizontalInput = CnInputManager.GetAxisRaw("Horizontal");
		bool isJump = CnInputManager.GetButtonDown("Jump") || Input.GetKeyDown(KeyCode.Space);

		// Facing is updated before the disabled check below, so it still follows input while
		// control is off, and it keeps its last value when input is zero.
		if (horizontalInput != 0f)
		{
			_directionRight = horizontalInput > 0f;
		}

		// Zeroed input still flows through both switches, so gravity keeps acting while the player
		// is disabled.
		if (_disabled)
		{
			verticalInput = 0f;
			horizontalInput = 0f;
			isJump = false;
			_animator.SetFloat("Current Speed", 0f);
		}

		// This pass only picks transitions; the second switch then moves the character in whatever
		// state this one leaves, so a transition takes effect in the same frame.
		switch (_movementState)
		{
			case MovementState.Helicopter:
				break;

			case MovementState.GameOver:
				break;

			case MovementState.Platform:
				// Probes one unit up from the collider's centre and, below, one unit down from its
				// bottom, both offset 1 unit left and hitting only the Ladder layer, to see
				// whether the ladder continues in the pressed direction.
				Vector2 rayUp = new Vector2(_collider.bounds.center.x - 1, _collider.bounds.center.y);
				int layerUp = LayerMask.GetMask("Ladder");
				RaycastHit2D hitUp = Physics2D.Raycast(rayUp, Vector2.up, 1f, layerUp);
				bool isLadderUp = hitUp.collider != null;
				Debug.DrawRay(rayUp, Vector2.up, Color.blue);

				Vector2 rayDown = new Vector2(_collider.bounds.center.x - 1, _collider.bounds.min.y);
				int layerDown = LayerMask.GetMask("Ladder");
				RaycastHit2D hitDown = Physics2D.Raycast(rayDown, -Vector2.up, 1f, layerDown);
				bool isLadderDown = hitDown.collider != null;
				Debug.DrawRay(rayDown, -Vector2.up, Color.blue);

				// Entering needs both _canClimb and a ladder in the pressed direction; pressing
				// down also ignores one-way platforms this frame, so the player can pass through a
				// platform onto the ladder below it.
				if (_canClimb && verticalInput > 0f && isLadderUp)
				{
					_movementState = MovementState.Ladder;
					_sprite.sortingOrder = 1;
				}
				else
				if (_canClimb && verticalInput < 0f && isLadderDown)
				{
					_movementState = MovementState.Ladder;
					_sprite.sortingOrder = 1;
					_controller.ignoreOneWayPlatformsThisFrame = true;
				}
				break;

			case MovementState.Ladder:
				// Leaving comes first: landing, or moving outside the ladder's span, returns to
				// Platform before any jump input is checked.
				if (_controller.isGrounded || !_canClimb)
				{
					_movementState = MovementState.Platform;
					_sprite.sortingOrder = order;
					_animator.SetBool("Is Climbing", false);
				}
				else
				if (isJump && horizontalInput != 0f)
				{
					_movementState = MovementState.JumpFromLadder;
					_animator.SetBool("Is Climbing", false);
					_velocity.y = jumpVelocity;
				}
				else
				if (isJump && verticalInput > 0f && horizontalInput == 0f)
				{
					_movementState = MovementState.JumpOnLadder;
					_velocity.y = jumpVelocity;
				}
				break;

			case MovementState.JumpFromLadder:
				if (_controller.isGrounded)
				{
					_movementState = MovementState.Platform;
					_sprite.sortingOrder = order;
				}
				break;

			case MovementState.JumpOnLadder:
				// Once the hop stops rising (velocity.y <= 0) while still within the ladder, the
				// player grabs it again; drifting off the ladder drops to Platform instead.
				if (_velocity.y <= 0f && _canClimb)
				{
					_movementState = MovementState.Ladder;
					_sprite.sortingOrder = 1;
					_animator.SetBool("Jump On Ladder", false);
				}
				else
				if (!_canClimb)
				{
					_movementState = MovementState.Platform;
					_sprite.sortingOrder = order;
					_animator.SetBool("Jump On Ladder", false);
					_animator.SetBool("Is Climbing", false);
				}
				else
				{
					_animator.SetBool("Jump On Ladder", true);
				}
				break;
		}


		switch (_movementState)
		{
			case MovementState.Helicopter:
				// Falls under gravity until grounded and then stays put; input is ignored in this
				// state.
				if (!_controller.isGrounded)
				{
					_velocity.y += fallAcceleration * Time.deltaTime;
					Vector3 newMove = _velocity * Time.deltaTime;
					_controller.move(newMove);
				}
				break;

			case MovementState.GameOver:
				break;

			case MovementState.Platform:
				_animator.SetFloat("Current Speed", horizontalInput);
				if (horizontalInput != 0f)
				{
					_animator.SetFloat("Previous Speed", horizontalInput);
				}

				_velocity.x = horizontalInput * runVelocity;
				// apply gravity before moving
				if (_controller.isGrounded && isJump)
				{
					_velocity.y = jumpVelocity;
				}
				else
				if (_controller.isGrounded)
				{
					_velocity.y = fallAcceleration * Time.deltaTime;
				}
				else
				{
					_velocity.y += fallAcceleration * Time.deltaTime;
				}
				// _velocity is in units per second; scaling by deltaTime gives this frame's
				// displacement.
				Vector3 platformVelocity = _velocity * Time.deltaTime;

				// finally move and check for grounding
				_controller.move(platformVelocity);
				break;

			case MovementState.Ladder:
				// Climbing velocity is set straight from input with no gravity, so releasing input
				// holds the player still on the ladder.
				_velocity = new Vector2(horizontalInput, verticalInput) * climbVelocity;
				Vector3 deltaVelocity = _velocity * Time.deltaTime;

				// Platform Ladder Edges move
				_controller.ignoreOneWayPlatformsThisFrame = true;
				_controller.platformMask |= LayerMask.GetMask("Ladder Edges");
				_controller.ignoreOneWayPlatformsThisFrame = true;
				Vector3 deltaHorizontal = new Vector3(deltaVelocity.x, 0, deltaVelocity.z);
				_controller.move(deltaHorizontal);
				_controller.platformMask &= ~LayerMask.GetMask("Ladder Edges");
				_controller.ignoreOneWayPlatformsThisFrame = true;

				Vector3 deltaVertical = new Vector3(0, deltaVelocity.y, deltaVelocity.z);
				_controller.move(deltaVertical);

				_animator.SetBool("Is Climbing", true);
				// Only vertical movement counts as climbing motion for the animator; sideways
				// movement on the ladder sends 0.
				_animator.SetFloat("Climb Movement", (deltaVelocity.y == 0) ? 0 : 1);
				break;

			case MovementState.JumpFromLadder:
				// After leaving a ladder the player steers at full run speed and falls under
				// gravity until grounded.
				_velocity.y += fallAcceleration * Time.deltaTime;
				_animator.SetFloat("Current Speed", horizontalInput);
				if (horizontalInput != 0f)
				{
					_animator.SetFloat("Previous Speed", horizontalInput);
				}
				_velocity.x = horizontalInput * runVelocity;
				Vector3 fromVelocity = _velocity * Time.deltaTime;

				_controller.move(fromVelocity);
				break;

			case MovementState.JumpOnLadder:
				_animator.SetFloat("Current Speed", horizontalInput);
				if (horizontalInput != 0f)
				{
					_animator.SetFloat("Previous Speed", horizontalInput);
				}
				_animator.SetFloat("Current Speed", horizontalInput);
				// Horizontal velocity is forced to zero, so the hop along the ladder goes straight
				// up and down.
				_velocity.x = 0f;
				_velocity.y += fallAcceleration * Time.deltaTime;
				Vector3 onVelocity = _velocity * Time.deltaTime;

				_controller.move(onVelocity);
				break;

			case MovementState.Drum:
				if (_disabled)
				{
				}
				else
				{
					_animator.SetFloat("Current Speed", horizontalInput);
					if (horizontalInput != 0f)
					{
						_animator.SetFloat("Previous Speed", horizontalInput);
					}

					// A grounded jump is the only movement in Drum: SetDrumState(false) switches
					// to Platform, this frame applies one jump step, and later frames run under
					// Platform.
					if (_controller.isGrounded && isJump)
					{
						SetDrumState(false);
						_velocity.x = horizontalInput * runVelocity;
						_velocity.y = jumpVelocity;
						Vector3 drumVelocity = _velocity * Time.deltaTime;
						_controller.move(drumVelocity);
					}
				}
				break;
		}
	}

	void horizontalMovement(float horizontalInput)
	{
		bool isJump = CnInputManager.GetButtonDown("Jump") || Input.GetKeyDown(KeyCode.Space);

		_animator.SetFloat("Current Speed", horizontalInput);
		if (horizontalInput != 0f)
		{
			_animator.SetFloat("Previous Speed", horizontalInput);
		}

		_velocity.x = horizontalInput * runVelocity;

		if (_controller.isGrounded && isJump)
		{
			_velocity.y = jumpVelocity;
		}
		Vector3 platformVelocity = _velocity * Time.deltaTime;
		_controller.move(platformVelocity);

		// if grounded zero out our velocity
		if (_controller.isGrounded)
		{
			_velocity.y = 0;
		}
		_velocity.y += fallAcceleration * Time.deltaTime;
	}

	/// <summary>
	/// Called every Update: while _blinking it toggles sprite visibility every 0.2 s, i.e. 2.5
	/// on/off cycles per second; after blinking ends it shows the sprite again unless _invisible is
	/// set.
	/// </summary>
	public void Blinking()
	{
		if (_blinking)
		{
			if (_blinkTime >= 0.2f)
			{
				_sprite.enabled = !_sprite.enabled;
				_blinkTime = 0f;
			}
			_blinkTime += Time.deltaTime;
		}
		else
		{
			if (!_sprite.enabled && !_invisible)
			{
				_sprite.enabled = true;
			}
		}
	}

	/// <summary>
	/// Starts a game-over sequence once; later calls return as soon as the state is GameOver. Every
	/// source, including an unrecognised one, ends in GameOver with input disabled, except
	/// whiteGirl while injured or disabled, which returns before any change.
	/// </summary>
	public void SetGameOver(string source)
	{
		if (_movementState == MovementState.GameOver)
		{
			return;
		}

		if (source == "Win")
		{
			CameraFadingAnimation(Color.black, 3);
			InvokeRealTime("SetWinLevel", 1);
		}
		else
		if (source == "whiteGirl")
		{
			if (_injured || _disabled)
			{
				return;
			}

			if (_audioController != null && !string.IsNullOrEmpty(source))
			{
				_audioController.Play(source);
			}

			// Scheduled steps below use InvokeRealTime, which counts unscaled time, so they still
			// fire while the game is almost paused.
			Time.timeScale = GameManager.TimeScaleAlmostPause;

			CameraDangerAnimation(Color.red);
			// Fade after 3 s and the lose screen after 6 s of real time.
			InvokeRealTime("CameraFadingAnimation", 3);
			InvokeRealTime("GameOverWedding", 6);
		}
		else
		if (source == "HelicopterAngry")
		{
			// This branch does not lower timeScale at once; the fade it schedules after 5 s does,
			// and the screen follows at 8 s.
			InvokeRealTime("CameraFadingAnimation", 5);
			InvokeRealTime("GameOverHelicopterAngry", 8);
		}
		else
		if (source == "HelicopterCry")
		{
			CameraFadingAnimation();
			InvokeRealTime("GameOverHelicopterCry", 3);
		}
		_movementState = MovementState.GameOver;
		_disabled = true;
	}

	public void CameraDangerAnimation (Color color, float time = 0)
	{
		// The camera object is looked up by the name "Main Camera" on every call.
		CameraController cc = GameObject.Find("Main Camera").GetComponent<CameraController>();
		if (cc != null)
		{
			cc.StartBlinkScene(time, color, 1);
		}
	}
	public void CameraFadingAnimation ()
	{
		CameraFadingAnimation(Color.black, 1);
	}
	/// <summary>
	/// Stops the run animation and blinking and nearly pauses time before the camera fades.
	/// </summary>
	public void CameraFadingAnimation (Color color, float speed)
	{
		_animator.SetFloat("Current Speed", 0f);
		_blinking = false;
		Time.timeScale = GameManager.TimeScaleAlmostPause;

		CameraController cc = GameObject.Find("Main Camera").GetComponent<CameraController>();
		if (cc != null)
		{
			cc.CameraFadingScene(color, speed);
		}
	}
	void GameOverWedding()
	{
		// Each ending restores normal timeScale before handing off to GameManager, so the next
		// screen does not run almost paused.
		Time.timeScale = 1f;
		GM.SetLoseLevel(EGameLose.GameOverScreenWedding);
	}
	void GameOverHelicopterAngry()
	{
		Time.timeScale = 1f;
		GM.SetLoseLevel(EGameLose.GameOverScreenAngry);
	}
	void GameOverHelicopterCry()
	{
		Time.timeScale = 1f;
		GM.SetLoseLevel(EGameLose.GameOverScreenCry);
	}

	public void InvokeRealTime (string functionName, float delay)
	{
		StartCoroutine(InvokeRealTimeHelper(functionName, delay));
	}

	/// <summary>
	/// Unlike MonoBehaviour.Invoke, which counts scaled time, this counts unscaled time; while
	/// timeScale is 0.0001 or lower nothing accumulates, so a full pause holds the pending call.
	/// </summary>
	private IEnumerator InvokeRealTimeHelper (string functionName, float delay)
	{
		float timeElapsed = 0f;

		while (timeElapsed < delay)
		{
			timeElapsed += Time.unscaledDeltaTime * ((Time.timeScale > 0.0001f) ? 1 : 0);
			yield return null;
		}

		// SendMessage calls the named method, with no argument, on every MonoBehaviour on this
		// object.
		SendMessage(functionName);
	}


	public void SetDrumState (bool isOnDrum)
	{
		// Drum is entered only when grounded; any other call, including one with false from a
		// ladder state, forces Platform.
		_movementState = (isOnDrum && _controller.isGrounded) ? MovementState.Drum : MovementState.Platform;
	}

	public bool IsDisabled()
	{
		return _disabled;
	}

	public void SetHelicopterState()
	{
		_movementState = MovementState.Helicopter;
		_animator.SetFloat("Current Speed", 0f);
		_blinking = false;
	}

	public void SetGreenWaterMode(bool inWater)
	{
		CameraController cc = GameObject.Find("Main Camera").GetComponent<CameraController>();
		if (inWater)
		{
			if (_audioController != null)
			{
				_audioController.Play("waterIn");
			}
			// Entry halves run speed and exit doubles it, e.g. 120 to 60 and back to 120, so
			// entries and exits must alternate to restore the original speed.
			runVelocity *= 0.5f;
			if (cc != null)
			{
				cc.AddCurrentMusicSpeed(-20f);
			}
		}
		else
		{
			if (_audioController != null)
			{
				_audioController.Play("waterOut");
			}
			runVelocity /= 0.5f;
			if (cc != null)
			{
				cc.AddCurrentMusicSpeed(0);
			}
		}
	}

	public void SetBlueWaterMode(bool inWater)
	{
		CameraController cc = GameObject.Find("Main Camera").GetComponent<CameraController>();
		if (inWater)
		{
			if (_audioController != null)
			{
				_audioController.Play("waterIn");
			}
			// Makes CalcTime report time 1.5 times faster while in blue water.
			_inBlueWaterTimeAcceleration = 1.5f;
			if (cc != null)
			{
				cc.AddCurrentMusicSpeed(20f);
			}
		}
		else
		{
			if (_audioController != null)
			{
				_audioController.Play("waterOut");
			}
			_inBlueWaterTimeAcceleration = 1f;
			if (cc != null)
			{
				cc.AddCurrentMusicSpeed(0);
			}
		}
	}

	/// <summary>
	/// Ignored while injured or disabled. The arrow is destroyed unless the object is named Cupid;
	/// control comes back at 2 s together with blinking and injury, the colour returns at 0.5 s,
	/// and the heart lasts 0.9 s, all on scaled time through Invoke.
	/// </summary>
	public void SetCupidArrowInjured(GameObject arrow)
	{
		if (_injured || _disabled)
		{
			return;
		}

		if (_audioController != null)
		{
			_audioController.Play("arrow");
		}

		if (arrow.name != "Cupid")
		{
			Destroy(arrow);
		}

		_injured = true;
		_blinking = true;
		_blinkTime = 0f;
		_sprite.color = Color.red;
		SetEnabledFalse();
		Invoke("SetColorWhite", 0.5f);
		Invoke("SetBlinkingFalse", 2);
		Invoke("SetInjuredFalse", 2);
		Invoke("SetEnabledTrue", 2);

		if (_audioController != null)
		{
			_audioController.Play("sing");
		}
		CreateHeart();
		Invoke("DestroyHeart", 0.9f);
		GM.GetSteppedAchievement("ACHIEVEMENT_ID_ARROW", 1);
	}

	public void SetGirlInjured(GameObject girl)
	{
		if (_injured || _disabled)
		{
			return;
		}

		// A fatal girl ends the game through SetGameOver; otherwise the player loses gc.Note
		// points and blinks, but keeps control.
		GirlController gc = girl.GetComponent<GirlController>();

		GM.GetSteppedAchievement("ACHIEVEMENT_ID_GIRL", 1);
		if (gc.Fatal)
		{
			GM.GetAchievement("ACHIEVEMENT_ID_GIRL_DEATH");
			SetGameOver("whiteGirl");
			return;
		}
		LoseNote(gc.Note);

		if (_audioController != null)
		{
			_audioController.Play("girl");
		}

		_injured = true;
		_blinking = true;
		_blinkTime = 0f;
		_sprite.color = Color.red;
		Invoke("SetColorWhite", 0.5f);
		Invoke("SetBlinkingFalse", 2);
		Invoke("SetInjuredFalse", 2);
	}

	public void SetLaserInjured(GameObject laser)
	{
		if (_injured || _disabled)
		{
			return;
		}

		// The time penalty is applied first, so a laser without a SpriteRenderer still costs time
		// and plays its sound, but causes no flash, blinking or injury.
		LaserController lc = laser.GetComponent<LaserController>();
		if (lc != null)
		{
			GM.ChangeTime(lc.Penalty, false, true);
		}

		if (_audioController != null)
		{
			_audioController.Play("laser");
		}

		SpriteRenderer laserRenderer = laser.GetComponent<SpriteRenderer>();
		if (laserRenderer == null)
		{
			return;
		}
		CameraDangerAnimation(laserRenderer.color, 2);

		_injured = true;
		_blinking = true;
		_blinkTime = 0f;

		Invoke("SetColorWhite", 0.5f);
		// Laser recovery lasts 2.5 s, longer than the 2 s for arrows and girls.
		Invoke("SetBlinkingFalse", 2.5f);
		Invoke("SetInjuredFalse", 2.5f);

		GM.GetSteppedAchievement("ACHIEVEMENT_ID_LASER", 1);
	}

	void SetInjuredFalse()
	{
		_injured = false;
	}

	public void SetEnabledTrue()
	{
		_disabled = false;
	}

	public void SetEnabledFalse()
	{
		_disabled = true;
	}

	public void SetInvisibleTrue()
	{
		_invisible = true;
	}

	public void SetInvisibleFalse()
	{
		_invisible = false;
	}

	void SetBlinkingFalse()
	{
		_blinking = false;
		// Shows the sprite even when _invisible is set, unlike the end-of-blink path in Blinking.
		_sprite.enabled = true;
	}

	void SetColorWhite()
	{
		_sprite.color = Color.white;
	}

	public void GetNote(GameObject note)
	{
		int ammount = 0;
		// Note names map to points 1, 5, 10 and 15; any other name scores 0 but is still
		// destroyed.
		switch (note.name)
		{
			case "Note1":
				ammount = 1;
				break;
			case "Note2":
				ammount = 5;
				break;
			case "Note3":
				ammount = 10;
				break;
			case "Note4":
				ammount = 15;
				break;
		}
		GM.ChangeScore(ammount);
		Destroy(note);

		if (_audioController != null)
		{
			// Destroy takes effect at the end of the frame, so the name is still readable here;
			// e.g. "Note3" plays "note3".
			_audioController.Play(note.name.ToLower());
		}
	}

	void LoseNote(int count)
	{
		GM.ChangeScore(-count);
	}

	public void GetLetter(GameObject letter)
	{
		GM.ChangeLetter(letter.name);
		Destroy(letter);

		if (_audioController != null)
		{
			_audioController.Play("letter");
		}
	}

	public void GetStar(GameObject star)
	{
		// Only the first star scores 15 and grants the achievement; later stars do nothing.
		if (_starCatched)
		{
			return;
		}

		GM.ChangeScore(15);
		ColorStarController starColor = star.GetComponent<ColorStarController>();

		if (starColor != null)
		{
			starColor.MakeAWish(transform.position);
		}

		if (_audioController != null)
		{
			_audioController.Play("note4");
		}
		_starCatched = true;
		GM.GetAchievement("ACHIEVEMENT_ID_STAR");
	}

	/// <summary>
	/// Has two roles. Called with a water collider, it starts a respawn. Called with nothing from
	/// Update, it advances one frame and returns true only when no respawn is running or one has
	/// just finished. The stages are: sink until grounded, teleport and charge time while blinking,
	/// then wait a little over 2 s.
	/// </summary>
	public bool WaterRespawn(GameObject collider = null)
	{
		string colliderName = (collider != null) ? collider.name : null;
		if (!string.IsNullOrEmpty(colliderName))
		{
			// The respawn point is found by name, e.g. an object named Pit Collider looks up Pit
			// Point; if none exists, no respawn starts.
			_respawnPoint = GameObject.Find(colliderName.Replace("Collider", "Point"));
			if (_respawnPoint == null)
			{
				return false;
			}

			_movementState = MovementState.WaterRespawn;
			_velocity.y = waterFallAcceleration * Time.deltaTime;
			_respawnTime = 0f;
			_blinkTime = 0f;

			// Disabling the Animator freezes the pose until the respawn ends.
			GetComponent<Animator>().enabled = false;

			_respawnAudioSource = collider.GetComponent<AudioSource>();
			if (_respawnAudioSource != null)
			{
				_respawnAudioSource.Play();
			}

			return false;
		}
		
		if (_movementState != MovementState.WaterRespawn)
		{
			return true;
		}

		if (!_controller.isGrounded)
		{
			_velocity.x = 0f;
			_velocity.y += waterFallAcceleration * Time.deltaTime;
			_controller.move(_velocity * Time.deltaTime);

			return false;
		}

		if (_respawnPoint != null)
		{
			if (_respawnAudioSource != null)
			{
				_respawnAudioSource.Stop();
			}
			// Charges 15 time units once, flagged as blue water when the multiplier is not 1, and
			// then clears _respawnPoint so this step does not repeat.
			GM.ChangeTime(15f, _inBlueWaterTimeAcceleration != 1f, true);
			transform.position = _respawnPoint.transform.position;
			_respawnPoint = null;
			_blinking = true;
			return false;
		}

		// _respawnTime starts at 0 and the check is <= 2, so the wait ends on the first frame
		// after more than 2 s.
		if (_respawnTime <= 2f)
		{
			_respawnTime += Time.deltaTime;
			return false;
		}

		_blinking = false;
		GetComponent<Animator>().enabled = true;
		_movementState = MovementState.Platform;
		_sprite.sortingOrder = order;

		return true;
	}

	public void SetWinLevel()
	{
		Time.timeScale = 1f;
		GM.SetWinLevel();
	}

	void CreateHeart()
	{
		// At most one heart exists at a time, and none is made without a prefab.
		if (_Heart != null || heartPrefab == null)
		{
			return;
		}

		_Heart = Instantiate(heartPrefab) as GameObject;
		_Heart.name = heartPrefab.name;
		_Heart.transform.parent = this.transform;

		int directionRight = _directionRight ? 1 : -1;

		// Placed 2 units left of and 6 above the player and parented to it so it follows; its x
		// scale is flipped when the player faces left.
		_Heart.transform.position = new Vector3(this.transform.position.x - 2, this.transform.position.y + 6, this.transform.position.z);
		_Heart.transform.localScale = new Vector3(_Heart.transform.localScale.x * directionRight, _Heart.transform.localScale.y, _Heart.transform.localScale.z);
	}
	void DestroyHeart()
	{
		if (_Heart == null)
		{
			return;
		}

		// DestroyImmediate removes it now, so a later CreateHeart sees null and can spawn again.
		DestroyImmediate(_Heart);
	}

	private void CalcTime ()
	{
		if (_movementState != MovementState.Helicopter && _movementState != MovementState.GameOver)
		{
			// Reports scaled frame time times the multiplier, e.g. 1/60 s in blue water reports
			// 0.025.
			GM.ChangeTime(Time.deltaTime * _inBlueWaterTimeAcceleration, _inBlueWaterTimeAcceleration != 1f, false);
		}
	}
}
