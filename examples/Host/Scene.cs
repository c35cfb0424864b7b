/*
 * Stands in for the game's scenes by building in code every object and component the game scripts
 * look up, wiring their fields and only then activating them, since a script wakes when its object
 * becomes active. Start records the mode and hands BuildLevel to Engine as its level builder. It
 * then makes the persistent store object. Offline it builds the Game level at once. Otherwise it
 * builds "Network" and either loads Game or starts a local game server and sign-in endpoint,
 * filling the network script's login fields before Play. Make, Labelled, Prefab, Character and
 * GuiCamera are the small builders that BuildNetwork and BuildLevel share.
 */
using System;
using System.Net;
using System.Net.Http;
using SignIn;
using Sfs2X.Server;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the objects the scripts look up, as the game's scenes would: each inactive until its
/// fields are set, then woken in the order the scripts need
/// </summary>
public static class Scene
{
	/// <summary>
	/// offline (no "Network"), single (world "1" of main.db) or online
	/// </summary>
	public static string mode;

	/// <summary>
	/// Starts the mode; online, setUp may change the network script's fields before Play
	/// </summary>
	public static void Start(string startMode, Action<NetworkBehavior> setUp = null)
	{
		mode = startMode;
		// Set first, so that Engine already has a builder when any level is loaded further down.
		Engine.levelBuilder = BuildLevel;
		GameObject store = Make("StoreEvents");
		store.AddComponent<StoreBehavior>();
		// The store object is marked to survive level loads and is activated only after its
		// component is added, so the component wakes with it.
		Object.DontDestroyOnLoad(store);
		store.SetActive(true);
		if (mode == "offline")
		{
			// Offline no "Network" object exists at all, and Game is built directly without
			// running a frame.
			BuildLevel("Game");
			return;
		}
		// As from a menu scene: "Network" starts, then the Game level loads or online play begins.
		NetworkBehavior networkScript = BuildNetwork();
		if (mode == "single")
		{
			Application.LoadLevel("Game");
			// Start returns only after one engine frame has run following the level request.
			Engine.RunFrame();
			return;
		}
		// Built with 0 rather than a fixed port; the port the server reports through server.Port
		// is what the network script is given below.
		GameServer server = new GameServer(0);
		server.Start();
		UserEndpoint signIn = new UserEndpoint();
		signIn.Start();
		// HttpClient.DefaultProxy applies to every HttpClient that sets no proxy of its own, so
		// such HTTP requests go through the local sign-in endpoint.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + signIn.Port);
		WWW.trustedRoot = UserEndpoint.Authority;
		FB.AccessToken = "example-access-token";
		networkScript.serverName = "127.0.0.1";
		networkScript.serverPort = server.Port;
		networkScript.userName = "guest";
		networkScript.displayName = "Guest";
		networkScript.roomName = "guest";
		// The frame runs before setUp, so setUp and Play act on a network script that has already
		// run one frame with the fields set above; setUp may be null, which ?. skips.
		Engine.RunFrame();
		setUp?.Invoke(networkScript);
		networkScript.Play();
	}

	/// <summary>
	/// "Network" with its scripts and windows, kept across levels
	/// </summary>
	private static NetworkBehavior BuildNetwork()
	{
		GameObject network = Make("Network");
		NetworkBehavior networkScript = network.AddComponent<NetworkBehavior>();
		NetworkGUIBehavior guiScript = network.AddComponent<NetworkGUIBehavior>();
		network.AddComponent<AdManagerBehavior>();
		// Any mode other than "single" (that is, online) gets Creative.
		guiScript.gameMode = mode == "single" ? GameMode.SinglePlayer : GameMode.Creative;
		// Children made active here still stay dormant, because their parent "Network" is inactive
		// until the end of this method.
		guiScript.mainMenu = Make("Main Menu", network.transform, true);
		// Labelled returns the window's root, which starts inactive, while its "Label" child is
		// active and carries the UILabel.
		guiScript.loginWindow = Labelled("Login Window/Label", network.transform, false);
		guiScript.alertWindow = Labelled("Alert Window/Label", network.transform, false);
		guiScript.premiumButton = Make("Premium Button", guiScript.mainMenu.transform, true);
		guiScript.premiumWindow = Make("Premium Window", network.transform);
		networkScript.worldIdentifier = "1";
		networkScript.displayName = "Player";
		networkScript.networkPlayerPrefab = Character(Make("Network Player")).transform;
		networkScript.networkPlayerPrefab.gameObject.AddComponent<NetworkPlayerBehavior>();
		// The Name label is made under the prefab's own transform, so it is part of what the
		// prefab carries.
		Labelled("Name", networkScript.networkPlayerPrefab, true);
		networkScript.networkPlayerPrefab.gameObject.MarkAsPrefab();
		networkScript.networkPlayerPrefab.gameObject.SetActive(true);
		// Activated last, once every field of both scripts has been set.
		network.SetActive(true);
		return networkScript;
	}

