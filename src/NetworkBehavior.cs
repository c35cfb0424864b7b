/*
 * Keeps a single persistent connection to the game server and routes its events to the game and
 * the interface. Play fetches credentials when none are known, then connects, logs in, starts UDP
 * and asks to join a room. The server's joinRoom reply stores the seed, block changes and
 * permission, then loads the Game level. Send methods wrap outgoing actions as extension requests,
 * and OnExtensionResponse sends each reply to a handler by command name. Players in the room are
 * kept by user id so that movement, chat and departures reach the right object.
 */
using System.Net;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

public class NetworkBehavior : MonoBehaviour
{
	public string serverName = string.Empty;
	public int serverPort = 9933;
	public string zoneName = "SimpleChat";
	public string roomName = string.Empty;
	public string userName = string.Empty;
	public string userPassword = string.Empty;
	public string displayName = string.Empty;

	/// <summary>
	/// Number of extra login attempts left after a login error. Each retry uses one.
	/// </summary>
	public int retryCount = 1;

	private SmartFox smartFox;
	public bool userPremium = false;
	public bool userPermission = false;
	public Transform networkPlayerPrefab;

	public string serverAddress
	{
		get
		{
			// Resolves the host name again on every read and uses the first address returned.
			IPAddress[] addresslist = Dns.GetHostAddresses(serverName);
			return addresslist[0].ToString();
		}
	}

	/// <summary>
	/// Maps a server user id to that player's spawned object. Filled by spawnPlayer messages and
	/// emptied as users leave.
	/// </summary>
	public Dictionary<int, NetworkPlayerBehavior> networkPlayers = new Dictionary<int, NetworkPlayerBehavior>();

	public string worldIdentifier;
	public WorldType worldType;
	public int worldSeed;
	public List<NetworkBlockUpdate> worldUpdates;

	private NetworkGUIBehavior networkGUIScript;
	/// <summary>
	/// Set while a join request is outstanding. A second JoinRoom call is ignored until the reply
	/// or a lost connection clears it.
	/// </summary>
	private bool joining;

	public bool hasPermission
	{
		get
		{
			// Survival mode always allows editing. The user whose name matches the room name may
			// always edit it. Anyone else depends on the flag the server sends.
			if (gameMode == GameMode.Survival) return true;
			if (userName == roomName) return true;
			return userPermission;
		}
	}

	public GameMode gameMode
	{
		// Reads through the interface component fetched in Start, so it is not available during
		// Awake.
		get { return networkGUIScript.gameMode; }
	}

	public void CheckPremium()
	{
		string query = "SELECT key from meta WHERE id = 1";
		string key = (string)DatabaseHelper.ExecuteScalar(query);
		// The stored key only matches when it was generated on this same device with the same
		// secret.
		userPremium = key == GenerateKey();
	}

	public void GrantPremium()
	{
		string query = "UPDATE meta SET key = '" + GenerateKey() + "' WHERE id = 1";
		DatabaseHelper.ExecuteNonQuery(query);
		userPremium = true;
		networkGUIScript.HidePremiumButton();
		networkGUIScript.HidePremiumWindow();
	}

	public string GenerateKey()
	{
		ASCIIEncoding textConverter = new ASCIIEncoding();
		// Do not change this value, because keys already stored by GrantPremium would stop
		// matching.
		byte[] secretKey = textConverter.GetBytes("PREMIUM_KEY_SECRET_PLACEHOLDER");
		byte[] text = textConverter.GetBytes(SystemInfo.deviceUniqueIdentifier);

		HMACMD5 hmacMd5 = new HMACMD5(secretKey);
		// HMAC-MD5 yields 16 bytes, which are written as 32 upper-case hex characters.
		byte[] hashedText = hmacMd5.ComputeHash(text);

		string key = string.Empty;
		for (int i = 0; i < hashedText.Length; i++)
		{
			key += hashedText[i].ToString("X2");
		}
		return key;
	}

