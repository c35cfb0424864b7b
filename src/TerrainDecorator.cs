/// <summary>
/// Plants trees on the island's grass
/// </summary>
public class TerrainDecorator
{
	private World world;

	/// <summary>
	/// Keeps the world; its chunks do not exist yet
	/// </summary>
	public TerrainDecorator(World world)
	{
		this.world = world;
	}

	/// <summary>
	/// Plants trees at random columns topped with Grass (only land above sea level has it) where
	/// the space for the whole tree is empty, so trees never overlap
	/// </summary>
	public void DecorateTerrain()
	{
		// One try for every 64 columns; tries on water, slopes or other trees come to nothing
		for (int tries = world.blocksWide * world.blocksDeep / 64; tries > 0; tries--)
		{
			int x = world.random.Next(world.blocksWide);
			int y = world.random.Next(world.blocksDeep);
			int z = world.heightMap[x, y];
			int trunkHeight = 3 + world.random.Next(3);
			// The crown reaches 2 blocks around the trunk and 1 above it
			if (world.GetBlockType(x, y, z) == BlockType.Grass && world.SpaceAroundIsEmpty(x, y, z + 1, 2, 2, trunkHeight + 1))
			{
				PlantTree(x, y, z, trunkHeight);
			}
		}
	}

	/// <summary>
	/// Puts a Plank trunk on the ground block and a crown of Leaves and Berries around its top
	/// </summary>
	private void PlantTree(int x, int y, int z, int trunkHeight)
	{
		int top = z + trunkHeight;
		for (int k = z + 1; k <= top; k++)
		{
			world.SetBlockType(x, y, k, BlockType.Plank, false);
		}
		// Two layers 5 wide around the trunk's top two blocks, one layer 3 wide above it
		for (int k = top - 1; k <= top + 1; k++)
		{
			int radius = k > top ? 1 : 2;
			for (int i = x - radius; i <= x + radius; i++)
			{
				for (int j = y - radius; j <= y + radius; j++)
				{
					// The trunk keeps its blocks; one leaf in eight bears berries
					if (world.GetBlockType(i, j, k) == BlockType.Air)
					{
						world.SetBlockType(i, j, k, world.random.Next(8) == 0 ? BlockType.Berries : BlockType.Leaves, false);
					}
				}
			}
		}
	}
}
