/*
 * Parents a grounded character to a one-way platform beneath it so it rides along with that
 * platform. Each frame the parent is cleared, then three downward rays look for a platform and the
 * first one hit becomes the parent.
 */
using Prime31;
using UnityEngine;

public class MovingPlatformController : MonoBehaviour {

    private CharacterController2D _characterController;
    private BoxCollider2D _boxCollider;
    private Transform _transform;
    private Transform _parent;
    private int _raycastMask;
    private Vector2 _vectorDown;
    private float _offset = 2f;
    private float _distance = 3f;

    // Use this for initialization
    void Start () {
        _transform = transform;
        _characterController = GetComponent<CharacterController2D>();
        _boxCollider = GetComponent<BoxCollider2D>();

        _raycastMask = LayerMask.GetMask("OneWayPlatform");
        _vectorDown = Vector2.down;
    }
    
    // Update is called once per frame
    void Update () {
        // Cleared first so that an airborne character, or one with no platform below, ends the
        // frame unparented.
        _parent = null;
        if (_characterController.isGrounded) {
            Bounds bounds = _boxCollider.bounds;
            // Narrows the box by 2 in total, 1 per side; for a box 4 wide starting at x 0, the
            // rays fall at x 1, 2 and 3.
            bounds.Expand(new Vector2(-2f, 0));

            // Rays start 2 above the bottom and run 3, so they reach 1 unit below the collider.
            var raysOrigin = new[] {
                new Vector2(bounds.min.x, bounds.min.y + _offset),
                new Vector2(bounds.center.x, bounds.min.y + _offset),
                new Vector2(bounds.max.x, bounds.min.y + _offset),
            };
            foreach (var rayOrigin in raysOrigin) {                
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, _vectorDown, _distance, _raycastMask);                
                Debug.DrawRay(rayOrigin, -Vector2.up * _distance, Color.blue);
                if (hit.collider != null && _parent != hit.collider.transform) {
                    _parent = hit.collider.transform;
                    break;
                }
            }
        }
        _transform.parent = _parent;
	}
}
