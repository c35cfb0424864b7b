public class MeshGenerator
{
	private World world;

	public MeshGenerator(World world)
	{
		this.world = world;
	}

	public void GenerateChunkMesh(Chunk chunk)
	{
	}
}
