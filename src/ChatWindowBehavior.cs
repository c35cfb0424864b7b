using UnityEngine;

/// <summary>
/// The chat window: a line typed into its input goes to the room and shows here at once
/// </summary>
public class ChatWindowBehavior : MonoBehaviour
{
	public UIInput input;

	/// <summary>
	/// Selects the input, so typing goes into it
	/// </summary>
	public void InputFocus()
	{
		input.isSelected = true;
	}

	// The server passes a line to the others only, so the sender shows it under its own name.
	void OnSubmit(string line)
	{
		NetworkBehavior networkScript = NetworkHelper.networkScript;
		ScreenBehavior screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
		// Offline there is nobody to send to, and the line shows without a name.
		if (networkScript == null)
		{
			screenScript.ReceiveChat(string.Empty, line);
		}
		else
		{
			networkScript.SendChat(line);
			screenScript.ReceiveChat(networkScript.displayName, line);
		}
		input.value = string.Empty;
	}
}
