/*
 * Cycles a laser hazard through four timed phases by chaining Invoke calls: hidden and harmless,
 * starting, active and ending, then back to hidden. Start runs SetInactive once, and each phase
 * schedules the next, so the loop runs for the object's lifetime. With default values one full
 * cycle takes 3 + 0.5 + 3 + 0.5 = 7 seconds.
 */
using UnityEngine;


public class LaserController : MonoBehaviour {

    Animator _Animator;
    BoxCollider2D _BoxCollider;
    SpriteRenderer _Sprite;

	[Header("Customizable in Tiled")]


	[Tooltip("Active time in second. Default value is 3.\n\nВремя действия в секундах. Значение по умолчанию 3.")]
    public float ActiveTime = 3.0f;
	[Tooltip("Inactive time in second. Default value is 3.\n\nВремя бездействия в секундах. Значение по умолчанию 3.")]
    public float InactiveTime = 3.0f;
	[Tooltip("Time penalty in second, depend on color. Default value is 0.\n\nШтраф по времени в секундах. Значение по умолчанию 0.")]
	public float Penalty = 0;
	[Tooltip("Laser color. Default value is White.\n\nЦвет лазера. Значение по умолчанию Белый.")]
    public string ColorName = "White";
	[Tooltip("Laser width. Default value is 16.\n\nШирина лазера. Значение по умолчанию 16.")]
	public float Width = 16f;
	[Tooltip("Laser height. Default value is 16.\n\nВысота лазера. Значение по умолчанию 16.")]
	public float Height = 16f;

	[Space(10f),Tooltip("Start time in second. Default value is 0,5.\n\nВремя запуска анимации в секундах. Значение по умолчанию 0,5.")]
    public float StartTime = 0.5f;
	[Tooltip("End time in second. Default value is 0,5.\n\nВремя затухания анимации в секундах. Значение по умолчанию 0,5.")]
    public float EndTime = 0.5f;



	void Start () {


        _BoxCollider = GetComponent<BoxCollider2D>();
        _Animator = GetComponent<Animator>();
        _Sprite = GetComponent<SpriteRenderer>();

        SetInactive();
	}
	
	// Update is called once per frame
	void Update () {
	}


    void SetInactive()
    {
        // The collider stays off only in this phase; it is enabled from the start animation
        // through the end animation.
        _BoxCollider.enabled = false;

        // Only alpha is changed, so the sprite's tint is preserved.
        _Sprite.color = new Color(_Sprite.color.r, _Sprite.color.g, _Sprite.color.b, 0);

        _Animator.enabled = false;

        // Invoke takes method names as strings, so renaming any phase method breaks the cycle
        // without a compile error.
        Invoke("SetStart", InactiveTime);
    }

    void SetStart()
    {
        _BoxCollider.enabled = true;

        _Animator.enabled = true;

        // The Animator's "state" parameter goes 1 for starting, 2 for active and 3 for ending.
        _Animator.SetInteger("state", 1);
        Invoke("SetActive", StartTime);
    }

    void SetActive()
    {
        _Animator.SetInteger("state", 2);
        Invoke("SetEnd", ActiveTime);
    }

    void SetEnd()
    {
        _Animator.SetInteger("state", 3);
        Invoke("SetInactive", EndTime);
    }

}
