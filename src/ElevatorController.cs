using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ElevatorController : CacheMonoBehaviour {

	public GameObject Player;
	public AudioClip BellSound;
	public AudioClip OpenSound;
	public AudioClip CloseSound;
	CameraController Camera;
	float _openLength;
	float _closeLength;

	void Awake()
    {
		if (Player == null)
		    Player = GameObject.Find("Player");
		// With no hero in the scene, Camera stays unset and the later steps that use Player or
		// Camera would fail.
		if (Player == null)
		    return;

		// The elevator moves to the hero's spawn point, and the hero is hidden and disabled until
		// the doors open.
		CacheTransform.position = (Player.transform.position);
		Player.SetActive(false);
		Player.GetComponent<PlayerController2d>().SetEnabledFalse();
		Player.GetComponent<PlayerController2d>().SetInvisibleTrue();

		Camera = GameObject.Find("Main Camera").GetComponent<CameraController>();
		Camera.SetMusicOnOff(false);
    }

	// Use this for initialization
	void Start () {
		AnimationClip[] AnimationsCollection = CacheAnimator.runtimeAnimatorController.animationClips;
		foreach (AnimationClip AC in AnimationsCollection)
			{
			// If several clips match "Open" or "Close", the last one found sets the length.
			if (!string.IsNullOrEmpty (AC.name) && AC.name.Contains ("Open")) 
				{
				_openLength = AC.length;
			}
		
			if (!string.IsNullOrEmpty (AC.name) && AC.name.Contains ("Close")) 
				{
				_closeLength= AC.length;
			}
				
			}
		// The world is almost paused during the arrival, so every delay below runs on unscaled
		// time.
		Time.timeScale = GameManager.TimeScaleAlmostPause;
		CacheAnimator.enabled = false;
		InvokeRealTime("PlayBellSound", 0.5f);
	}

	//Update is called once per frame
	void Update () {

	}

	void PlayBellSound()
	{
		if (BellSound != null)
		{
			SoundManager.PlaySound(BellSound);
		}
		// The order is bell, then open, then close with the hero shown, then control is handed
		// back, each step started when the previous delay ends.
		InvokeRealTime("SetOpen", 0.5f);
	}

	void SetOpen () 
	{ 
		if (OpenSound != null)
			{
			SoundManager.PlaySound(OpenSound);
		}
		CacheAnimator.enabled = true;
		// The animator speed is multiplied by 1/timeScale so the door clips play at normal
		// real-time speed while the game is near paused; it is set once the animator is enabled,
		// as a disabled one keeps no parameters.
		CacheAnimator.SetFloat("Speed", 1 / Time.timeScale);
		CacheAnimator.SetBool("Opening", true);
		CacheAnimator.SetBool("Closing", false);
		InvokeRealTime("SetClose", _openLength);
	}

	void SetClose () 
	{
		if (CloseSound != null)
			{
			SoundManager.PlaySound(CloseSound);
		}
		Player.SetActive(true);
		CacheAnimator.SetBool("Opening", false);
		CacheAnimator.SetBool("Closing", true);
		InvokeRealTime("SetPlayerToControl", _closeLength);
	}

	void SetPlayerToControl()
	{
		// Normal time is restored only after the close clip has fully played.
		Time.timeScale = 1;
		Player.GetComponent<PlayerController2d>().SetEnabledTrue();
		Player.GetComponent<PlayerController2d>().SetInvisibleFalse();
		Camera.SetMusicOnOff(true);
	}

	//Функция для вызова метода с задержкой в реальном времени
	public void InvokeRealTime(string functionName, float delay)
    {
        StartCoroutine(InvokeRealTimeHelper(functionName, delay));
    }
    private IEnumerator InvokeRealTimeHelper(string functionName, float delay)
    {
        float timeElapsed = 0f;
        while (timeElapsed < delay)
        {
            // Elapsed time stops counting while timeScale is effectively 0, so the sequence waits
            // out a full pause.
            timeElapsed += Time.unscaledDeltaTime * (Time.timeScale > 0.0001f ? 1 : 0);
            yield return null;
        }
        SendMessage(functionName);
    }
}
