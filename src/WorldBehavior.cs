/*
 * Builds the voxel world at scene start and then streams its meshes in over later frames. Awake
 * creates the shared static World from a saved or network seed and packs the block textures into
 * one atlas. It also builds the ocean and boundary meshes, creates a land, water and transparent
 * object for every cluster and chunk, and generates blocks, saved edits, water and light. After
 * that, each frame meshes one pending chunk, nearest to the player first, or rebuilds one cluster
 * that chunk work placed in pendingClusters.
 */
using UnityEngine;
using System.Data;
using System.Collections.Generic;

public class WorldBehavior : MonoBehaviour
{
	/// <summary>
	/// Static so other scripts reach the one world; each Awake replaces it.
	/// </summary>
	public static World world;
		
	public Texture2D[] worldTextures;
	public Transform chunkLandPrefab;
	public Transform chunkWaterPrefab;
	public Transform chunkTransparentPrefab;
	public Transform clusterLandPrefab;
	public Transform clusterWaterPrefab;
	public Transform clusterTransparentPrefab;
	
	/// <summary>
	/// Chunk objects are indexed [chunkX, chunkZ] and cluster objects [clusterX, clusterZ], with
	/// one grid per render layer.
	/// </summary>
	private Transform[,] landChunks;
	private Transform[,] waterChunks;
	private Transform[,] transparentChunks;
	private Transform[,] landClusters;
	private Transform[,] waterClusters;
	private Transform[,] transparentClusters;
	
	private GameObject landObject;
	private GameObject waterObject;
	private GameObject transparentObject;
	
	private NetworkBehavior networkScript;
	private PlayerBehavior playerScript;
	
	/// <summary>
	/// Clusters waiting for a mesh rebuild, held without duplicates and served first in, first out.
	/// </summary>
	private List<Transform> pendingClusters = new List<Transform>();
		
	void Awake()
	{
		landObject = GameObject.Find("Land");
		waterObject = GameObject.Find("Water");
		transparentObject = GameObject.Find("Transparent");
		
		networkScript = NetworkHelper.networkScript;
		playerScript = GameObject.Find("Player").GetComponent<PlayerBehavior>();
		
		// Order matters: the world must exist before the texture, mesh and grid steps that read
		// it, and the blocks must be generated before Start meshes any chunk.
		InitializeWorld();
		InitializeTextures();
		CreateOceanMesh();
		CreateBoundariesMesh();
		CreateChunkPrefabs();
		CreateWorld();
	}
	
	void Start()
	{
		playerScript.SpawnPlayer();

		// Meshes 16 chunks up front, after the player is spawned so the nearest-first sort uses
		// the player's position.
		for (int i = 0; i < 16; i++)
		{
			CreateChunkInQueue();
		}
	}
			
	void Update() 
	{
		// Chunks take priority, and a cluster is built only when no chunk is pending or more than
		// 10 clusters wait. For example, 11 queued clusters force a cluster build even with chunks
		// left, and each chunk can queue up to three clusters.
		if (world.pendingChunks.Count == 0 || pendingClusters.Count > 10)
		{	
			CreateClusterInQueue();
		}
		else
		{
			CreateChunkInQueue();
		}
	}
	
	private void InitializeWorld()
	{
		// These defaults apply when there is no network script. In multiplayer only the seed comes
		// from the network, and the type stays Normal.
		int seed = 1;
		WorldType type = WorldType.Normal; 
		
		if (networkScript != null)
		{
			if (networkScript.gameMode == GameMode.SinglePlayer)
			{
				string query = "SELECT seed, type FROM world WHERE id = " + networkScript.worldIdentifier;
				DataTable worldTable = DatabaseHelper.ExecuteQuery(query);
				
				// Relies on the query returning at least one row for the world id.
				DataRow worldRow = worldTable.Rows[0];
				
				seed = System.Convert.ToInt32(worldRow["seed"]);
				type = (WorldType) System.Convert.ToInt32(worldRow["type"]);
			} 
			else
			{
				seed = networkScript.worldSeed;
			}
		}
		
		world = new World(seed, type);
	}
		
	private void InitializeTextures()
	{
		world.textureAtlas = new Texture2D(2048, 2048);
		// PackTextures fills the atlas up to 2048 pixels with no padding and frees its CPU copy.
		// It returns one UV rect for each entry of worldTextures, in the same order.
		world.textureAtlasUvs = world.textureAtlas.PackTextures(worldTextures, 0, 2048, true);
		// Point filtering keeps block texels sharp, and clamping stops sampling from wrapping
		// around the atlas edges.
		world.textureAtlas.filterMode = FilterMode.Point;
		world.textureAtlas.wrapMode = TextureWrapMode.Clamp;
	}
	
