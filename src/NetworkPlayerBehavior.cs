using UnityEngine;

/// <summary>
/// Another player in the room, moved by the transforms the server passes on
/// </summary>
public class NetworkPlayerBehavior : MonoBehaviour
{
	public string playerName;

	/// <summary>
	/// Keeps the name and shows it on the player's label
	/// </summary>
	public void SetPlayerName(string name)
	{
		playerName = name;
		UILabel label = gameObject.GetComponentInChildren<UILabel>();
		if (label != null)
		{
			label.text = name;
		}
	}

	public void ReceiveTransform(NetworkTransform networkTransform)
	{
		transform.position = networkTransform.position;
	}
}
