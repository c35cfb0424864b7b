using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A block's cube icon in the item bar and the inventory
/// </summary>
public class BlockBehavior : MonoBehaviour
{
	/// <summary>
	/// Makes this object's mesh a unit cube showing the type's side texture; Null shows nothing
	/// </summary>
	public void CreateCube(BlockType blockType)
	{
		if (blockType == BlockType.Null)
		{
			return;
		}
		World world = World.gameInstance;
		Rect rect = world.textureAtlasUvs[world.meshGenerator.TextureId(blockType)];
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		for (int f = 0; f < 6; f++)
		{
			MeshGenerator.AddFace(vertices, uvs, triangles, f, new Vector3(-0.5f, -0.5f, -0.5f), Vector3.one, rect);
		}
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		renderer.material.mainTexture = world.textureAtlas;
	}
}
