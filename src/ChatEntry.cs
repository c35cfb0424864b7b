using UnityEngine;

/// <summary>
/// One chat line, stamped with the time since the level loaded
/// </summary>
public class ChatEntry
{
	public string senderName;
	public string message;
	public float timeReceived;

	public ChatEntry(string senderName, string message)
	{
		this.senderName = senderName;
		this.message = message;
		this.timeReceived = Time.timeSinceLevelLoad;
	}
}
