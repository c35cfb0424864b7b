/// <summary>
/// Fills the sea and keeps the water flags right when blocks change
/// </summary>
public class WaterFiller
{
	private World world;

	/// <summary>
	/// Keeps the world; its chunks do not exist yet
	/// </summary>
	public WaterFiller(World world)
	{
		this.world = world;
	}

	/// <summary>
	/// Fills every column that is open at sea level down to its first block that water cannot
	/// fill: Air becomes Water, other fillable blocks are flagged as filled, and the block at sea
	/// level becomes water surface. Works column by column, without regeneration
	/// </summary>
	public void FillWater()
	{
		for (int x = 0; x < world.blocksWide; x++)
		{
			for (int y = 0; y < world.blocksDeep; y++)
			{
				// Below the world is Null, which is not fillable, so the loop ends there at the latest
				for (int z = world.seaLevel; Block.IsFillable(world.GetBlockType(x, y, z)); z--)
				{
					if (world.GetBlockType(x, y, z) == BlockType.Air)
					{
						world.SetBlockType(x, y, z, BlockType.Water, false);
					}
					else
					{
						world.SetBlockFlag(x, y, z, BlockFlag.IsWaterFilled);
					}
				}
				world.SetWaterSurface(x, y, world.seaLevel);
			}
		}
	}

	/// <summary>
	/// Keeps the water flags right after a block changed: a block that is neither fillable nor
	/// Water drops both flags; a fillable block other than Air put in or beside water is filled
	/// (FillWithWater does nothing above sea level). Air is filled by the callers themselves
	/// </summary>
	public void RefillWater(int x, int y, int z, BlockType oldType, BlockType newType)
	{
		if (!Block.IsFillable(newType) && newType != BlockType.Water)
		{
			world.ClearBlockFlag(x, y, z, BlockFlag.IsWaterFilled);
			world.ClearBlockFlag(x, y, z, BlockFlag.IsWaterSurface);
		}
		else if (Block.IsFillable(newType) && newType != BlockType.Air && (oldType == BlockType.Water || world.AdjacentToWater(x, y, z)))
		{
			world.FillWithWater(x, y, z);
		}
	}
}
