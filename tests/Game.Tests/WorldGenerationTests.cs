/*
 * Builds worlds outside the scene by running the generator's steps directly. It then checks the
 * terrain, trees, water, sky light and emission light they produce, along with the random number
 * and noise sources. Tests that only read share the lazily built world 1. Tests that place or
 * remove blocks generate their own world, since changes to the shared one would carry into other
 * tests. OpenGround supplies a spot with open sky to light against, and the light tests compare
 * levels at set steps from a source.
 */
using System;
using System.Collections.Generic;
using Xunit;

public class WorldGenerationTests
{
	// World 1 for the tests that only read it
	private static readonly Lazy<World> island = new Lazy<World>(() => Generate(1));

	// WorldBehavior's steps; savedUpdates runs where the saved updates apply
	private static World Generate(int seed, Action<World> savedUpdates = null)
	{
		World world = new World(seed, WorldType.Normal);
		world.terrainGenerator.GenerateTerrain();
		world.terrainDecorator.DecorateTerrain();
		// Runs after decoration and before water and light, so blocks and sources placed here are
		// filled and lit by the later steps, which SavedLightSourceIsLitByGenerateLight relies on.
		savedUpdates?.Invoke(world);
		world.waterFiller.FillWater();
		world.lightGenerator.GenerateLight();
		// GenerateLight alone lights columns straight down; this per-chunk pass spreads sky light
		// sideways, as SkyColumnsPassGlassStopAtLeavesAndSpreadSideways shows.
		foreach (Chunk chunk in world.chunks)
		{
			world.lightGenerator.PropagateChunkSkyLightSources(chunk, false);
		}
		return world;
	}

	// A column near the middle with nothing above it or 3 blocks around
	private static IntVector3 OpenGround(World world)
	{
		for (int i = 0; ; i++)
		{
			// 56 columns per row, starting at (100, 100): i = 57 gives x 101 and y 101. z is the
			// ground top from the height map.
			int x = 100 + i % 56, y = 100 + i / 56, z = world.heightMap[x, y];
			// Checked from the block above the ground up to the top of the world.
			if (world.SpaceAroundIsEmpty(x, y, z + 1, 3, 3, world.blocksHigh - z - 1))
			{
				return new IntVector3(x, y, z);
			}
		}
	}

	private static int Light(World world, int x, int y, int z, BlockLightType type = BlockLightType.Sky)
	{
		return world.GetBlockLightLevel(x, y, z, type);
	}

	private static string Blocks(World world)
	{
		char[] types = new char[256 * 256 * 65];
		for (int i = 0; i < types.Length; i++)
		{
			// Cell i holds x = i / 65 / 256, y = i / 65 % 256 and z = i % 65, so i = 65 * 256 + 3
			// reads (1, 0, 3); equal strings mean every cell matches.
			types[i] = (char)world.GetBlockType(i / 65 / 256, i / 65 % 256, i % 65);
		}
		return new string(types);
	}

	[Fact]
	public void GeneratesAnIslandInTheSea()
	{
		World world = island.Value;
		int sea = world.seaLevel, last = world.blocksWide - 1;
		Assert.True(world.heightMap[128, 128] > sea);
		for (int i = 0; i <= last; i++)
		{
			foreach (int[] p in new[] { new[] { i, 0 }, new[] { i, last }, new[] { 0, i }, new[] { last, i } })
			{
				// Every edge column has water at sea level, flagged as the surface.
				Assert.Equal(BlockType.Water, world.GetBlockType(p[0], p[1], sea));
				Assert.True(world.HasBlockFlag(p[0], p[1], sea, BlockFlag.IsWaterSurface));
			}
			for (int j = 0; j <= last; j++)
			{
				Assert.Equal(BlockType.Rock, world.GetBlockType(i, j, 0));
			}
		}
	}

