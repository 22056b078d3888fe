/*
 * Takes over ladder movement: while the player is inside a Ladder-tagged trigger it disables
 * PlayerController2d and moves the CharacterController2D straight from input. On exit it hands
 * control back. Start subscribes to the controller's trigger events, and the entry and exit
 * handlers toggle _onLadder, which Update reads.
 */
using UnityEngine;

using Prime31;
using CnControls;

public class PlayerLadderController2d : MonoBehaviour
{
	private CharacterController2D _characterController;
	private PlayerController2d _playerController;
	private Animator _animator;
	private bool _onLadder;
	private float _animatorSpeedStore;

	public float climbingSpeed = 1f;

	void controller2d_onTriggerEnterEvent(Collider2D col)
	{
		if (col.gameObject.tag == "Ladder")
		{
			// Animator speed is saved on entry so it can be restored on exit and while moving; the
			// climb pose freezes at speed 0 when idle, so a second ladder entered meanwhile keeps it.
			if (!_onLadder)
				_animatorSpeedStore = _animator.speed;
			// A disabled PlayerController2d gets no Update, so only this component moves the
			// character until exit.
			_playerController.enabled = false;
			_onLadder = true;
			_animator.SetTrigger("Climbing State");
		}
	}


	void controller2d_onTriggerExitEvent(Collider2D col)
	{
		if (col.gameObject.tag == "Ladder")
		{
			_playerController.enabled = true;
			_onLadder = false;
			_animator.SetTrigger("Normal State");
			_animator.speed = _animatorSpeedStore;
		}
	}


	void Start()
	{
		_characterController = GetComponent<CharacterController2D>();
		_characterController.onTriggerEnterEvent += controller2d_onTriggerEnterEvent;
		_characterController.onTriggerExitEvent += controller2d_onTriggerExitEvent;
		_playerController = GetComponent<PlayerController2d>();
		_animator = GetComponent<Animator>();
	}


	void Update()
	{
		if (_onLadder)
		{
			float verticalMovement = CnInputManager.GetAxisRaw("Vertical");
			if (verticalMovement != 0)
			{
				// climbingSpeed is applied per frame, not per second, so at 60 fps a value of 1
				// moves 60 units per second.
				_characterController.move(new Vector3(0, verticalMovement * climbingSpeed, 0));
			}

			float xmov = CnInputManager.GetAxisRaw("Horizontal");
			if (xmov != 0)
			{
				_characterController.move(new Vector3(xmov * climbingSpeed, 0));
			}

			_animator.speed = (xmov != 0 || verticalMovement != 0) ? _animatorSpeedStore : 0;
		}
	}
}
