public class TerrainDecorator
{
	private World world;

	public TerrainDecorator(World world)
	{
		this.world = world;
	}

	public void DecorateTerrain()
	{
	}
}
