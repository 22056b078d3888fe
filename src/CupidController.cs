/*
 * Drives a flying enemy that patrols left and right between bounds set from its start position,
 * and shoots arrows when the player is in view. Start caches components, works out the patrol
 * bounds, the sight ray length and the shooting clip length, and turns the sprite to face the
 * initial velocity. Each Update either moves the cupid with Rigidbody2D.MovePosition, turning at a
 * bound or in front of a wall, or starts a shot. Invoke then calls SetFly when the clip ends,
 * which spawns the arrow and resumes flight. The sign of _Velocity sets the facing, the probe side
 * and the sight direction.
 */
using System;
using UnityEngine;

public class CupidController : MonoBehaviour {

	/// <summary>Определяет состояние купидона</summary>
	private enum ECupidState { Fly, Shoot }

	/// <summary>
	/// This is the length of each wall-probe ray, cast from where the leading edge will be after
	/// this frame's step.
	/// </summary>
	private const float _RayDistance = 1f;

	[Tooltip(
		"Offset to the left from the starting point. Set in portion of object width. Default value is 0.\n\n" +
		"Смещение влево относительно начального положения. Задается в долях корпуса. Значение по умолчанию 0.")]
	public float OffsetMin;
	[Tooltip(
		"Offset to the right from the starting point. Set in portion of object width. Default value is 0.\n\n" +
		"Смещение вправо относительно начального положения. Задается в долях корпуса. Значение по умолчанию 0.")]
	public float OffsetMax;
	[Tooltip(
		"Prefab of arrow, which cupid generate.\n\n" +
		"Префаб стрел, которые выпускает купидон.")]
	public UnityEngine.Object ArrowPrefab;

	private BoxCollider2D _BoxCollider;
	private Rigidbody2D _Rigidbody;
	private Animator _Animator;
	private ECupidState _CupidState;
	private float _XMax;
	/// <summary>
	/// These patrol bounds are fixed in Start. If _XMin is not below _XMax, for example with both
	/// offsets at 0, Update never moves or turns the cupid.
	/// </summary>
	private float _XMin;
	private Vector2 _Velocity;
	/// <summary>
	/// This cooldown counts down in both states and is reset to 1 / ShootingVelocity each time a
	/// shot starts.
	/// </summary>
	private float _TimeToNextShoot;
	/// <summary>
	/// This is the length of the first clip whose name contains _ShootingAnimatorStateName. It
	/// stays 0 if no clip matches, so SetFly is invoked with no delay.
	/// </summary>
	private float _ShootingLong;
	private float _VisionDistance;



	[Header("Customizable in Tiled")]
	[Tooltip("Velocity. Default value is 15.\n\n" +
			"Скорость движения. Значение по умолчанию 15.")]
	public float Velocity = 15f;
	[Tooltip("Shooting velocity (arrows per second). Default value is 1.\n\n" +
			"Скорость стрельбы (стрел в секунду). Значение по умолчанию 1.")]
	public float ShootingVelocity = 1f;
	[Space(10)]
	[Tooltip("Distance (coordinate x) from hero, from which cupid generate arrow. Default value is 100.\n\n" +
			"Расстояние (по оси x) до героя, при котором купидон выпускает стрелы. Значение по умолчанию 100.")]
	public float VisionDistanceX = 100f;
	[Tooltip("Distance (coordinate y) from hero, from which cupid generate arrow. Default value is 200.\n\n" +
			"Расстояние (по оси y) до героя, при котором купидон выпускает стрелы. Значение по умолчанию 200.")]
	public float VisionDistanceY = 200f;
	[Tooltip("Arrow velocity. Default value is 50.\n\n" +
			"Скорость движения стрелы. Значение по умолчанию 50.")]
	public float ArrowVelocity = 50f;
	
	
	/// <summary>
	/// Имя анимации стреловыстрела в аниматоре
	/// </summary>
	private string _ShootingAnimatorStateName = "CupidShooting";
	/// <summary>
	/// Сторона куда летит купидон, влево или вправо, если вправо, то True
	/// </summary>
	private bool _DirectionRight
	{
		get { return _Velocity.x > 0; }
	}

	//При активации объекта
	private void Start () {
		_BoxCollider = GetComponent<BoxCollider2D>();
		_Rigidbody = GetComponent<Rigidbody2D>();
		_Animator = GetComponent<Animator>();
		_CupidState = ECupidState.Fly;


		// BoxCollider2D.size is in local space, so the offsets are multiples of the unscaled box
		// width.
		float ObjectWidth = _BoxCollider.size.x;
		_Velocity = new Vector2() { x = this.Velocity };
		// Example: start x 100, width 20, OffsetMin 2 and OffsetMax 3 give _XMin 60 and _XMax 160.
		_XMin = _Rigidbody.position.x - ObjectWidth * this.OffsetMin;
		_XMax = _Rigidbody.position.x + ObjectWidth * this.OffsetMax;
		// With the defaults 100 and 200 this is sqrt(50000), about 223.6.
		_VisionDistance = Mathf.Sqrt(Mathf.Pow(VisionDistanceX, 2) + Mathf.Pow(VisionDistanceY, 2));
		_TimeToNextShoot = 0;

		UnityEngine.AnimationClip[] AnimationsCollection = _Animator.runtimeAnimatorController.animationClips;
		foreach (AnimationClip AC in AnimationsCollection)
		{
			if (!string.IsNullOrEmpty(AC.name) && AC.name.Contains(_ShootingAnimatorStateName))
			{
				_ShootingLong = AC.length;
				break;
			}
		}

		// This runs after _Velocity is set, so the sign of the x scale follows Velocity, with
		// positive facing right.
		this.Flip();
		_Animator.SetBool("IsShoot", false);
	}

