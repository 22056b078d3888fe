/*
 * Plays one of its public clips by field name: Start caches the AudioSource on the same object,
 * and Play finds the clip by reflection, so calls made before Start or with an unknown name do
 * nothing.
 */
using System.Reflection;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    public AudioClip note1;
    public AudioClip note2;
    public AudioClip note3;
    public AudioClip note4;
    public AudioClip letter;
    public AudioClip girl;
    public AudioClip whiteGirl;
    public AudioClip waterIn;
    public AudioClip waterOut;
    public AudioClip sing;
    public AudioClip laser;
    public AudioClip arrow;

    private AudioSource _audioSource;

    // Use this for initialization
    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
    }
	
    // Update is called once per frame
    void Update()
    {
	
    }

    /// <param name="name">Название аудио клипа</param>
    public void Play(string name)
    {
        if (_audioSource == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        // GetField with only a name finds public fields and matches case exactly, so "note1" works
        // but "_audioSource" or "Note1" returns null.
        var field = GetType().GetField(name);
        if (field == null)
        {
            return;
        }
        var clip = field.GetValue(this) as AudioClip;
        if (clip != null)
        {
            _audioSource.PlayOneShot(clip);
        }
    }
}