	/// <summary>
	/// The levels in the order of the game's build, which numbers them
	/// </summary>
	private static readonly string[] levels = { "Game", "Disconnection" };

	/// <summary>
	/// Records the level's name and its index in levels, so "Game" gives 0, "Disconnection" gives 1
	/// and any unknown name gives -1 from Array.IndexOf. Only "Game" has objects to build; every
	/// other name stops after the index is set.
	/// </summary>
	public static void BuildLevel(string name)
	{
		Application.loadedLevelName = name;
		Application.loadedLevel = Array.IndexOf(levels, name);
		if (name != "Game")
		{
			return;
		}
		GameObject game = Make("Game");
		ScreenBehavior screen = game.AddComponent<ScreenBehavior>();
		game.AddComponent<TimeBehavior>();
		GameObject world = Make("World");
		WorldBehavior worldScript = world.AddComponent<WorldBehavior>();
		// One 16×16 texture for each value of BlockTexture.
		worldScript.worldTextures = new Texture2D[Enum.GetValues(typeof(BlockTexture)).Length];
		for (int i = 0; i < worldScript.worldTextures.Length; i++)
		{
			worldScript.worldTextures[i] = new Texture2D(16, 16);
			// Each its own colour, so that what shows a texture can be told apart.
			Color color = new Color(i % 4 / 3f, i / 4 % 4 / 3f, i / 16 / 3f);
			// ConvertAll yields 256 copies of the colour, exactly 16×16, so the one-argument
			// SetPixels covers the whole texture.
			worldScript.worldTextures[i].SetPixels(Array.ConvertAll(new Color[16 * 16], c => color));
		}
		worldScript.chunkLandPrefab = Prefab<ChunkLandBehavior>("Chunk Land").transform;
		worldScript.chunkWaterPrefab = Prefab<ChunkWaterBehavior>("Chunk Water").transform;
		worldScript.chunkTransparentPrefab = Prefab<ChunkTransparentBehavior>("Chunk Transparent").transform;
		worldScript.clusterLandPrefab = Prefab<ClusterBehavior>("Cluster Land").transform;
		worldScript.clusterWaterPrefab = Prefab<ClusterBehavior>("Cluster Water").transform;
		worldScript.clusterTransparentPrefab = Prefab<ClusterBehavior>("Cluster Transparent").transform;
		worldScript.chunkLandPrefab.GetComponent<ChunkLandBehavior>().material = new Material();
		worldScript.chunkWaterPrefab.GetComponent<ChunkWaterBehavior>().material = new Material();
		worldScript.chunkTransparentPrefab.GetComponent<ChunkTransparentBehavior>().material = new Material();
		// Each cluster prefab is given the very Material object of the chunk prefab of the same
		// kind, so a chunk and its cluster share one instance and a change to one shows on both.
		worldScript.clusterLandPrefab.renderer.sharedMaterial = worldScript.chunkLandPrefab.GetComponent<ChunkLandBehavior>().material;
		worldScript.clusterWaterPrefab.renderer.sharedMaterial = worldScript.chunkWaterPrefab.GetComponent<ChunkWaterBehavior>().material;
		worldScript.clusterTransparentPrefab.renderer.sharedMaterial = worldScript.chunkTransparentPrefab.GetComponent<ChunkTransparentBehavior>().material;

		GameObject player = Character(Make("Player"));
		player.AddComponent<PlayerBehavior>();
		player.AddComponent<CharacterMotor>();
		GameObject mainCamera = Make("Main Camera", player.transform, true);
		// The "MainCamera" tag is what Camera.main searches for.
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		// The camera sits 0.8 above the player's position. Euler(45, 0, 0) turns the forward axis
		// (0, 0, 1) into about (0, -0.71, 0.71), so the camera looks 45° down.
		mainCamera.transform.localPosition = new Vector3(0f, 0.8f, 0f);
		mainCamera.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);

