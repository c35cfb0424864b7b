public class TerrainGenerator
{
	private World world;

	public TerrainGenerator(World world)
	{
		this.world = world;
	}

	public void GenerateTerrain()
	{
	}
}