	[Fact]
	public void SameSeedGivesTheSameBlocks()
	{
		string blocks = Blocks(island.Value);
		Assert.Equal(blocks, Blocks(Generate(1)));
		Assert.NotEqual(blocks, Blocks(Generate(2)));
	}

	[Fact]
	public void PlantsWholeTreesOnGrassAboveSeaLevel()
	{
		World world = island.Value;
		int trees = 0, leaves = 0, berries = 0;
		for (int i = 0; i < 256 * 256 * 65; i++)
		{
			int x = i / 65 / 256, y = i / 65 % 256, z = i % 65;
			BlockType type = world.GetBlockType(x, y, z), below = world.GetBlockType(x, y, z - 1);
			if (type == BlockType.Plank)
			{
				// A Plank stands either on another Plank or on Grass above seaLevel + 1; only the
				// Planks resting on Grass are counted as trees.
				Assert.True(below == BlockType.Plank || below == BlockType.Grass && z > world.seaLevel + 1);
				trees += below == BlockType.Grass ? 1 : 0;
			}
			leaves += type == BlockType.Leaves ? 1 : 0;
			berries += type == BlockType.Berries ? 1 : 0;
		}
		// A crown is 5 x 5 twice less the trunk, then 3 x 3; overlapping trees would have fewer
		Assert.True(trees > 20 && berries > 0);
		// Each tree adds 24 + 24 + 9 = 57 leaf or berry blocks, so the total matches only if no
		// crowns overlap or are cut.
		Assert.Equal(57 * trees, leaves + berries);
	}

	[Fact]
	public void SkyLightIsFullOverOpenGroundAndLowerUnderACrown()
	{
		World world = island.Value;
		IntVector3 open = OpenGround(world);
		Assert.Equal(15, Light(world, open.x, open.y, open.z + 1));
		int x = 0, y = 0;
		// Scans row by row, with x wrapping to 0 and y then rising, for a column whose first block
		// above the ground is Plank.
		while (world.GetBlockType(x, y, world.heightMap[x, y] + 1) != BlockType.Plank)
		{
			x = (x + 1) % world.blocksWide;
			y += x == 0 ? 1 : 0;
		}
		// The block beside the trunk at that height sits under the crown, so it is lit, but below
		// full.
		Assert.InRange(Light(world, x + 1, y, world.heightMap[x, y] + 1), 1, 14);
	}

	[Fact]
	public void StoneDarkensTheOpenGroundUnderItUntilRemoved()
	{
		World world = Generate(1);
		IntVector3 p = OpenGround(world);
		// Two blocks above the ground, leaving one open cell beneath, whose sky light must then
		// come from the sides.
		world.SetBlockType(p.x, p.y, p.z + 2, BlockType.Stone);
		Assert.InRange(Light(world, p.x, p.y, p.z + 1), 1, 14);
		world.SetBlockType(p.x, p.y, p.z + 2, BlockType.Air);
		Assert.Equal(15, Light(world, p.x, p.y, p.z + 1));
	}

	[Fact]
	public void LightBlockLightsItsNeighboursUntilRemoved()
	{
		World world = Generate(1);
		IntVector3 p = OpenGround(world);
		BlockLightType e = BlockLightType.Emission;
		world.SetBlockType(p.x, p.y, p.z + 2, BlockType.Light);
		// Emission falls by one per step beyond the first neighbour: distance 1 gives 15, 2 gives
		// 14 and 3 gives 13.
		Assert.Equal(new[] { 15, 14, 13 }, new[] { Light(world, p.x + 1, p.y, p.z + 2, e), Light(world, p.x + 2, p.y, p.z + 2, e), Light(world, p.x, p.y - 3, p.z + 2, e) });
		world.SetBlockType(p.x, p.y, p.z + 2, BlockType.Air);
		Assert.Equal(new[] { 0, 0 }, new[] { Light(world, p.x + 1, p.y, p.z + 2, e), Light(world, p.x, p.y - 3, p.z + 2, e) });
		// Removing the source also drops it from its chunk's emissionLights list.
		Assert.Empty(world.GetChunk(p.x, p.y, p.z).emissionLights);
	}

