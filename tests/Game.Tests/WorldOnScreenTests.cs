/*
 * Runs the offline scene and checks what reaches the screen: chunk meshes grouped under Land,
 * Water and Transparent clusters, the ocean meshes, where the player stands, and building and
 * mining by tap. Then it meshes single chunks of a bare world to check the face rules.
 * StartOnFloor prepares the screen tests with a cleared floor around the player, and TapAt taps
 * the screen and reads the cell the taps aim at. World cell (x, y, z) is drawn at Unity position
 * (x, z, y), so a Unity y is a world height.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static BlockType;

/// <summary>
/// The world's meshes, the sea, the player, building and mining by tap, and the mesh rules
/// </summary>
public class WorldOnScreenTests
{
	private World world;
	/// <summary>
	/// xUnit makes a new instance for each test, so every mesh test starts from a fresh,
	/// ungenerated world 1.
	/// </summary>
	private readonly World bare = new World(1, WorldType.Normal);

	/// <summary>
	/// Offline, with the player standing on a cleared Grass floor at sea level, on Stone, meshed
	/// </summary>
	private void StartOnFloor()
	{
		Engine.Quit();
		Scene.Start("offline");
		Commands.Execute("frames 2");
		world = WorldBehavior.world;
		GameObject.Find("Player").transform.position = new Vector3(128.5f, 32f, 128.5f);
		for (int x = 124; x < 133; x++)
		{
			for (int y = 124; y < 136; y++)
			{
				for (int z = 29; z < 36; z++)
				{
					// Stone at 29, Grass at 30 and Air from 31 to 35, in every column of x 124 to
					// 132 and y 124 to 135.
					world.SetBlockType(x, y, z, z == 29 ? Stone : z == 30 ? Grass : Air, false);
				}
				// Each changed chunk is remeshed; the call is made per column, so a chunk is
				// rebuilt more than once.
				world.RegenerateChunk(world.GetChunk(x, y, 0));
			}
		}
		// Thirty frames let the rebuilt meshes and the player settle before any tap.
		Commands.Execute("frames 30");
	}

	private BlockType TapAt(float x, float y)
	{
		Commands.Execute("tap " + x + " " + y);
		Commands.Execute("frames 20");
		// Cell (128, 130, 31), on top of the floor two cells ahead of the player, where a tap at
		// (480, 320) builds.
		return world.GetBlockType(128, 130, 31);
	}

	private static Mesh ChunkMesh(string layer, int chunkX, int chunkY)
	{
		Transform clusters = GameObject.Find(layer).transform;
		// Chunk objects are children of the cluster objects under the layer; the one at (chunkX *
		// 8, 0, chunkY * 8) is chunk (chunkX, chunkY).
		return clusters.Cast<Transform>().SelectMany(c => c.Cast<Transform>())
			.First(c => c.position == new Vector3(chunkX * 8, 0, chunkY * 8)).GetComponent<MeshFilter>().mesh;
	}

	[Fact]
	public void WorldIsMeshedInClustersWithSeaAndPlayerOnTheGround()
	{
		Engine.Quit();
		Scene.Start("offline");
		world = WorldBehavior.world;
		Renderer[] clusters = new[] { "Land", "Water", "Transparent" }.SelectMany(l => GameObject.Find(l).transform.Cast<Transform>()).Select(c => c.renderer).ToArray();
		// Up to 60 runs of 100 frames, stopping once no chunk is pending and every cluster
		// renderer is on.
		for (int i = 0; i < 60 && (world.pendingChunks.Count > 0 || clusters.Any(c => !c.enabled)); i++)
		{
			Commands.Execute("frames 100");
		}
		Assert.Empty(world.pendingChunks);
		Vector3 feet = GameObject.Find("Player").transform.position - Vector3.up * 1.01f;
		// The feet, 1.01 below the player's position, are still centred over cell (128, 128).
		Assert.Equal(new Vector3(128.5f, feet.y, 128.5f), feet);
		Assert.NotEqual(Air, world.GetBlockType(128, 128, (int)feet.y));
		Assert.Equal(Air, world.GetBlockType(128, 128, (int)feet.y + 1));
		foreach (Chunk chunk in world.chunks)
		{
			Assert.True(chunk.blocks.Cast<Block>().All(b => b.type == Air)
				|| ChunkMesh("Land", chunk.x, chunk.y).vertices.Length + ChunkMesh("Water", chunk.x, chunk.y).vertices.Length > 0);
		}
		foreach (Renderer cluster in clusters)
		{
			// Clusters draw merged meshes: their chunk renderers stay off, and each cluster's
			// vertex count equals the sum of its chunks' counts.
			Assert.True(cluster.enabled && cluster.transform.Cast<Transform>().All(c => !c.renderer.enabled));
			Assert.Equal(cluster.transform.Cast<Transform>().Sum(c => c.GetComponent<MeshFilter>().mesh.vertices.Length),
				cluster.GetComponent<MeshFilter>().mesh.vertices.Length);
		}
		Assert.Equal(16, GameObject.Find("Ocean").GetComponent<MeshFilter>().mesh.vertices.Length);
		Assert.Equal(16, GameObject.Find("Ocean Floor").GetComponent<MeshFilter>().mesh.vertices.Length);
		Engine.Quit();
	}

	[Fact]
	public void TapBuildsTheActiveBlockInFrontOfTheFaceAndRemeshesItsChunk()
	{
		StartOnFloor();
		// The cell was Air, so the tap built the active block, Grass.
		Assert.Equal(Grass, TapAt(480, 320));
		// Vertices are local to chunk (16, 16), whose origin is (128, 0, 128). The new block's top
		// corner at world (128, 130, 32) is therefore Unity (0, 32, 2).
		Assert.Contains(new Vector3(0, 32, 2), ChunkMesh("Land", 16, 16).vertices);
		Commands.Execute("send GUI ActivateBlock Plank");
		TapAt(480, 320);
		// The second tap lands on the Grass block's near face, so the Plank goes in the cell in
		// front of it.
		Assert.Equal(Plank, world.GetBlockType(128, 129, 31));
		Engine.Quit();
	}

	[Fact]
	public void TapMinesToAirOrBesideWaterToWaterWithParticles()
	{
		StartOnFloor();
		// A character in the ray's way, on the Character layer, is passed through.
		GameObject other = new GameObject("Other") { layer = LayerMask.NameToLayer("Character") };
		other.AddComponent<MeshCollider>().sharedMesh = GameObject.Find("Player").GetComponent<MeshFilter>().mesh;
		// Unity z 129.9 is world y 129.9, between the player and the target.
		other.transform.position = new Vector3(128.5f, 32f, 129.9f);
		Commands.Execute("send GUI ActivateDestroy");
		TapAt(480, 320);
		// In destroy mode the tap removes the floor block (128, 130, 30).
		Assert.Equal(Air, world.GetBlockType(128, 130, 30));
		ParticleRenderer[] particles = (ParticleRenderer[])Object.FindObjectsOfType(typeof(ParticleRenderer));
		// Five particle objects, each with a texture whose first pixel matches Grass_Side's.
		Assert.Equal(5, particles.Length);
		Texture2D grass = GameObject.Find("World").GetComponent<WorldBehavior>().worldTextures[(int)BlockTexture.Grass_Side];
		Assert.All(particles, p => Assert.Equal(grass.GetPixels()[0], ((Texture2D)p.material.mainTexture).GetPixels()[0]));
		world.SetBlockType(129, 131, 30, Water, false);
		TapAt(480, 320);
		// With Water set at (129, 131, 30), the cell mined beside it becomes Water instead of Air.
		Assert.Equal(Water, world.GetBlockType(128, 131, 30));
		Engine.Quit();
	}

	[Fact]
	public void TapIsRefusedOverThePlayerAndOnNothingWithinReach()
	{
		StartOnFloor();
		Block[,,] before = (Block[,,])world.chunks[16, 16].blocks.Clone();
		// A tap at (480, 630), over the player, changes no block.
		TapAt(480, 630);
		Assert.Equal(before, world.chunks[16, 16].blocks);
		// With Stone placed at (128, 129, 32), the usual tap at (480, 320) changes nothing either.
		world.SetBlockType(128, 129, 32, Stone);
		Commands.Execute("frames 5");
		before = (Block[,,])world.chunks[16, 16].blocks.Clone();
		TapAt(480, 320);
		Assert.Equal(before, world.chunks[16, 16].blocks);
		Engine.Quit();
	}

	[Fact]
	public void ItemCubesCarryTheirBlocksTextureRectAndNullsIsEmpty()
	{
		StartOnFloor();
		Transform gui = GameObject.Find("GUI").transform;
		Rect grass = world.textureAtlasUvs[(int)BlockTexture.Grass_Side];
		Mesh cube = gui.Find("Build Items/Item 1/Block").GetComponent<MeshFilter>().mesh;
		// Six faces of four vertices.
		Assert.Equal(24, cube.vertices.Length);
		// The UVs reach both corners of the Grass_Side atlas rect.
		Assert.Contains(new Vector2(grass.xMax, grass.yMax), cube.uv);
		Assert.Contains(new Vector2(grass.xMin, grass.yMin), cube.uv);
		Transform inventory = gui.Find("Inventory");
		// inventory.childCount names the last slot, "Item N", which has no block and an empty
		// mesh.
		Assert.Empty(inventory.Find("Item " + inventory.childCount + "/Block").GetComponent<MeshFilter>().mesh.vertices);
		Engine.Quit();
	}

	private Chunk Meshed(params (int x, int y, int z, BlockType type)[] cells)
	{
		// The bare world has no atlas, so the mesher is given 64 default rects to read.
		bare.textureAtlasUvs = new Rect[64];
		foreach (var cell in cells)
		{
			bare.SetBlockType(cell.x, cell.y, cell.z, cell.type, false);
		}
		bare.meshGenerator.GenerateChunkMesh(bare.chunks[0, 0]);
		return bare.chunks[0, 0];
	}

	[Fact]
	public void FacesShowTowardsTransparentPartialAndOutsideButNotOpaqueNeighbours()
	{
		// 15 faces of 4 vertices each. The first Stone shows 5, hiding only the face against the
		// other Stone and keeping the one past the chunk edge. The second Stone shows 5, keeping
		// its faces toward the Glass and the HalfSlab. The HalfSlab shows 5, hiding the face
		// against the Stone. Glass goes to the transparent list.
		Assert.Equal(60, Meshed((0, 1, 1, Stone), (1, 1, 1, Stone), (2, 1, 1, Glass), (1, 2, 1, HalfSlab)).landVertices.Count);
	}

	[Fact]
	public void PartialBlockTopIsAtItsHeightAndShowsUnderABlock()
	{
		Chunk chunk = Meshed((3, 3, 1, HalfSlab), (3, 3, 2, Stone));
		// 12 faces: the Stone keeps its bottom face over the partial HalfSlab, and the HalfSlab
		// keeps its top under the Stone.
		Assert.Equal(48, chunk.landVertices.Count);
		// Heights below 2 exclude the Stone's vertices, so the highest one left is the HalfSlab's
		// top at 1.5.
		Assert.Equal(1.5f, chunk.landVertices.Where(v => v.y < 2f).Max(v => v.y));
	}

	[Fact]
	public void WaterSurfaceIsLoweredAndWaterHidesWaterFaces()
	{
		Chunk chunk = Meshed((1, 1, 1, Water), (1, 1, 2, Water));
		// 10 faces: four sides on each block, plus the bottom of the lower and the top of the
		// upper; the faces between the two are hidden.
		Assert.Equal(40, chunk.waterVertices.Count);
		// The bottom sits at 1, the side edges meet at 2, and the top is lowered from 3 to 2.9.
		Assert.Equal(new[] { 1f, 2f, 2.9f }, chunk.waterVertices.Select(v => (float)System.Math.Round(v.y, 3)).Distinct().OrderBy(y => y));
	}

	[Fact]
	public void DoubleSidedBlocksGetBackTriangles()
	{
		Chunk chunk = Meshed((1, 1, 1, Glass), (3, 3, 3, Leaves));
		Assert.Equal(48, chunk.transparentVertices.Count);
		// 48 vertices are six faces per block; one block's faces carry 12 indices each, front and
		// back, and the other's carry 6.
		Assert.Equal(6 * 12 + 6 * 6, chunk.transparentTriangles.Count);
	}

	[Fact]
	public void FaceTakesTheBrighterLightOfTheBlockInFront()
	{
		Block[,,] blocks = bare.chunks[0, 0].blocks;
		blocks[1, 1, 2].skyLightLevel = 3;
		blocks[1, 1, 2].emissionLightLevel = 9;
		blocks[0, 1, 1].skyLightLevel = 12;
		blocks[0, 1, 1].emissionLightLevel = 2;
		// Meshed sets only (1, 1, 1), so the light levels written to its neighbours stay.
		Chunk chunk = Meshed((1, 1, 1, Stone));
		// The faces go -y, +y, -x, +x, up, down.
		Assert.Equal(bare.lightAmounts[12], chunk.landColors[8].r);
		// The -x face is third, so its vertices start at 8 and take max(12, 2) = 12 from (0, 1,
		// 1); the up face starts at 16 and takes max(3, 9) = 9 from (1, 1, 2).
		Assert.Equal(bare.lightAmounts[9], chunk.landColors[16].r);
	}
}
