using System.Collections.Generic;
using UnityEngine;

public class World
{
	/// <summary>
	/// The chunks array stores a 2D array of chunks, such that
	/// the world coordinates of chunk (i, j) is (x:i, y:j, z:0)
	/// </summary>
	public Chunk[,] chunks;

	/// <summary>
	/// Whether the chunks are sorted by distance or not
	/// </summary>
	public bool chunksSorted = false;

	/// <summary>
	/// Width of the world, in chunks
	/// </summary>
	public int chunksWide = 32;

	/// <summary>
	/// Depth of the world, in chunks
	/// </summary>
	public int chunksDeep = 32;

	/// <summary>
	/// Width of a default chunk, in blocks
	/// </summary>
	public int chunkBlockWidth = 8;

	/// <summary>
	/// Depth of a default chunk, in blocks
	/// </summary>
	public int chunkBlockDepth = 8;

	/// <summary>
	/// Height of a default chunk, in blocks
	/// </summary>
	public int chunkBlockHeight = 65;

	/// <summary>
	/// Number of chunks in a cluster (chunk container object)
	/// </summary>
	public int clusterChunkWidth = 4;

	/// <summary>
	/// Number of chunks in a cluster (chunk container object)
	/// </summary>
	public int clusterChunkDepth = 2;

	/// <summary>
	/// The amounts of light as floating point values,
	/// with 0 being the least amount of light and
	/// the last index being the most amount of light
	/// </summary>
	public float[] lightAmounts;

	/// <summary>
	/// Sea level of the world; all blocks below this height
	/// will theoretically be filled with water
	/// </summary>
	public int seaLevel = 30;

	/// <summary>
	/// Distance away from the shore that the world will
	/// create ocean floor
	/// </summary>
	public int oceanDistance = 500;

	/// <summary>
	/// Perlin noise generator used to create procedural
	/// world terrain
	/// </summary>
	public PerlinNoise perlin;

	/// <summary>
	/// Mersenne twister generator used to create random
	/// numbers for the world
	/// </summary>
	public MersenneTwister random;

	/// <summary>
	/// The type of world that will be generated
	/// </summary>
	public WorldType type;

	/// <summary>
	/// Buffer that holds pending chunks to be generated,
	/// since only one chunk can be redrawn per frame
	/// </summary>
	public List<Chunk> pendingChunks = new List<Chunk>();

	/// <summary>
	/// Height map containing worldspace coodinates for what
	/// level the top terrain of the landscape will be
	/// spawned at initially
	/// </summary>
	public int[,] heightMap;

	/// <summary>
	/// The array containing the world texture atlas
	/// </summary>
	public Texture2D textureAtlas;

	/// <summary>
	/// The array containing the texture atlas uv rectangles
	/// that correspond to BlockTexture enumerations
	/// </summary>
	public Rect[] textureAtlasUvs;

	/// <summary>
	/// The buffer containing pending blocks to calculate
	/// sky light for each chunk map update
	/// </summary>
	public List<IntVector3> pendingSkyLights = new List<IntVector3>();

	/// <summary>
	/// The buffer containing pending blocks to calculate
	/// emission light for each chunk map update
	/// </summary>
	public List<IntVector3> pendingEmissionLights = new List<IntVector3>();

	/// <summary>
	/// An instance of a terrain generator to be used by the world
	/// </summary>
	public readonly TerrainGenerator terrainGenerator;

	/// <summary>
	/// An instance of a terrain decorator to be used by the world
	/// </summary>
	public readonly TerrainDecorator terrainDecorator;

	/// <summary>
	/// An instance of a water filler to be used by the world
	/// </summary>
	public readonly WaterFiller waterFiller;

	/// <summary>
	/// An instance of a light generator to be used by the world
	/// </summary>
	/// <value>The light generator.</value>
	public readonly LightGenerator lightGenerator;

