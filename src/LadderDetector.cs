/*
 * Sets ladderDetected each frame when a 1-unit ray to the left or right of this object hits
 * something on the Ladder layer. The public flag is hidden from the Inspector and recomputed on
 * every frame.
 */
using UnityEngine;

public class LadderDetector : MonoBehaviour {

	public bool isUpperDetector;
	
	[HideInInspector]
	public bool ladderDetected;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		Vector2 start = new Vector2(transform.position.x, transform.position.y);
        int layerMask = LayerMask.GetMask("Ladder");
        RaycastHit2D leftCast = Physics2D.Raycast(start, Vector2.left, 1f, layerMask);
        RaycastHit2D rightCast = Physics2D.Raycast(start, Vector2.right, 1f, layerMask);
	
		ladderDetected = leftCast.collider != null || rightCast.collider != null;
		
		Debug.DrawRay(start, Vector2.left, Color.blue);
		Debug.DrawRay(start, Vector2.right, Color.blue);
		
	}
}
