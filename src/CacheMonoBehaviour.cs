using UnityEngine;

/// <summary>
/// Looks up the object's own Transform, BoxCollider2D and Animator once and keeps them.
/// </summary>
public class CacheMonoBehaviour : MonoBehaviour
{
	private Transform _cacheTransform;
	private BoxCollider2D _cacheBoxCollider2D;
	private Animator _cacheAnimator;

	public Transform CacheTransform
	{
		get { return _cacheTransform ?? (_cacheTransform = transform); }
	}

	public BoxCollider2D CacheBoxCollider2D
	{
		get { return _cacheBoxCollider2D ?? (_cacheBoxCollider2D = GetComponent<BoxCollider2D>()); }
	}

	public Animator CacheAnimator
	{
		get { return _cacheAnimator ?? (_cacheAnimator = GetComponent<Animator>()); }
	}
}
