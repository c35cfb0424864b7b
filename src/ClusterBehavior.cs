using UnityEngine;

public class ClusterBehavior : MonoBehaviour
{
	public void ActivateChunks()
	{
	}

	public void CreateMesh()
	{
	}

	public void ActivateCluster()
	{
	}
}
