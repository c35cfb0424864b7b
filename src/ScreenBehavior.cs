/*
 * Manages screen-level state: chat display, the game menu and premium windows, and a shared
 * overlay that stops player movement while it is open. Incoming chat goes into two capped lists:
 * one expires entries for the on-screen chat box, and the other keeps history for the chat window.
 * Both labels are rebuilt as NGUI markup strings. Overlay calls swap which of the two GUI cameras
 * draws on top and turn off the player's motor control, while HideOverlay restores the camera
 * order and control. Escape closes the inventory, closes the menu, or opens it, in that order of
 * priority.
 */
using UnityEngine;
using System.Collections.Generic;

public class ScreenBehavior : MonoBehaviour {
    public bool chatEnabled = false;
    public float chatEntryLifeSpan = 10f;
    public int maxChatEntries = 100;

    /// <summary>
    /// chatEntries feeds the short-lived chat box and loses entries after chatEntryLifeSpan
    /// seconds; allChatEntries feeds the chat window and only loses its oldest entry once it passes
    /// maxChatEntries.
    /// </summary>
    private List<ChatEntry> chatEntries = new List<ChatEntry>();
    private List<ChatEntry> allChatEntries = new List<ChatEntry>();

    public Texture overlayTexture;
    public Texture clearTexture;
    public GameObject premiumWindow;
    public GameObject chatWindow;
    public GameObject chatBox;
    public GameObject gameMenu;
    public GameObject guiOverlay;
    public GameObject nguiOverlay;

    private string chatText {
        get {
            return GetChatText(chatEntries);
        }
    }

    private string allChatText {
        get {
            return GetChatText(allChatEntries);
        }
    }

    private Camera guiCamera;
    private Camera nguiCamera;

    private UILabel chatWindowLabel;
    private UILabel chatBoxLabel;

    private GUIBehavior guiScript;
    private NavigationPanelBehavior navigationPanelScript;
    private CharacterMotor motorScript;
    private NetworkBehavior networkScript;
    private AdManagerBehavior adManagerScript;

    private void Start() {
        guiScript = GameObject.Find("GUI").GetComponent<GUIBehavior>();
        navigationPanelScript = GameObject.Find("NGUI/Navigation Panel").GetComponent<NavigationPanelBehavior>();
        chatWindowLabel = chatWindow.transform.Find("Scroll View/Label").GetComponent<UILabel>();
        chatBoxLabel = chatBox.transform.Find("Container/Label").GetComponent<UILabel>();
        guiCamera = GameObject.Find("GUI/Camera").GetComponent<Camera>();
        nguiCamera = GameObject.Find("NGUI/Camera").GetComponent<Camera>();
        motorScript = GameObject.Find("Player").GetComponent<CharacterMotor>();
        networkScript = NetworkHelper.networkScript;
        if (networkScript != null) {
            adManagerScript = GameObject.Find("Network").GetComponent<AdManagerBehavior>();
        }
        // Player control starts out enabled.
        Focus();
    }

    private void Update() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // When the back-press binding reports that it consumed the key, no menu or inventory
            // change happens.
            if (Chartboost.CBBinding.onBackPressed()) {
                // chartboost is handling it
                return;
            }

