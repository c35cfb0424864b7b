/*
 * Drives the running game through text commands, each line run by Commands.Execute, and checks the
 * item bar, inventory, Escape handling, chat, premium purchase and leaving to the main menu. It
 * reads components found by scene path and values saved in PlayerPrefs. Dispose's reset runs
 * before and after every test: it quits the engine, removes the preferences file, marks billing
 * unpaid and clears the meta key. That keeps a selection, saved bar or purchase from carrying into
 * the next test. The exception count taken at construction is the baseline each test checks to
 * show the engine raised nothing.
 */
using System;
using System.IO;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

/// <summary>
/// The item bar, inventory, chat, game menu and premium window played through the example's lines
/// </summary>
public class ScreenTests : IDisposable
{
	/// <summary>
	/// Engine.exceptionCount when the test was built; a test passes only if the count is the same
	/// at its end.
	/// </summary>
	private int exceptions;

	public ScreenTests()
	{
		// The reset runs before the baseline is read, so state left by an earlier run is neither
		// seen nor counted.
		Dispose();
		exceptions = Engine.exceptionCount;
	}

	public void Dispose()
	{
		Engine.Quit();
		// Deleting the file and then reloading empties the saved bar, so it starts from its
		// defaults.
		File.Delete(PlayerPrefs.path);
		PlayerPrefs.Reload();
		BillingService.paid = false;
		// Row 1's key stays null after an unpaid purchase in the premium test; clearing it keeps a
		// paid purchase from lasting into later tests.
		DatabaseHelper.ExecuteNonQuery("UPDATE meta SET key = NULL WHERE id = 1");
	}

	private static string Run(params string[] lines)
	{
		// Lines run in order as Join enumerates them, and their outputs are joined with newlines,
		// so a test can match text spanning commands, such as "level Disconnection\nopen
		// Network/Main Menu\n".
		return string.Join("\n", lines.Select(Commands.Execute));
	}

	private static T Find<T>(string path) where T : class
	{
		return GameObject.Find(path).GetComponent<T>();
	}

	/// <summary>
	/// Found again on every read rather than cached, so after another Scene.Start the property
	/// reaches the new scene's object.
	/// </summary>
	private static GUIBehavior Gui
	{
		get { return Find<GUIBehavior>("GUI"); }
	}

	private static ScreenBehavior ScreenScript
	{
		get { return Find<ScreenBehavior>("Game"); }
	}

	[Fact]
	public void BarSelectsAndInventoryPutsANewBlockFirst()
	{
		Scene.Start("offline");
		// "frames 2" lets the scene start; with the inventory closed, ActivateBlock selects from
		// the bar and "state" reports the active block.
		Assert.Contains("block Plank", Run("frames 2", "send GUI ActivateBlock Plank", "state"));
		Run("send GUI ActivateInventory");
		Assert.True(Gui.inventoryActive);
		// Picking from the open inventory closes it, selects slot 0 and writes the block to saved
		// slot "Item 1".
		Assert.Contains("block Lantern", Run("send GUI ActivateBlock Lantern", "state"));
		Assert.Equal((false, 0), (Gui.inventoryActive, Gui.activeIndex));
		Assert.Equal(("Lantern", "Explosive"), (PlayerPrefs.GetString("Item 1"), PlayerPrefs.GetString("Item 6")));
		Assert.Equal(exceptions, Engine.exceptionCount);
	}

	[Fact]
	public void ABlockAlreadyOnTheBarMovesFirstAndNoneIsDropped()
	{
		Scene.Start("offline");
		// Flat moves to slot 1 and slot 6 still holds Explosive, so no block falls off the end.
		Run("frames 2", "send GUI ActivateInventory", "send GUI ActivateBlock Flat");
		Assert.Equal(("Flat", "Explosive"), (PlayerPrefs.GetString("Item 1"), PlayerPrefs.GetString("Item 6")));
	}

