/// <summary>
/// The two kinds of light a block holds
/// </summary>
public enum BlockLightType
{
	Sky,
	Emission
}
