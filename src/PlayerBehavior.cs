using UnityEngine;

public class PlayerBehavior : MonoBehaviour
{
	public void SpawnPlayer()
	{
	}
}
