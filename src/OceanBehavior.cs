using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The sea around the world
/// </summary>
public class OceanBehavior : MonoBehaviour
{
	/// <summary>
	/// The sea's surface, level with the water blocks' surface, out to the ocean distance
	/// </summary>
	public void CreateOcean(World world)
	{
		CreateRing(gameObject, world, world.seaLevel + Block.GetBlockHeight(BlockType.Water));
	}

	/// <summary>
	/// Gives the object's mesh four upward quads at the height, around the world out to the ocean
	/// distance
	/// </summary>
	public static void CreateRing(GameObject ring, World world, float height)
	{
		float d = world.oceanDistance;
		float w = world.blocksWide;
		float h = world.blocksDeep;
		List<Vector3> vertices = new List<Vector3>();
		List<int> triangles = new List<int>();
		// Front and back span the full width, left and right fill in beside the world.
		MeshGenerator.AddFace(vertices, null, triangles, 4, new Vector3(-d, height, -d), new Vector3(w + 2 * d, 0f, d), new Rect());
		MeshGenerator.AddFace(vertices, null, triangles, 4, new Vector3(-d, height, h), new Vector3(w + 2 * d, 0f, d), new Rect());
		MeshGenerator.AddFace(vertices, null, triangles, 4, new Vector3(-d, height, 0f), new Vector3(d, 0f, h), new Rect());
		MeshGenerator.AddFace(vertices, null, triangles, 4, new Vector3(w, height, 0f), new Vector3(d, 0f, h), new Rect());
		Mesh mesh = ring.GetComponent<MeshFilter>().mesh;
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = triangles.ToArray();
	}
}
