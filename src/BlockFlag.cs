/// <summary>
/// The flags stored in the third byte of a Block
/// </summary>
[System.Flags]
public enum BlockFlag : byte
{
	IsWaterFilled = 1,
	IsWaterSurface = 2
}