	[Fact]
	public void SavedBarComesBackWithANetworkOnly()
	{
		Scene.Start("single");
		Run("frames 2", "send GUI ActivateInventory", "send GUI ActivateBlock Lantern");
		Engine.Quit();
		// Reload re-reads the file written by the first game, as a restart would.
		PlayerPrefs.Reload();
		Scene.Start("single");
		Assert.Contains("block Lantern", Run("frames 2", "send GUI ActivateBlock Lantern", "state"));
		Engine.Quit();
		Scene.Start("offline");
		// Offline the saved bar is not restored, so Lantern is not on the bar and ActivateBlock
		// with the inventory closed does not select it.
		Assert.DoesNotContain("block Lantern", Run("frames 2", "send GUI ActivateBlock Lantern", "state"));
	}

	[Fact]
	public void EscapeClosesTheInventoryThenOpensAndClosesTheMenu()
	{
		Scene.Start("offline");
		Run("frames 2", "send GUI ActivateBlock Plank", "send GUI ActivateInventory");
		Camera guiCamera = Find<Camera>("GUI/Camera");
		Camera nguiCamera = Find<Camera>("NGUI/Camera");
		CharacterMotor motor = Find<CharacterMotor>("Player");
		// GUI camera depth, NGUI camera depth, player control, inventory, game menu and overlay,
		// compared as one tuple after each key.
		Func<object> look = () => (guiCamera.depth, nguiCamera.depth, motor.canControl, Gui.inventoryActive, ScreenScript.gameMenu.activeSelf, ScreenScript.guiOverlay.activeSelf);
		// With the inventory open the GUI camera is drawn above NGUI and the player cannot move.
		Assert.Equal((2f, 1f, false, true, false, true), look());
		Run("key Escape");
		Assert.Equal((1f, 2f, true, false, false, false), look());
		// Compared to 3 decimal places.
		Assert.Equal(0.86f + 2.27f, GameObject.Find("GUI/Item Selector").transform.localPosition.x, 3);
		Run("key Escape");
		// The second Escape, with nothing open, opens the game menu and takes control away again.
		Assert.Equal((1f, 2f, false, false, true, true), look());
		Assert.Equal(1f, ScreenScript.nguiOverlay.GetComponent<UIPanel>().alpha);
		Run("key Escape");
		Assert.Equal((1f, 2f, true, false, false, false), look());
		Assert.Equal(exceptions, Engine.exceptionCount);
	}

	[Fact]
	public void ChatButtonOpensAndClosesTheChatWindow()
	{
		Scene.Start("offline");
		UIButton button = Find<UIButton>("NGUI/Navigation Panel/Chat Button");
		// "frames 1" after each click lets the button's state settle before it is read.
		Run("frames 2", "send NGUI/Navigation Panel/Chat Button OnClick", "frames 1");
		Assert.Equal((true, false, UIButtonColor.State.Pressed), (ScreenScript.chatWindow.activeSelf, ScreenScript.chatBox.activeSelf, button.state));
		Assert.True(ScreenScript.chatWindow.GetComponentInChildren<UIInput>().isSelected);
		Run("send NGUI/Navigation Panel/Chat Button OnClick", "frames 1");
		Assert.Equal((false, true, UIButtonColor.State.Normal), (ScreenScript.chatWindow.activeSelf, ScreenScript.chatBox.activeSelf, button.state));
		Assert.Equal(exceptions, Engine.exceptionCount);
	}

