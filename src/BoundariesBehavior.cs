/*
 * Builds an invisible box of collision walls around a block world. Awake attaches a mesh filter
 * and a mesh collider. CreateBoundaries then appends six quads to shared vertex and triangle lists
 * through AddBoundarySide, uploads them to the mesh and hands that mesh to the collider. The lists
 * hold data only during one CreateBoundaries call and are emptied at its end, so a later call
 * starts again from vertex index 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoundariesBehavior : MonoBehaviour
{
	private MeshFilter meshFilter;
	private MeshCollider meshCollider;
	
	private List<Vector3> vertices = new List<Vector3>();
	private List<int> triangles = new List<int>();
	
	/// <summary>
	/// CreateBoundaries depends on both references set here, so it must not run before this object
	/// has woken.
	/// </summary>
	void Awake ()
	{
		gameObject.AddComponent<MeshFilter>();
		gameObject.AddComponent<MeshCollider>();
		meshFilter = gameObject.GetComponent<MeshFilter>();
		meshCollider = gameObject.GetComponent<MeshCollider>();
	}

	public void CreateBoundaries (World world)
	{
		// The walls rise three units above the world's top, so a world 32 blocks high gets walls
		// 35 units tall.
		int blocksHigh = world.blocksHigh + 3;

		// Front side
		AddBoundarySide(world.blocksWide, 0, 0,
		                world.blocksWide, 0, blocksHigh,
		                0, 0, blocksHigh,
		                0, 0, 0);
		
		// Left side
		AddBoundarySide(0, 0, 0,
		                0, 0, blocksHigh,
		                0, world.blocksDeep, blocksHigh,
		                0, world.blocksDeep, 0);
		
		// Back side
		AddBoundarySide(0, world.blocksDeep, 0,
		                0, world.blocksDeep, blocksHigh,
		                world.blocksWide, world.blocksDeep, blocksHigh,
		                world.blocksWide, world.blocksDeep, 0);
		
		// Right side
		AddBoundarySide(world.blocksWide, world.blocksDeep, 0,
		                world.blocksWide, world.blocksDeep, blocksHigh,
		                world.blocksWide, 0, blocksHigh,
		                world.blocksWide, 0, 0);
		
		// Top side
		AddBoundarySide(world.blocksWide, 0, blocksHigh,
		                world.blocksWide, world.blocksDeep, blocksHigh,
		                0, world.blocksDeep, blocksHigh,
		                0, 0, blocksHigh);
		
		// Bottom side
		AddBoundarySide(0, 0, 0,
		                0, world.blocksDeep, 0,
		                world.blocksWide, world.blocksDeep, 0,
		                world.blocksWide, 0, 0);
		
		// After six sides the lists hold 24 vertices and 36 indices, and they replace whatever the
		// mesh held before.
		meshFilter.mesh.Clear();
		meshFilter.mesh.vertices = vertices.ToArray();
		meshFilter.mesh.triangles = triangles.ToArray();
		
		// Assigning null before the mesh makes the collider take the new geometry even when it
		// already refers to this same mesh object.
		meshCollider.sharedMesh = null;
		meshCollider.sharedMesh = meshFilter.mesh;
		
		// Without this, a second call would stack a new box on top of the old vertices.
		vertices.Clear();
		triangles.Clear();
	}
	
	private void AddBoundarySide(int x1, int y1, int z1, int x2, int y2, int z2, int x3, int y3, int z3, int x4, int y4, int z4)
	{
		// Each side's indices are offset by the vertices already added, so the sides start at 0,
		// 4, 8 and so on up to 20.
		int verticeNum = vertices.Count;
		
		// Arguments are given as world x, depth, height, and Unity's y axis is up, so the last two
		// are swapped. World point (16, 0, 35) becomes Vector3(16, 35, 0).
		vertices.Add(new Vector3(x1, z1, y1));
		vertices.Add(new Vector3(x2, z2, y2));
		vertices.Add(new Vector3(x3, z3, y3));
		vertices.Add(new Vector3(x4, z4, y4));
		
		// The quad is split into triangles (0,1,2) and (2,3,0). Their winding order, set by the
		// corner order the caller passes, decides which way each wall faces.
		triangles.Add(verticeNum);
		triangles.Add(verticeNum + 1);
		triangles.Add(verticeNum + 2);
		triangles.Add(verticeNum + 2);
		triangles.Add(verticeNum + 3);
		triangles.Add(verticeNum);
	}
}