	private void CreateChunkPrefabs()
	{
		landClusters = new Transform[world.clustersWide, world.clustersDeep];
		waterClusters = new Transform[world.clustersWide, world.clustersDeep];
		transparentClusters = new Transform[world.clustersWide, world.clustersDeep];
		
		// Clusters are built first because each chunk is parented under the cluster that holds it.
		for (int clusterX = 0; clusterX < world.clustersWide; clusterX++)
		{
			for (int clusterZ = 0; clusterZ < world.clustersDeep; clusterZ++)
			{
				Transform landClusterClone = Instantiate(clusterLandPrefab) as Transform;
				landClusterClone.name = "Cluster";
				landClusterClone.parent = landObject.transform;
				landClusters[clusterX, clusterZ] = landClusterClone;
				
				Transform waterClusterClone = Instantiate(clusterWaterPrefab) as Transform;
				waterClusterClone.name = "Cluster";
				waterClusterClone.parent = waterObject.transform;
				waterClusters[clusterX, clusterZ] = waterClusterClone;
				
				Transform transparentClusterClone = Instantiate(clusterTransparentPrefab) as Transform;
				transparentClusterClone.name = "Cluster";
				transparentClusterClone.parent = transparentObject.transform;
				transparentClusters[clusterX, clusterZ] = transparentClusterClone;
			}
		}
		
		landChunks = new Transform[world.chunksWide, world.chunksDeep];
		waterChunks = new Transform[world.chunksWide, world.chunksDeep];
		transparentChunks = new Transform[world.chunksWide, world.chunksDeep];
		
		for (int chunkX = 0; chunkX < world.chunksWide; chunkX++)
		{
			for (int chunkZ = 0; chunkZ < world.chunksDeep; chunkZ++)
			{
				// Each chunk object sits at its block offset, and integer division picks its
				// cluster: with a clusterChunkWidth of 4, chunkX 9 goes to clusterX 2.
				Vector3 chunkPosition = new Vector3(chunkX * world.chunkBlockWidth, 0, chunkZ * world.chunkBlockDepth);
				int clusterX = chunkX / world.clusterChunkWidth;
				int clusterZ = chunkZ / world.clusterChunkDepth;
		
				Transform landChunkClone = Instantiate(chunkLandPrefab, chunkPosition, Quaternion.identity) as Transform;
				landChunkClone.name = "Chunk";
				landChunkClone.parent = landClusters[clusterX, clusterZ];
				landChunks[chunkX, chunkZ] = landChunkClone;	
				
				Transform waterChunkClone = Instantiate(chunkWaterPrefab, chunkPosition, Quaternion.identity) as Transform;
				waterChunkClone.name = "Chunk";
				waterChunkClone.parent = waterClusters[clusterX, clusterZ];
				waterChunks[chunkX, chunkZ] = waterChunkClone;	
				
				Transform transparentChunkClone = Instantiate(chunkTransparentPrefab, chunkPosition, Quaternion.identity) as Transform;
				transparentChunkClone.name = "Chunk";
				transparentChunkClone.parent = transparentClusters[clusterX, clusterZ];
				transparentChunks[chunkX, chunkZ] = transparentChunkClone;
			}
		}
	}
	
	private void CreateWorld()
	{
		world.terrainGenerator.GenerateTerrain();
		world.terrainDecorator.DecorateTerrain();
		// Saved edits are applied after generation so they override generated blocks, and before
		// water filling and lighting so both work on the edited blocks.
		ApplyWorldUpdates();
		world.waterFiller.FillWater();
		world.lightGenerator.GenerateLight();
	}
	
	private void ApplyWorldUpdates()
	{
		if (networkScript == null)
		{
			return;
		}
		
		if (networkScript.gameMode == GameMode.SinglePlayer)
		{
			string query = "SELECT x, y, z, block_type FROM world_updates WHERE world_id = " + networkScript.worldIdentifier;
			DataTable worldUpdateTable = DatabaseHelper.ExecuteQuery(query);
			
			foreach (DataRow worldUpdateRow in worldUpdateTable.Rows)
			{
				int x = System.Convert.ToInt32(worldUpdateRow["x"]);
				int y = System.Convert.ToInt32(worldUpdateRow["y"]);
				int z = System.Convert.ToInt32(worldUpdateRow["z"]);
				
				byte blockType = System.Convert.ToByte(worldUpdateRow["block_type"]);
								
				BlockType realType;
				// Stored codes that are not BlockType values fall back to Rock.
				if (System.Enum.IsDefined(typeof(BlockType), blockType))
				{
					realType = (BlockType) blockType;
				}
				else
				{
					realType = BlockType.Rock;
				}
					
				// Create a light source if necessary (source: emission block)
				if (Block.GetEmissionLightSourceLevel(realType) > 0)
				{
	                List<IntVector3> lightSourceCoords = new List<IntVector3>();
	                lightSourceCoords.Add(new IntVector3(x, y, z));
					
					world.lightGenerator.AddEmissionLightSources(lightSourceCoords);
				}
					
				world.SetBlockType(x, y, z, realType, false);
			}
		}
		else
		{
			// Each network update assigns one block type to a list of coordinates. The type is
			// used without the range check of the saved path.
			List<NetworkBlockUpdate> worldUpdates = networkScript.worldUpdates;
			for (int i = 0; i < worldUpdates.Count; i++)
			{
				List<IntVector3> coords = worldUpdates[i].coords;
				BlockType blockType = worldUpdates[i].blockType;
				
				// Create a light source if necessary (source: emission block)
				if (Block.GetEmissionLightSourceLevel(blockType) > 0)
				{
					world.lightGenerator.AddEmissionLightSources(coords);
				}
				for (int j = 0; j < coords.Count; j++)
				{
					world.SetBlockType(coords[j].x, coords[j].y, coords[j].z, blockType, false);
				}
			}
			// Clearing the list keeps a later call from applying the same updates again.
			networkScript.worldUpdates.Clear();
		}		
	}
	
