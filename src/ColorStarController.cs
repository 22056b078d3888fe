using UnityEngine;

/// <summary>
/// A falling star: shown for LivingTime seconds, then hidden for a random time up to MaxDeadTime, then
/// shown again at a random point of its area, and round again. A wish takes it out of that round.
/// </summary>
public class ColorStarController : MonoBehaviour
{
	[HideInInspector]
	public float minX;
	[HideInInspector]
	public float maxX;
	[HideInInspector]
	public float minY;
	[HideInInspector]
	public float maxY;
	[HideInInspector]
	public bool canFlip;
	[HideInInspector]
	public float LivingTime;
	[HideInInspector]
	public float MaxDeadTime;

	private SpriteRenderer _sprite;
	private Animator _animator;

	void Awake()
	{
		_sprite = GetComponent<SpriteRenderer>();
		_animator = GetComponent<Animator>();
	}

	void Start()
	{
		Invoke("Hide", LivingTime);
	}

	void Hide()
	{
		SetShown(false);
		Invoke("Show", Random.Range(0f, MaxDeadTime));
	}

	void Show()
	{
		transform.position = new Vector3(Random.Range(minX, maxX), Random.Range(minY, maxY), transform.position.z);
		if (canFlip && Random.Range(0, 2) == 1)
		{
			Vector3 scale = transform.localScale;
			transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
		}
		SetShown(true);
		Invoke("Hide", LivingTime);
	}

	void SetShown(bool shown)
	{
		_sprite.enabled = shown;
		_animator.enabled = shown;
	}

	/// <summary>
	/// Leaves the round, moves to the given position (the hero's) and is removed after LivingTime.
	/// </summary>
	public void MakeAWish(Vector3 position)
	{
		CancelInvoke();
		transform.position = position;
		SetShown(true);
		Invoke("Remove", LivingTime);
	}

	void Remove()
	{
		Destroy(gameObject);
	}
}