	/// <summary>
	/// An instance of a mesh generator to be used by the world
	/// </summary>
	public readonly MeshGenerator meshGenerator;

	/// <summary>
	/// Field initializers run before this body, so blocksWide and blocksDeep already reflect the
	/// chunk sizes when the height map is sized; e.g. 32 chunks of 8 blocks gives a 256 by 256 map.
	/// </summary>
	public World(int seed, WorldType type)
	{
		perlin = new PerlinNoise(seed);
		random = new MersenneTwister(seed);
		heightMap = new int[blocksWide, blocksDeep];
		this.type = type;

		// Each helper is handed this partly built world, so a helper constructor must not read
		// chunks or lightAmounts, which are only filled in below.
		this.terrainGenerator = new TerrainGenerator(this);
		this.terrainDecorator = new TerrainDecorator(this);
		this.waterFiller = new WaterFiller(this);
		this.lightGenerator = new LightGenerator(this);
		this.meshGenerator = new MeshGenerator(this);

		// Every chunk starts out queued in pendingChunks, so the whole world is meshed from that
		// queue once generation begins.
		InitializeChunks();
		InitializeLightLevels();
	}

	/// <summary>
	/// Belt and suspenders method to get an instance of this class from
	/// GameObjects that have access to a WorldBehaviorScript
	/// </summary>
	public static World gameInstance
	{
		get
		{
			return WorldBehavior.world;
		}
	}

	/// <summary>
	/// Calculates the number of blocks that make up the width
	/// </summary>
	public int blocksWide
	{
		get
		{
			return chunksWide * chunkBlockWidth;
		}
	}

	/// <summary>
	/// Calculates the number of blocks that make up the depth
	/// </summary>
	public int blocksDeep
	{
		get
		{
			return chunksDeep * chunkBlockDepth;
		}
	}

	/// <summary>
	/// Calculates the number of blocks that make up the height
	/// </summary>
	public int blocksHigh
	{
		get
		{
			return chunkBlockHeight;
		}
	}

	/// <summary>
	/// Calculates the number of chunk clusters that make up the width
	/// </summary>
	public int clustersWide
	{
		get
		{
			return chunksWide / clusterChunkWidth;
		}
	}

	/// <summary>
	/// Calculates the number of chunk clusters that make up the depth
	/// </summary>
	public int clustersDeep
	{
		get
		{
			return chunksDeep / clusterChunkDepth;
		}
	}

	/// <summary>
	/// Initializes the chunks array and instantiates all of the chunks
	/// in the world
	/// </summary>
	private void InitializeChunks()
	{
		chunks = new Chunk[chunksWide, chunksDeep];

		for (int i = 0; i < chunksWide; i++)
		{
			for (int j = 0; j < chunksDeep; j++)
			{
				chunks[i, j] = new Chunk(this, i, j);
				pendingChunks.Add(chunks[i, j]);
			}
		}
	}

	private void InitializeLightLevels()
	{
		// The table is indexed by light level, so its length must match Block.lightLevels (16);
		// levels 0 to 15 are written below.
		lightAmounts = new float[Block.lightLevels];

		float intensity = 1;
		// Each step down a level keeps 90% of the one above: level 15 is 1.0, level 14 is 0.9,
		// level 13 is 0.81, and level 0 is about 0.21.
		for (int level = 15; level >= 0; level--)
		{
			lightAmounts[level] = intensity;
			intensity = intensity * 0.9f;
		}
	}

	/// <summary>
	/// Sorts the chunks list from nearest to farthest away
	/// from the specified chunk
	/// </summary>
	/// <param name="chunk">Chunk.</param>
	public void SortChunksByDistance(Chunk chunk)
	{
		pendingChunks.Sort(new ChunkSorter(chunk));
		chunksSorted = true;
	}

