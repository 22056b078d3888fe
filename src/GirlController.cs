/*
 * Drives a patrolling character that waits until it lands, then walks back and forth between two
 * limits set from its start position. It pauses to blink at evenly spaced points and turns around
 * at the limits or at walls. Update runs a state machine: Go moves the body, while Blink and Flip
 * idle as an animation plays. A delayed SwitchBlinking call then moves to FinishBlink or
 * FinishFlip, which resume walking on the next frame. While walking, it spawns one heart above
 * itself when a raycast finds the player ahead.
 */
using UnityEngine;

public class GirlController : MonoBehaviour {

	[Header("Customizable in Tiled")]
	[Tooltip("Velocity. Default value is 10.\n\nСкорость движения. Значение по умолчанию 10.")]
	public float Velocity = 10;
	[Tooltip("Offset to the left from the starting point. Set in portion of object width. Default value is 0.\n\nСмещение влево относительно начального положения. Задается в долях корпуса. Значение по умолчанию 0.")]
	public float OffsetMin = 0;
	[Tooltip("Offset to the right from the starting point. Set in portion of object width. Default value is 0.\n\nСмещение вправо относительно начального положения. Задается в долях корпуса. Значение по умолчанию 0.")]
	public float OffsetMax = 0;
	[Tooltip("Stop count to blink (without blinking at flip). Default value is 0.\n\nКоличество остановок для моргания (без учета морганий при развороте). Значение по умолчанию 0.")]
	public float StopCount = 0;
	[Tooltip("Game over at meeting. Default value is 'true' for white girl and 'false' for others.\n\nВстреча приводит к завершению игры. Значение по умолчанию 'true' для белой девочки и 'false' для остальных.")]
	public bool Fatal = false;
	
	[Space(10)]
	[Tooltip("Count notes, which girl take from.\n\nКоличество нот, которое забирает девочка.")]
	public int Note = 0;
    [Tooltip("Prefab of hearts, which girl generate.\n\nПрефаб сердечек, которые выпускает девочка.")]
    public Object heartPrefab;
    [Tooltip("Distance from hero, from which girl generate hearts.\n\nРасстояние до героя, при котором девочка выпускает сердечки.")]
    public float visionDistance = 30.0f;
	
	private BoxCollider2D _BoxCollider;
	private Rigidbody2D _Rigidbody;
	private Animator _animator;

	/// <summary>
	/// Current step of the state machine; Blink and Flip are left only by the delayed
	/// SwitchBlinking call.
	/// </summary>
	private EGirlState _GirlState;
	private float _GirlWidth;
	private float _XMax;
	private float _XMin;
	private Vector2 _Velocity;
	/// <summary>
	/// Distance between blink stops: the patrol range split into StopCount + 1 equal parts.
	/// </summary>
	private float _LengthWithoutBlink;
	/// <summary>
	/// Distance walked since the last blink or turn, compared against _LengthWithoutBlink to decide
	/// when to stop.
	/// </summary>
	private float _CurrentLengthWithoutBlink;
	private float _rayDistance = 1f;
	private GameObject _Heart;
	private string _blinkingAnimatorStateName = "Girl_Blink";
	/// <summary>
	/// Duration in seconds of the blink clip, used as the delay before SwitchBlinking ends a blink
	/// or a turn.
	/// </summary>
	private float _blinkingLong;
    private float _lastPenaltyTime;

    private bool _DirectionRight
	{
		get 
		{
			// Zero velocity counts as moving left.
			return _Velocity.x > 0;
		}
		
	}
	
