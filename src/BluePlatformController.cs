using UnityEngine;

public class BluePlatformController : CacheMonoBehaviour
{
    public enum MovementType
    {
        Horizontal,
        Vertical
    }

    private const float _rayDistance = 1; // расстояние проверки движения

    public MovementType PlatformType; // тип движения
    public float Velocity; // скорость движения
    public float OffsetMin; // ограничение движения влево
    public float OffsetMax; // ограничение движения вправо

    private BoxCollider2D _playerCollider; // коллайдер игрока

    private Vector2 _velocity; // текущая скорость движения
    private float _xMax; // максимальная координата по оси X
    private float _xMin; // минимальная координата по оси X
    private float _yMax; // максимальная координата по оси Y
    private float _yMin; // минимальная координата по оси Y
    private bool _DirectionRight { get { return _velocity.x > 0; } }
    // направление движения по оси X
    private bool _DirectionUp { get { return _velocity.y > 0; } }
    // направление движения по оси Y

    void Start()
    {
        // задание вектора скорости
        _velocity = new Vector2()
                    {
                        x = PlatformType == MovementType.Horizontal ? Velocity : 0,
                        y = PlatformType == MovementType.Vertical ? Velocity : 0
                    };

        // задание текущих координат
        Vector3 position = CacheTransform.position;
        _xMin = _xMax = position.x;
        _yMin = _yMax = position.y;

        if (PlatformType == MovementType.Horizontal)
        {
            // вычисление максимальной и минимальной координаты по оси X
            _xMin -= CacheBoxCollider2D.size.x*OffsetMin;
            _xMax += CacheBoxCollider2D.size.x*OffsetMax;

            // изменение направления скорости движения если указано обратное движение
            if (((OffsetMax == 0 && OffsetMin > 0) && _velocity.x > 0)
                || ((OffsetMax > 0 && OffsetMin == 0) && _velocity.x < 0))
            {
                _velocity.x *= -1;
            }
        }
        else if (PlatformType == MovementType.Vertical)
        {
            // вычисление максимальной и минимальной координаты по оси Y
            _yMin -= CacheBoxCollider2D.size.x*OffsetMin;
            _yMax += CacheBoxCollider2D.size.x*OffsetMax;

            // изменение направления скорости движения если указано обратное движение
            if ((OffsetMax == 0 && OffsetMin > 0 && _velocity.y > 0) 
                || (OffsetMax > 0 && OffsetMin == 0 && _velocity.y < 0))
            {
                _velocity.y *= -1;
            }
        }
    }

    void Update()
    {
        // расчет новой позиции
        Vector3 newPosition;
        Vector2 deltaPosition;
        CalculateNewPosition(out newPosition, out deltaPosition);

        // инвертирование скорости если вышли за границы допустимого диапазона или есть коллизия слева - справа
        if (_xMin < _xMax && PlatformType == MovementType.Horizontal)
        {
            if ((newPosition.x <= _xMin && !_DirectionRight)
                || (newPosition.x >= _xMax && _DirectionRight || checkLeftOrRightCollision(deltaPosition))
                )
            {
                _velocity.x *= -1;
                // Returning before Translate means the reversing frame does not move the platform,
                // so it never steps past a limit or into an obstacle.
                return; // выходим до передвижениея платформы (чтобы перескакивала на новую позицию при ударах на мгновение)
            }
        }
        // инвертирование скорости если вышли за границы допустимого диапазона или есть коллизия сверху - снизу
        if (_yMin < _yMax && PlatformType == MovementType.Vertical)
        {
            if ((newPosition.y <= _yMin && !_DirectionUp)
                || (newPosition.y >= _yMax && _DirectionUp || checkTopOrBottomCollision(deltaPosition))
                )
            {
                _velocity.y *= -1;
                // Same as the horizontal case: the turn frame skips movement so the platform does
                // not overshoot.
                return; // выходим до передвижениея платформы (чтобы перескакивала на новую позицию при ударах на мгновение)
            }
        }

        // Movement uses the same non-empty range test as the bounce checks, keeping a zero-range
        // platform still.
        if ((_xMin < _xMax && PlatformType == MovementType.Horizontal)
            || (_yMin < _yMax && PlatformType == MovementType.Vertical))
        {
            // движение платформы в нужном направлении
            CacheTransform.Translate(deltaPosition);
        }
    }

    /// <summary>
    /// Проверка есть ли на платформе игрок
    /// </summary>
    public bool IsPlayerOnPlatform
    {
        get
        {
            if (_playerCollider == null && CacheTransform.childCount > 0)
            {
                var child = CacheTransform.FindChild("Player");
                if (child != null)
                {
                    _playerCollider = child.GetComponent<BoxCollider2D>();
                }
            }
            // Any child counts as a rider, not only one named Player; the collider lookup runs
            // once and stays cached afterwards.
            return CacheTransform.childCount > 0;
        }
    }

    /// <summary>
    /// Расчет новой позиции платформы и расстояния смещения
    /// </summary>
    /// <param name="newPosition">Новая позиция</param>
    /// <param name="deltaPosition">Расстояние смещения</param>
    private void CalculateNewPosition(out Vector3 newPosition, out Vector2 deltaPosition)
    {
        // The step depends on frame time, so speed is in units per second.
        deltaPosition = _velocity*Time.deltaTime;
        newPosition = new Vector3 { x = CacheTransform.position.x + deltaPosition.x, y = CacheTransform.position.y + deltaPosition.y, z = CacheTransform.position.z };
    }

