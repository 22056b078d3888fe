using System;
using UnityEngine;
using UnityEngine.UI;

public class CameraController : MonoBehaviour
{

    public Transform target; // игрок
    public Text timeText; // время
    public Text timeChangeText; // изменение времени
    public Text notesText; // очки
    public Text notesChangeText; // изменения очков
    public Text notesTotalText; // всего очков
    public Transform letterPanel; // панель с буквами
    public Image CameraColorImage; // изображение камеры (для эффекта исчезновения мира)
   
    public Vector2 Margin; // максимальный отступ от центра до игрока
    public Vector2 Smoothing; // плавность движения камеры
    public BoxCollider2D Bounds; // ограничения движения камеры

    private Camera _camera; // камера
    private Vector3 _min; // минимальные границы
    private Vector3 _max; // максимальные границы

    public Transform[] cameraLevels;
    public float fadeMusicTimeSec;
    public bool mixPreviousNextMusic;
    private int _currentCameraLevel;
    private bool _musicEnabled;
    private int scoreChangeCounter;
    private int timeChangeCounter;

    /// <summary>
    /// Флаг управления камерой.{{true}} - камера следует за позицией игрока,
    /// {{false}} - камера не следует за позицией игрока
    /// </summary>
    public bool isFollowing { get; set; }
    private GameManager GM { get { return GameManager.Instance; } }
    
    public void Awake()
    {
        // The manager is loaded here before handlers subscribe so the first score and time events
        // reach this camera.
        if (!GM.IsLoaded)
        {
            GM.LoadScene(null, false);
        }
        GM.OnScoreChanged += HandleOnScoreChange;
        GM.OnTimeChanged += HandleOnTimeChange;
        GM.OnLetterChanged += HandleOnLetterChange;
    }

    public void Start()
    {
        _camera = GetComponent<Camera>();
        _min = Bounds.bounds.min;
        _max = Bounds.bounds.max;
        isFollowing = true;

        _currentCameraLevel = -1;

        if (timeText != null)
        {
            timeText.text = "00:00";
        }

        if (timeChangeText != null)
        {
            timeChangeText.text = null;
        }

        if (notesText != null)
        {
            notesText.text = 0.ToString("000");
        }

        if (notesChangeText != null)
        {
            notesChangeText.text = null;
        }

        if (notesTotalText != null)
        {
            notesTotalText.text = "/" + GM.TotalScore;
        }

        // установка начальной позиции камеры
        var y = transform.position.y;
        var x = transform.position.x;
        // Start snaps horizontally to the target when it is outside the margin, while Update eases
        // toward it instead.
        if (Mathf.Abs(x - target.position.x) > Margin.x)
        {
            x = target.position.x;
        }
        var index = getCameraLevel();
        if (index >= 0)
        {
            y = cameraLevels[index].position.y;
        }
        // Half width is derived from orthographic half height and aspect: size 5 on 1920x1080
        // gives about 8.9.
        var cameraHalfWidth = _camera.orthographicSize*((float) Screen.width/Screen.height);
        // Clamping keeps the view inside Bounds; if Bounds is narrower than the view, min exceeds
        // max and Clamp returns the lower limit.
        x = Mathf.Clamp(x, _min.x + cameraHalfWidth, _max.x - cameraHalfWidth);
        y = Mathf.Clamp(y, _min.y + _camera.orthographicSize, _max.y - _camera.orthographicSize);

        transform.position = new Vector3(x, y, transform.position.z);
    }

    public void Update()
    {
        // установка позиции камеры при движении
        var y = transform.position.y;
        var x = transform.position.x;
        if (Mathf.Abs(x - target.position.x) > Margin.x)
        {
            // Lerp by Smoothing times deltaTime moves a fraction of the gap each frame, so
            // following slows as it closes.
            x = Mathf.Lerp(x, target.position.x, Smoothing.x*Time.deltaTime);
        }
        var index = getCameraLevel();
        if (index >= 0)
        {
            y = Mathf.Lerp(y, cameraLevels[index].position.y, Smoothing.y*Time.deltaTime);
        }
        var cameraHalfWidth = _camera.orthographicSize*((float) Screen.width/Screen.height);
        x = Mathf.Clamp(x, _min.x + cameraHalfWidth, _max.x - cameraHalfWidth);
        y = Mathf.Clamp(y, _min.y + _camera.orthographicSize, _max.y - _camera.orthographicSize);

        transform.position = new Vector3(x, y, transform.position.z);

        // Смена музыки при перемещении камеры
        if (_musicEnabled && index != _currentCameraLevel && index > -1)
        {
            SoundManager.PlayMusic(GetClipName(index));
            _currentCameraLevel = index;
        }
    }


