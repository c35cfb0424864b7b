using UnityEngine;

public class OceanFloorBehavior : MonoBehaviour
{
	public void CreateOceanFloor(World world)
	{
	}
}
