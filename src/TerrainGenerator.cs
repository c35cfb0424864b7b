using System;

/// <summary>
/// Shapes the island: ground highest inland, falling under sea level towards the world's edges
/// </summary>
public class TerrainGenerator
{
	private World world;

	/// <summary>
	/// Keeps the world; its chunks do not exist yet
	/// </summary>
	public TerrainGenerator(World world)
	{
		this.world = world;
	}

	/// <summary>
	/// Fills the height map with each column's top block and the blocks under it from the
	/// Perlin noise: Rock at the bottom, Stone inside, Grass on top of land above sea level
	/// </summary>
	public void GenerateTerrain()
	{
		for (int x = 0; x < world.blocksWide; x++)
		{
			for (int y = 0; y < world.blocksDeep; y++)
			{
				// Distance from the middle: 0 there, 1 at the middle of an edge and beyond
				float dx = 2f * x / world.blocksWide - 1;
				float dy = 2f * y / world.blocksDeep - 1;
				float distance = Math.Min(1f, (float)Math.Sqrt(dx * dx + dy * dy));
				float noise = world.perlin.Noise(x / 48f, y / 48f) + world.perlin.Noise(x / 16f, y / 16f) / 2;
				// The noise moves the ground at most 9 blocks, so the middle stays at least 5 above
				// sea level and the edges at least 2 under it
				int height = world.seaLevel + (int)(14 - 26 * distance * distance + 6 * noise);
				world.heightMap[x, y] = height;

				world.SetBlockType(x, y, 0, BlockType.Rock, false);
				for (int z = 1; z <= height; z++)
				{
					world.SetBlockType(x, y, z, z == height && z > world.seaLevel ? BlockType.Grass : BlockType.Stone, false);
				}
			}
		}
	}
}