    private int getCameraLevel()
    {
        int result = -1;
        if (cameraLevels == null || cameraLevels.Length == 0)
        {
            return result;
        }
        // Levels must be ordered from bottom to top: the last one whose lower view edge is below
        // the target wins, so with size 5 a level at y 20 becomes active once the target is above
        // y 15.
        for (int i = 0; i < cameraLevels.Length; i++)
        {
            var hitUp = cameraLevels[i].position.y - _camera.orthographicSize;
            if (target.position.y > hitUp)
            {
                result = i;
            }
        }
        return result;
    }

    /// <summary>
    /// Добавить определенную скорость к текущей скорости музыки
    /// </summary>
    /// <param name="speedInPercent">Новая дополнительное скорость музыки в процентах</param>
    public void AddCurrentMusicSpeed(float speedInPercent)
    {
        // Percent is added to normal speed: 20 gives pitch 1.2, and -100 gives pitch 0.
        var k = (100+speedInPercent)/100;
        SoundManager.SetMusicPitch(k);
    }

    /// <summary>
    /// Проверка, находится ли камера на последнем уровне
    /// </summary>
    /// <returns>{{True}} - камера на последнем уровне, {{False}} - нет, выше есть другие уровни</returns>
    public bool IsOnRoof()
    {
        // True only after music switching has recorded the topmost level; with music off
        // _currentCameraLevel stays -1 and this stays false.
        return cameraLevels != null && cameraLevels.Length == _currentCameraLevel + 1;
    }

    /// <summary>
    /// Получить название музыкального клипа на определенном уровне камеры
    /// </summary>
    /// <param name="level">Уровень камеры</param>
    /// <returns></returns>
    private string GetClipName(int level)
    {
        var source = GetAudioSource(level);

        if (source == null || source.clip == null)
        {
            // An empty name is passed on when the level has no AudioSource or clip.
            return string.Empty;
        }
        return source.clip.name;
    }

    /// <summary>
    /// Получить музыкальный источник на определенном уровне камеры
    /// </summary>
    /// <param name="level">Уровень камеры</param>
    /// <returns></returns>
    private AudioSource GetAudioSource(int level)
    {
        if (cameraLevels == null || cameraLevels.Length == 0 || level >= cameraLevels.Length || level < 0)
        {
            return null;
        }
        return cameraLevels[level].gameObject.GetComponent<AudioSource>();
    }

    #region UserInterface

    /// <summary>
    /// Обработчик увеличения очков
    /// </summary>
    /// <param name="score">Новое зачение очков</param>
    public void HandleOnScoreChange(int score)
    {
        if (notesText != null)
        {
            notesText.color = GM.Score >= GM.ScoreToFlyAway ? Color.green : Color.white;
            notesText.text = GM.Score.ToString("000");
        }

        // The total is refreshed on every event, but the change label shows only for non-zero
        // changes.
        if (notesChangeText != null && score != 0)
        {
            notesChangeText.color = score > 0 ? Color.green : Color.red;
            notesChangeText.text = (score > 0 ? "+" : string.Empty) + score.ToString();
            // Each change schedules its own reset one second later; the counter makes only the
            // last pending reset clear the text, so rapid changes stay visible.
            scoreChangeCounter++;
            Invoke("ResetScoreChange", 1);
        }
    }

    /// <summary>
    /// Обработчик изменения игрового времени
    /// </summary>
    /// <param name="fast">Флаг необходимости течь времени быстрее{{true}}/медленнее{{false}} на определенные промежутки при столкновениях с зелеными/красными объектами</param>
    /// <param name="penalty">Дополнительное время</param>
    public void HandleOnTimeChange(bool fast, float penalty)
    {
        if (timeText != null)
        {
            // Minutes ignores whole hours, so 1:05:30 shows as 05:30.
            timeText.text = string.Format("{0:D2}:{1:D2}", GM.Time.Minutes, GM.Time.Seconds);
            timeText.color = fast ? Color.red : Color.white;
        }
        // Only positive penalties are shown; Minutes and Seconds drop any hours from the penalty.
        if (timeChangeText != null && penalty > 0)
        {
            timeChangeText.color = Color.red;
            var time = TimeSpan.FromSeconds(penalty);
            timeChangeText.text = string.Format("+{0:D2}:{1:D2}", time.Minutes, time.Seconds);
            timeChangeCounter++;
            Invoke("ResetTimeChange", 1);
        }
    }