	[Fact]
	public void SavedLightSourceIsLitByGenerateLight()
	{
		IntVector3 p = new IntVector3();
		World world = Generate(1, w =>
		{
			// p is set inside the callback and read after Generate returns.
			p = OpenGround(w);
			w.lightGenerator.AddEmissionLightSources(new List<IntVector3> { new IntVector3(p.x, p.y, p.z + 1) });
			w.SetBlockType(p.x, p.y, p.z + 1, BlockType.Light, false);
		});
		BlockLightType e = BlockLightType.Emission;
		// The block above the source is one step away and gets 15; the diagonal block is two steps
		// away and gets 14.
		Assert.Equal(new[] { 15, 14 }, new[] { Light(world, p.x, p.y, p.z + 2, e), Light(world, p.x + 1, p.y + 1, p.z + 1, e) });
	}

	[Fact]
	public void BlocksSetIntoTheSeaTakeOrDropWater()
	{
		World world = Generate(1);
		int sea = world.seaLevel;
		// Column (2, 128) lies in the sea; a HalfSlab at sea level there becomes water-filled.
		world.SetBlockType(2, 128, sea, BlockType.HalfSlab);
		Assert.True(world.HasBlockFlag(2, 128, sea, BlockFlag.IsWaterFilled));
		world.SetBlockType(2, 128, sea, BlockType.Stone);
		// A solid Stone clears both water flags.
		Assert.False(world.HasBlockFlag(2, 128, sea, BlockFlag.IsWaterFilled) || world.HasBlockFlag(2, 128, sea, BlockFlag.IsWaterSurface));
	}

	[Fact]
	public void SortChunksByDistancePutsTheNearestFirst()
	{
		World world = new World(1, WorldType.Normal);
		// No terrain is needed, only the chunk order. With chunks 8 blocks wide, (100, 50) falls
		// in chunk (12, 6) by integer division, and that chunk comes first. Chunk (31, 31), the
		// far corner of the 32 by 32 grid, comes last.
		world.SortChunksByDistance(100, 50, 40);
		Assert.Same(world.chunks[12, 6], world.pendingChunks[0]);
		Assert.Same(world.chunks[31, 31], world.pendingChunks[world.pendingChunks.Count - 1]);
	}

	[Fact]
	public void MersenneTwisterFollowsMT19937()
	{
		MersenneTwister random = new MersenneTwister(5489);
		// 3499211612 and 4123659995 are the 1st and 10,000th MT19937 outputs for seed 5489; the
		// loop draws the 2nd through the 9,999th.
		Assert.Equal(3499211612u, random.NextUInt());
		for (int i = 2; i < 10000; i++)
		{
			random.NextUInt();
		}
		Assert.Equal(4123659995u, random.NextUInt());
	}

	[Fact]
	public void PerlinNoiseIsZeroOnTheLatticeAndWithinOne()
	{
		PerlinNoise perlin = new PerlinNoise(1);
		// Integer coordinates such as (3, 7) are lattice points, where the noise is zero.
		Assert.Equal(0f, perlin.Noise(3, 7));
		for (int i = 0; i < 1000; i++)
		{
			Assert.InRange(perlin.Noise(i * 0.37f, i * 0.71f), -1f, 1f);
		}
	}

	[Fact]
	public void TerrainIsGrassOnlyAboveSeaLevel()
	{
		World world = new World(1, WorldType.Normal);
		world.terrainGenerator.GenerateTerrain();
		for (int i = 0; i < 256 * 256; i++)
		{
			int x = i / 256, y = i % 256, z = world.heightMap[x, y];
			// Only terrain has run, so the top block is Grass above the sea and Stone at or below
			// it, with Stone under it and Air over it.
			Assert.Equal(z > world.seaLevel ? BlockType.Grass : BlockType.Stone, world.GetBlockType(x, y, z));
			Assert.Equal(BlockType.Stone, world.GetBlockType(x, y, z - 1));
			Assert.Equal(BlockType.Air, world.GetBlockType(x, y, z + 1));
		}
	}