	void Awake()
	{
		// Keeps this object and its connection alive across level loads, including the switch to
		// the Game level.
		DontDestroyOnLoad(gameObject);

		CheckPremium();

		smartFox = new SmartFox();
		smartFox.AddLogListener(LogLevel.DEBUG, OnDebugMessage);
		smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);
		smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
		smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
		smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
		smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
		smartFox.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnUserLeaveRoom);
		smartFox.AddEventListener(SFSEvent.UDP_INIT, OnUDPInit);
	}

	void Start()
	{
		networkGUIScript = gameObject.GetComponent<NetworkGUIBehavior>();
	}

	/// <summary>
	/// The connection queues its events, and they are handled only here. Every handler below
	/// therefore runs on Unity's main thread, at the fixed-update rate.
	/// </summary>
	void FixedUpdate()
	{
		smartFox.ProcessEvents();
	}

	void OnApplicationQuit()
	{
		smartFox.RemoveAllEventListeners();
		if (smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
	}

	public void Disconnect(string message = "")
	{
		// Loading the Disconnection level comes first, then the alert is shown over it.
		Application.LoadLevel("Disconnection");
		if (message != string.Empty)
		{
			networkGUIScript.ShowAlertWindow(message);
		}
		if (smartFox.IsConnected)
		{
			smartFox.Disconnect();
		}
	}

	public System.Collections.IEnumerator GetCredentials()
	{
		WWW resource = new WWW("https://game.example/minelands/app/user.php?access_token=" + FB.AccessToken);
		yield return resource;

		// On success, the password lets Play go on to join. When the reply does not parse to an
		// object, the password stays empty and GetCredentialsAndJoin stops without joining.
		Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize(resource.text) as Dictionary<string, object>;
		if (dict == null)
		{
			networkGUIScript.ShowMainMenu();
			networkGUIScript.ShowAlertWindow("Unable to connect. Try again later.");
			yield break;
		}
		userPassword = dict["password"].ToString();
		networkGUIScript.permissionSetting = (dict["permission"].ToString() == "1");
	}

	/// <summary>
	/// When a password is already known, the credential request is skipped.
	/// </summary>
	public void Play()
	{
		if (userPassword != string.Empty)
		{
			Join();
		}
		else
		{
			StartCoroutine(GetCredentialsAndJoin());
		}
	}

	private System.Collections.IEnumerator GetCredentialsAndJoin()
	{
		yield return StartCoroutine(GetCredentials());
		if (userPassword != string.Empty)
		{
			Join();
		}
	}

	private void Join()
	{
		if (!smartFox.IsConnected)
		{
			Connect();
		}
		else
		{
			JoinRoom(roomName);
		}
	}

	public void Connect()
	{
		networkGUIScript.SetLoginMessage("Connecting to server...");
		// The policy check blocks for up to 10 seconds. A failure stops the connection only when
		// running as a web player.
		if (!Security.PrefetchSocketPolicy(serverAddress, serverPort, 10000))
		{
			if (Application.isWebPlayer)
			{
				Disconnect("Connection timed out. Try again later.");
				return;
			}
		}
		smartFox.Connect(serverAddress, serverPort);
	}

	public void JoinRoom(string room)
	{
		if (!joining)
		{
			networkGUIScript.SetLoginMessage("Joining...");
			joining = true;
			// The room name is kept, so Join can reuse it after reconnecting and hasPermission can
			// compare it with the user name.
			roomName = room;

			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("roomName", room);

			ExtensionRequest request = new ExtensionRequest("joinRoom", parameters);
			smartFox.Send(request);
		}
	}

	public void SpawnPlayer(NetworkTransform networkTransform)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutSFSObject("transform", networkTransform.ToSFSObject());

		ExtensionRequest request = new ExtensionRequest("spawnPlayer", parameters);
		smartFox.Send(request);
	}

	public void SendTransform(NetworkTransform networkTransform)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutSFSObject("transform", networkTransform.ToSFSObject());

		// A true fourth argument sends this over UDP, which needs the InitUDP call made in
		// OnLogin. Keep-alives are sent the same way.
		ExtensionRequest request = new ExtensionRequest("sendTransform", parameters, null, true);
		smartFox.Send(request);
	}

	public void SendKeepAlive()
	{
		ISFSObject parameters = new SFSObject();

		ExtensionRequest request = new ExtensionRequest("keepAlive", parameters, null, true);
		smartFox.Send(request);
	}

	public void MineBlock(NetworkBlockUpdate block, BlockType fillType)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutSFSObject("block", block.ToSFSObject());
		// fillType is sent as a single byte alongside the mined block.
		parameters.PutByte("fillType", (byte) fillType);

		ExtensionRequest request = new ExtensionRequest("mineBlock", parameters);
		smartFox.Send(request);
	}

	public void BuildBlock(NetworkBlockUpdate block)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutSFSObject("block", block.ToSFSObject());

		ExtensionRequest request = new ExtensionRequest("buildBlock", parameters);
		smartFox.Send(request);
	}

	public void SendChat(string chatMessage)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutUtfString("message", chatMessage);

		ExtensionRequest request = new ExtensionRequest("sendChat", parameters);
		smartFox.Send(request);
	}

	public void SetPermission(bool permission)
	{
		ISFSObject parameters = new SFSObject();
		parameters.PutBool("permission", permission);

		ExtensionRequest request = new ExtensionRequest("setPermission", parameters);
		smartFox.Send(request);
	}

	void OnDebugMessage(BaseEvent evt)
	{
		string message = (string) evt.Params["message"];
		Debug.Log("[SFS DEBUG] " + message);
	}

	void OnExtensionResponse(BaseEvent evt)
	{
		string cmd = (string) evt.Params["cmd"];
		// Commands not listed below are ignored.
		ISFSObject data = (SFSObject) evt.Params["params"];

		switch (cmd)
		{
			case "joinRoom":
				HandleJoinRoom(data);
				break;
			case "spawnPlayer":
				HandleSpawnPlayer(data);
				break;
			case "sendTransform":
				HandleSendTransform(data);
				break;
			case "serverTime":
				HandleServerTime(data);
				break;
			case "removeBlock":
				HandleRemoveBlock(data);
				break;
			case "addBlock":
				HandleAddBlock(data);
				break;
			case "sendChat":
				HandleSendChat(data);
				break;
			case "setPermission":
				HandleSetPermission(data);
				break;
		}
	}

	void OnConnection(BaseEvent evt)
	{
		// A successful connection leads straight into login, sending the display name as an extra
		// login parameter. OnLogin then continues the join.
		bool success = (bool) evt.Params["success"];
		if (success)
		{
			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("displayName", displayName);

			smartFox.Send(new LoginRequest(userName, userPassword, zoneName, parameters));
			return;
		}
		networkGUIScript.ShowMainMenu();
		networkGUIScript.ShowAlertWindow("Unable to connect. Try again later.");
	}

	void OnConnectionLost(BaseEvent evt)
	{
		joining = false;
		string reason = (string) evt.Params["reason"];
		// A manual disconnect comes from the Disconnect method itself, which has already loaded
		// the Disconnection level, so only other losses are reported.
		if (reason != ClientDisconnectionReason.MANUAL)
		{
			Disconnect("Connection was lost.");
		}
	}

	void OnLogin(BaseEvent evt)
	{
		if (!smartFox.UdpInited)
		{
			// UDP is started once per connection. OnUDPInit drops the connection if it fails.
			smartFox.InitUDP(serverAddress, serverPort);
		}
		JoinRoom(roomName);
	}

	void OnUDPInit(BaseEvent evt)
	{
		bool success = (bool) evt.Params["success"];
		if (!success)
		{
			Disconnect("Check your internet connection.");
		}
	}

	void OnLoginError(BaseEvent evt)
	{
		// The login is repeated with the same credentials until retryCount reaches zero. With the
		// default of 1, the second failure shows the busy alert.
		if (retryCount > 0)
		{
			ISFSObject parameters = new SFSObject();
			parameters.PutUtfString("displayName", displayName);
			smartFox.Send(new LoginRequest(userName, userPassword, zoneName, parameters));
			retryCount -= 1;
		}
		else
		{
			networkGUIScript.ShowMainMenu();
			networkGUIScript.ShowAlertWindow("Server is busy or full. Try again later.");
		}
	}

	void OnUserLeaveRoom(BaseEvent evt)
	{
		User user = (User) evt.Params["user"];
		NetworkPlayerBehavior networkPlayerScript;
		// Departures of users that never spawned are ignored.
		if (networkPlayers.TryGetValue(user.Id, out networkPlayerScript))
		{
			string playerName = networkPlayerScript.playerName;
			Destroy(networkPlayerScript.gameObject);
			networkPlayers.Remove(user.Id);

			ScreenBehavior screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
			screenScript.ReceiveChat(string.Empty, playerName + " has left.");
		}
	}

	void HandleJoinRoom(ISFSObject data)
	{
		joining = false;
		bool success = data.GetBool("success");
		if (success)
		{
			// The seed and the block changes are kept on this persistent object, so they are still
			// available after the Game level loads.
			worldSeed = data.GetInt("worldSeed");

			ISFSArray worlds = data.GetSFSArray("worldData");
			worldUpdates = new List<NetworkBlockUpdate>();
			for (int i = 0; i < worlds.Size(); i++)
			{
				worldUpdates.Add(new NetworkBlockUpdate(worlds.GetSFSObject(i)));
			}

			userPermission = data.GetBool("permission");

			Application.LoadLevel("Game");
			networkGUIScript.SetLoginMessage("Loading...");
		}
		else
		{
			Disconnect("Failed to join.");
		}
	}

	void HandleSpawnPlayer(ISFSObject data)
	{
		int userId = data.GetInt("userId");
		string playerName = data.GetUtfString("displayName");
		ISFSObject transObj = data.GetSFSObject("transform");
		NetworkTransform networkTransform = new NetworkTransform(transObj);

		Transform networkPlayer = Instantiate(networkPlayerPrefab, networkTransform.position, Quaternion.identity) as Transform;
		networkPlayer.name = "Network Player (" + userId + ")";

		NetworkPlayerBehavior networkPlayerScript = networkPlayer.GetComponent<NetworkPlayerBehavior>();
		networkPlayerScript.SetPlayerName(playerName);
		// A second spawn for the same id replaces the stored entry.
		networkPlayers[userId] = networkPlayerScript;

		ScreenBehavior screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
		screenScript.ReceiveChat(string.Empty, playerName + " has joined.");
	}

	void HandleSendTransform(ISFSObject data)
	{
		int userId = data.GetInt("userId");
		ISFSObject transObj = data.GetSFSObject("transform");
		NetworkTransform networkTransform = new NetworkTransform(transObj);

		NetworkPlayerBehavior networkPlayerScript;
		// Movement from users that have not yet spawned is dropped.
		if (networkPlayers.TryGetValue(userId, out networkPlayerScript))
		{
			networkPlayerScript.ReceiveTransform(networkTransform);
		}
	}

	void HandleServerTime(ISFSObject data)
	{
		long time = data.GetLong("time");
		TimeBehavior timeScript = GameObject.Find("Game").GetComponent<TimeBehavior>();
		timeScript.ProcessServerTime(time);
	}

	void HandleRemoveBlock(ISFSObject data)
	{
		NetworkBlockUpdate networkBlock = new NetworkBlockUpdate(data);
		BlockType blockType = networkBlock.blockType;

		// Only the first coordinate in the message is applied.
		IntVector3 blockCoords = networkBlock.coords[0];
		int x = blockCoords.x;
		int y = blockCoords.y;
		int z = blockCoords.z;

		World.gameInstance.SetBlockType(x, y, z, BlockType.Air);
		// When the message carries Water as its type, the emptied cell is refilled through
		// FillWithWater.
		if (blockType == BlockType.Water)
		{
			World.gameInstance.FillWithWater(x, y, z);
		}
	}

	void HandleAddBlock(ISFSObject data)
	{
		NetworkBlockUpdate networkBlock = new NetworkBlockUpdate(data);
		BlockType blockType = networkBlock.blockType;

		IntVector3 blockCoords = networkBlock.coords[0];
		int x = blockCoords.x;
		int y = blockCoords.y;
		int z = blockCoords.z;

		World.gameInstance.SetBlockType(x, y, z, blockType);
	}

	void HandleSendChat(ISFSObject data)
	{
		int userId = data.GetInt("userId");
		string chatMessage = data.GetUtfString("message");
		// The sender must already be in the players map, because the indexer looks the id up
		// directly.
		string playerName = networkPlayers[userId].playerName;

		ScreenBehavior screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
		screenScript.ReceiveChat(playerName, chatMessage);
	}

	void HandleSetPermission(ISFSObject data)
	{
		userPermission = data.GetBool("permission");
		string echoMessage = (userPermission) ? "Editing has been enabled." : "Editing has been disabled.";

		ScreenBehavior screenScript = GameObject.Find("Game").GetComponent<ScreenBehavior>();
		screenScript.ReceiveChat(string.Empty, echoMessage);
	}
}
