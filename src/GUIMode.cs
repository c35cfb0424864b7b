/// <summary>
/// What a tap on the world does
/// </summary>
public enum GUIMode
{
	Build,
	Destroy
}
