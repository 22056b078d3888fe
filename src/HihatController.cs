/*
 * Runs a platform that sinks when the player stands on it. A grounded player detected on top
 * presses it, and staying longer than fallDelay milliseconds drops it with growing speed and no
 * collider. After it hits ground below or falls too far, it rises back to its start and reopens.
 * Update first advances the current status with processStatus, then checks the rays that trigger
 * the next switch.
 */
using UnityEngine;

public class HihatController : MonoBehaviour {
	private Animator _animator;
	private Collider2D _collider;
	
	private float _leftSideX;
	private float _rightSideX;
	private float _bottomOffsetY;
	
	private float _pressedDuration;
	private Status _currentStatus;
	
	private Vector3 _initialPosition;
	private float _fallSpeed;
	
	/// <summary>
	/// Number of upward rays spread evenly across the width, both edges included.
	/// </summary>
	public int totalVerticalRays = 3;
	/// <summary>
	/// Milliseconds the player must stay before the fall starts; 200 means 0.2 seconds.
	/// </summary>
	public float fallDelay = 200f;
	public float fallAcceleration = 900f;
	
	/// <summary>
	/// Maximum drop in units before the fall ends, even without ground below.
	/// </summary>
	private float _maxFallingY = 100f;
	private float _rayDistance = 1f;
	private float _rayBottomDistance = 5f;
	
	private enum Status {
		Normal,
		Pressed,
		Falling,
		Fallen
	};
	
	// Use this for initialization
	void Start () {
		_initialPosition = transform.position;
		_animator = GetComponent<Animator>();
		_collider = GetComponent<EdgeCollider2D>();
			
		// The edges are fixed at start; the platform only moves vertically.
		_leftSideX= _collider.bounds.min.x;
		_rightSideX = _collider.bounds.max.x;
		// The bottom is kept relative to the position, as a disabled collider has empty bounds
		// while falling.
		_bottomOffsetY = _collider.bounds.min.y - transform.position.y;
	}
	
	bool checkUpperCollision() {
		// With edges 0 and 6 and three rays, delta is 3, so the rays start at x 0, 3 and 6.
		float delta = (_rightSideX - _leftSideX) / (totalVerticalRays - 1);
		
		for(int i = 0; i < totalVerticalRays; i++) {
			Vector2 start = new Vector2(_leftSideX + (delta * i), _collider.bounds.min.y - _rayDistance / 2);
			int mask = LayerMask.GetMask("Player");
			RaycastHit2D hit = Physics2D.Raycast(start, Vector2.up, _rayDistance, mask);
			// Reads isGrounded from the Prime31 CharacterController2D on the hit object and
			// requires the player's bottom to be above the ray start, so a player touching from
			// below does not press it.
			if(hit.collider != null && hit.collider.gameObject.GetComponent<Prime31.CharacterController2D>().isGrounded) {
				if(hit.collider.bounds.min.y > start.y)
				{
					DrawRay(start, Vector2.up * _rayDistance, Color.green);
					return true;
				}
			}
			
			DrawRay(start, Vector2.up * _rayDistance, Color.red);
		}
			
		return false;
	}
	
	bool checkBottomCollision() {
		Vector2 start = new Vector2((_leftSideX + _rightSideX) / 2, transform.position.y + _bottomOffsetY);
		// Every layer except those listed counts as ground.
		int layerMask = ~LayerMask.GetMask("Player", "OneWayPlatform", "Ignore Raycast", "Water", "Enemy", "Notes");
		RaycastHit2D hit = Physics2D.Raycast(start, -Vector2.up, _rayBottomDistance, layerMask);
		if(hit.collider != null) {
			DrawRay(start, -Vector2.up * _rayBottomDistance, Color.green);
			return true;
		} else {
			DrawRay(start, -Vector2.up * _rayBottomDistance, Color.red);
		}
			
		return false;
	}
	
	/// <summary>
	/// Pressing resets the timer and plays the closed animation and sound; returning to Normal
	/// re-enables the collider, clears the speed and plays the open animation; Falling and Fallen
	/// disable the collider.
	/// </summary>
	void switchStatus(Status newStatus) {
		if(newStatus == Status.Pressed) {
			_pressedDuration = 0;
			_animator.Play(Animator.StringToHash("Hi-hat Closed"));
			GetComponent<AudioSource>().Play();
		} else if(newStatus == Status.Normal) {
			_collider.enabled = true;
			_fallSpeed = 0;
			_animator.Play(Animator.StringToHash("Hi-hat Open"));
		} else if(newStatus == Status.Fallen) {
			_collider.enabled = false;
		} else if (newStatus == Status.Falling) {
			_collider.enabled = false;
		}
		
		_currentStatus = newStatus;
	}
	
	void processStatus(Status status) {
		if(status == Status.Pressed) {
			_pressedDuration += Time.deltaTime;
			
			if((_pressedDuration * 1000) > fallDelay) 
			{
				switchStatus(Status.Falling);
			}
		} else if (status == Status.Falling) {
			Vector3 pos = transform.position;
			// Speed grows by fallAcceleration per second.
			_fallSpeed += fallAcceleration * Time.deltaTime;
			transform.position = new Vector3(pos.x, pos.y - (_fallSpeed * Time.deltaTime), pos.z);
		} else if (status == Status.Fallen) {
			Vector3 pos = transform.position;
			// Snaps to the start once within 0.01 units of it or above it, so overshooting upward
			// also ends the return.
			if(Vector3.Distance(pos, _initialPosition) < 0.01 || pos.y > _initialPosition.y) {
				transform.position = _initialPosition;
				switchStatus(Status.Normal);
			} else  {
				// Speed shrinks each frame and resets to fallAcceleration once it reaches zero, so
				// the climb never stalls; the platform rises at 1.5 times that speed.
				_fallSpeed -= fallAcceleration * Time.deltaTime;
				if(_fallSpeed <= 0) {
					_fallSpeed = fallAcceleration;
				}
				transform.position = new Vector3(pos.x, pos.y + (_fallSpeed * Time.deltaTime * 1.5f), pos.z);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		processStatus(_currentStatus);
		if(_currentStatus == Status.Normal) {
			if(checkUpperCollision()) {
				switchStatus(Status.Pressed);
			}
		} else if(_currentStatus == Status.Pressed) {
			if(!checkUpperCollision()) {
				switchStatus(Status.Normal);
			}
		} else if(_currentStatus == Status.Falling) {
			if(checkBottomCollision() || (_initialPosition.y - transform.position.y) > _maxFallingY) {
				switchStatus(Status.Fallen);
			}
		}
	}
	
	private void DrawRay (Vector3 start, Vector3 dir, Color color)
	{
		Debug.DrawRay (start, dir, color);
	}
}
