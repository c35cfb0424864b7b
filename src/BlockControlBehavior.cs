/*
 * Turns screen taps into block edits. Each tap is throttled by a timer, then ray-cast into the
 * world, and the hit is turned into a block cell. ProcessBuild or ProcessDestroy then changes the
 * World, depending on the GUI mode. The change is then saved to the local database in single
 * player, or sent through the network script otherwise, and the chunk queue is asked to rebuild.
 * Destroying also spawns particles tinted by the local light.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockControlBehavior : TouchLogic
{
	/// <summary>
	/// Minimum seconds between handled taps. The timer starts at zero, so taps in the first half
	/// second after start are also ignored.
	/// </summary>
	public float inputTimeThreshold = 0.5f;
	public Transform particlesPrefab;

	private float lastInputTime;
	private World world;
	private WorldBehavior worldScript;
	private NetworkBehavior networkScript;
	private GUIBehavior guiScript;
	private GameObject oceanFloor;

	public void Start()
	{
		world = World.gameInstance;
		worldScript = GameObject.Find("World").GetComponent<WorldBehavior>();
		networkScript = NetworkHelper.networkScript;
		guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
		oceanFloor = GameObject.Find("Ocean Floor");
	}

	public override void Update()
	{
		lastInputTime += Time.deltaTime;
		base.Update();
	}

	public override void OnTap(Touch touch)
	{
		ProcessInput(touch);
	}

	private void ProcessInput(Touch touch)
	{
		if (lastInputTime < inputTimeThreshold)
		{
			return;
		}
		lastInputTime = 0f;

		RaycastHit worldHit;
		Ray touchPointRay = Camera.main.ScreenPointToRay(touch.position);

		if (guiScript.activeMode == GUIMode.Build)
		{
			// The ray skips the Character layer, and the reach is limited to 4 world units.
			if (Physics.Raycast(touchPointRay, out worldHit, 4f, ~(1 << LayerMask.NameToLayer("Character"))))
			{
				// Stepping back 0.01 along the ray lands just in front of the hit face, which is
				// the empty cell the new block goes into.
				Vector3 hitPosition = worldHit.point - (touchPointRay.direction.normalized * 0.01f);
				// Unity's vertical y becomes the block z (height), and Unity z becomes the block y
				// (depth). Casting to int truncates toward zero.
				IntVector3 position = new IntVector3((int)hitPosition.x, (int)hitPosition.z, (int)hitPosition.y);
				ProcessBuild(position);
			}
		}

		if (guiScript.activeMode == GUIMode.Destroy)
		{
			if (Physics.Raycast(touchPointRay, out worldHit, 4f, ~(1 << LayerMask.NameToLayer("Character"))))
			{
				// Stepping forward instead of back lands inside the block that was hit.
				Vector3 hitPosition = worldHit.point + (touchPointRay.direction.normalized * 0.01f);
				IntVector3 position = new IntVector3((int)hitPosition.x, (int)hitPosition.z, (int)hitPosition.y);
				ProcessDestroy(position);
			}
		}
	}

	private void ProcessBuild(IntVector3 position)
	{
		// The bottom and top layers are never edited. With blocksHigh 65, only z 1 to 63 is
		// accepted.
		if (position.z <= 0 || position.z >= world.blocksHigh - 1)
		{
			return;
		}

		GameObject[] characters = GameObject.FindGameObjectsWithTag("Character");
		// Bounds takes a full size, so this is a 0.5 box centred in the cell. A character stops
		// the build only if it overlaps that inner half.
		Vector3 blockCenter = new Vector3(position.x + 0.5f, position.z + 0.5f, position.y + 0.5f);
		Vector3 blockSize = new Vector3(0.5f, 0.5f, 0.5f);
		Bounds blockBounds = new Bounds(blockCenter, blockSize);

		foreach (GameObject character in characters)
		{
			if (character.renderer.bounds.Intersects(blockBounds))
			{
				return;
			}
		}

		List<IntVector3> blocksToUpdate = new List<IntVector3>();
		blocksToUpdate.Add(position);
		// The two-argument-free overload regenerates the chunks and refills water and light.
		world.SetBlockType(position.x, position.y, position.z, guiScript.activeBlockType);

		// Without a network script, the edit stays in memory only.
		if (networkScript != null)
		{
			if (networkScript.gameMode == GameMode.SinglePlayer)
			{
				string worldId = networkScript.worldIdentifier;
				int blockType = (int)guiScript.activeBlockType;
				int x = position.x;
				int y = position.y;
				int z = position.z;
				string query = @"INSERT OR REPLACE INTO world_updates (world_id, x, y, z, block_type)
				VALUES(" + worldId + "," + x + "," + y + "," + z + "," + blockType + ")";
				DatabaseHelper.ExecuteNonQuery(query);
			}
			else
			{
				NetworkBlockUpdate update = new NetworkBlockUpdate(blocksToUpdate, guiScript.activeBlockType);
				networkScript.BuildBlock(update);
			}
		}

		worldScript.CreateChunkInQueue();
	}

	private void ProcessDestroy(IntVector3 position)
	{
		if (position.z <= 0 || position.z >= world.blocksHigh - 1)
		{
			return;
		}

		// The old type must be read before it is overwritten, because the network update and the
		// particles both use it.
		BlockType oldType = world.GetBlockType(position.x, position.y, position.z);
		world.SetBlockType(position.x, position.y, position.z, BlockType.Air);
		world.ClearBlockFlag(position.x, position.y, position.z, BlockFlag.IsWaterFilled);
		world.ClearBlockFlag(position.x, position.y, position.z, BlockFlag.IsWaterSurface);

		List<IntVector3> blocksToUpdate = new List<IntVector3>();
		BlockType blockType;

		// FillWithWater turns this new Air cell into Water. It reports only cells at sea level, so
		// cells below sea level are added here. At z == seaLevel, the fill already reports this
		// cell, and adding it here would list it twice.
		if (world.AdjacentToWater(position.x, position.y, position.z) && position.z <= world.seaLevel)
		{
			if (position.z < world.seaLevel)
			{
				blocksToUpdate.Add(position);
			}
			blocksToUpdate.AddRange(world.FillWithWater(position.x, position.y, position.z));
			// Every position in the list is saved or sent as this one type.
			blockType = BlockType.Water;
		}
		else
		{
			blocksToUpdate.Add(position);
			blockType = BlockType.Air;
		}

		if (networkScript != null)
		{
			if (networkScript.gameMode == GameMode.SinglePlayer)
			{
				string worldId = networkScript.worldIdentifier;
				int blockTypeInt = (int)blockType;
				for (int i = 0; i < blocksToUpdate.Count; i++)
				{
					int x = blocksToUpdate[i].x;
					int y = blocksToUpdate[i].y;
					int z = blocksToUpdate[i].z;
					string query = @"INSERT OR REPLACE INTO world_updates (world_id, x, y, z, block_type)
					VALUES(" + worldId + "," + x + "," + y + "," + z + "," + blockTypeInt	+ ")";
					DatabaseHelper.ExecuteNonQuery(query);
				}
			}
			else
			{
				// Multiplayer sends the previous type inside the update and the resulting type
				// separately.
				NetworkBlockUpdate update = new NetworkBlockUpdate(blocksToUpdate, oldType);
				networkScript.MineBlock(update, blockType);
			}
		}

		worldScript.CreateChunkInQueue(position);
		CreateParticles(oldType, position);
	}

	private void CreateParticles(BlockType blockType, IntVector3 position)
	{
		// The texture is found by the name "<type>_Side". Enum.Parse throws if BlockTexture has no
		// such member.
		int textureId = (int)System.Enum.Parse(typeof(BlockTexture), blockType.ToString() + "_Side");
		Texture2D texture = worldScript.worldTextures[textureId];

		// Each particle texture is an eighth of the side texture in each dimension, for example
		// 64x64 gives 8x8.
		int textureWidth = texture.width / 8;
		int textureHeight = texture.height / 8;

		// These lights are read after the block became Air or Water.
		int skyLightLevel = world.GetBlockLightLevel(position.x, position.y, position.z, BlockLightType.Sky);
		int emissionLightLevel = world.GetBlockLightLevel(position.x, position.y, position.z, BlockLightType.Emission);

		// lightAmounts gives 1.0 at level 15 and falls by a factor of 0.9 per level. So level 15
		// gives 0.75 here and level 14 gives 0.675.
		float skyIntensity = world.lightAmounts[skyLightLevel] * 0.75f;
		float sourceIntensity = world.lightAmounts[emissionLightLevel] * 0.75f;

		Color skyLight = skyIntensity * oceanFloor.renderer.sharedMaterial.GetColor("_Color");
		Color emissionLight = new Color(sourceIntensity, sourceIntensity, sourceIntensity);
		// The brighter source is picked by its red channel, then clamped up to a floor of grey
		// 0.25.
		Color currentLight = skyLight.r > emissionLight.r ? skyLight : emissionLight;
		currentLight = currentLight.r > 0.25f ? currentLight : new Color(0.25f, 0.25f, 0.25f);
		currentLight.a = 1f;

		Vector3 particlePosition = new Vector3(position.x + 0.5f, position.z + 0.5f, position.y + 0.5f);
		for (int i = 0; i < 5; i++)
		{
			Transform particles = Instantiate(particlesPrefab, particlePosition, Quaternion.identity) as Transform;
			Material mat = particles.GetComponent<ParticleRenderer>().material;

			Texture2D newTexture = new Texture2D(textureWidth, textureHeight);
			// Random.Range with ints excludes the maximum, so each crop starts inside the texture
			// and fits entirely within it.
			int randomWidth = Random.Range(0, texture.width - textureWidth);
			int randomHeight = Random.Range(0, texture.height - textureHeight);
			newTexture.SetPixels(texture.GetPixels(randomWidth, randomHeight, newTexture.width, newTexture.height));
			newTexture.filterMode = FilterMode.Point;
			newTexture.Apply();

			mat.mainTexture = newTexture;
			mat.color = currentLight;
		}
	}
}