    /// <summary>
    /// Обработчик показа найденной буквы 
    /// </summary>
    /// <param name="name">Имя буквы</param>
    public void HandleOnLetterChange(string name)
    {
        if (letterPanel == null || string.IsNullOrEmpty(name))
        {
            return;
        }
        var letter = letterPanel.Find(name);
        if (letter == null || letter.childCount == 0)
        {
            return;
        }
        // The first child of the letter's node is the image that is turned on; the letter is never
        // hidden again here.
        var mainLetter = letter.GetChild(0);
        if (mainLetter == null || mainLetter.GetComponent<Image>() == null)
        {
            return;
        }
        mainLetter.GetComponent<Image>().enabled = true;
    }

    /// <summary>
    /// Сброс отображения изменения очков
    /// </summary>
    private void ResetScoreChange()
    {
        scoreChangeCounter--;
        if (scoreChangeCounter > 0)
        {
            return;
        }

        if (notesChangeText == null)
        {
            return;
        }

        notesChangeText.color = Color.white;
        notesChangeText.text = null;
    }

    /// <summary>
    /// Сброс отображения изменения времени
    /// </summary>
    private void ResetTimeChange()
    {
        timeChangeCounter--;
        if (timeChangeCounter > 0)
        {
            return;
        }
        if (timeChangeText == null)
        {
            return;
        }
        timeChangeText.color = Color.white;
        timeChangeText.text = null;
    }

    #endregion

    #region Effects

    /// <summary>
    /// Запустить на камере эффект мигания цветом
    /// </summary>
    /// <param name="time">Продолжительность эффекта</param>
    /// <param name="color">Цвет, в который окрашивается камера</param>
    /// <param name="speed">Скорость анимации</param>
    public void StartBlinkScene(float time, Color color, float speed=1)
    {
        CameraBlinkScene(true, color, speed);
        if (time > 0)
        {
            // A time of zero or less leaves the blink running until another state is set.
            Invoke("StopBlinkScene", time);
        }
    }

    /// <summary>
    /// Остановить эффект мигания на камере
    /// </summary>
    private void StopBlinkScene()
    {
        // Stopping also recolors the overlay black.
        CameraBlinkScene(false, Color.black, 1);
    }

    /// <summary>
    /// Эффект мигания
    /// </summary>
    /// <param name="blink">Флаг запуска эффекта {{true}}/остановки {{false}} мигания</param>
    /// <param name="color">Цвет, в который окрашивается камера</param>
    /// <param name="speed">Скорость анимации</param>
    private void CameraBlinkScene(bool blink, Color color, float speed)
    {
        if (CameraColorImage == null)
        {
            return;
        }
        CameraColorImage.color = color;
        var anim = CameraColorImage.GetComponent<Animator>();
        if (anim == null)
        {
            return;
        }
        // Dividing by timeScale keeps the effect at the same real speed when the game is slowed; a
        // timeScale of 0 makes this infinite.
        anim.SetFloat("Speed", speed / Time.timeScale);
        anim.SetInteger("State", blink ? 1 : 0);
    }

    /// <summary>
    /// Эффект исчезновения
    /// </summary>
    /// <param name="color">Цвет, в который окрашивается камера</param>
    /// <param name="speed">Скорость анимации</param>
    public void CameraFadingScene(Color color, float speed=1)
    {
        if (CameraColorImage == null)
        {
            return;
        }
        CameraColorImage.color = color;
        var anim = CameraColorImage.GetComponent<Animator>();
        if (anim == null)
        {
            return;
        }
        anim.SetFloat("Speed", speed / Time.timeScale);
        // State 2 is the fade; nothing here schedules a return to 0.
        anim.SetInteger("State", 2);
    }

    #endregion

    /// <summary>
    /// Установить флаг вкл/выкл музыки при смене камеры на определенном уровне
    /// </summary>
    /// <param name="on">{{true}} - вкл, {{false}} - выкл</param>
    public void SetMusicOnOff(bool on)
    {
        // Only affects level changes after this call; the current music keeps playing.
        _musicEnabled = on;
    }

}