		GameObject gui = Make("GUI");
		GUIBehavior guiScript = gui.AddComponent<GUIBehavior>();
		GameObject item = Make("Item");
		GameObject block = Make("Block", item.transform, true);
		block.AddComponent<MeshFilter>();
		block.AddComponent<MeshRenderer>();
		block.AddComponent<BlockBehavior>();
		Make("Lock", item.transform, true);
		// Item's Block and Lock children are made active while Item itself is still inactive. Item
		// is marked as a prefab and activated only after they are in place.
		item.MarkAsPrefab();
		item.SetActive(true);
		guiScript.inventoryItemPrefab = item.transform;
		GuiCamera(gui, -1000f);
		// These objects carry no components and exist only so that lookups by these names find
		// them.
		foreach (string part in new[] { "Item Bar", "Item Bar Background", "Inventory", "Build Items", "Item Selector" })
		{
			Make(part, gui.transform, true);
		}
		GameObject blockControl = Make("Block Control", gui.transform, true);
		BlockControlBehavior blockControlScript = blockControl.AddComponent<BlockControlBehavior>();
		blockControl.AddComponent<GUITexture>();
		// Placed at the centre of the viewport, which is what GUITexture's hit test measures from.
		blockControl.transform.localPosition = new Vector3(0.5f, 0.5f, 0f);
		blockControlScript.particlesPrefab = Prefab<ParticleRenderer>("Particles").transform;
		// Like every Make call without active, the overlay starts inactive.
		screen.guiOverlay = Make("Overlay", gui.transform);
		screen.guiOverlay.AddComponent<MeshRenderer>();

		GameObject ngui = Make("NGUI");
		GuiCamera(ngui, -2000f);
		GameObject panel = Make("Navigation Panel", ngui.transform, true);
		NavigationPanelBehavior panelScript = panel.AddComponent<NavigationPanelBehavior>();
		GameObject chatButton = Make("Chat Button", panel.transform, true);
		chatButton.AddComponent<UIButton>();
		chatButton.AddComponent<ChatButtonBehavior>();
		panelScript.premiumButton = Make("Premium Button", panel.transform, true);
		screen.chatWindow = Make("Chat Window", ngui.transform);
		ChatWindowBehavior chatWindowScript = screen.chatWindow.AddComponent<ChatWindowBehavior>();
		Labelled("Scroll View/Label", screen.chatWindow.transform, true);
		chatWindowScript.input = Make("Input", screen.chatWindow.transform, true).AddComponent<UIInput>();
		// UIInput's events are aimed at the chat window object, which carries ChatWindowBehavior.
		chatWindowScript.input.eventReceiver = screen.chatWindow;
		screen.chatBox = Make("Chat Box", ngui.transform, true);
		Labelled("Container/Label", screen.chatBox.transform, true);
		screen.gameMenu = Make("Game Menu", ngui.transform);
		screen.premiumWindow = Make("Premium Window", ngui.transform);
		screen.nguiOverlay = Make("Overlay", ngui.transform);
		screen.nguiOverlay.AddComponent<UIPanel>();
		screen.overlayTexture = new Texture2D(1, 1);
		screen.clearTexture = new Texture2D(1, 1);

