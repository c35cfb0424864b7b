/*
 * Defines integer block coordinates and a block-change message that travels to and from the
 * server. Coordinates are packed into a byte array, three bytes per block, and the block type is
 * sent as one byte.
 */
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public struct IntVector3
{
	public int x;
	public int y;
	public int z;
	
	public IntVector3(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}
}

public class NetworkBlockUpdate
{
	/// <summary>
	/// Only the first entry is read when the update is applied.
	/// </summary>
	public List<IntVector3> coords;
	public BlockType blockType;

	public NetworkBlockUpdate (List<IntVector3> coords, BlockType blockType)
	{
		this.coords = coords;
		this.blockType = blockType;
	}

	public NetworkBlockUpdate (ISFSObject data)
	{
		byte[] coordsData = data.GetByteArray("coords").Bytes;
		coords = new List<IntVector3>();
		// Bytes are read in groups of three as x, y and z, so the bytes {3, 7, 200} become one
		// coordinate (3, 7, 200).
		for (int i = 0; i < coordsData.Length; i += 3)
		{
			int x = coordsData[i];
			int y = coordsData[i + 1];
			int z = coordsData[i + 2];
			coords.Add(new IntVector3(x, y, z));
		}

		byte blockType = data.GetByte("blockType");
		// An unknown type byte is read as Stone.
		this.blockType = (Enum.IsDefined(typeof(BlockType), blockType)) ? (BlockType) blockType : BlockType.Stone;
	}

	public ISFSObject ToSFSObject ()
	{
		ISFSObject parameters = new SFSObject();

		// Each coordinate is cast to a byte, which keeps only its low 8 bits. Only values from 0
		// to 255 survive the round trip through the constructor above.
		byte[] coordsData = new byte[coords.Count * 3];
		for (int i = 0; i < coords.Count; i++)
		{
			coordsData[i * 3] = (byte) coords[i].x;
			coordsData[i * 3 + 1] = (byte) coords[i].y;
			coordsData[i * 3 + 2] = (byte) coords[i].z;
		}
		parameters.PutByteArray("coords", new ByteArray(coordsData));
		parameters.PutByte("blockType", (byte) blockType);

		return parameters;
	}
}
