using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a few chunks and draws them either one by one or as one combined mesh
/// </summary>
public class ClusterBehavior : MonoBehaviour
{
	/// <summary>
	/// Shows the chunks' own meshes and hides the combined one
	/// </summary>
	public void ActivateChunks()
	{
		ShowCluster(false);
	}

	/// <summary>
	/// Combines the chunks' meshes, moved by the chunks' positions, into the cluster's mesh
	/// </summary>
	public void CreateMesh()
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<Color> colors = new List<Color>();
		List<int> triangles = new List<int>();
		foreach (Transform chunk in transform)
		{
			Mesh mesh = chunk.GetComponent<MeshFilter>().mesh;
			int start = vertices.Count;
			foreach (Vector3 vertex in mesh.vertices)
			{
				vertices.Add(vertex + chunk.localPosition);
			}
			uvs.AddRange(mesh.uv);
			colors.AddRange(mesh.colors);
			foreach (int index in mesh.triangles)
			{
				triangles.Add(start + index);
			}
		}
		Mesh combined = GetComponent<MeshFilter>().mesh;
		combined.Clear();
		combined.vertices = vertices.ToArray();
		combined.uv = uvs.ToArray();
		combined.colors = colors.ToArray();
		combined.triangles = triangles.ToArray();
	}

	/// <summary>
	/// Shows the combined mesh and hides the chunks' own; their colliders stay
	/// </summary>
	public void ActivateCluster()
	{
		ShowCluster(true);
	}

	private void ShowCluster(bool show)
	{
		renderer.enabled = show;
		foreach (Transform chunk in transform)
		{
			chunk.renderer.enabled = !show;
		}
	}
}
