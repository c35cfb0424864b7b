/// <summary>
/// Base class to manipulate the 24 bit or 3 byte structure, which holds the
/// flags and chunk level data for each block.
/// 
/// The BlockType enumeration takes up the first byte.
/// The BlockLight grid takes up the second byte.
/// The BlockFlags takes up the third byte.
/// </summary>
public struct Block
{
	/// <summary>
	/// The number of light levels for both sky and emission light
	/// </summary>
	public const int lightLevels = 0x10;

	/// <summary>
	/// The block type of the block
	/// </summary>
	private BlockType blockType;

	/// <summary>
	/// The light level grid for the block
	/// </summary>
	private byte blockLight;

	/// <summary>
	/// The flags field for this block
	/// </summary>
	private byte blockFlags;

	/// <summary>
	/// Belt and suspenders method to get the block type, which represents the first byte
	/// </summary>
	/// <value>The type.</value>
	public BlockType type
	{
		get
		{
			return blockType;
		}
		set
		{
			blockType = value;
		}
	}

	/// <summary>
	/// Belt and suspenders method to get the chunk level sky light, which represents the second byte's
	/// first four bits
	/// </summary>
	/// <value>The chunk level sky light.</value>
	public int skyLightLevel
	{
		get
		{
			// Sky light is the low 4 bits, so it is limited to 0 to 15.
			return blockLight & 0x0F;
		}
		set
		{
			// The setter keeps the emission bits and does not mask value; a value above 15 would
			// spill into the emission bits.
			blockLight &= 0xF0;
			blockLight |= (byte)value;
		}
	}

	public int emissionLightLevel
	{
		get
		{
			// Emission light is the high 4 bits, 0 to 15; e.g. a light byte of 0xC7 means emission
			// 12 and sky 7.
			return blockLight >> 4;
		}
		set
		{
			blockLight &= 0x0F;
			// The shift moves the value into the high nibble; the byte cast drops anything above
			// 15.
			blockLight |= (byte)(value << 4);
		}
	}

	/// <summary>
	/// Belt and suspenders method to get the block flags, which represents the third byte
	/// </summary>
	/// <value>The flags.</value>
	public byte flags
	{
		get
		{
			return blockFlags;
		}
		set
		{
			blockFlags = value;
		}
	}

	/// <summary>
	/// Calculates and gets the height of the specified block.  Used for partial blocks
	/// </summary>
	/// <returns>The block height.</returns>
	/// <param name="blockType">Block type.</param>
	public static float GetBlockHeight(BlockType blockType)
	{
		switch(blockType)
		{
		case BlockType.Water:
			// Water is drawn slightly below a full block so the surface sits under the block top.
			return 0.9f;
		case BlockType.HalfWood:
			return 0.5f;
		case BlockType.HalfSlab:
			return 0.5f;
		case BlockType.HalfBrick:
			return 0.5f;
		case BlockType.HalfStoneBrick:
			return 0.5f;
		default:
			return 1.0f;
		}
	}

	/// <summary>
	/// Gets the emission light source level, which is the maximum luminance that
	/// the block emits without any light reduction factors
	/// </summary>
	/// <returns>The emission light source level.</returns>
	/// <param name="blockType">Block type.</param>
	public static int GetEmissionLightSourceLevel(BlockType blockType)
	{
		switch(blockType)
		{
		case BlockType.Light:
			return 15;
		case BlockType.Lava:
			return 12;
		default:
			return 0;
		}
	}

	/// <summary>
	/// Determines whether a block type is of a block that
	/// can be light sourced
	/// </summary>
	/// <returns><c>true</c> if is land block the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsSkyLightSourceable(BlockType blockType)
	{
		if (blockType == BlockType.Air || blockType == BlockType.Water
			|| blockType == BlockType.Glass || blockType == BlockType.Window)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether the block is a fluid
	/// </summary>
	/// <returns><c>true</c> if is fluid block the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsFluid(BlockType blockType)
	{
		if (blockType == BlockType.Air || blockType == BlockType.Water)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines if the block is transparent, which means light can pass through it
	/// but the 3D mesh will be drawn
	/// </summary>
	/// <returns><c>true</c> if this instance is transparent the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsTransparent(BlockType blockType)
	{
		if (blockType == BlockType.Air || blockType == BlockType.Water
			|| blockType == BlockType.Leaves || blockType == BlockType.Berries
			|| blockType == BlockType.Glass || blockType == BlockType.Window
			|| blockType == BlockType.Table)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether a particular block type is a partial block
	/// </summary>
	/// <returns><c>true</c> if is partial block the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsPartialBlock(BlockType blockType)
	{
		if (blockType == BlockType.HalfWood ||
			blockType == BlockType.HalfSlab ||
			blockType == BlockType.HalfBrick ||
			blockType == BlockType.HalfStoneBrick)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether a particular block type is transparent and double sided
	/// </summary>
	/// <returns><c>true</c> if is double sided the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsDoubleSided(BlockType blockType)
	{
		if (blockType == BlockType.Glass || blockType == BlockType.Window || blockType == BlockType.Table)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Determines whether a particular block type is fillable by water
	/// </summary>
	/// <returns><c>true</c> if is fillable by water the specified blockType; otherwise, <c>false</c>.</returns>
	/// <param name="blockType">Block type.</param>
	public static bool IsFillable(BlockType blockType)
	{
		// Fillable blocks let water share their cell; Water itself is not fillable, which stops
		// the flood fill at existing water.
		if (blockType == BlockType.Air || blockType == BlockType.Leaves
			|| blockType == BlockType.Berries || blockType == BlockType.Table
			|| Block.IsPartialBlock(blockType))
		{
			return true;
		}
		return false;
	}
}