    /// <summary>
    /// Проверка коллизии по горизонтали
    /// </summary>
    /// <param name="deltaPosition">Расстояние смещения</param>
    /// <returns>{{True}} - есть коллизия, {{False}} - нет</returns>
    private bool checkLeftOrRightCollision(Vector2 deltaPosition)
    {
        var layerMask = LayerMask.GetMask("Default");
        // The player's collider widens the probe only while the player is parented to the
        // platform, so a rider does not get pushed into a wall.
        var playerCollider = IsPlayerOnPlatform ? _playerCollider : null;
        if (_velocity.x > 0)
        {
            var maxX = CacheBoxCollider2D.bounds.max.x;
            if (playerCollider != null)
            {
                // если игрок за платформой, расчет коллизии идет с правой стороны игрока
                if (playerCollider.bounds.max.x > CacheBoxCollider2D.bounds.max.x)
                {
                    maxX = playerCollider.bounds.max.x;
                }
            }
            // The probe starts where the edge will be after this frame's step, so a hit means the
            // next move would overlap.
            var pointMax = new Vector2(maxX, CacheBoxCollider2D.bounds.max.y) + deltaPosition;
            // -Vector2.left is Vector2.right, so this ray looks ahead in the direction of travel
            // from the leading top corner.
            var hitMax = Physics2D.Raycast(pointMax, -Vector2.left, _rayDistance, layerMask);
            if (hitMax.collider != null)
            {
                DrawRay(pointMax, -Vector2.left*_rayDistance, Color.red);
                return true;
            }
            else
            {
                DrawRay(pointMax, -Vector2.left*_rayDistance, Color.green);
            }
        }
        if (_velocity.x < 0)
        {
            var minX = CacheBoxCollider2D.bounds.min.x;
            if (playerCollider != null)
            {
                // если игрок за платформой, расчет коллизии идет с левой стороны игрока
                if (playerCollider.bounds.min.x < CacheBoxCollider2D.bounds.min.x)
                {
                    minX = playerCollider.bounds.min.x;
                }
            }
            var pointMin = new Vector2(minX, CacheBoxCollider2D.bounds.max.y) + deltaPosition;
            var hitMin = Physics2D.Raycast(pointMin, Vector2.left, _rayDistance, layerMask);
            if (hitMin.collider != null)
            {
                DrawRay(pointMin, Vector2.left * _rayDistance, Color.red);
                return true;
            }
            else
            {
                DrawRay(pointMin, Vector2.left * _rayDistance, Color.green);
            }
        }
        return false;
    }

    /// <summary>
    /// Проверка коллизии по вертикали
    /// </summary>
    /// <param name="deltaPosition">Расстояние смещения</param>
    /// <returns>{{True}} - есть коллизия, {{False}} - нет</returns>
    private bool checkTopOrBottomCollision(Vector2 deltaPosition)
    {
        var layerMask = LayerMask.GetMask("Default");
        var playerCollider = IsPlayerOnPlatform ? _playerCollider : null;
        if (_velocity.y > 0)
        {
            // Moving up, the probe starts from the rider's head if it is above the platform, so
            // the rider is not carried into a ceiling.
            var maxY = CacheBoxCollider2D.bounds.max.y;
            if (playerCollider != null)
            {
                // если игрок ниже платформы, расчет коллизии идет с верхней стороны игрока
                if (playerCollider.bounds.max.y > CacheBoxCollider2D.bounds.max.y)
                {
                    maxY = playerCollider.bounds.max.y;
                }
            }
            // выпуск лучей параллельно углам и середине игрока сверху,
            // чтобы передвижение платформы было равномерным при ходьбе по платформе или подпрыгивании 
            var points = new[]
                             {
                                 new Vector2(CacheBoxCollider2D.bounds.min.x, maxY) + deltaPosition,
                                 new Vector2(CacheBoxCollider2D.bounds.center.x, maxY) + deltaPosition,
                                 new Vector2(CacheBoxCollider2D.bounds.max.x, maxY) + deltaPosition
                             };
            foreach (var point in points)
            {
                var hit = Physics2D.Raycast(point, Vector2.up, _rayDistance, layerMask);
                
                if (hit.collider != null)
                {
                    DrawRay(point, Vector2.up * _rayDistance, Color.red);
                    return true;
                }
                else
                {
                    DrawRay(point, Vector2.up * _rayDistance, Color.green);
                }
            }
        }
        // Moving down, only the platform's own bottom edge is probed; a rider above it is not
        // considered.
        if (_velocity.y < 0)
        {
            // выпуск лучей параллельно углам и середине игрока снизу,
            // чтобы передвижение платформы было равномерным при ходьбе по платформе или подпрыгивании 
            var points = new[]
                             {
                                 new Vector2(CacheBoxCollider2D.bounds.min.x, CacheBoxCollider2D.bounds.min.y) + deltaPosition,
                                 new Vector2(CacheBoxCollider2D.bounds.center.x, CacheBoxCollider2D.bounds.min.y) + deltaPosition,
                                 new Vector2(CacheBoxCollider2D.bounds.max.x, CacheBoxCollider2D.bounds.min.y) + deltaPosition
                             };
            foreach (var point in points)
            {
                var hit = Physics2D.Raycast(point, -Vector2.up, _rayDistance, layerMask);

                if (hit.collider != null)
                {
                    DrawRay(point, -Vector2.up * _rayDistance, Color.red);
                    return true;
                }
                else
                {
                    DrawRay(point, -Vector2.up * _rayDistance, Color.green);
                }
            }
        }
        return false;
    }

    private void DrawRay(Vector3 start, Vector3 dir, Color color)
    {
        Debug.DrawRay(start, dir, color);
    }
}
