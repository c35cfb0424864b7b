/*
 * Renders a chunk's water from its water lists, with no UVs and no collider, so water here has no
 * collision and this code sets no texture. CreateMesh clears the mesh, uploads vertices, colors
 * and triangles, then empties the chunk's water lists.
 */
using UnityEngine;

public class ChunkWaterBehavior : MonoBehaviour 
{
	public Material material;
	
	protected MeshFilter meshFilter;
	protected MeshRenderer meshRenderer;
	
	private void Awake() 
	{
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshRenderer>();

		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshRenderer = gameObject.GetComponent<MeshRenderer>();

		meshRenderer.sharedMaterial = material;
		
		meshRenderer.castShadows = false;
		meshRenderer.receiveShadows = false;
	}
	
	public virtual void CreateMesh(Chunk chunk)
	{				
		meshFilter.mesh.Clear();
        meshFilter.mesh.vertices = chunk.waterVertices.ToArray();
        meshFilter.mesh.colors = chunk.waterColors.ToArray();
        // Triangles are set after vertices so their indices are checked against the new vertex
        // count.
        meshFilter.mesh.triangles = chunk.waterTriangles.ToArray();
        
		chunk.waterVertices.Clear();
		chunk.waterColors.Clear();
		chunk.waterTriangles.Clear();
	}
}
