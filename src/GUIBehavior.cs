/*
 * Builds and drives the block-picking interface: a six-slot build bar and a hidden 45-cell
 * inventory grid, both made from the same item prefab, plus a selector marker that moves along the
 * bar. Start finds the scene objects, fills the bar from saved preferences or a default set, then
 * builds the inventory grid and hides it. While the inventory is open, ActivateBlock routes to
 * SelectBlock, which moves the chosen type to the front of the bar, rebuilds the bar, closes the
 * inventory and saves the bar order. Opening and closing the inventory also asks ScreenBehavior to
 * show or hide its overlay.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIBehavior : MonoBehaviour {

    public Transform inventoryItemPrefab;

    private GameObject itemBarObject;
    private GameObject itemBarBackgroundObject;
    private GameObject inventoryObject;
    private GameObject itemSelectorObject;
    private GameObject buildItemsObject;
    private GameObject blockControlObject;

    private ScreenBehavior screenScript;
    private NetworkBehavior networkScript;

    public GUIMode activeMode;
    /// <summary>
    /// In Build mode activeIndex is a bar slot from 0 to 5; ActivateDestroy sets it to 7, a
    /// position past the six build slots.
    /// </summary>
    public int activeIndex = 0;

    private List<BlockType> inventory = new List<BlockType>();
    /// <summary>
    /// buildItems holds the bar's block types in slot order; after initialization it has six
    /// entries, and SelectBlock keeps that count by removing one entry before inserting one.
    /// </summary>
    private List<BlockType> buildItems = new List<BlockType>();
    private List<BlockType> freeItems = new List<BlockType>();

    public bool inventoryActive {
        get {
            // Reads activeSelf, so it is false from the end of RenderInventory until ShowInventory
            // runs.
            return inventoryObject.activeSelf;
        }
    }

    public BlockType activeBlockType {
        get {
            return buildItems[activeIndex];
        }
    }

    private void Start () {
        // GameObject.Find returns only active objects, so each of these, including the inventory,
        // must be active when Start runs; the inventory is deactivated only after RenderInventory
        // has filled it.
        itemBarObject = GameObject.Find("Item Bar");
        itemBarBackgroundObject = GameObject.Find("Item Bar Background");
        inventoryObject = GameObject.Find("Inventory");
        buildItemsObject = GameObject.Find("Build Items");
        itemSelectorObject = GameObject.Find("Item Selector");
        blockControlObject = GameObject.Find("Block Control");

        screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
        networkScript = NetworkHelper.networkScript;

        InitializeItems();
        InitializeInventory();
    }

    private void Update () {
        // Rechecked every frame so the bar, its background and the block control appear or vanish
        // as soon as permission changes; with no network script they stay visible.
        bool show = networkScript == null || networkScript.hasPermission;
        itemBarObject.SetActive(show);
        itemBarBackgroundObject.SetActive(show);
        blockControlObject.SetActive(show);
    }

    /// <summary>
    /// Returns true only when a saved bar exists and a network script is present; it then reads the
    /// keys "Item 1" to "Item 6" and parses each one back into a BlockType with Enum.Parse, which
    /// throws if a stored name matches no member.
    /// </summary>
    private bool LoadPlayerPrefs() {
        if (!PlayerPrefs.HasKey("Item 1")) {
            return false;
        }

        if (networkScript == null) {
            return false;
        }

        // Load previous items config
        for (int i = 0; i < 6; i++) {
            BlockType blockType = (BlockType) Enum.Parse(typeof(BlockType), PlayerPrefs.GetString("Item " + (i + 1)));
            buildItems.Add(blockType);
        }
        return true;
    }

    private void SavePlayerPrefs() {
        for (int i = 0; i < buildItems.Count; i++) {
            PlayerPrefs.SetString("Item " + (i + 1), buildItems[i].ToString());
        }
        PlayerPrefs.Save();
    }

    private void InitializeItems() {
        // The defaults are used when nothing is saved, or when playing without a network script.
        if (!LoadPlayerPrefs()) {
            buildItems.Add(BlockType.Grass);
            buildItems.Add(BlockType.Plank);
            buildItems.Add(BlockType.Brick);
            buildItems.Add(BlockType.GlassBlock);
            buildItems.Add(BlockType.Explosive);
            buildItems.Add(BlockType.Flat);
        }

        // freeItems starts as a copy of the bar and then gets a fixed list of further types.
        foreach (BlockType blockType in buildItems) {
            freeItems.Add(blockType);
        }
        // Free premium items
        freeItems.Add(BlockType.MetalFrame);
        freeItems.Add(BlockType.Platform);
        freeItems.Add(BlockType.Fence);
        freeItems.Add(BlockType.Planter);
        freeItems.Add(BlockType.Spawn);
        freeItems.Add(BlockType.VIPSpawn);
        freeItems.Add(BlockType.VIPLandmark);
        freeItems.Add(BlockType.Checkpoint);
        freeItems.Add(BlockType.Flag);
        freeItems.Add(BlockType.Torch);

        RenderItems();
        bool show = networkScript == null || networkScript.hasPermission;
        itemBarObject.SetActive(show);
        itemBarBackgroundObject.SetActive(show);
    }

    private void RenderItems() {
        for (int i = 0; i < buildItems.Count; i++) {
            // Slots sit 2.27 units apart, the same spacing MoveSelector uses, so slot 3 is at x =
            // 6.81 and the selector lines up with it.
            Transform itemTransform = Instantiate(inventoryItemPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity) as Transform;
            itemTransform.name = "Item " + (i + 1);
            itemTransform.parent = buildItemsObject.transform;
            itemTransform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            itemTransform.localPosition = new Vector3(i * 2.27f, 0f, 0f);

            Transform blockTransform = itemTransform.Find("Block").transform;
            BlockBehavior block = blockTransform.GetComponent<BlockBehavior>();
            block.CreateCube(buildItems[i]);
        }
    }

    private void DestroyItemObjects() {
        // Unity's Destroy takes effect at the end of the frame, so the old children are still
        // present when RenderItems adds their replacements right after.
        foreach (Transform itemTransform in buildItemsObject.transform) {
            Destroy(itemTransform.gameObject);
        }
    }

    private void InitializeInventory() {
        // Free blocks
        inventory.Add(BlockType.Grass);
        inventory.Add(BlockType.Plank);
        inventory.Add(BlockType.Brick);
        inventory.Add(BlockType.GlassBlock);
        inventory.Add(BlockType.Explosive);
        inventory.Add(BlockType.Flat);

        // Premium blocks
        inventory.Add(BlockType.MetalFrame);
        inventory.Add(BlockType.Platform);
        inventory.Add(BlockType.Fence);
        inventory.Add(BlockType.Planter);
        inventory.Add(BlockType.Unstable);
        inventory.Add(BlockType.Refractive);
        inventory.Add(BlockType.BigTile);
        inventory.Add(BlockType.Scaffold);
        inventory.Add(BlockType.Tranquil);
        inventory.Add(BlockType.Spike);
        inventory.Add(BlockType.Fragile);
        inventory.Add(BlockType.Shore);
        inventory.Add(BlockType.Cake);

        inventory.Add(BlockType.Diagonal);
        inventory.Add(BlockType.Jagged);
        inventory.Add(BlockType.Crenel);
        inventory.Add(BlockType.Caution);
        inventory.Add(BlockType.Peak);
        inventory.Add(BlockType.Lattice);
        inventory.Add(BlockType.Triforce);

        inventory.Add(BlockType.Spawn);
        inventory.Add(BlockType.VIPSpawn);
        inventory.Add(BlockType.VIPLandmark);
        inventory.Add(BlockType.Checkpoint);
        inventory.Add(BlockType.Photon);
        inventory.Add(BlockType.Launcher);
        inventory.Add(BlockType.Flag);
        inventory.Add(BlockType.Torch);

        inventory.Add(BlockType.Swaddle);
        inventory.Add(BlockType.Swirl);
        inventory.Add(BlockType.Caged);
        inventory.Add(BlockType.Leaf);
        inventory.Add(BlockType.Fan);
        inventory.Add(BlockType.Cloud);
        inventory.Add(BlockType.Eco);
        inventory.Add(BlockType.Toxic);
        inventory.Add(BlockType.Toadstool);
        inventory.Add(BlockType.Lantern);
        // The Null entry takes the last grid cell like any other block.
        inventory.Add(BlockType.Null);

        RenderInventory();
    }

    private void RenderInventory() {
        // Lays the 45 entries out ten per row, 1.8 units apart, with rows going downward: index 23
        // lands at x = 3 * 1.8 = 5.4, y = 2 * -1.8 = -3.6, and the final Null entry at index 44
        // lands at (7.2, -7.2).
        for (int i = 0; i < inventory.Count; i++) {
            float x = (i % 10) * 1.8f;
            float y = (i / 10) * -1.8f;
            Transform itemTransform = Instantiate(inventoryItemPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity) as Transform;

            itemTransform.name = "Item " + (i + 1);
            itemTransform.parent = inventoryObject.transform;
            itemTransform.localPosition = new Vector3(x, y, 0f);

            Transform blockTransform = itemTransform.FindChild("Block").transform;

            BlockBehavior block = blockTransform.GetComponent<BlockBehavior>();
            block.CreateCube(inventory[i]);
        }
        RenderInventoryItems();
        // Hidden after building, which is what makes inventoryActive start out false.
        inventoryObject.SetActive(false);
    }

    private void RenderInventoryItems() {
        // Resets every cell's Block child to the cell's origin at unit scale; ShowInventory
        // repeats this each time the grid opens.
        foreach (Transform itemTransform in inventoryObject.transform) {
            Transform blockTransform = itemTransform.FindChild("Block").transform;
            blockTransform.localPosition = new Vector3(0f, 0f, 0f);
            blockTransform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    public void UnlockInventoryItems() {
        // Hides the Lock child of every inventory cell; nothing in this class turns the locks back
        // on.
        foreach (Transform itemTransform in inventoryObject.transform) {
            GameObject lockObject = itemTransform.FindChild("Lock").gameObject;
            lockObject.SetActive(false);
        }
    }

    public void ShowInventory() {
        RenderInventoryItems();
        inventoryObject.SetActive(true);
        screenScript.ShowGUIOverlay();
    }

    public void HideInventory() {
        // Puts the selector back on the active slot, since ActivateInventory moved it to position
        // 6 when the inventory opened.
        MoveSelector(activeIndex);
        inventoryObject.SetActive(false);
        screenScript.HideOverlay();
    }

    public void ToggleInventory() {
        if (inventoryActive) {
            HideInventory();
        }
        else {
            ShowInventory();
        }
    }

    public void ActivateInventory() {
        MoveSelector(6);
        ShowInventory();
    }

    public void ActivateDestroy() {
        activeMode = GUIMode.Destroy;
        activeIndex = 7;
        // Destroy mode parks the selector at position 7, two steps past the last bar slot.
        MoveSelector(7);
    }

    public void ActivateBlock(BlockType blockType) {
        // While the inventory is open, a block click picks that block for the bar instead of
        // activating it.
        if (inventoryActive) {
            SelectBlock(blockType);
            return;
        }

        int blockIndex = buildItems.IndexOf(blockType);
        activeMode = GUIMode.Build;
        activeIndex = blockIndex;

        MoveSelector(blockIndex);
    }

    public void SelectBlock(BlockType blockType) {
        // With the bar [Grass, Plank, Brick, GlassBlock, Explosive, Flat], choosing Brick removes
        // index 2 and gives [Brick, Grass, Plank, GlassBlock, Explosive, Flat]; choosing Torch
        // drops Flat from slot 5 and gives [Torch, Grass, Plank, Brick, GlassBlock, Explosive].
        // Either way the bar stays at six entries.
        int blockIndex = buildItems.IndexOf(blockType);
        if (blockIndex > -1) {
            // delete the block if it is already in the list
            buildItems.RemoveAt(blockIndex);
        }
        else {
            // replace the block in the last slot
            buildItems.RemoveAt(5);
        }

        // put it on the front
        buildItems.Insert(0, blockType);

        activeMode = GUIMode.Build;
        activeIndex = 0;

        MoveSelector(0);

        // Rebuilds the bar objects to match the new order; ToggleInventory then closes the
        // inventory, which is open on the path from ActivateBlock, and HideInventory moves the
        // selector to the new activeIndex of 0.
        DestroyItemObjects();
        RenderItems();
        ToggleInventory();
        SavePlayerPrefs();
    }

    private void MoveSelector(int itemIndex) {
        // Bar position n maps to x = 0.86 + n * 2.27, so position 2 gives 5.40 and position 7
        // gives 16.75.
        float x = itemIndex * 2.27f;
        itemSelectorObject.transform.localPosition = new Vector3(0.86f + x, 0.57f, 1f);
    }
}
