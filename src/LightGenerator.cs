using System.Collections.Generic;

public class LightGenerator
{
	private World world;

	public LightGenerator(World world)
	{
		this.world = world;
	}

	public void AddEmissionLightSources(List<IntVector3> coords)
	{
	}

	public void GenerateLight()
	{
	}

	public void PropagateChunkSkyLightSources(Chunk chunk, bool doRegeneration)
	{
	}

	public void RegenerateBlockLight(int x, int y, int z, BlockType oldType, BlockType newType)
	{
	}
}
