using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a chunk's blocks into the quads of its land, water and transparent meshes
/// </summary>
public class MeshGenerator
{
	/// <summary>
	/// The six faces: the neighbour's offset in world coordinates (x, y, z up), then the four
	/// corners as bits (1: Unity x, 2: up, 4: Unity z), bottom left first and clockwise seen from
	/// outside, which is Unity's front side
	/// </summary>
	private static readonly int[,] faces =
	{
		{ 0, -1, 0, 0, 2, 3, 1 },
		{ 0, 1, 0, 5, 7, 6, 4 },
		{ -1, 0, 0, 4, 6, 2, 0 },
		{ 1, 0, 0, 1, 3, 7, 5 },
		{ 0, 0, 1, 2, 6, 7, 3 },
		{ 0, 0, -1, 4, 0, 1, 5 }
	};

	private World world;
	private int[] textureIds = new int[256];

	public MeshGenerator(World world)
	{
		this.world = world;
		foreach (BlockType type in Enum.GetValues(typeof(BlockType)))
		{
			BlockTexture texture;
			if (Enum.TryParse(type + "_Side", out texture))
			{
				textureIds[(int)type] = (int)texture;
			}
		}
	}

	/// <summary>
	/// The index of the type's side texture in the world's textures and atlas rects
	/// </summary>
	public int TextureId(BlockType type)
	{
		return textureIds[(int)type];
	}

	/// <summary>
	/// Adds face f of the box at origin with the given size as two triangles; uvs (if any) span
	/// the rect
	/// </summary>
	public static void AddFace(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, int f, Vector3 origin, Vector3 size, Rect rect)
	{
		int start = vertices.Count;
		for (int c = 0; c < 4; c++)
		{
			int corner = faces[f, 3 + c];
			vertices.Add(origin + Vector3.Scale(size, new Vector3(corner & 1, corner >> 1 & 1, corner >> 2)));
			if (uvs != null)
			{
				uvs.Add(new Vector2(c < 2 ? rect.xMin : rect.xMax, c == 0 || c == 3 ? rect.yMin : rect.yMax));
			}
		}
		triangles.AddRange(new[] { start, start + 1, start + 2, start, start + 2, start + 3 });
	}

	/// <summary>
	/// Fills the chunk's land, water and transparent lists, in chunk-local Unity coordinates, with
	/// the faces that can be seen
	/// </summary>
	public void GenerateChunkMesh(Chunk chunk)
	{
		for (int l = 0; l < world.chunkBlockWidth; l++)
		{
			for (int m = 0; m < world.chunkBlockDepth; m++)
			{
				for (int z = 0; z < world.chunkBlockHeight; z++)
				{
					BlockType type = chunk.blocks[l, m, z].type;
					if (type == BlockType.Air)
					{
						continue;
					}
					int x = chunk.x * world.chunkBlockWidth + l;
					int y = chunk.y * world.chunkBlockDepth + m;
					// Water under water fills its whole cell; only the surface is lowered.
					float height = type == BlockType.Water && world.GetBlockType(x, y, z + 1) == BlockType.Water ? 1f : Block.GetBlockHeight(type);
					for (int f = 0; f < 6; f++)
					{
						int nx = x + faces[f, 0];
						int ny = y + faces[f, 1];
						int nz = z + faces[f, 2];
						BlockType neighbour = world.GetBlockType(nx, ny, nz);
						// A partial block's top is below its cell's top, so it always shows.
						if (!(neighbour == BlockType.Null || Block.IsTransparent(neighbour) || Block.IsPartialBlock(neighbour) || f == 4 && Block.IsPartialBlock(type))
							|| type == BlockType.Water && neighbour == BlockType.Water)
						{
							continue;
						}
						AddBlockFace(chunk, type, f, new Vector3(l, z, m), height, Math.Max(world.GetBlockLightLevel(nx, ny, nz, BlockLightType.Sky),
							world.GetBlockLightLevel(nx, ny, nz, BlockLightType.Emission)));
					}
				}
			}
		}
	}

	private void AddBlockFace(Chunk chunk, BlockType type, int f, Vector3 origin, float height, int lightLevel)
	{
		List<Vector3> vertices = chunk.landVertices;
		List<Vector2> uvs = chunk.landUvs;
		List<Color> colors = chunk.landColors;
		List<int> triangles = chunk.landTriangles;
		if (type == BlockType.Water)
		{
			vertices = chunk.waterVertices;
			uvs = null;
			colors = chunk.waterColors;
			triangles = chunk.waterTriangles;
		}
		else if (Block.IsTransparent(type))
		{
			vertices = chunk.transparentVertices;
			uvs = chunk.transparentUvs;
			colors = chunk.transparentColors;
			triangles = chunk.transparentTriangles;
		}
		int start = vertices.Count;
		AddFace(vertices, uvs, triangles, f, origin, new Vector3(1f, height, 1f), uvs == null ? new Rect() : world.textureAtlasUvs[textureIds[(int)type]]);
		float light = world.lightAmounts[lightLevel];
		for (int c = 0; c < 4; c++)
		{
			colors.Add(new Color(light, light, light));
		}
		if (Block.IsDoubleSided(type))
		{
			// The back side: the same corners wound the other way.
			triangles.AddRange(new[] { start, start + 2, start + 1, start, start + 3, start + 2 });
		}
	}
}
