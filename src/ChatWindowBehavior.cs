using UnityEngine;

public class ChatWindowBehavior : MonoBehaviour
{
	public void InputFocus()
	{
	}
}