	[Fact]
	public void FillWaterFillsOpenColumnsDownToTheFirstUnfillableBlock()
	{
		World world = new World(1, WorldType.Normal);
		world.terrainGenerator.GenerateTerrain();
		int sea = world.seaLevel;
		// Placed before FillWater: Leaves below sea level in column (2, 128), and Stone at sea
		// level in column (4, 128).
		world.SetBlockType(2, 128, sea - 1, BlockType.Leaves, false);
		world.SetBlockType(4, 128, sea, BlockType.Stone, false);
		world.waterFiller.FillWater();
		Assert.True(world.HasBlockFlag(2, 128, sea - 1, BlockFlag.IsWaterFilled));
		// Water passes the Leaves, flagging them as filled, and carries on below.
		Assert.Equal(BlockType.Water, world.GetBlockType(2, 128, sea - 2));
		// The Stone stops the column, so the cell under it stays Air.
		Assert.Equal(BlockType.Air, world.GetBlockType(4, 128, sea - 1));
	}

	[Fact]
	public void RefillWaterFillsBesideWaterAndLeavesAirToCallers()
	{
		World world = Generate(1);
		int sea = world.seaLevel;
		world.SetBlockType(2, 128, sea, BlockType.Stone);
		world.SetBlockType(2, 128, sea, BlockType.Leaves);
		// Leaves set in place of the Stone in the sea are filled again.
		Assert.True(world.HasBlockFlag(2, 128, sea, BlockFlag.IsWaterFilled));
		world.SetBlockType(2, 130, sea, BlockType.Stone);
		world.SetBlockType(2, 130, sea, BlockType.Air);
		// Setting Air does not turn the cell to water; the mining test in WorldOnScreenTests shows
		// that the caller does that.
		Assert.Equal(BlockType.Air, world.GetBlockType(2, 130, sea));
	}

	[Fact]
	public void SkyColumnsPassGlassStopAtLeavesAndSpreadSideways()
	{
		World world = new World(1, WorldType.Normal);
		world.terrainGenerator.GenerateTerrain();
		IntVector3 p = OpenGround(world);
		world.SetBlockType(p.x, p.y, p.z + 3, BlockType.Glass, false);
		world.SetBlockType(p.x + 1, p.y, p.z + 3, BlockType.Leaves, false);
		world.lightGenerator.GenerateLight();
		// Right after GenerateLight, the cell under the Glass has full sky light and the cell
		// under the Leaves has none.
		Assert.Equal(new[] { 15, 0 }, new[] { Light(world, p.x, p.y, p.z + 1), Light(world, p.x + 1, p.y, p.z + 2) });
		foreach (Chunk chunk in world.chunks)
		{
			world.lightGenerator.PropagateChunkSkyLightSources(chunk, false);
		}
		// Only from the sources beside it, which are not the lowest of their columns
		Assert.Equal(14, Light(world, p.x + 1, p.y, p.z + 2));
	}

	[Fact]
	public void OpenedBlockUnderARoofTakesLightFromItsNeighbours()
	{
		World world = Generate(1);
		IntVector3 p = OpenGround(world);
		world.SetBlockType(p.x, p.y, p.z + 2, BlockType.Stone);
		world.SetBlockType(p.x, p.y, p.z + 1, BlockType.Stone);
		world.SetBlockType(p.x, p.y, p.z + 1, BlockType.Air);
		// The Stone above roofs the cell, so it gets 14, one less than its fully lit neighbours.
		Assert.Equal(14, Light(world, p.x, p.y, p.z + 1));
	}
}
