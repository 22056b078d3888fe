/// <summary>
/// The ways a level is lost; each member's name is the scene that GameManager.SetLoseLevel loads.
/// </summary>
public enum EGameLose
{
	GameOverScreenWedding,
	GameOverScreenAngry,
	GameOverScreenCry
}