		GameObject oceanFloor = Make("Ocean Floor");
		oceanFloor.AddComponent<OceanFloorBehavior>();
		oceanFloor.AddComponent<MeshFilter>();
		// Only Ocean Floor gets its own material; Ocean's renderer is left with none.
		oceanFloor.AddComponent<MeshRenderer>().sharedMaterial = new Material();
		GameObject ocean = Make("Ocean");
		ocean.AddComponent<OceanBehavior>();
		ocean.AddComponent<MeshFilter>();
		ocean.AddComponent<MeshRenderer>();
		GameObject boundaries = Make("Boundaries");
		boundaries.AddComponent<BoundariesBehavior>();
		// Land, Water and Transparent are made here only to be activated. The roots are woken in
		// this list's order, and only after every object of the level has been built and wired.
		foreach (GameObject root in new[] { game, boundaries, ocean, oceanFloor, Make("Land"), Make("Water"), Make("Transparent"), player, world, gui, ngui })
		{
			root.SetActive(true);
		}
	}

	/// <summary>
	/// A new inactive object (or active, under a parent that is inactive)
	/// </summary>
	public static GameObject Make(string name, Transform parent = null, bool active = false)
	{
		GameObject made = new GameObject(name);
		made.SetActive(active);
		made.transform.parent = parent;
		return made;
	}

	/// <summary>
	/// The objects of the path, the first active or not and the rest active, with a UILabel on the last
	/// </summary>
	private static GameObject Labelled(string path, Transform parent, bool active)
	{
		GameObject first = null;
		foreach (string part in path.Split('/'))
		{
			// Only the first part of the path takes the caller's active flag; later parts are
			// always active. For example, "Login Window/Label" with false gives an inactive "Login
			// Window" holding an active "Label" with the UILabel, and the first object is
			// returned.
			GameObject made = Make(part, parent, first != null || active);
			first = first ?? made;
			parent = made.transform;
		}
		parent.gameObject.AddComponent<UILabel>();
		return first;
	}

	private static GameObject Prefab<T>(string name) where T : Component, new()
	{
		GameObject prefab = new GameObject(name);
		prefab.MarkAsPrefab();
		prefab.AddComponent<T>();
		// Only cluster prefabs get a MeshFilter and a MeshRenderer, which BuildLevel relies on
		// when it sets their renderer.sharedMaterial; chunk prefabs get neither.
		if (typeof(T) == typeof(ClusterBehavior))
		{
			prefab.AddComponent<MeshFilter>();
			prefab.AddComponent<MeshRenderer>();
		}
		return prefab;
	}

	/// <summary>
	/// A character tagged "Character" with a box mesh 1 wide and 2 high around its position
	/// </summary>
	private static GameObject Character(GameObject character)
	{
		character.tag = "Character";
		Mesh box = character.AddComponent<MeshFilter>().mesh;
		box.vertices = new Vector3[8];
		for (int i = 0; i < 8; i++)
		{
			// Bit 0 of i picks x, bit 1 picks y and bit 2 picks z. For example, i = 6 gives (-0.5,
			// 1, 0.5), so the box spans -0.5 to 0.5 across and -1 to 1 up around the position.
			box.vertices[i] = new Vector3((i & 1) - 0.5f, (i >> 1 & 1) * 2f - 1f, (i >> 2) - 0.5f);
		}
		// 36 indices form 12 triangles, two for each of the box's 6 faces.
		box.triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 };
		character.AddComponent<MeshRenderer>();
		return character;
	}

	/// <summary>
	/// A GUI layer's camera, placed far under the world and looking down, so its rays hit nothing
	/// </summary>
	private static void GuiCamera(GameObject layer, float height)
	{
		GameObject camera = Make("Camera", layer.transform, true);
		// Depth follows the height: the NGUI layer at -2000 gets 2 and the GUI layer at -1000 gets
		// 1, so the NGUI camera has the higher depth.
		camera.AddComponent<Camera>().depth = height < -1500f ? 2 : 1;
		camera.transform.position = new Vector3(0f, height, 0f);
		// Euler(90, 0, 0) turns the forward axis (0, 0, 1) into (0, -1, 0), straight down.
		camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
	}
}
