using UnityEngine;

public class NetworkPlayerBehavior : MonoBehaviour
{
	public string playerName;

	public void SetPlayerName(string name)
	{
	}

	public void ReceiveTransform(NetworkTransform networkTransform)
	{
	}
}
