using UnityEngine;

public class NavigationPanelBehavior : MonoBehaviour
{
	public void UpdatePanel()
	{
	}
}
