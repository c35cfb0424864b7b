using System.Collections.Generic;

/// <summary>
/// Orders chunks nearest first by their chunk x/y distance from one chunk
/// </summary>
public class ChunkSorter : IComparer<Chunk>
{
	private Chunk center;

	/// <summary>
	/// Sorts by distance from the specified chunk
	/// </summary>
	public ChunkSorter(Chunk chunk)
	{
		center = chunk;
	}

	/// <summary>
	/// Compares two chunks by their squared distance from the centre chunk
	/// </summary>
	public int Compare(Chunk a, Chunk b)
	{
		return Distance(a).CompareTo(Distance(b));
	}

	private int Distance(Chunk chunk)
	{
		int dx = chunk.x - center.x;
		int dy = chunk.y - center.y;
		return dx * dx + dy * dy;
	}
}