	/// <summary>
	/// Sorts the chunks list from nearest to farthest away from
	/// the chunk at the specified location
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public void SortChunksByDistance(int x, int y, int z)
	{
		Chunk chunk = GetChunk(x, y, z);
		SortChunksByDistance(chunk);
		chunksSorted = true;
	}

	/// <summary>
	/// Gets the chunk containing the block at the specified location
	/// </summary>
	/// <returns>The chunk.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public Chunk GetChunk(int x, int y, int z)
	{
		// Coordinates are world x/y on the ground plane with z as height; integer division picks
		// the chunk, e.g. x = 19 with width 8 gives chunk 2. There is no bounds check, so negative
		// or out-of-range values throw or index the wrong chunk.
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		return chunks[i, j];
	}

	/// <summary>
	/// Gets the block at the specified world location
	/// </summary>
	/// <returns>The block.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public Block GetBlock(int x, int y, int z)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		// The remainder is the block's index inside its chunk, e.g. x = 19 gives local 3. Negative
		// x would give a negative remainder in C#, which is why callers must stay in range.
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;
		// Block is a struct, so this returns a copy; changing the result does not change the
		// world.
		return chunks[i, j].blocks[l, m, z];
	}
	
	/// <summary>
	/// Gets the block at the specified chunk location as a
	/// BlockType enumeration
	/// </summary>
	/// <returns>The block type.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public BlockType GetBlockType(int x, int y, int z)
	{
		// Out-of-range lookups return BlockType.Null instead of throwing, which lets the neighbour
		// checks below probe past the world edge.
		if (x < 0 || y < 0 || z < 0 || x >= blocksWide || y >= blocksDeep || z >= blocksHigh)
		{
			return BlockType.Null;
		}

		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;
		return chunks[i, j].blocks[l, m, z].type;
	}

	/// <summary>
	/// Belt and suspenders method to set a block at the specified
	/// location without changing flags.
	/// </summary>
	/// <param name="x">X.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="blockType">Block type.</param>
	public void SetBlockType(int x, int y, int z, BlockType blockType)
	{
		SetBlockType(x, y, z, blockType, true);
	}

	/// <summary>
	/// Sets the block type at the specified chunk position.  If the
	/// regeneration flag is set, then it also re-generates the affected
	/// chunks and propagates water & lighting
	/// </summary>
	/// <param name="x">X.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="blockType">Block type.</param>
	/// <param name="doRegeneration">If set to <c>true</c> regeneration.</param>
	public void SetBlockType(int x, int y, int z, BlockType blockType, bool doRegeneration)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;
		// The old type is read before overwriting so water and light can tell what changed.
		BlockType oldType = chunks[i, j].blocks[l, m, z].type;
		// Writing through the array element, not a local copy, is required because Block is a
		// struct.
		chunks[i, j].blocks[l, m, z].type = blockType;

		if (doRegeneration)
		{
			// Meshes are queued first, then water refilled, then light updated; the water step may
			// change more blocks whose light the later step then sees.
			RegenerateChunks(i, j, l, m);
			waterFiller.RefillWater(x, y, z, oldType, blockType);
			lightGenerator.RegenerateBlockLight(x, y, z, oldType, blockType);
		}
	}

	/// <summary>
	/// Determines whether there is a block next to the specified block location
	/// by checking in the directions given by the border of the diamond-shaped 
	/// iso grid
	/// </summary>
	/// <returns><c>true</c> if there is a block of type next to the specified 
	/// block; otherwise, <c>false</c>.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="blockType">Block type.</param>
	public bool NextToBlockType(int x, int y, int z, BlockType blockType)
	{
		if (GetBlockType(x+1, y, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x-1, y, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y+1, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y-1, z) == blockType)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether there is water next to the specified block location
	/// by checking if there is an air block adjacently lower than
	/// sea level, or if there is an actual water block adjacently
	/// along the same height.
	/// </summary>
	/// <returns><c>true</c> if next to water at the specified location;
	/// otherwise, <c>false</c>.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public bool NextToWaterSurface(int x, int y, int z)
	{
		// Null means outside the world, so a block at sea level on the world edge counts as next
		// to the open ocean.
		if (NextToBlockType(x, y, z, BlockType.Null) && z == seaLevel)
		{
			return true;
		}
		else if (HasBlockFlag(x+1, y, z, BlockFlag.IsWaterSurface))
		{
			return true;
		}
		else if (HasBlockFlag(x-1, y, z, BlockFlag.IsWaterSurface))
		{
			return true;
		}
		else if (HasBlockFlag(x, y+1, z, BlockFlag.IsWaterSurface))
		{
			return true;
		}
		else if (HasBlockFlag(x, y-1, z, BlockFlag.IsWaterSurface))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether there is a block next to the specified block location
	/// by checking in the directions given by the border of the diamond-shaped
	/// iso grid and the floor/ceiling (z-axis)
	/// </summary>
	/// <returns><c>true</c> if there is a block of type next to the specified 
	/// block; otherwise, <c>false</c>.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="blockType">Block type.</param>
	public bool AdjacentToBlockType(int x, int y, int z, BlockType blockType)
	{
		if (GetBlockType(x+1, y, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x-1, y, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y+1, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y-1, z) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y, z+1) == blockType)
		{
			return true;
		}
		else if (GetBlockType(x, y, z-1) == blockType)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Determines whether there is water adjacent of the specified block
	/// location by checking if there is an air block adjacently within 
	/// sea level, or if there is an actual water block adjacently. It
	/// also checks if there is a block adjacently that is filled by
	/// water.
	/// </summary>
	/// <returns><c>true</c> if next to water at the specified location;
	/// otherwise, <c>false</c>.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public bool AdjacentToWater(int x, int y, int z)
	{
		if (AdjacentToBlockType(x, y, z, BlockType.Water))
		{
			return true;
		}
		else if (NextToBlockType(x, y, z, BlockType.Null) && z <= seaLevel)
		{
			return true;
		}
		else if (HasBlockFlag(x+1, y, z, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		else if (HasBlockFlag(x-1, y, z, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		else if (HasBlockFlag(x, y+1, z, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		else if (HasBlockFlag(x, y-1, z, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		else if (HasBlockFlag(x, y, z+1, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		else if (HasBlockFlag(x, y, z-1, BlockFlag.IsWaterFilled))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Belt and suspenders method to fill the specified block with water and
	/// marks whether the water is the ocean or not.  It first replaces air
	/// blocks with water blocks, all following blocks are marked with a
	/// water flag.
	/// </summary>
	/// <param name="x">X.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public List<IntVector3> FillWithWater(int x, int y, int z)
	{
		return FillWithWater(x, y, z, true);
	}

	/// <summary>
	/// Replaces the specified block with water, and marks it as filled with
	/// water.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	public List<IntVector3> FillWithWater(int x, int y, int z, bool doRegeneration)
	{
		// Water never rises above sea level; this bound, together with the filled-flag check
		// below, is what stops the flood fill recursing forever.
		if (z > seaLevel)
		{
			return new List<IntVector3>();
		}

		// Blocks already marked as filled are skipped, so each one is visited once. Air that was
		// turned into Water is stopped instead by IsFillable, because Water is not fillable.
		if (HasBlockFlag(x, y, z, BlockFlag.IsWaterFilled))
		{
			return new List<IntVector3>();
		}

		BlockType blockType = GetBlockType(x, y, z);

		if (!Block.IsFillable(blockType))
		{
			return new List<IntVector3>();
		}

		List<IntVector3> blocksToUpdate = new List<IntVector3>();

		// Air turns into an actual Water block; fillable solids such as leaves or half blocks keep
		// their type and only get the IsWaterFilled flag.
		if (blockType == BlockType.Air)
		{
			SetBlockType(x, y, z, BlockType.Water, doRegeneration);

			// Only new water at the surface is reported back to the caller; water added below sea
			// level is not returned.
			if (z == seaLevel)
			{
				blocksToUpdate.Add(new IntVector3(x, y, z));
			}
		}
		else
		{
			SetBlockFlag(x, y, z, BlockFlag.IsWaterFilled);
		}

		// The flood fill is recursive depth-first, so a large basin can recurse very deeply on the
		// call stack.
		blocksToUpdate.AddRange(FillWithWater(x+1, y, z, doRegeneration));
		blocksToUpdate.AddRange(FillWithWater(x-1, y, z, doRegeneration));
		blocksToUpdate.AddRange(FillWithWater(x, y+1, z, doRegeneration));
		blocksToUpdate.AddRange(FillWithWater(x, y-1, z, doRegeneration));
		blocksToUpdate.AddRange(FillWithWater(x, y, z+1, doRegeneration));
		// Water does not flow down through a partial block, so a half slab acts as a floor for the
		// fill.
		if (!Block.IsPartialBlock(blockType))
		{
			blocksToUpdate.AddRange(FillWithWater(x, y, z-1, doRegeneration));
		}

		// The surface flag is set after the neighbours have been filled; SetWaterSurface ignores
		// every block not exactly at sea level.
		SetWaterSurface(x, y, z);

		return blocksToUpdate;
	}

	/// <summary>
	/// Sets the block at the specified block location as a water surface
	/// block if it is uppermost block at the bottom of sea level
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	public void SetWaterSurface(int x, int y, int z)
	{
		if (z != seaLevel)
		{
			return;
		}

		BlockType blockType = GetBlockType(x, y, z);

		if (blockType != BlockType.Water && !HasBlockFlag(x, y, z, BlockFlag.IsWaterFilled))
		{
			return;
		}

		SetBlockFlag(x, y, z, BlockFlag.IsWaterSurface);
	}

	/// <summary>
	/// Determines whether there is any blocks (not including Air blocks) present in
	/// the area around the specified blocks
	/// </summary>
	/// <returns><c>true</c>, if space around was empty, <c>false</c> otherwise.</returns>
	/// <param name="x">The x world position.</param>
	/// <param name="y">The y world position.</param>
	/// <param name="z">The z world position.</param>
	/// <param name="widthAround">Width around.</param>
	/// <param name="depthAround">Depth around.</param>
	/// <param name="heightAbove">Height above.</param>
	public bool SpaceAroundIsEmpty(int x, int y, int z, int widthAround, int depthAround, int heightAbove)
	{
		for (int i = x - widthAround; i <= x + widthAround; i++)
		{
			for (int j = y - depthAround; j <= y + depthAround; j++)
			{
				// The height range is from z up to but not including z + heightAbove. Cells
				// outside the world read as Null, which is not Air, so a footprint that touches
				// the edge reports not empty.
				for (int k = z; k < z + heightAbove; k++)
				{
					if (GetBlockType(i, j, k) != BlockType.Air)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Belt and suspenders method to get the light level at the specified block.
	/// </summary>
	/// <returns>The block light level.</returns>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	public int GetBlockLightLevel(int x, int y, int z, BlockLightType lightType)
	{
		// Off the map sideways or below the floor reads as dark, while above the top counts as
		// full sky light, so light can seed downward from above the world.
		if (x < 0 || y < 0 || z < 0 || x >= blocksWide || y >= blocksDeep)
		{
			return 0;
		}
		else if (z >= blocksHigh)
		{
			if (lightType == BlockLightType.Sky)
			{
				return 15;
			}
			return 0;
		}

		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		if (lightType == BlockLightType.Sky)
		{
			return chunks[i, j].blocks[l, m, z].skyLightLevel;
		}

		return chunks[i, j].blocks[l, m, z].emissionLightLevel;
	}

	/// <summary>
	/// Belt and suspenders method to set the light level of the block at
	/// the specified world location
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="lightLevel">Light level.</param>
	public void SetBlockLightLevel(int x, int y, int z, BlockLightType lightType, int lightLevel)
	{
		SetBlockLightLevel(x, y, z, lightType, lightLevel, true, true);
	}

	/// <summary>
	/// Sets the light level of the block at the specified world position, regenerates the
	/// chunk's mesh if directed to do so and also sets the surrounding block light
	/// levels (if less) to light level - 1
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="lightLevel">Light level.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	/// <param name="doPropagation">If set to <c>true</c> propagates light.</param>
	public void SetBlockLightLevel(int x, int y, int z, BlockLightType lightType, int lightLevel, bool doRegeneration, bool doPropagation)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		Block block = chunks[i, j].blocks[l, m, z];
		int blockLightLevel = lightType == BlockLightType.Sky ? block.skyLightLevel : block.emissionLightLevel;

		// Light only ever increases here; an equal or brighter level stops the step. This is what
		// ends the recursive spread, because each hop lowers the level by one.
		if (blockLightLevel >= lightLevel)
		{
			return;
		}
		else if (!Block.IsTransparent(block.type) && !Block.IsPartialBlock(block.type))
		{
			return;
		}

		if (lightType == BlockLightType.Sky)
		{
			chunks[i, j].blocks[l, m, z].skyLightLevel = lightLevel;
		}
		else
		{
			chunks[i, j].blocks[l, m, z].emissionLightLevel = lightLevel;
		}

		if (doRegeneration)
		{
			RegenerateChunks(i, j, l, m);
		}

		if (doPropagation)
		{
			// A level of 0 still recurses once, but every neighbour then holds 0 or more, so the
			// check above stops it there.
			SetLightAroundBlock(x, y, z, lightType, lightLevel - 1, doRegeneration);
		}
	}

	/// <summary>
	/// Sets the light levels around the specified block with an illumination level of one less
	/// from the light level at the block
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	public void SetLightAroundBlock(int x, int y, int z, BlockLightType lightType, bool doRegeneration)
	{
		// The neighbour level is one below this block's level, but an emitting block spreads at
		// least its own source strength, e.g. Lava spreads 12 even if its stored level is lower.
		int lightLevel = GetBlockLightLevel(x, y, z, lightType) - 1;

		if (lightType == BlockLightType.Emission)
		{
			BlockType blockType = GetBlockType(x, y, z);
			int emissionLightLevel = Block.GetEmissionLightSourceLevel(blockType);
			if (emissionLightLevel > lightLevel)
			{
				lightLevel = emissionLightLevel;
			}
		}

		if (lightLevel > 0)
		{
			SetLightAroundBlock(x, y, z, lightType, lightLevel, doRegeneration);
		}
	}

	/// <summary>
	/// Sets the light levels around the specified block with the specified illumination level
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="lightLevel">Light level.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	public void SetLightAroundBlock(int x, int y, int z, BlockLightType lightType, int lightLevel, bool doRegeneration)
	{
		if (x < blocksWide - 1)
		{
			SetBlockLightLevel(x + 1, y, z, lightType, lightLevel, doRegeneration, true);
		}
		if (x > 0)
		{
			SetBlockLightLevel(x - 1, y, z, lightType, lightLevel, doRegeneration, true);
		}
		if (y < blocksDeep - 1)
		{
			SetBlockLightLevel(x, y + 1, z, lightType, lightLevel, doRegeneration, true);
		}
		if (y > 0)
		{
			SetBlockLightLevel(x, y - 1, z, lightType, lightLevel, doRegeneration, true);
		}
		// Light does not pass up into a partial block from below or down out of one, so half
		// blocks act as a ceiling or floor for propagation.
		if (z < blocksHigh - 1 && !Block.IsPartialBlock(GetBlockType(x, y, z + 1)))
		{
			SetBlockLightLevel(x, y, z + 1, lightType, lightLevel, doRegeneration, true);
		}
		if (z > 0 && !Block.IsPartialBlock(GetBlockType(x, y, z)))
		{
			SetBlockLightLevel(x, y, z - 1, lightType, lightLevel, doRegeneration, true);
		}
	}

	/// <summary>
	/// Belt and suspenders method to reset the light level of the block at
	/// the specified world location
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	public void ResetBlockLightLevel(int x, int y, int z, BlockLightType lightType)
	{
		int lightLevel = GetBlockLightLevel(x, y, z, lightType);

		ResetBlockLightLevel(x, y, z, lightType, lightLevel, true);
	}

	/// <summary>
	/// Resets the light level of the block at the specified world position,
	/// regenerates the chunk's mesh if directed to do so and resets the 
	/// surrounding block light levels (if equal to the old light level) 
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	public void ResetBlockLightLevel(int x, int y, int z, BlockLightType lightType, int lightLevel, bool doRegeneration)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		Block block = chunks[i, j].blocks[l, m, z];
		int blockLightLevel = lightType == BlockLightType.Sky ? block.skyLightLevel : block.emissionLightLevel;

		// A neighbour at a different level was lit by another path, so it is queued to spread its
		// light again into the area just cleared.
		if (blockLightLevel != lightLevel)
		{
			AddPendingLight(x, y, z, lightType);
			return;
		}

		if (lightType == BlockLightType.Sky)
		{
			chunks[i, j].blocks[l, m, z].skyLightLevel = 0;
		}
		else
		{
			chunks[i, j].blocks[l, m, z].emissionLightLevel = 0;
		}

		if (doRegeneration)
		{
			RegenerateChunks(i, j, l, m);
		}

		// Clearing spreads outward with the level falling by one per hop, matching how light was
		// spread, so only blocks lit through this path are reset.
		if (lightLevel > 1)
		{
			ResetLightAroundBlock(x, y, z, lightType, lightLevel - 1, doRegeneration);
		}
	}

	/// <summary>
	/// Resets the light levels around the specified block if the block is
	/// matches the old light level
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	/// <param name="lightLevel">Light level.</param>
	/// <param name="doRegeneration">If set to <c>true</c> do regeneration.</param>
	public void ResetLightAroundBlock(int x, int y, int z, BlockLightType lightType, int lightLevel, bool doRegeneration)
	{
		if (x < blocksWide - 1)
		{
			ResetBlockLightLevel(x + 1, y, z, lightType, lightLevel, doRegeneration);
		}
		if (x > 0)
		{
			ResetBlockLightLevel(x - 1, y, z, lightType, lightLevel, doRegeneration);
		}
		if (y < blocksDeep - 1)
		{
			ResetBlockLightLevel(x, y + 1, z, lightType, lightLevel, doRegeneration);
		}
		if (y > 0)
		{
			ResetBlockLightLevel(x, y - 1, z, lightType, lightLevel, doRegeneration);
		}
		if (z < blocksHigh - 1)
		{
			ResetBlockLightLevel(x, y, z + 1, lightType, lightLevel, doRegeneration);
		}
		if (z > 0)
		{
			ResetBlockLightLevel(x, y, z - 1, lightType, lightLevel, doRegeneration);
		}
	}

	/// <summary>
	/// Adds the pending light based on the light type
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	/// <param name="z">The z coordinate.</param>
	/// <param name="lightType">Light type.</param>
	public void AddPendingLight(int x, int y, int z, BlockLightType lightType)
	{
		IntVector3 position = new IntVector3(x, y, z);

		if (lightType == BlockLightType.Sky)
		{
			pendingSkyLights.Add(position);
		}
		else
		{
			pendingEmissionLights.Add(position);
		}
	}

	/// <summary>
	/// Determines whether block at the specified position contains the
	/// specified BlockFlag by masking it and comparing if the result
	/// is 0 or not
	/// </summary>
	/// <returns><c>true</c> if has block flag the specified x y z blockFlag; otherwise, <c>false</c>.</returns>
	/// <param name="x">The x position.</param>
	/// <param name="y">The y position.</param>
	/// <param name="z">The z position.</param>
	/// <param name="blockFlag">Block flag.</param>
	public bool HasBlockFlag(int x, int y, int z, BlockFlag blockFlag)
	{
		if (x < 0 || y < 0 || z < 0 || x >= blocksWide || y >= blocksDeep || z >= blocksHigh)
		{
			return false;
		}

		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		return ((chunks[i, j].blocks[l, m, z].flags & (byte)blockFlag) != 0);
	}

	/// <summary>
	/// Sets the block flag at the specified block position
	/// using the bitwise OR operation
	/// </summary>
	/// <param name="x">The x position.</param>
	/// <param name="y">The y position.</param>
	/// <param name="z">The z position.</param>
	/// <param name="blockFlag">Block flag.</param>
	public void SetBlockFlag(int x, int y, int z, BlockFlag blockFlag)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		// The flags sit in a single byte, so BlockFlag values must fit in 8 bits.
		chunks[i, j].blocks[l, m, z].flags |= (byte)blockFlag;
	}

	/// <summary>
	/// Clears the block flag at the specified block position
	/// using the bitwise AND operation
	/// </summary>
	/// <param name="x">The x position.</param>
	/// <param name="y">The y position.</param>
	/// <param name="z">The z position.</param>
	/// <param name="blockFlag">Block flag.</param>
	public void ClearBlockFlag(int x, int y, int z, BlockFlag blockFlag)
	{
		int i = x / chunkBlockWidth;
		int j = y / chunkBlockDepth;
		int l = x % chunkBlockWidth;
		int m = y % chunkBlockDepth;

		chunks[i, j].blocks[l, m, z].flags &= (byte)~blockFlag;
	}

	/// <summary>
	/// Regenerates the specificed chunk's 3D mesh, along with neighboring chunks
	/// </summary>
	/// <param name="chunkX">Chunk x on the world array.</param>
	/// <param name="chunkY">Chunk y on the world array.</param>
	/// <param name="blockX">Block x relative to the chunk's blocks array.</param>
	/// <param name="blockY">Block y relative to the chunk's blocks array.</param>
	public void RegenerateChunks(int chunkX, int chunkY, int blockX, int blockY)
	{
		RegenerateChunk(chunks[chunkX, chunkY]);
		
		// A block on a chunk's outer face also shows in the neighbour's mesh, so that neighbour is
		// queued too; the else-if works only while a chunk is more than one block wide.
		if (blockX == 0 && chunkX > 0)
		{
			RegenerateChunk(chunks[chunkX - 1, chunkY]);
		}
		else if (blockX == chunkBlockWidth - 1 && chunkX < chunksWide - 1)
		{
			RegenerateChunk(chunks[chunkX + 1, chunkY]);
		}

		if (blockY == 0 && chunkY > 0)
		{
			RegenerateChunk(chunks[chunkX, chunkY - 1]);
		}
		else if (blockY == chunkBlockDepth - 1 && chunkY < chunksDeep - 1)
		{
			RegenerateChunk(chunks[chunkX, chunkY + 1]);
		}
	}

	/// <summary>
	/// Puts the chunk in the queue to regenerate its 3D mesh and mark
	/// the chunks unsorted
	/// </summary>
	/// <param name="chunk">The chunk object to regenerate.</param>
	public void RegenerateChunk(Chunk chunk)
	{
		// Contains is a linear search, so queuing is O(n) in the number of pending chunks; it
		// keeps each chunk listed at most once.
		if (!pendingChunks.Contains(chunk))
		{
			pendingChunks.Add(chunk);
		}
		// Any change to the queue clears the sorted flag so nearest-first order is rebuilt.
		chunksSorted = false;
	}
}
