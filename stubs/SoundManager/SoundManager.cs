// Small working replacement for the SoundManager that src/ uses (global namespace, as src/ names it):
// one music track by name with pause and pitch, and the sounds started by PlaySound (pausable) and
// PlaySoundUI. Nothing is heard; the host reads what plays. Written from its callers in src/.
using System.Collections.Generic;
using UnityEngine;

public static class SoundManager
{
	/// <summary>The music playing, or null.</summary>
	public static string CurrentMusic { get; private set; }
	public static bool MusicPaused { get; private set; }
	public static float MusicPitch { get; private set; } = 1;

	/// <summary>The sounds playing, in the order they started.</summary>
	public static readonly List<PlayingSound> Sounds = new List<PlayingSound>();

	/// <summary>Starts that music unless it is already the one playing.</summary>
	public static void PlayMusic(string name)
	{
		if (CurrentMusic == name)
		{
			return;
		}
		CurrentMusic = name;
		MusicPaused = false;
	}

	public static void StopMusic()
	{
		CurrentMusic = null;
		MusicPaused = false;
	}

	public static void PauseMusic() { MusicPaused = true; }
	public static void UnPauseMusic() { MusicPaused = false; }
	public static void SetMusicPitch(float pitch) { MusicPitch = pitch; }

	public static PlayingSound PlaySound(AudioClip clip)
	{
		return Play(new PlayingSound(clip.name, true));
	}

	public static PlayingSound PlaySoundUI(string name)
	{
		return Play(new PlayingSound(name, false));
	}

	public static void StopAllPausableSounds()
	{
		Sounds.RemoveAll(s => s.Pausable);
	}

	/// <summary>Stops everything and resets the pitch (the host's, between two runs).</summary>
	public static void Reset()
	{
		StopMusic();
		Sounds.Clear();
		MusicPitch = 1;
	}

	private static PlayingSound Play(PlayingSound sound)
	{
		Sounds.Add(sound);
		return sound;
	}
}

public class PlayingSound
{
	public readonly string Name;
	public readonly bool Pausable;
	public float Volume = 1;

	public PlayingSound(string name, bool pausable)
	{
		Name = name;
		Pausable = pausable;
	}

	public PlayingSound SetVolume(float volume)
	{
		Volume = volume;
		return this;
	}
}

public static class SoundManagerSettings
{
	public static string MenuTheme = "MenuTheme";
	public static string WinTheme = "WinTheme";
	public static string LoseTheme = "LoseTheme";
}
