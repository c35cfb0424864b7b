/*
 * Builds a chunk's land mesh and its collider from the chunk's land lists. Awake adds and caches
 * the mesh components, and Start gives the shared material the world's texture atlas. CreateMesh
 * uploads the lists and then empties them so the chunk can be refilled.
 */
using UnityEngine;

public class ChunkLandBehavior : MonoBehaviour 
{
	public Material material;
	
	protected MeshFilter meshFilter;
	protected MeshCollider meshCollider;
	protected MeshRenderer meshRenderer;
	
	private void Awake() 
	{
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshCollider>();
		gameObject.AddComponent<MeshRenderer>();
		
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshCollider = gameObject.GetComponent<MeshCollider>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		
		meshRenderer.sharedMaterial = material;
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}
	
	private void Start()
	{		
		// This changes the shared material, so every renderer using it shows the atlas.
		meshRenderer.sharedMaterial.mainTexture = World.gameInstance.textureAtlas;
	}
	
	public virtual void CreateMesh(Chunk chunk)
	{				
		// Clearing first keeps the old triangle indices from pointing past a smaller new vertex
		// array.
		meshFilter.mesh.Clear();
        meshFilter.mesh.vertices = chunk.landVertices.ToArray();
        meshFilter.mesh.uv = chunk.landUvs.ToArray();
        meshFilter.mesh.colors = chunk.landColors.ToArray();
        meshFilter.mesh.triangles = chunk.landTriangles.ToArray();
        
        // Setting null first makes the collider rebuild from the updated mesh, rather than keeping
        // the same reference unchanged.
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = meshFilter.mesh;
		
		// If CreateMesh is called again without refilling these lists, it uploads an empty mesh.
		chunk.landVertices.Clear();
		chunk.landUvs.Clear();
		chunk.landColors.Clear();
		chunk.landTriangles.Clear();
	}
}
