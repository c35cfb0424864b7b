public class WaterFiller
{
	private World world;

	public WaterFiller(World world)
	{
		this.world = world;
	}

	public void FillWater()
	{
	}

	public void RefillWater(int x, int y, int z, BlockType oldType, BlockType newType)
	{
	}
}
