// The types of GameManager's events.
public delegate void OnScoreChangeHandler(int score);

public delegate void OnTimeChangeHandler(bool fast, float penalty);

public delegate void OnLetterChangeHandler(string name);
