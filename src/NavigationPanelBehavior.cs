using UnityEngine;

/// <summary>
/// The game's navigation buttons; the premium one shows only while the user is not premium
/// </summary>
public class NavigationPanelBehavior : MonoBehaviour
{
	public GameObject premiumButton;

	void Start()
	{
		UpdatePanel();
	}

	/// <summary>
	/// Shows the premium button unless the user is premium (offline nobody is)
	/// </summary>
	public void UpdatePanel()
	{
		NetworkBehavior networkScript = NetworkHelper.networkScript;
		premiumButton.SetActive(networkScript == null || !networkScript.userPremium);
	}
}
