/*
 * Central game state and platform services, reached through a lazily created shared instance whose
 * first access also attempts a Google Play Games sign-in. Scene changes go through LoadScene,
 * which rebuilds the level table, sets GameState and music from the scene name, and resets
 * per-level score, time and letters for level scenes. Gameplay code then feeds deltas into
 * ChangeScore, ChangeTime, ChangeLetter and ChangeDrumScore, which update the shared counters,
 * raise the matching events and report achievements. Achievement reports are skipped whenever the
 * local user is not authenticated.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

public class GameManager
{
    // Singleton Start
    private static GameManager instance;
    public static GameManager Instance
    {
        get
        {
            // The first access both creates the instance and starts Login, so merely reading
            // Instance can begin authentication.
            if (instance == null)
            {
                instance = new GameManager();
                instance.Login();
            }

            return instance;
        }
    }

    public GameManager()
    {
    }

    public bool IsLoaded { get; private set; }
    public bool IsUserLogged { get { return Social.localUser.authenticated; } }

    public Dictionary<string, uint> GameLevelLetter { get; private set; }

    public static float TimeScaleAlmostPause = 0.001f;

    public void Load()
    {
        // Rebuilt on every call, and LoadScene calls Load each time, so the table exists before
        // SetNewLevel looks a scene up.
        GameLevelLetter = new Dictionary<string, uint>();
        // The value is the letter count for that level; SetNewLevel sizes Letters from it, so
        // "Level01" gets five slots.
        GameLevelLetter.Add("Level01", 5);

        IsLoaded = true;
    }

    public AsyncOperation LoadScene(string sceneName = null, bool async = false)
    {
        Load();

        if (string.IsNullOrEmpty(sceneName))
        {
            // With no name given, the active scene is reloaded.
            sceneName = SceneManager.GetActiveScene().name;
        }

        if(string.IsNullOrEmpty(sceneName))
        {
            Debug.Log("sceneName is null");
            return null;
        }

        switch(sceneName)
        {
            case "StartScreen":
                GameState = null;
                SoundManager.PlayMusic(SoundManagerSettings.MenuTheme);
                break;
            case "WinScreen":
                GameState = "Win";
                SoundManager.PlayMusic(SoundManagerSettings.WinTheme);
                break;
            case "GameOverScreenWedding":
            case "GameOverScreenAngry":
            case "GameOverScreenCry":
                GameState = "Lose";
                SoundManager.PlayMusic(SoundManagerSettings.LoseTheme);
                break;
            default:
                GameState = null;
                break;
        }

        // The check ignores case, so "Level01" stops the music and resets level state; SetNewLevel
        // then replaces the null GameState set by the default branch with "Level".
        if(sceneName.ToLower().Contains("level"))
        {
            SoundManager.StopMusic();

            SetNewLevel(sceneName);
        }

        // Only the async path returns an operation; the synchronous path always returns null.
        if (async)
            return SceneManager.LoadSceneAsync(sceneName);

        SceneManager.LoadScene(sceneName);
        return null;
    }

    public void SetNewLevel(string sceneName)
    {
        GameState = "Level";
        Level = sceneName;

        Score = 0;
        Time = TimeSpan.FromSeconds(0);

        if (GameLevelLetter.ContainsKey(sceneName))
        {
            // Levels missing from GameLevelLetter keep their previous Letters array.
            Letters = new bool[GameLevelLetter[sceneName]];
        }
    }

    public void SetTotalScore(int score)
    {
        TotalScore = score;
    }

    public void SetDrumsScore(int score)
    {
        DrumsRemainScore = score;
    }
    public void SetScoreToFlyAway(int score)
    {
        ScoreToFlyAway = score;
    }

    public void ChangeDrumScore()
    {
        DrumsRemainScore--;

        // Fires only when the counter reaches exactly zero; further decrements go negative and do
        // not fire it again.
        if(DrumsRemainScore == 0)
        {
            GetAchievement("YOUR_ACHIEVEMENT_ID_1");
        }
    }

    public void SetStart()
    {
        LoadScene("StartScreen");
    }

    public void SetWinLevel()
    {
        LoadScene("WinScreen");
    }

    public void SetLoseLevel(EGameLose lose)
    {
        // The enum member name is used as the scene name, so each member must match a scene such
        // as "GameOverScreenCry".
        LoadScene(lose.ToString());
    }

    public void Exit()
    {
        Application.Quit();
    }
    // Singleton End

    // This Start
    public event OnScoreChangeHandler OnScoreChanged;
    public event OnTimeChangeHandler OnTimeChanged;
    public event OnLetterChangeHandler OnLetterChanged;

    public string GameState { get; private set; }
    public string Level { get; private set; }

    public int TotalScore { get; private set; }
    public int DrumsRemainScore { get; private set; }
    public int ScoreToFlyAway { get; private set; }
    public int Score { get; private set; }
    public TimeSpan Time { get; private set; }

    public bool[] Letters { get; private set; }

    public void ChangeScore(int score)
    {
        // Score is clamped at zero: with Score 3 and score -5 it becomes 0, yet handlers and the
        // stepped achievement still receive the raw -5.
        if (Score + score < 0)
        {
            Score = 0;
        }
        else
        {
            Score += score;
        }

        if (OnScoreChanged != null)
        {
            OnScoreChanged(score);
        }

        GetSteppedAchievement("YOUR_ACHIEVEMENT_ID_2", score);

        if(Score == TotalScore)
        {
            GetAchievement("YOUR_ACHIEVEMENT_ID_3");
        }
    }

    private void onReportProgressComplete(bool success)
    {
        if (!success)
        {
            Debug.LogWarning("Error on report progress");
        }
    }

    public void ChangeTime(float seconds, bool fast, bool penalty)
    {
        Time = Time.Add(TimeSpan.FromSeconds(seconds));

        if (OnTimeChanged != null)
        {
            // Handlers get the seconds only for penalties; otherwise they get 0.
            OnTimeChanged(fast, penalty ? seconds: 0);
        }

        // Once 20 minutes have accumulated, every later call reports the achievement again.
        if(Time.TotalMinutes >= 20)
        {
            GetAchievement("YOUR_ACHIEVEMENT_ID_4");
        }
    }

    public void ChangeLetter(string name)
    {
        var index = -1;

        // "Letter3" becomes 3 and marks Letters[2]; a name that fails to parse leaves index 0, so
        // no slot is marked, but the event and achievement still run.
        int.TryParse(name.Replace("Letter", string.Empty), out index);

        if (index > 0 && index <= Letters.Length)
        {
            Letters[index - 1] = true;
        }

        if (OnLetterChanged != null)
        {
            OnLetterChanged(name);
        }

        GetSteppedAchievement("YOUR_ACHIEVEMENT_ID_5", 1);
    }

    public void Login()
    {
        if(IsUserLogged)
        {
            return;
        }

        try
        {
            // Activation makes the Play Games platform Social.Active, which Logout and
            // GetSteppedAchievement cast to.
            PlayGamesPlatform.Activate();
            PlayGamesPlatform.DebugLogEnabled = true;

            // The result is ignored; IsUserLogged reads the authentication state live instead.
            Social.localUser.Authenticate((bool success) =>
            {

            });
        }
        catch (Exception e)
        {
            Debug.Log("Login error: " + e.Message);
        }
    }

    public string Logout()
    {

        if (!IsUserLogged)
        {
            return "You are not logged";
        }

        ((PlayGamesPlatform)Social.Active).SignOut();

        return "You have logged out";
    }

    public void GetSteppedAchievement(string id, int increment)
    {
        if (!IsUserLogged)
        {
            return;
        }

        (Social.Active as PlayGamesPlatform).IncrementAchievement(id, increment, onReportProgressComplete);
    }

    public void GetAchievement(string id)
    {
        if (!IsUserLogged)
        {
            return;
        }

        // A progress of 100 reports the achievement as fully unlocked.
        Social.ReportProgress(id, 100, onReportProgressComplete);
    }


    public void OnApplicationQuit()
    {
        // Clearing the instance makes the next Instance access build a fresh manager and log in
        // again.
        instance = null;
    }
}
