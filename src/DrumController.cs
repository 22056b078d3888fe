/*
 * Spins a drum while an object named Player is its direct child and the horizontal axis is held.
 * It plays the drum's sound and releases up to noteCapacity notes, one at a time. Each note is
 * parented to the drum, counted through GameManager.ChangeDrumScore, and swung along an arc around
 * a point near the drum's bottom.
 */
using UnityEngine;

public class DrumController : MonoBehaviour {
	
	public int noteCapacity;
	public Object notePrefab;
	
	private Animator _animator;
	private EdgeCollider2D _collider;
	private AudioSource _audio;
	private Vector3 _center;
	private float _radius;
	private float _speed;
	private int _noteRemain;
	private GameObject _currentNote;
	private float _currentNoteAngle;
	private float _currentNoteProximity;
	private float _timeToNextNote;

	private GameManager GM
	{
		get { return GameManager.Instance; }
	}
	
	private void Awake()
	{
		if (!GM.IsLoaded)
		{
			GM.LoadScene();
		}
	}
	
	// Use this for initialization
	void Start () {
		_animator = GetComponent<Animator>();
		_collider = gameObject.GetComponent<EdgeCollider2D>();
		_audio = gameObject.GetComponent<AudioSource>();
		
		_animator.SetFloat("run", 0);
		// The arc centre is 8 units left of the bounds centre, on the bottom edge. _radius is half
		// the bounds width.
		_center = new Vector3(_collider.bounds.center.x - 8, _collider.bounds.min.y, _collider.bounds.center.z);
		_radius = _collider.bounds.max.x - _collider.bounds.center.x;
		
		_noteRemain = noteCapacity;
		_currentNote = null;
		_currentNoteAngle = 0f;
		_speed = 5f;
		_currentNoteProximity = 1.2f;
	}
	
	// Update is called once per frame
	void Update () {
		if (_collider.transform.FindChild("Player") != null)
		{
			
			PlayerController2d PC = transform.FindChild("Player").gameObject.GetComponent<PlayerController2d>();
			PC.SetDrumState(true);


			float axis_x = CnControls.CnInputManager.GetAxisRaw("Horizontal");
			//Срабатывает только если задействована ось справа налево
			if ((axis_x != 0) && !PC.IsDisabled())
			{
				// The run parameter takes the opposite sign of the axis.
				if (_animator != null) _animator.SetFloat("run", -axis_x);
				if (_audio != null && !_audio.isPlaying) _audio.Play();

				if (_noteRemain > 0)
				{
					// _timeToNextNote starts at 0, so the first note needs more than 0.3 s of held
					// input. A destroyed note compares equal to null in Unity, which lets the next
					// one spawn.
					if (_currentNote == null && _timeToNextNote > 0.3f)
					{
						_timeToNextNote = 0;
						_noteRemain--;
						GM.ChangeDrumScore();
						_currentNote = Instantiate(notePrefab) as GameObject;
						_currentNote.name = notePrefab.name;
						_currentNote.transform.parent = transform;
						_currentNote.transform.position = new Vector3(
							_collider.transform.position.x + axis_x * _radius,
							_collider.transform.position.y + _radius,
							_collider.transform.position.z
						);
						_currentNoteAngle = 0;
						_currentNoteProximity = 1.2f;
					}
					else
					{
						_timeToNextNote += Time.deltaTime;
					}
				}


				if (_currentNote != null)
				{
					_currentNoteAngle += Time.deltaTime;
					if (_currentNoteProximity < 1.5f) _currentNoteProximity += Time.deltaTime;

					// Example: with radius 10, one 0.1 s frame after spawning, the angle times
					// speed is 0.5 rad and proximity is 1.3. The note then sits about
					// (11.4·axis_x, 6.2) from the centre.
					_currentNote.transform.position = _center + new Vector3(
							axis_x * Mathf.Cos(_currentNoteAngle * _speed) * _currentNoteProximity * _radius,
							Mathf.Sin(_currentNoteAngle * _speed) * _currentNoteProximity * _radius,
							0
						);
				}
				
				
			}
			//Если ось равна 0 - стоим
			else
			{
				if (_animator != null) _animator.SetFloat("run", 0);
				if (_audio != null) _audio.Stop();

			}
		}
		else
		{
			if (_animator != null) _animator.SetFloat("run", 0);
			if (_audio != null) _audio.Stop();
		}
    }
	 
}
