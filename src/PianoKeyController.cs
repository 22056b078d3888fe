/*
 * Plays a key's press animation and sound when a child named Player appears under its transform,
 * and releases the key when that child is gone. The up/down state makes the sound play once per
 * press rather than every frame.
 */
using UnityEngine;

public class PianoKeyController : MonoBehaviour {

	public AudioClip sound;
	public AudioClip sound51;
	public AudioClip sound52;
	public AudioClip sound53;
	public AudioClip sound54;
	public AudioClip sound55;
	public AudioClip sound71;
	public AudioClip sound72;
	public AudioClip sound73;
	public AudioClip sound74;
	public AudioClip sound75;
	public AudioClip sound76;
	public AudioClip sound77;


	private Animator _animator;
	private EdgeCollider2D _collider;
	private AudioSource _audio;
	private state _state;

	private enum state {
		up,
		down
	}

	// Use this for initialization
	void Start () {
		_animator = GetComponent<Animator>();
		_audio = gameObject.GetComponent<AudioSource>();
		_collider = gameObject.GetComponent<EdgeCollider2D>();
		// Without an assigned clip, the AudioSource keeps whatever clip it already had.
		if (sound != null) {
			_audio.clip = sound;
		}
		_animator.SetBool("pressed", false);
		_state = state.up;
	}
	
	// Update is called once per frame
	void Update () {		
		if (_collider.transform.FindChild("Player") != null) {
			if (_state == state.up) {
				_state = state.down;
				_animator.SetBool("pressed", true);
				_audio.Play();
			}
		}
		else {
			// Releasing only resets the animation and plays no sound.
			if (_state == state.down) {
				_state = state.up;			
				_animator.SetBool("pressed", false);
			}
		}
	}
}
