using UnityEngine;

/// <summary>
/// The windows of "Network", which last across levels: main menu, login message, alerts and the
/// premium button and window
/// </summary>
public class NetworkGUIBehavior : MonoBehaviour
{
	public GameMode gameMode;
	public bool permissionSetting;
	public GameObject mainMenu;
	public GameObject loginWindow;
	public GameObject alertWindow;
	public GameObject premiumButton;
	public GameObject premiumWindow;

	/// <summary>
	/// Shows the login window with the message in its label
	/// </summary>
	public void SetLoginMessage(string text)
	{
		mainMenu.SetActive(false);
		loginWindow.SetActive(true);
		loginWindow.GetComponentInChildren<UILabel>().text = text;
	}

	public void ShowMainMenu()
	{
		loginWindow.SetActive(false);
		mainMenu.SetActive(true);
	}

	/// <summary>
	/// The main menu and the login window leave the game; any other level shows the main menu
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
		if (Application.loadedLevelName == "Game")
		{
			mainMenu.SetActive(false);
			loginWindow.SetActive(false);
		}
		else
		{
			ShowMainMenu();
		}
	}

	public void ShowAlertWindow(string text)
	{
		alertWindow.SetActive(true);
		alertWindow.GetComponentInChildren<UILabel>().text = text;
	}

	public void HidePremiumButton()
	{
		premiumButton.SetActive(false);
	}

	public void HidePremiumWindow()
	{
		premiumWindow.SetActive(false);
	}
}
