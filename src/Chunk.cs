/*
 * Holds one chunk's block grid and its geometry lists for three render passes: land, water and
 * transparent. The lists are filled elsewhere, and the chunk behaviours copy them into Unity
 * meshes and then clear them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Chunk 
{
	public int x;
	public int y;
	
	public Block[,,] blocks;
	
	public bool lightInitialized;

    /// <summary>
    /// The land lists run in parallel: each vertex needs a matching uv and color entry, and the
    /// triangle entries index into landVertices.
    /// </summary>
    public List<Vector3> landVertices = new List<Vector3>();
    public List<Vector2> landUvs = new List<Vector2>();
    public List<Color> landColors = new List<Color>();
    public List<int> landTriangles = new List<int>();
	
	public List<Vector3> waterVertices = new List<Vector3>();
	public List<Color> waterColors = new List<Color>();
	public List<int> waterTriangles = new List<int>();
	
	public List<Vector3> transparentVertices = new List<Vector3>();
	public List<Vector2> transparentUvs = new List<Vector2>();
	public List<Color> transparentColors = new List<Color>();
	public List<int> transparentTriangles = new List<int>();
	
	public List<IntVector3> emissionLights = new List<IntVector3>();
	
	public Chunk(World world, int x, int y)
	{
		this.x = x;
		this.y = y;
		
		// The grid is sized width by depth by height from the world, so block indices follow that
		// order.
		blocks = new Block[world.chunkBlockWidth, world.chunkBlockDepth, world.chunkBlockHeight];
	}
}