	[Fact]
	public void ReceivedLinesLeaveTheBoxAfterTheirLifeSpanAndTheListsKeepTheNewest()
	{
		Scene.Start("offline");
		Run("frames 2");
		UILabel box = Find<UILabel>("NGUI/Chat Box/Container/Label");
		UILabel window = ScreenScript.chatWindow.transform.Find("Scroll View/Label").GetComponent<UILabel>();
		// A one-second life span and two entries, so three lines overflow the lists and expire
		// within the test.
		ScreenScript.chatEntryLifeSpan = 1f;
		ScreenScript.maxChatEntries = 2;
		foreach (string line in new[] { "Ann one", " two", "Bob three" })
		{
			// " two" splits into an empty name and "two", which is shown without a name, in its
			// own color tag.
			ScreenScript.ReceiveChat(line.Split(' ')[0], line.Split(' ')[1]);
		}
		// Newest first; with maxChatEntries 2, Ann's line, the oldest, is dropped from both lists.
		string shown = "[FFDB00]Bob:[-] three\n[00FFF4]two[-]";
		Assert.Equal((shown, shown), (box.text, window.text));
		Run("frames 25");
		Assert.Equal(shown, box.text);
		Run("frames 10");
		// The box empties once the life span has passed, while the window keeps its lines.
		Assert.Equal((string.Empty, shown), (box.text, window.text));
	}

	[Fact]
	public void ATypedLineIsShownWithThePlayersName()
	{
		Scene.Start("single");
		// Submit carries the text after the method name; in single mode the line is labelled with
		// the name Player.
		Run("frames 2", "send NGUI/Navigation Panel/Chat Button OnClick", "send NGUI/Chat Window/Input Submit hello there");
		Assert.Equal("[FFDB00]Player:[-] hello there", ScreenScript.chatWindow.GetComponentInChildren<UILabel>().text);
		Assert.Equal(string.Empty, ScreenScript.chatWindow.GetComponentInChildren<UIInput>().value);
	}

	[Fact]
	public void OnlyAPaidPurchaseGrantsPremiumAndItLasts()
	{
		Scene.Start("single");
		Run("frames 2", "send Game ShowPremiumWindow");
		// Transform.Find reaches inactive children, which GameObject.Find does not, so the lock is
		// found while the inventory is closed.
		GameObject locked = GameObject.Find("GUI").transform.Find("Inventory/Item 7/Lock").gameObject;
		GameObject panelButton = GameObject.Find("NGUI/Navigation Panel/Premium Button");
		NetworkGUIBehavior networkGui = Find<NetworkGUIBehavior>("Network");
		// Opened by hand so the test can show that a paid purchase closes the network's window
		// too.
		networkGui.premiumWindow.SetActive(true);
		Func<object> look = () => (ScreenScript.premiumWindow.activeSelf, networkGui.premiumWindow.activeSelf, locked.activeSelf, panelButton.activeSelf, NetworkHelper.networkScript.userPremium);
		Run("send Game BuyPremium");
		// After an unpaid purchase both windows stay open, the lock and button stay, userPremium
		// stays false and no key is written.
		Assert.Equal((true, true, true, true, false), look());
		Assert.Null(DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 1"));

		BillingService.paid = true;
		Run("send Game BuyPremium");
		Assert.Equal((false, false, false, false, true), look());
		Assert.False(networkGui.premiumButton.activeSelf);
		Engine.Quit();
		Scene.Start("single");
		Run("frames 2");
		Assert.True(NetworkHelper.networkScript.userPremium);
		// GameObject.Find returns only active objects, so null means the button is hidden or gone
		// after the restart.
		Assert.Null(GameObject.Find("NGUI/Navigation Panel/Premium Button"));
	}

	[Fact]
	public void ExitToMainMenuLeavesTheGame()
	{
		Scene.Start("single");
		// In single mode leaving loads the Disconnection level, opens Network's main menu and
		// destroys Game, while Network survives.
		Assert.Contains("level Disconnection\nopen Network/Main Menu\n", Run("frames 2", "send Game ExitToMainMenu", "state"));
		Assert.Null(GameObject.Find("Game"));
		Assert.NotNull(GameObject.Find("Network"));
		Engine.Quit();
		Scene.Start("offline");
		// Offline takes one more frame before the state shows the Disconnection level.
		Assert.Contains("level Disconnection\n", Run("frames 2", "send Game ExitToMainMenu", "frames 1", "state"));
		Assert.Equal(exceptions, Engine.exceptionCount);
	}
}