	//Порция вычислений при изменении кадра
	private void Update() {
		switch (_CupidState)
		{
			case ECupidState.Fly:
				// Because of the && order, sight raycasts are only cast while the collider is
				// inside the main camera's frustum. The IsShoot check stops a shot from starting
				// again before SetFly clears it.
				if (CheckVisibleOnScreen() && CheckPlayerInSight() && _TimeToNextShoot <= 0 && !_Animator.GetBool("IsShoot"))
				{
					// Example: ShootingVelocity 2 gives 0.5 s. The cooldown keeps counting down
					// during Shoot, so a 0.3 s clip leaves 0.2 s of flight before the next shot.
					_TimeToNextShoot = 1 / ShootingVelocity;
					_CupidState = ECupidState.Shoot;
					_Animator.SetBool("IsShoot", true);
					Invoke("SetFly", _ShootingLong);
				}
				else
				{
					_TimeToNextShoot -= Time.deltaTime;

					Vector2 newPosition;
					Vector2 smallDeltaPosition;
					CalculateNewPosition(out newPosition, out smallDeltaPosition);

					// The cupid turns only when the step passes a bound in its current direction,
					// so after a turn it is not flipped back while still past that bound. A wall
					// ahead also turns it. On a turn it does not move this frame.
					if(_XMin < _XMax && ((newPosition.x <= _XMin && !_DirectionRight) || (newPosition.x >= _XMax && _DirectionRight) || checkLeftOrRightCollision(smallDeltaPosition)))
					{
						_Velocity.x *= -1;
						_Rigidbody.velocity = _Velocity;
						this.Flip();
					}
					else if (_XMin < _XMax)
					{
						_Rigidbody.velocity = _Velocity;
						_Rigidbody.MovePosition(newPosition);
					}
				}
				break;
			case ECupidState.Shoot:
				_TimeToNextShoot -= Time.deltaTime;
				break;

			default:
				break;
		}
	}
	/// <summary>
	/// Проверяет находится ли объект в поле зрения камеры
	/// </summary>
	/// <returns>True если находится в поле зрения</returns>
	public bool CheckVisibleOnScreen()
	{
		return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(Camera.main), _BoxCollider.bounds);
	}

	/// <summary>
	/// Вычисляет новую позицию для объекта
	/// </summary>
	private void CalculateNewPosition(out Vector2 newPosition, out Vector2 deltaPosition)
	{
		// _Velocity.y is never set, so each step is horizontal only. Example: Velocity 15 at
		// deltaTime 0.02 gives 0.3 units.
		deltaPosition = _Velocity * Time.deltaTime;
		newPosition = new Vector2()
		{
			x = _Rigidbody.position.x + deltaPosition.x,
			y = _Rigidbody.position.y + deltaPosition.y
		};
	}
	/// <summary>
	/// Переверяет купидона в соответствующую сторону его движения
	/// </summary>
	private void Flip()
	{
		// The value is 1 when the scale sign already matches the direction and -1 otherwise.
		// Calling Flip again without a velocity change therefore leaves the scale as it is.
		int xFlipCoeff = ((_DirectionRight && transform.localScale.x >= 0) || (!_DirectionRight && transform.localScale.x < 0)) ? 1 : -1;
		transform.localScale = new Vector3(transform.localScale.x * xFlipCoeff, transform.localScale.y, transform.localScale.z);
	}

	//Выпускает стрелу и возвращается в состояние полета.
	private void SetFly()
	{
		// The arrow is spawned when the shooting clip ends, not when it starts.
		this.CreateArrow();
		this._Animator.SetBool("IsShoot", false);
		this._CupidState = ECupidState.Fly;
	}

	/// <summary>
	/// Проверяет столкновение со сторонними объектами
	/// </summary>
	/// <param name="deltaPosition">Позиция откуда запускаются лучи</param>
	/// <returns>Если произошло столкновение то возвращает True</returns>
	private bool checkLeftOrRightCollision(Vector2 deltaPosition)
	{
		// Three rays leave the leading edge: 2 units above the bottom, at the centre, and 2 units
		// below the top. Each is shifted by this frame's step, and the first hit on the Default
		// layer counts as a wall.
		int layerMask = LayerMask.GetMask("Default");

		//Если движемся вправо
		if (_Velocity.x > 0)
		{
			//Массив начальных точек, с которых запускаются лучи
			Vector2[] sources = new Vector2[]{	new Vector2(_BoxCollider.bounds.max.x,	_BoxCollider.bounds.min.y + 2)	+	deltaPosition,
												new Vector2(_BoxCollider.bounds.max.x,	_BoxCollider.bounds.center.y)	+	deltaPosition,
												new Vector2(_BoxCollider.bounds.max.x,	_BoxCollider.bounds.max.y - 2)	+	deltaPosition
			};
			
			//Запускаем лучи с проверкой
			foreach (Vector2 v2 in sources)
			{
				// -Vector2.left is (1, 0), pointing right.
				RaycastHit2D hit = Physics2D.Raycast(v2, -Vector2.left, _RayDistance, layerMask);
				if (hit.collider != null)
				{
					this.DrawRay(v2, -Vector2.left * _RayDistance, Color.yellow);
					return true;
				}
				else
				{
					this.DrawRay(v2, -Vector2.left * _RayDistance, Color.cyan);
				}
			}
		
		}

		if (_Velocity.x < 0)
		{
			//Массив начальных точек, с которых запускаются лучи
			Vector2[] sources = new Vector2[]{	new Vector2(_BoxCollider.bounds.min.x,	_BoxCollider.bounds.min.y + 2)	+	deltaPosition,
												new Vector2(_BoxCollider.bounds.min.x,	_BoxCollider.bounds.center.y)	+	deltaPosition,
												new Vector2(_BoxCollider.bounds.min.x,	_BoxCollider.bounds.max.y - 2)	+	deltaPosition
			};
			
			//Запускаем лучи с проверкой
			foreach (Vector2 v2 in sources)
			{
				RaycastHit2D hit = Physics2D.Raycast(v2, Vector2.left, _RayDistance, layerMask);
				if (hit.collider != null)
				{
					this.DrawRay(v2, Vector2.left * _RayDistance, Color.yellow);
					return true;
				}
				else
				{
					this.DrawRay(v2, Vector2.left * _RayDistance, Color.cyan);
				}
			}
		}

		// A zero x velocity enters neither branch and reports no collision.
		return false;
	}
	/// <summary>
	/// Проверяет видит ли купидон героя
	/// </summary>
	/// <returns>Если видит то True</returns>
	private bool CheckPlayerInSight()
	{
		int layerMask = LayerMask.GetMask("Player");
		int xCoeff = (_Velocity.x > 0) ? 1 : -1;
		// Rays start at the leading edge, 2 units above the centre. A hit counts only if it is on
		// the Player layer and its object is named exactly "Player".
		Vector2 startSource = new Vector2((_Velocity.x > 0)	? _BoxCollider.bounds.max.x :	_BoxCollider.bounds.min.x,	_BoxCollider.bounds.center.y + 2);
		
		
		//Запускаем лучи в сторону полета
		for(float StepX = 0.2f; StepX <= 1f; StepX += 0.1f)
		{
			// The first fan runs from (0.2, -1), close to straight down, toward 45° down-forward.
			RaycastHit2D hit = Physics2D.Raycast(startSource, new Vector2(xCoeff * StepX, -1), _VisionDistance, layerMask);
			if (hit.collider != null && hit.collider.gameObject.name.Equals("Player"))
			{
				this.DrawRay(startSource, (new Vector2(xCoeff * StepX, -1)) * _VisionDistance, Color.red);
				return true;
			} else
			{
				this.DrawRay(startSource, (new Vector2(xCoeff * StepX, -1)) * _VisionDistance, Color.red);
			}
		}
		for (float StepX = -1; StepX <= -0.2f; StepX += 0.1f)
		{
			// The second fan runs from 45° to about 11° below the horizontal. Together the fans
			// sweep only the lower forward quadrant.
			RaycastHit2D hit = Physics2D.Raycast(startSource, new Vector2(xCoeff * 1, StepX), _VisionDistance, layerMask);
			if (hit.collider != null && hit.collider.gameObject.name.Equals("Player"))
			{
				this.DrawRay(startSource, (new Vector2(xCoeff * 1, StepX)) * _VisionDistance, Color.red);
				return true;
			}
			else
			{
				this.DrawRay(startSource, (new Vector2(xCoeff * 1, StepX)) * _VisionDistance, Color.red);
			}
		}

		return false;
	}
	/// <summary>
	/// Отображает лучи
	/// </summary>
	/// <param name="start">Где начало</param>
	/// <param name="dir">Куда</param>
	/// <param name="color">Цвет</param>
	private void DrawRay(Vector3 start, Vector3 dir, Color color)
	{
		Debug.DrawRay(start, dir, color);
	}
	/// <summary>
	/// Инстанцирует стрелу для влетания в ту сторону, куда смотрит купидон
	/// </summary>
	private void CreateArrow()
	{
		// Without a prefab the shot animation still plays, but no arrow appears.
		if (this.ArrowPrefab == null) return;
		GameObject newArrow = Instantiate(ArrowPrefab) as GameObject;
		// Copying the prefab's name drops Unity's "(Clone)" suffix.
		newArrow.name = ArrowPrefab.name;
		// The prefab must carry a CupidArrowController, which receives the cupid's transform and
		// ArrowVelocity.
		newArrow.GetComponent<CupidArrowController>().CreateArrow(transform, ArrowVelocity);
	}
	

}
