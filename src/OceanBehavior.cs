using UnityEngine;

public class OceanBehavior : MonoBehaviour
{
	public void CreateOcean(World world)
	{
	}
}
