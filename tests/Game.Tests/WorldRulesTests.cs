/*
 * Tests check a World built with WorldType.Normal. They cover how a Block stores its two light
 * levels, how emission light spreads, is blocked and is reset, how water floods a basin, and what
 * lies outside the world's bounds. xUnit creates a new class instance for each Fact, so every test
 * starts with a fresh world.
 */
using Xunit;

/// <summary>
/// The block and world rules that run through the first commit's own code
/// </summary>
public class WorldRulesTests
{
	private readonly World world = new World(1, WorldType.Normal);

	private void FillWithStone()
	{
		foreach (Chunk chunk in world.chunks)
		{
			for (int i = 0; i < chunk.blocks.Length; i++)
			{
				// Turns the flat index into coordinates, with x = i % 8, y = i / 8 % 8 and z = i /
				// 64. For example, i = 73 gives (1, 1, 1).
				chunk.blocks[i % 8, i / 8 % 8, i / 64].type = BlockType.Stone;
			}
		}
	}

	private void Light(int x, int y, int z)
	{
		world.SetBlockLightLevel(x, y, z, BlockLightType.Emission, 15, false, true);
	}

	private int Emission(int x, int y, int z)
	{
		return world.GetBlockLightLevel(x, y, z, BlockLightType.Emission);
	}

	[Fact]
	public void BlockKeepsSkyAndEmissionInTheirOwnNibbles()
	{
		Block block = new Block();
		block.skyLightLevel = 7;
		block.emissionLightLevel = 12;
		// Writing sky after emission checks that each setter changes only its own nibble.
		block.skyLightLevel = 9;
		Assert.Equal(9, block.skyLightLevel);
		Assert.Equal(12, block.emissionLightLevel);
		block.emissionLightLevel = 3;
		Assert.Equal(9, block.skyLightLevel);
		Assert.Equal(3, block.emissionLightLevel);
	}

	[Fact]
	public void LightSpreadsFallingByOneAndGoesAroundOpaqueBlocks()
	{
		world.SetBlockType(11, 10, 40, BlockType.Stone, false);
		Light(10, 10, 40);
		// One step from the level-15 source gives 14, and two steps up gives 13.
		Assert.Equal(14, Emission(9, 10, 40));
		Assert.Equal(13, Emission(10, 12, 40));
		Assert.Equal(0, Emission(11, 10, 40));
		// The stone at x 11 stays dark, and the 11 here matches a four-step path around it: 15 -
		// 4.
		Assert.Equal(11, Emission(12, 10, 40));
		Assert.Equal(0, world.GetBlockLightLevel(10, 10, 40, BlockLightType.Sky));
	}

	[Fact]
	public void PartialBlocksAreAFloorAndACeilingForLight()
	{
		world.SetBlockType(10, 10, 41, BlockType.HalfSlab, false);
		Light(10, 10, 40);
		// The slab directly above the source gets 12, not 14. That is the value of a three-step
		// path around the slab's underside.
		Assert.Equal(12, Emission(10, 10, 41));

		world.SetBlockType(20, 20, 40, BlockType.HalfBrick, false);
		Light(20, 20, 40);
		Assert.Equal(15, Emission(20, 20, 40));
		// The half brick itself keeps 15, but the block below it gets only 12, the same three-step
		// detour.
		Assert.Equal(12, Emission(20, 20, 39));
	}

	[Fact]
	public void ResetClearsOneSourcesLightAndQueuesLightFromAnother()
	{
		Light(10, 10, 40);
		Light(13, 10, 40);
		world.ResetBlockLightLevel(10, 10, 40, BlockLightType.Emission);
		Assert.Equal(0, Emission(10, 10, 40));
		// x 11 is cleared even though the second source is only two steps away. x 12 keeps 14 and
		// is queued as a boundary.
		Assert.Equal(0, Emission(11, 10, 40));
		Assert.Equal(14, Emission(12, 10, 40));
		Assert.Contains(new IntVector3(12, 10, 40), world.pendingEmissionLights);
		Assert.Empty(world.pendingSkyLights);
	}

	[Fact]
	public void FloodFillsABasinUpToSeaLevelAndStopsAtPartialBlocks()
	{
		// Solid stone everywhere means only the carved cells can hold water.
		FillWithStone();
		for (int x = 10; x <= 12; x++)
		{
			for (int y = 10; y <= 12; y++)
			{
				world.SetBlockType(x, y, 30, BlockType.Air, false);
			}
		}
		world.SetBlockType(10, 10, 30, BlockType.Leaves, false);
		world.SetBlockType(11, 11, 31, BlockType.Air, false);
		world.SetBlockType(13, 11, 30, BlockType.HalfSlab, false);
		world.SetBlockType(13, 11, 29, BlockType.Air, false);

		world.FillWithWater(11, 11, 30, false);

		Assert.Equal(BlockType.Water, world.GetBlockType(12, 12, 30));
		Assert.True(world.HasBlockFlag(12, 12, 30, BlockFlag.IsWaterSurface));
		Assert.Equal(BlockType.Leaves, world.GetBlockType(10, 10, 30));
		Assert.True(world.HasBlockFlag(10, 10, 30, BlockFlag.IsWaterFilled));
		// IsWaterFilled marks blocks other than water that hold water, such as leaves and the
		// slab. Plain water cells get IsWaterSurface instead.
		Assert.True(world.HasBlockFlag(13, 11, 30, BlockFlag.IsWaterFilled));
		// Water does not pass down through the slab.
		Assert.Equal(BlockType.Air, world.GetBlockType(13, 11, 29));
		Assert.Equal(BlockType.Air, world.GetBlockType(11, 11, 31));
		Assert.False(world.HasBlockFlag(12, 12, 30, BlockFlag.IsWaterFilled));
	}

	[Fact]
	public void OutsideTheWorldIsNullAndNotEmptySpace()
	{
		Assert.Equal(BlockType.Null, world.GetBlockType(-1, 0, 0));
		Assert.Equal(BlockType.Null, world.GetBlockType(256, 0, 0));
		Assert.Equal(BlockType.Null, world.GetBlockType(0, 0, 65));
		// Valid coordinates reach x 255 and z 64 here.
		Assert.Equal(BlockType.Air, world.GetBlockType(255, 255, 64));

		Assert.True(world.SpaceAroundIsEmpty(50, 50, 40, 2, 2, 5));
		// A radius of 2 around x 1 reaches x -1, and Null counts as occupied.
		Assert.False(world.SpaceAroundIsEmpty(1, 50, 40, 2, 2, 5));
		world.SetBlockType(52, 48, 44, BlockType.Leaves, false);
		Assert.False(world.SpaceAroundIsEmpty(50, 50, 40, 2, 2, 5));
		// A height of 5 covers z 40..44 and so includes the leaves at z 44. A height of 4 stops at
		// z 43.
		Assert.True(world.SpaceAroundIsEmpty(50, 50, 40, 2, 2, 4));
	}
}