            if (guiScript.inventoryActive) {
                guiScript.HideInventory();
            }
            else if (gameMenu.activeSelf) {
                HideGameMenu();
            }
            else {
                ShowGameMenu();
            }
        }

        for (int i = 0; i < chatEntries.Count; i++) {
            // An entry received at 12 s with the default 10 s life span is dropped once the level
            // has run past 22 s; the chat box label is rebuilt after each removal.
            if (chatEntries[i].timeReceived + chatEntryLifeSpan < Time.timeSinceLevelLoad) {
                chatEntries.RemoveAt(i);
                chatBoxLabel.text = chatText;
            }
        }
    }

    private string GetChatText(List<ChatEntry> chatEntries) {
        string chatText = string.Empty;

        // Builds the text newest first, with a line break between entries and none after the last:
        // a named entry A:"hi" followed by an unnamed "joined" yields
        // "[00FFF4]joined[-]\n[FFDB00]A:[-] hi". The bracket codes are NGUI color tags closed by
        // [-], and an empty sender gives a line printed without a name.
        for (int i = chatEntries.Count - 1; i >= 0; i--) {
            ChatEntry chatEntry = chatEntries[i];
            if (chatEntry.senderName != string.Empty) {
                chatText += "[FFDB00]" + chatEntries[i].senderName + ":[-] " + chatEntries[i].message;
            }
            else {
                chatText += "[00FFF4]" + chatEntries[i].message + "[-]";
            }
            if (i > 0) {
                chatText += "\n";
            }
        }

        return chatText;
    }

    public void ReceiveChat(string senderName, string message) {
        ChatEntry chatEntry = new ChatEntry(senderName, message);
        chatEntries.Add(chatEntry);
        allChatEntries.Add(chatEntry);

        // Each list drops only its oldest entry, which is enough because entries arrive one at a
        // time.
        if (chatEntries.Count > maxChatEntries) {
            chatEntries.RemoveAt(0);
        }
        if (allChatEntries.Count > maxChatEntries) {
            allChatEntries.RemoveAt(0);
        }

        chatWindowLabel.text = allChatText;
        chatBoxLabel.text = chatText;
    }

    public void Blur() {
        motorScript.canControl = false;
    }

    public void Focus() {
        motorScript.canControl = true;
    }

    public void ShowGUIOverlay() {
        guiOverlay.SetActive(true);
        nguiOverlay.SetActive(true);

        guiOverlay.renderer.material.mainTexture = overlayTexture;
        UIPanel panel = nguiOverlay.GetComponent<UIPanel>();
        // Here the GUI camera draws over the NGUI camera and the NGUI panel is nearly transparent,
        // so the textured overlay shows.
        panel.alpha = 0.01f;

        guiCamera.depth = 2;
        nguiCamera.depth = 1;

        Blur();
    }

    public void ShowUIOverlay() {
        guiOverlay.SetActive(true);
        nguiOverlay.SetActive(true);

        guiOverlay.renderer.material.mainTexture = clearTexture;
        UIPanel panel = nguiOverlay.GetComponent<UIPanel>();
        // The reverse of ShowGUIOverlay: a clear texture, a fully opaque NGUI panel and the NGUI
        // camera on top, used by the game menu and the premium window.
        panel.alpha = 1f;

        guiCamera.depth = 1;
        nguiCamera.depth = 2;

        Blur();
    }

    public void HideOverlay() {
        guiOverlay.SetActive(false);
        nguiOverlay.SetActive(false);

        // Restores the same camera order that ShowUIOverlay uses, then returns control to the
        // player.
        guiCamera.depth = 1;
        nguiCamera.depth = 2;

        Focus();
    }

    public void ShowChatWindow() {
        chatWindow.SetActive(true);
        // These two methods always show exactly one of the full chat window and the small chat
        // box.
        chatBox.SetActive(false);
        ChatWindowBehavior chatWindowScript = chatWindow.GetComponent<ChatWindowBehavior>();
        chatWindowScript.InputFocus();
    }

    public void HideChatWindow() {
        chatWindow.SetActive(false);
        chatBox.SetActive(true);
    }

    public void ShowGameMenu() {
        gameMenu.SetActive(true);
        ShowUIOverlay();
    }

    public void HideGameMenu() {
        gameMenu.SetActive(false);
        HideOverlay();
    }

    /// <summary>
    /// networkScript is only set when a network session exists; without one the game just leaves
    /// for the "Disconnection" level.
    /// </summary>
    public void ExitToMainMenu() {
        if (networkScript != null) {
            networkScript.Disconnect(string.Empty);
        }
        else {
            Application.LoadLevel("Disconnection");
        }
    }

    public void ShowPremiumWindow() {
        premiumWindow.SetActive(true);
        ShowUIOverlay();
    }

    public void HidePremiumWindow() {
        premiumWindow.SetActive(false);
        HideOverlay();
    }

    public void BuyPremium() {
        // Looks up the store object by name on each purchase.
        StoreBehavior storeScript = GameObject.Find("StoreEvents").GetComponent<StoreBehavior>();
        storeScript.BuyPremium();
    }

    public void ActivatePremium() {
        // Removes the lock markers from every inventory cell and refreshes the navigation panel,
        // then closes the premium window, which also hides the overlay and restores control.
        guiScript.UnlockInventoryItems();
        navigationPanelScript.UpdatePanel();
        HidePremiumWindow();
    }
}
