/// <summary>
/// How the game is played; in Creative editing needs permission
/// </summary>
public enum GameMode
{
	SinglePlayer,
	Survival,
	Creative
}
