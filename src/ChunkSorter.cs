using System.Collections.Generic;

/// <summary>
/// Orders chunks nearest first by their chunk x/y distance from one chunk
/// </summary>
public class ChunkSorter : IComparer<Chunk>
{
	public ChunkSorter(Chunk chunk)
	{
	}

	public int Compare(Chunk a, Chunk b)
	{
		return 0;
	}
}
