using UnityEngine;

/// <summary>
/// The sea floor; its material's colour is the sky's light
/// </summary>
public class OceanFloorBehavior : MonoBehaviour
{
	/// <summary>
	/// The floor around the world at the world's bottom, under the sea's surface
	/// </summary>
	public void CreateOceanFloor(World world)
	{
		OceanBehavior.CreateRing(gameObject, world, 0f);
	}
}