	public void CreateChunkInQueue()
	{
		int playerX = (int) playerScript.transform.position.x;
		int playerZ = (int) playerScript.transform.position.z;
        int playerY = (int) playerScript.transform.position.y;
		
		// The second component carries world Z and the third carries world Y, matching chunks
		// whose x and y fields index the horizontal grid.
		CreateChunkInQueue(new IntVector3(playerX, playerZ, playerY));
	}
	
	public void CreateChunkInQueue(IntVector3 sortPosition)
	{
		if (world.pendingChunks.Count == 0)
		{	
			return;
		}
		
		// Sorting happens only while chunksSorted is false, so it uses the position passed at that
		// time.
		if (!world.chunksSorted)
		{
			world.SortChunksByDistance(sortPosition.x, sortPosition.y, sortPosition.z);
		}
		
		// Takes the head of the list, which is the nearest chunk after sorting.
		Chunk pendingChunk = world.pendingChunks[0];
		world.pendingChunks.RemoveAt(0);
		
		// Sky light is propagated once per chunk, before its first mesh.
		if (!pendingChunk.lightInitialized)
		{
			world.lightGenerator.PropagateChunkSkyLightSources(pendingChunk, false);
			pendingChunk.lightInitialized = true;
		}
		
		world.meshGenerator.GenerateChunkMesh(pendingChunk);
		
		// A chunk's y field is its Z index in the grids, so it is divided by clusterChunkDepth.
		int clusterX = pendingChunk.x / world.clusterChunkWidth;
		int clusterZ = pendingChunk.y / world.clusterChunkDepth;
		
		ClusterBehavior landClusterScript = landClusters[clusterX, clusterZ].GetComponent<ClusterBehavior>();
		landClusterScript.ActivateChunks();
		// Each of the chunk's three clusters is queued for the rebuild that Update performs later.
		RegenerateCluster(landClusters[clusterX, clusterZ]);
		
		ClusterBehavior waterClusterScript = waterClusters[clusterX, clusterZ].GetComponent<ClusterBehavior>();
		waterClusterScript.ActivateChunks();
		RegenerateCluster(waterClusters[clusterX, clusterZ]);
		
		ClusterBehavior transparentClusterScript = transparentClusters[clusterX, clusterZ].GetComponent<ClusterBehavior>();
		transparentClusterScript.ActivateChunks();
		RegenerateCluster(transparentClusters[clusterX, clusterZ]);
		
		ChunkWaterBehavior waterScript = waterChunks[pendingChunk.x, pendingChunk.y].GetComponent<ChunkWaterBehavior>();
		waterScript.CreateMesh(pendingChunk);
		
		ChunkLandBehavior landScript = landChunks[pendingChunk.x, pendingChunk.y].GetComponent<ChunkLandBehavior>();
		landScript.CreateMesh(pendingChunk);
		
		ChunkTransparentBehavior transparentScript = transparentChunks[pendingChunk.x, pendingChunk.y].GetComponent<ChunkTransparentBehavior>();
		transparentScript.CreateMesh(pendingChunk);
	}
	
	public void CreateClusterInQueue()
	{
		if (pendingClusters.Count == 0)
		{
			return;
		}
		
		Transform pendingCluster = pendingClusters[0];
		pendingClusters.RemoveAt(0);
		
		ClusterBehavior clusterScript = pendingCluster.GetComponent<ClusterBehavior>();
		clusterScript.CreateMesh();
		clusterScript.ActivateCluster();
	}
	
	private void RegenerateCluster(Transform cluster)
	{
		// The Contains check keeps each cluster queued once, so a cluster touched by several
		// chunks is rebuilt once per trip through the queue.
		if (!pendingClusters.Contains(cluster))
		{
			pendingClusters.Add(cluster);
		}
	}
	
	private void CreateOceanMesh()
	{
		// Ocean, Ocean Floor and Boundaries must exist under these names, and their meshes are
		// built from the world.
		GameObject ocean = GameObject.Find("Ocean");
		OceanBehavior oceanScript = ocean.GetComponent<OceanBehavior>();
		oceanScript.CreateOcean(world);
		
		GameObject oceanFloor = GameObject.Find("Ocean Floor");
		OceanFloorBehavior oceanFloorScript = oceanFloor.GetComponent<OceanFloorBehavior>();
		oceanFloorScript.CreateOceanFloor(world);
	}
	
	private void CreateBoundariesMesh()
	{
		GameObject boundaries = GameObject.Find("Boundaries");
		BoundariesBehavior boundariesScript = boundaries.GetComponent<BoundariesBehavior>();
		boundariesScript.CreateBoundaries(world);
	}
}