	// Use this for initialization
	void Start () 
	{
		_BoxCollider = GetComponent<BoxCollider2D> ();
		_Rigidbody = GetComponent<Rigidbody2D> ();
		_animator = GetComponent<Animator> ();
		
		_GirlState = EGirlState.Start;
		_GirlWidth = _BoxCollider.size.x;
		// Limits are measured in collider widths from the start x; for example, width 4, OffsetMin
		// 2 and OffsetMax 3 at x 10 give a range from 2 to 22.
		_XMin = _Rigidbody.position.x - _GirlWidth * OffsetMin;
		_XMax = _Rigidbody.position.x + _GirlWidth * OffsetMax;
		// Only x is set, so walking is purely horizontal.
		_Velocity = new Vector2(){x = Velocity};
		// With the range 2 to 22 and StopCount 1, blink stops come every 10 units.
		_LengthWithoutBlink = (_XMax - _XMin) / (StopCount + 1);
		// Starts the counter partway through a segment, so stops fall at the same points wherever
		// the girl is placed.
		_CurrentLengthWithoutBlink = CalcCurrentLengthWithoutBlink(); 
		// Takes the first clip whose name contains the blink state name; if none matches,
		// _blinkingLong stays 0.
		foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips)
		{
			if(!string.IsNullOrEmpty(clip.name) && clip.name.Contains(_blinkingAnimatorStateName))
			{
				_blinkingLong = clip.length;
				break;
			}
		}
		// The start flag makes the sprite face the initial velocity regardless of the animator's
		// Flip flag.
		Flip (true);
		_animator.SetBool("IsBlink", false);
		_animator.SetBool("Flip", false);
		// The animator stays off until the girl lands.
		_animator.enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		switch (_GirlState) 
		{
		case EGirlState.Start:
			// Waits for ground under the collider; after that, gravity is turned off and the girl
			// is moved only by MovePosition.
			if(checkBottomCollision())
			{
				_GirlState = EGirlState.Go;
				_animator.enabled = true;
				_Rigidbody.gravityScale = 0;
			}
			break;
		case EGirlState.Go:
            // CreateHeart ignores the call while a heart already exists, so this can fire on every
            // frame the player is seen.
            if (CheckPlayerInSight())
            {
                CreateHeart();
            }
            Vector2 newPosition;
			Vector2 deltaPosition;
			// The position is computed before moving, so limits and walls are checked against
			// where the girl would be this frame.
			CalculateNewPosition(out newPosition, out deltaPosition);
			
			// The direction test keeps a girl that just turned at a limit from turning again while
			// she is still past it.
			if(newPosition.x <= _XMin && !_DirectionRight
			   || (newPosition.x >= _XMax && _DirectionRight)
			   || checkLeftOrRightCollision(deltaPosition))
			{
				_GirlState = EGirlState.Flip;
				// Stops and plays the blink with the Flip flag set; the turn itself happens in
				// FinishFlip after the clip ends.
				Blink (true);
				return;
			}
			
			// The 1-unit tolerance catches the stop even though the counter grows in frame-sized
			// steps; stops within one girl width of either end are skipped, since the turn there
			// already blinks.
			if(Mathf.Abs( _LengthWithoutBlink - _CurrentLengthWithoutBlink) < 1
			   && _Rigidbody.position.x - _XMin > _GirlWidth
			   && _XMax - _Rigidbody.position.x > _GirlWidth)
			{
				_GirlState = EGirlState.Blink;
				Blink (false);
				return;
			}
			// The body velocity is set alongside MovePosition because Flip reads it to pick a
			// facing.
			_Rigidbody.velocity = _Velocity;
			_Rigidbody.MovePosition(newPosition);
			_CurrentLengthWithoutBlink += Mathf.Abs(deltaPosition.x);
			break;
		// These states only wait for SwitchBlinking, which Blink schedules.
		case EGirlState.Blink :
		case EGirlState.Flip :
			break;
		// Reverses direction, sets the body velocity before Flip so the sprite faces the new way,
		// and restarts the blink counter.
		case EGirlState.FinishFlip :
			_GirlState = EGirlState.Go;
			_Velocity.x *= -1;
			_Rigidbody.velocity = _Velocity;
			Flip();
			_CurrentLengthWithoutBlink = 0;
			break;
		case EGirlState.FinishBlink :
			_GirlState = EGirlState.Go;
			_Rigidbody.velocity = _Velocity;
			_CurrentLengthWithoutBlink = 0;
			break;
		default:
			break;
		}

		
	}
	
	/// <summary>
	/// Invoked by name from Blink after the blink clip length, so renaming it breaks that call; any
	/// state other than Blink ends as FinishFlip.
	/// </summary>
	private void SwitchBlinking()
	{
		_GirlState = _GirlState == EGirlState.Blink? EGirlState.FinishBlink: EGirlState.FinishFlip;
		_animator.SetBool("IsBlink", false);
	}
	
	private void CalculateNewPosition(out Vector2 newPosition, out Vector2 deltaPosition)
	{
		// Frame step; at Velocity 10 and 0.02 seconds per frame, the girl moves 0.2 units.
		deltaPosition = _Velocity * Time.deltaTime;
		newPosition = new Vector2();
		newPosition.x = _Rigidbody.position.x + deltaPosition.x;
		newPosition.y = _Rigidbody.position.y + deltaPosition.y;
	}
	
	private void Blink(bool flip)
	{
		_Rigidbody.velocity = new Vector2(0, 0);
		_animator.SetBool("IsBlink", true);
		_animator.SetBool("Flip", flip);
		Invoke("SwitchBlinking", _blinkingLong);
	}
	
	/// <summary>
	/// Mirrors the sprite by negating localScale.x when its sign differs from the movement
	/// direction; outside the start call, it acts only if the animator's Flip flag is set, and it
	/// then clears that flag.
	/// </summary>
	private void Flip(bool start = false)
	{

		if(!_animator.GetBool("Flip") && !start)
			return;
		
		Vector2 vector = start ? _Velocity : _Rigidbody.velocity;
		
		// flip is 1 when scale and velocity share a sign and -1 otherwise; a girl with scale -1
		// moving right gets multiplied by -1.
		int flip = (vector.x>=0 && transform.localScale.x>=0) || (vector.x<0 && transform.localScale.x<0) ? 1 : -1;
		
		
		transform.localScale = new Vector3(transform.localScale.x*flip, transform.localScale.y, transform.localScale.z);
		_animator.SetBool("Flip", false);
	}
	
	/// <summary>
	/// Casts three short rays from the leading edge, shifted by this frame's step, near the bottom,
	/// centre and top; any hit on the Default layer counts as a wall.
	/// </summary>
	private bool checkLeftOrRightCollision(Vector2 deltaPosition)
	{
		int layerMask = LayerMask.GetMask("Default");
		if(_Velocity.x>0)
		{
			Vector2[] RayStarts = new Vector2[]{
				new Vector2(_BoxCollider.bounds.max.x, _BoxCollider.bounds.min.y + 2) + deltaPosition,
				new Vector2(_BoxCollider.bounds.max.x, _BoxCollider.bounds.center.y) + deltaPosition,
				new Vector2(_BoxCollider.bounds.max.x, _BoxCollider.bounds.max.y - 2) + deltaPosition
			};
			
			foreach(Vector2 RayStart in RayStarts)
			{
				// -Vector2.left points right.
				RaycastHit2D hit = Physics2D.Raycast(RayStart, -Vector2.left, _rayDistance, layerMask);
				if(hit.collider != null)
				{
					DrawRay(RayStart, -Vector2.left * _rayDistance, Color.yellow);
					return true;
				} else {
					DrawRay(RayStart, -Vector2.left * _rayDistance, Color.cyan);
				}
			}
		}
		if(_Velocity.x<0)
		{
			Vector2[] RayStarts = new Vector2[]{
				new Vector2(_BoxCollider.bounds.min.x, _BoxCollider.bounds.min.y + 2) + deltaPosition,
				new Vector2(_BoxCollider.bounds.min.x, _BoxCollider.bounds.center.y) + deltaPosition,
				new Vector2(_BoxCollider.bounds.min.x, _BoxCollider.bounds.max.y - 2) + deltaPosition
			};
			
			foreach(Vector2 RayStart in RayStarts)
			{
				RaycastHit2D hit = Physics2D.Raycast(RayStart, Vector2.left, _rayDistance, layerMask);
				if(hit.collider != null)
				{
					DrawRay(RayStart, Vector2.left * _rayDistance, Color.yellow);
					return true;
				} else {
					DrawRay(RayStart, Vector2.left * _rayDistance, Color.cyan);
				}
			}
		}	
		
		return false;
	}
	
	/// <summary>
	/// Casts three rays down from the bottom corners and the bottom centre; any Default-layer hit
	/// within _rayDistance means the girl stands on something.
	/// </summary>
	private bool checkBottomCollision()
	{
		int layerMask = LayerMask.GetMask("Default");
		
		Vector2[] RayStarts = new Vector2[]{
			new Vector2(_BoxCollider.bounds.min.x, _BoxCollider.bounds.min.y),
			new Vector2(_BoxCollider.bounds.center.x, _BoxCollider.bounds.min.y),
			new Vector2(_BoxCollider.bounds.max.x, _BoxCollider.bounds.min.y)
		};
		
		foreach(Vector2 RayStart in RayStarts)
		{
			RaycastHit2D hit = Physics2D.Raycast(RayStart, -Vector2.up, _rayDistance, layerMask);
			if(hit.collider != null)
			{
				DrawRay(RayStart, -Vector2.up * _rayDistance, Color.red);
				return true;
			} else {
				DrawRay(RayStart, -Vector2.up * _rayDistance, Color.green);
			}
		}
		return false;
	}

	/// <summary>
	/// One ray from the leading edge, 2 units above the centre, reaching visionDistance along the
	/// walking direction; only an object named exactly Player on the Player layer counts.
	/// </summary>
	private bool CheckPlayerInSight()
	{
		int layerMask = LayerMask.GetMask("Player");
        int dir = (_Velocity.x > 0 ? 1 : -1);
        Vector2[] RayStarts = new Vector2[]{
			new Vector2((_Velocity.x > 0 ? _BoxCollider.bounds.max.x : _BoxCollider.bounds.min.x), _BoxCollider.bounds.center.y + 2f),
		};
		
		foreach(Vector2 RayStart in RayStarts)
		{
			RaycastHit2D hit = Physics2D.Raycast(RayStart, new Vector2(dir , 0), visionDistance, layerMask);
			if(hit.collider != null && hit.collider.gameObject.name == "Player")
			{
				DrawRay(RayStart, new Vector2(dir, 0) * visionDistance, Color.yellow);
				return true;
			} else {
				DrawRay(RayStart, -Vector2.left * visionDistance, Color.cyan);
			}
		}
		return false;
	}
	
	/// <summary>
	/// Returns how far into the current blink segment the girl already is, measured from the range
	/// end behind her. For example, a range of 0 to 90 with StopCount 2 gives segments of 30; at x
	/// 40 moving right, 40 / 30 is 1.33, and the fractional 0.33 times 30 gives 10.
	/// </summary>
	private float CalcCurrentLengthWithoutBlink()
	{
		float result;
		result = _Velocity.x > 0? _Rigidbody.position.x - _XMin : _XMax - _Rigidbody.position.x;
		result = result / _LengthWithoutBlink;
		result = (result % 1) * _LengthWithoutBlink;
		return result;
	}
	
	private void DrawRay (Vector3 start, Vector3 dir, Color color)
	{
		Debug.DrawRay (start, dir, color);
	}

	/// <summary>
	/// Keeps at most one heart, parented to the girl so it moves with her. It is placed over the
	/// collider centre 1 unit above its top and removed by the name-invoked DestroyHeart after 7
	/// seconds.
	/// </summary>
	private void CreateHeart()
	{
		if (_Heart != null || heartPrefab == null)
			return;
		
		_Heart = Instantiate (heartPrefab) as GameObject;
		_Heart.name = heartPrefab.name;
		_Heart.transform.parent = this.transform;
		var colliderOffset = 0f;
		var heartCollider = _Heart.GetComponent<BoxCollider2D> ();
		if(heartCollider != null)
		{
			// Without a heart collider, the x shift stays 0.
			colliderOffset = heartCollider.size.x / 2f;
		}
		_Heart.transform.position = new Vector3 (_BoxCollider.bounds.center.x - colliderOffset, 
		                                         _BoxCollider.bounds.max.y + 1, 
		                                         this.transform.position.z);

		Invoke ("DestroyHeart", 7f);
	}

	private void DestroyHeart()
	{
		// After destruction, Unity's null check on _Heart is true, which lets CreateHeart spawn
		// the next heart.
		if (_Heart == null)
			return;
		
		DestroyImmediate (_Heart);
	}

	private enum EGirlState
	{
		Start,
		Blink,
		FinishBlink,
		Flip,
		FinishFlip,
		Go
	}
}
