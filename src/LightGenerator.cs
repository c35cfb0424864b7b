using System;
using System.Collections.Generic;

/// <summary>
/// Lights the world: sky light from above, emission light from Light and Lava blocks
/// </summary>
public class LightGenerator
{
	/// <summary>
	/// Offsets of a block's six neighbours, three numbers each
	/// </summary>
	private static readonly int[] sides = { 1, 0, 0, -1, 0, 0, 0, 1, 0, 0, -1, 0, 0, 0, 1, 0, 0, -1 };

	private World world;

	/// <summary>
	/// Keeps the world; its chunks do not exist yet
	/// </summary>
	public LightGenerator(World world)
	{
		this.world = world;
	}

	/// <summary>
	/// Adds each block to its chunk's emission light sources
	/// </summary>
	public void AddEmissionLightSources(List<IntVector3> coords)
	{
		foreach (IntVector3 coord in coords)
		{
			world.GetChunk(coord.x, coord.y, coord.z).emissionLights.Add(coord);
		}
	}

	/// <summary>
	/// Gives every column sky level 15 from the top down while its blocks are sky light
	/// sourceable, then spreads every chunk's emission sources. The sky sources are spread per
	/// chunk later, by PropagateChunkSkyLightSources
	/// </summary>
	public void GenerateLight()
	{
		for (int x = 0; x < world.blocksWide; x++)
		{
			for (int y = 0; y < world.blocksDeep; y++)
			{
				// Below the world is Null, which ends the loop at the latest
				for (int z = world.blocksHigh - 1; Block.IsSkyLightSourceable(world.GetBlockType(x, y, z)); z--)
				{
					world.SetBlockLightLevel(x, y, z, BlockLightType.Sky, 15, false, false);
				}
			}
		}

		foreach (Chunk chunk in world.chunks)
		{
			foreach (IntVector3 source in chunk.emissionLights)
			{
				world.SetLightAroundBlock(source.x, source.y, source.z, BlockLightType.Emission, false);
			}
		}
	}

	/// <summary>
	/// Spreads the sky light of the chunk's sky sources (its blocks at level 15) sideways and
	/// down into the world
	/// </summary>
	public void PropagateChunkSkyLightSources(Chunk chunk, bool doRegeneration)
	{
		for (int x = chunk.x * world.chunkBlockWidth; x < (chunk.x + 1) * world.chunkBlockWidth; x++)
		{
			for (int y = chunk.y * world.chunkBlockDepth; y < (chunk.y + 1) * world.chunkBlockDepth; y++)
			{
				// Above every side neighbour's lowest source all neighbours are at 15 already, so
				// only the lowest source and the sources under that height spread
				int bottom = LowestSkySource(x, y);
				int top = Math.Max(Math.Max(LowestSkySource(x + 1, y), LowestSkySource(x - 1, y)), Math.Max(LowestSkySource(x, y + 1), LowestSkySource(x, y - 1)));
				for (int z = bottom; z < world.blocksHigh && (z == bottom || z < top); z++)
				{
					world.SetLightAroundBlock(x, y, z, BlockLightType.Sky, doRegeneration);
				}
			}
		}
	}

	/// <summary>
	/// Gets the height of the column's lowest sky source; outside the world 0, as nothing
	/// there takes light
	/// </summary>
	private int LowestSkySource(int x, int y)
	{
		if (x < 0 || y < 0 || x >= world.blocksWide || y >= world.blocksDeep)
		{
			return 0;
		}
		int z = world.blocksHigh;
		// The chunk's array is read directly: the world's getters are slow for whole columns
		Block[,,] blocks = world.GetChunk(x, y, 0).blocks;
		while (z > 0 && blocks[x % world.chunkBlockWidth, y % world.chunkBlockDepth, z - 1].skyLightLevel == 15)
		{
			z--;
		}
		return z;
	}

	/// <summary>
	/// Updates the light after the block at the specified position changed from oldType to
	/// newType: a removed emitter takes back its light, a block that stops sky light cuts off its
	/// light and the sky column under it, an open block under the sky continues the column, the
	/// neighbours spread their light into the block again and a new emitter spreads its light
	/// </summary>
	public void RegenerateBlockLight(int x, int y, int z, BlockType oldType, BlockType newType)
	{
		IntVector3 position = new IntVector3(x, y, z);
		int oldEmission = Block.GetEmissionLightSourceLevel(oldType);
		if (oldEmission > 0)
		{
			world.GetChunk(x, y, z).emissionLights.Remove(position);
			world.ResetLightAroundBlock(x, y, z, BlockLightType.Emission, oldEmission, true);
		}

		if (!Block.IsSkyLightSourceable(newType))
		{
			world.ResetBlockLightLevel(x, y, z, BlockLightType.Emission);
			world.ResetBlockLightLevel(x, y, z, BlockLightType.Sky);
			for (int k = z - 1; world.GetBlockLightLevel(x, y, k, BlockLightType.Sky) == 15; k--)
			{
				world.ResetBlockLightLevel(x, y, k, BlockLightType.Sky);
			}
		}
		else if (world.GetBlockLightLevel(x, y, z + 1, BlockLightType.Sky) == 15)
		{
			for (int k = z; Block.IsSkyLightSourceable(world.GetBlockType(x, y, k)); k--)
			{
				world.SetBlockLightLevel(x, y, k, BlockLightType.Sky, 15, true, true);
			}
		}

		// The block above the top of the world is not in a chunk, so it is not spread from
		for (int s = 0; s < sides.Length; s += 3)
		{
			if (z + sides[s + 2] < world.blocksHigh)
			{
				world.AddPendingLight(x + sides[s], y + sides[s + 1], z + sides[s + 2], BlockLightType.Sky);
				world.AddPendingLight(x + sides[s], y + sides[s + 1], z + sides[s + 2], BlockLightType.Emission);
			}
		}

		if (Block.GetEmissionLightSourceLevel(newType) > 0)
		{
			world.GetChunk(x, y, z).emissionLights.Add(position);
			world.SetLightAroundBlock(x, y, z, BlockLightType.Emission, true);
		}

		// The blocks that the resets met lit from elsewhere, and the neighbours, spread again
		foreach (IntVector3 pending in world.pendingSkyLights)
		{
			world.SetLightAroundBlock(pending.x, pending.y, pending.z, BlockLightType.Sky, true);
		}
		foreach (IntVector3 pending in world.pendingEmissionLights)
		{
			world.SetLightAroundBlock(pending.x, pending.y, pending.z, BlockLightType.Emission, true);
		}
		world.pendingSkyLights.Clear();
		world.pendingEmissionLights.Clear();
	}
}
