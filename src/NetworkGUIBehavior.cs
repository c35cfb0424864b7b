using UnityEngine;

public class NetworkGUIBehavior : MonoBehaviour
{
	public GameMode gameMode;
	public bool permissionSetting;
	public GameObject mainMenu;
	public GameObject loginWindow;
	public GameObject alertWindow;
	public GameObject premiumButton;
	public GameObject premiumWindow;

	public void SetLoginMessage(string text)
	{
	}

	public void ShowMainMenu()
	{
	}

	public void ShowAlertWindow(string text)
	{
	}

	public void HidePremiumButton()
	{
	}

	public void HidePremiumWindow()
	{
	}
}
