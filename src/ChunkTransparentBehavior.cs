/*
 * Does the same upload as the land mesh but from the chunk's transparent lists. It inherits the
 * component setup, the atlas assignment and the collider refresh, so transparent geometry also
 * gets its own collision mesh.
 */
using UnityEngine;

public class ChunkTransparentBehavior : ChunkLandBehavior 
{
	public override void CreateMesh(Chunk chunk)
	{				
		meshFilter.mesh.Clear();
        meshFilter.mesh.vertices = chunk.transparentVertices.ToArray();
        meshFilter.mesh.uv = chunk.transparentUvs.ToArray();
        meshFilter.mesh.colors = chunk.transparentColors.ToArray();
        meshFilter.mesh.triangles = chunk.transparentTriangles.ToArray();
        
        meshCollider.sharedMesh = null;
        meshCollider.sharedMesh = meshFilter.mesh;
		
		chunk.transparentVertices.Clear();
		chunk.transparentUvs.Clear();
		chunk.transparentColors.Clear();
		chunk.transparentTriangles.Clear();
	}
}
