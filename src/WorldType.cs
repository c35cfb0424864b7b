/// <summary>
/// The kind of world that is generated
/// </summary>
public enum WorldType
{
	Normal
}
