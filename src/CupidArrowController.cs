using UnityEngine;

/// <summary>
/// An arrow shot by a cupid: flies straight at the hero as he stood when shot, hits him, and is removed
/// when it meets a wall (layer Default) or leaves the main camera's view.
/// </summary>
public class CupidArrowController : MonoBehaviour
{
	private Vector2 _velocity;

	/// <summary>Starts the arrow at the cupid, aimed at the object named Player.</summary>
	public void CreateArrow(Transform cupid, float velocity)
	{
		transform.position = cupid.position;
		GameObject player = GameObject.Find("Player");
		Vector2 target = player != null ? (Vector2)player.transform.position : (Vector2)cupid.position;
		_velocity = (target - (Vector2)cupid.position).normalized * velocity;

		// Faces the way it flies.
		float side = _velocity.x < 0 ? -1 : 1;
		transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x) * side, transform.localScale.y, transform.localScale.z);
	}

	void Update()
	{
		Vector2 step = _velocity * Time.deltaTime;
		RaycastHit2D hit = Physics2D.Raycast(transform.position, _velocity, step.magnitude, LayerMask.GetMask("Player", "Default"));
		if (hit.collider != null)
		{
			if (hit.collider.gameObject.name == "Player" && hit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
			{
				hit.collider.GetComponent<PlayerController2d>().SetCupidArrowInjured(gameObject);
			}
			else if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Default"))
			{
				Destroy(gameObject);
				return;
			}
		}

		transform.Translate(step);
		if (!GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(Camera.main), new Bounds(transform.position, Vector3.zero)))
		{
			Destroy(gameObject);
		}
	}
}
