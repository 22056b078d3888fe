/*
 * Handles UI actions for scene changes, pausing, pop-up messages, login buttons, control
 * selection, achievements and leaderboards, passing the real work to GameManager.Instance and
 * SoundManager. Only one pop-up exists at a time, and any key press dismisses it. Pausing saves
 * the current time scale so that unpausing can restore it.
 */
using System.Collections;
using Prime31;
using UnityEngine;
using UnityEngine.UI;

public class SwitchScenesController : CacheMonoBehaviour {
    public GameObject PausePanel;
    public GameObject PopUpMessagePrefab;
    public GameObject LoadingPrefab;
    public GameObject ButtonLogin;
    public GameObject ButtonLogout;

    private float _timeScaleBeforePause;
    private GameObject _currentPopUpMessage;
    string[] controlElements = new[] {"J", "B", "BB"};

    /// <summary>
    /// Re-reads the singleton on every access instead of caching it.
    /// </summary>
    private GameManager GM {
        get { return GameManager.Instance; }
    }

    public void Awake() {
        // Asks the manager to load a scene when it reports none loaded, before the buttons are
        // set.
        if (!GM.IsLoaded) {
            GM.LoadScene();
        }
        SetActiveLoginLogoutButtons();
    }

    /// <summary>
    /// A button left unassigned is skipped; Login shows only while logged out, Logout only while
    /// logged in.
    /// </summary>
    private void SetActiveLoginLogoutButtons() {
        if (ButtonLogin != null) {
            ButtonLogin.SetActive(!GM.IsUserLogged);
        }
        if (ButtonLogout != null) {
            ButtonLogout.SetActive(GM.IsUserLogged);
        }
    }

    // Update is called once per frame
    public void Update() {
        if (Input.anyKeyDown && _currentPopUpMessage != null)
            DestroyMessage();

        // Repeated each frame so that a login state change made elsewhere shows up on the buttons.
        SetActiveLoginLogoutButtons();
    }


    public void LoadScene(string sceneName) {
        LoadScene(sceneName, false);
    }

    public void PreloadScene(string sceneName) {
        LoadScene(sceneName, true);
    }

    private void LoadScene(string sceneName, bool loading) {
        // Resets time to normal speed so a paused game does not carry its freeze into the next
        // scene.
        Time.timeScale = 1f;
        if (GM.GameState == "Level") {
            SoundManager.StopMusic();
            SoundManager.StopAllPausableSounds();
        }

        if (loading) {
            if (LoadingPrefab != null) {
                // The loading prefab is created as a child of this object at its position before
                // the load call.
                Instantiate(LoadingPrefab, CacheTransform.position, Quaternion.identity, CacheTransform);
            }

            GM.LoadScene(sceneName, false);
        }
        else {
            GM.LoadScene(sceneName);
        }
    }

    private IEnumerator LoadSceneAsync(string sceneName) {
        AsyncOperation async = GM.LoadScene(sceneName, true);
        while (!async.isDone) {
            yield return null;
        }
    }

    public void PlayClickSound(string soundName) {
        if (!string.IsNullOrEmpty(soundName)) {
            // The volume is set to full on the sound returned by the play call.
            SoundManager.PlaySoundUI(soundName).SetVolume(1f);
        }
    }

    public void Exit() {
        GM.Exit();
    }

    public void Login() {
        GM.Login();
    }

    public void Logout() {
        string resultText = GM.Logout();
        ShowMessage(resultText);
    }

    /// <summary>
    /// With a panel this always pauses; without one it toggles instead, e.g. scale 1 is saved and
    /// becomes 0, and the next call restores 1. Scales at or below 0.0001 count as paused.
    /// </summary>
    public void ShowPausePanel() {
        if (PausePanel != null) {
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
            SoundManager.PauseMusic();
            PausePanel.SetActive(true);
        }
        else if (Time.timeScale > 0.0001f) {
            _timeScaleBeforePause = Time.timeScale;
            Time.timeScale = 0f;
        }
        else {
            Time.timeScale = _timeScaleBeforePause;
        }
    }

    public void HidePausePanel() {
        if (PausePanel == null)
            return;
        // Restores the scale saved by ShowPausePanel, which must have been called first.
        Time.timeScale = _timeScaleBeforePause;
        SoundManager.UnPauseMusic();
        PausePanel.SetActive(false);
    }

    public void ShowAltText(string text) {
        ShowMessage(text);
    }

    /// <summary>
    /// Hides the images of every other listed element and shows those under the chosen one; for
    /// "B", the images under J and BB are hidden and those under B are enabled. Lookups use
    /// GameObject.Find, so inactive or missing objects are skipped.
    /// </summary>
    public void ChangeControlElements(string element) {
        foreach (string controlElement in controlElements) {
            if (controlElement == element) {
                continue;
            }

            GameObject elemento = GameObject.Find(controlElement);
            if (elemento == null) {
                continue;
            }

            var images = elemento.GetComponentsInChildren<Image>();
            if (images == null) {
                continue;
            }

            foreach (Image img in images) {
                img.enabled = false;
            }
        }

        GameObject elementoButton = GameObject.Find(element);
        if (elementoButton != null) {
            var images = elementoButton.GetComponentsInChildren<Image>();
            foreach (Image img in images) {
                img.enabled = true;
            }
        }
    }

    public void ShowAchievements(string altText) {
        if (GM.IsUserLogged) {
            Social.ShowAchievementsUI();
        }
        else {
            ShowMessage(altText);
        }
    }

    public void ShowLeaderBoard(string altText) {
        // When logged in, sets the default leaderboard on the Google Play Games platform and opens
        // the leaderboard UI; otherwise altText is shown as a message.
        if (GM.IsUserLogged) {
            (Social.Active as GooglePlayGames.PlayGamesPlatform).SetDefaultLeaderboardForUI(
                "LEADERBOARD_ID_PLACEHOLDER");
            Social.ShowLeaderboardUI();
        }
        else {
            ShowMessage(altText);
        }
    }

    public void ShowMessage(string text) {
        // Removes any existing pop-up first, so a new message replaces the old one; with no prefab
        // the old one is still removed.
        if (_currentPopUpMessage != null) {
            DestroyMessage();
        }
        if (PopUpMessagePrefab != null) {
            _currentPopUpMessage = Instantiate(PopUpMessagePrefab, CacheTransform.position, Quaternion.identity,
                CacheTransform) as GameObject;
            // The text goes into the first Text component found under the new pop-up.
            _currentPopUpMessage.GetComponentInChildren<Text>().text = text;
        }
    }

    private void DestroyMessage() {
        // Destroyed immediately and the reference cleared, so Update and ShowMessage see that no
        // message is showing.
        DestroyImmediate(_currentPopUpMessage);
        _currentPopUpMessage = null;
    }
}
