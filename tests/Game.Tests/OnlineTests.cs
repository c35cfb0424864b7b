/*
 * Tests of online play, each starting the scene in online mode against the local game server and
 * sign-in endpoint that Scene.Start sets up. Each test then checks what the game shows and what
 * one or more Peer clients receive over SmartFox. Until drives the engine one frame at a time
 * through the "frames 1" command and pumps every peer's events between frames, so the game and the
 * peers advance together on the test's thread. Peers register themselves in the static peers list,
 * which Dispose disconnects and clears. The constructor and Dispose both call Engine.Quit, so each
 * test begins and ends without a running engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Server;
using SignIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play in a room of the server stand-in, seen by a second client that the test drives
/// </summary>
public class OnlineTests : IDisposable
{
	/// <summary>
	/// Static so that the static Until can pump every live peer. xUnit runs the tests of one class
	/// one after another, so the list is never shared by two running tests.
	/// </summary>
	private static readonly List<Peer> peers = new List<Peer>();

	/// <summary>
	/// The other client: logs in and joins the room, then keeps what the server sends it
	/// </summary>
	private class Peer
	{
		public readonly SmartFox sfs = new SmartFox();
		public readonly List<(string cmd, ISFSObject data)> got = new List<(string, ISFSObject)>();

		public Peer(int port, string name)
		{
			peers.Add(this);
			// Connecting leads to a login in the "SimpleChat" zone with the name as displayName.
			// The login reply leads to a joinRoom request for "guest". All these handlers run only
			// when ProcessEvents is called, which Until does between frames.
			sfs.AddEventListener(SFSEvent.CONNECTION, e => sfs.Send(new LoginRequest(name, "", "SimpleChat", Obj(o => o.PutUtfString("displayName", name)))));
			sfs.AddEventListener(SFSEvent.LOGIN, e => Send("joinRoom", o => o.PutUtfString("roomName", "guest")));
			// Every extension response is kept in arrival order as its command and parameters.
			sfs.AddEventListener(SFSEvent.EXTENSION_RESPONSE, e => got.Add(((string)e.Params["cmd"], (ISFSObject)e.Params["params"])));
			sfs.Connect("127.0.0.1", port);
		}

		public void Send(string cmd, Action<ISFSObject> fill)
		{
			sfs.Send(new ExtensionRequest(cmd, Obj(fill)));
		}

		/// <summary>
		/// Takes the first message of the command, waiting for it
		/// </summary>
		public ISFSObject Take(string cmd)
		{
			Until(() => got.Any(g => g.cmd == cmd));
			(string cmd, ISFSObject data) message = got.First(g => g.cmd == cmd);
			// Removing the taken message means the next Take of the same command waits for a later
			// one. If none arrives, the assertion in Until fails the test.
			got.Remove(message);
			return message.data;
		}
	}

	public OnlineTests()
	{
		Engine.Quit();
		// Cleared so that a level name left from an earlier test cannot satisfy a check on
		// loadedLevelName.
		Application.loadedLevelName = string.Empty;
	}

	public void Dispose()
	{
		peers.ForEach(p => p.sfs.Disconnect());
		peers.Clear();
		Engine.Quit();
	}

	private static NetworkBehavior Network
	{
		get { return NetworkHelper.networkScript; }
	}

	private static ISFSObject Obj(Action<ISFSObject> fill)
	{
		ISFSObject o = new SFSObject();
		fill(o);
		return o;
	}

	private static NetworkBlockUpdate Block(int x, int y, int z, BlockType type)
	{
		return new NetworkBlockUpdate(new List<IntVector3> { new IntVector3(x, y, z) }, type);
	}

	private static ISFSObject At(float x, float y, float z)
	{
		// Only the position is set on a transform built from an empty object.
		return new NetworkTransform(new SFSObject()) { position = new Vector3(x, y, z) }.ToSFSObject();
	}

	/// <summary>
	/// Runs real-time frames, with the peers' events between them, until done (10 s at most)
	/// </summary>
	private static void Until(Func<bool> done)
	{
		// done is checked before each frame and once more after the loop, so running out of all
		// 300 frames fails the test.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Commands.Execute("frames 1");
			peers.ForEach(p => p.sfs.ProcessEvents());
		}
		Assert.True(done());
	}

	private static string Label(string path)
	{
		// For example, "Login Window" reads the UILabel on Network/Login Window/Label.
		return GameObject.Find("Network").transform.Find(path + "/Label").GetComponent<UILabel>().text;
	}

	private static string Chat()
	{
		return GameObject.Find("Game").GetComponent<ScreenBehavior>().chatWindow.transform.Find("Scroll View/Label").GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Plays online as the room's owner "guest" and returns a peer "Peer" in the room
	/// </summary>
	private static Peer Play()
	{
		Scene.Start("online");
		Until(() => GameObject.Find("Game") != null);
		Peer peer = new Peer(Network.serverPort, "Peer");
		// Returns only once the peer's own join reply has come, so the peer is in the room.
		peer.Take("joinRoom");
		return peer;
	}

	[Fact]
	public void PlayFetchesThePasswordThenJoinsAndLoadsTheRoomsSeedAndUpdates()
	{
		ISFSObject room = null;
		UserEndpoint signIn = new UserEndpoint(0, true);
		// The setup runs before Play. A Builder peer therefore joins "guest" and builds a Brick
		// first, then joins again to read the room's data. The sign-in endpoint made here with (0,
		// true) replaces, as the HTTP proxy, the one Scene.Start made.
		Scene.Start("online", n =>
		{
			signIn.Start();
			HttpClient.DefaultProxy = new WebProxy("http://localhost:" + signIn.Port);
			Peer builder = new Peer(n.serverPort, "Builder");
			builder.Take("joinRoom");
			builder.Send("buildBlock", o => o.PutSFSObject("block", Block(10, 10, 50, BlockType.Brick).ToSFSObject()));
			builder.Send("joinRoom", o => o.PutUtfString("roomName", "guest"));
			room = builder.Take("joinRoom");
		});
		List<string> messages = new List<string> { Label("Login Window") };
		Until(() =>
		{
			// A text is added only when it changes, so the list holds each distinct login message
			// once and in order.
			if (messages.Last() != Label("Login Window"))
			{
				messages.Add(Label("Login Window"));
			}
			return GameObject.Find("Game") != null;
		});
		signIn.Stop();
		Assert.Equal(new[] { "Connecting to server...", "Joining...", "Loading..." }, messages);
		Assert.Equal(UserEndpoint.Password("example-access-token"), Network.userPassword);
		Assert.True(Network.GetComponent<NetworkGUIBehavior>().permissionSetting);
		// The game must have taken its seed from the room, and the Builder's Brick must have
		// reached its world.
		Assert.Equal(room.GetInt("worldSeed"), Network.worldSeed);
		Assert.Equal(BlockType.Brick, WorldBehavior.world.GetBlockType(10, 10, 50));
		Assert.Null(GameObject.Find("Network/Login Window"));
	}

	[Fact]
	public void PlayersSpawnMoveAndLeaveOnTheOtherClient()
	{
		Peer peer = Play();
		peer.Send("spawnPlayer", o => o.PutSFSObject("transform", At(5f, 40f, 6f)));
		Until(() => Network.networkPlayers.Count == 1);
		NetworkPlayerBehavior other = Network.networkPlayers.Values.Single();
		Assert.Equal(new Vector3(5f, 40f, 6f), other.transform.position);
		Assert.Contains("Peer has joined.", Chat());
		peer.Send("sendTransform", o => o.PutSFSObject("transform", At(7f, 41f, 8f)));
		// == on Vector3 tolerates differences under 1e-5, so positions sent over the network
		// match.
		Until(() => other.transform.position == new Vector3(7f, 41f, 8f));

		Transform player = GameObject.Find("Player").transform;
		ISFSObject spawn = peer.Take("spawnPlayer");
		// "Guest" is the displayName that Scene.Start gives the game.
		Assert.Equal("Guest", spawn.GetUtfString("displayName"));
		Assert.Equal(player.position, new NetworkTransform(spawn.GetSFSObject("transform")).position);
		player.position += new Vector3(1f, 0f, 2f);
		// Moving the player must make the game send a sendTransform carrying the new position.
		Assert.Equal(player.position, new NetworkTransform(peer.Take("sendTransform").GetSFSObject("transform")).position);

		peer.sfs.Disconnect();
		Until(() => Network.networkPlayers.Count == 0);
		Assert.Contains("Peer has left.", Chat());
		// The other player's object is looked up by its name and must have been destroyed.
		Assert.Null(GameObject.Find(other.name));
	}

	[Fact]
	public void BlocksBuiltOrMinedReachTheOtherClientAndLaterJoiners()
	{
		Peer peer = Play();
		// A clear cell in front of the player, with a Stone behind it for the tap's ray to hit.
		World world = WorldBehavior.world;
		// The cell is one below the player's height; with the player at y = 40.3, z is 39.
		int z = (int)GameObject.Find("Player").transform.position.y - 1;
		world.SetBlockType(128, 129, z + 1, BlockType.Air);
		world.SetBlockType(128, 129, z, BlockType.Air);
		world.SetBlockType(128, 130, z, BlockType.Stone);
		Commands.Execute("send GUI ActivateBlock Plank");
		Commands.Execute("frames 20");
		Commands.Execute("tap 480 320");
		NetworkBlockUpdate built = new NetworkBlockUpdate(peer.Take("addBlock"));
		// The built Plank must reach the peer as addBlock and also be set in the local world.
		Assert.Equal((new IntVector3(128, 129, z), BlockType.Plank), (built.coords[0], built.blockType));
		Assert.Equal(BlockType.Plank, world.GetBlockType(128, 129, z));
		Commands.Execute("send GUI ActivateDestroy");
		Commands.Execute("frames 20");
		Commands.Execute("tap 480 320");
		NetworkBlockUpdate mined = new NetworkBlockUpdate(peer.Take("removeBlock"));
		Assert.Equal((new IntVector3(128, 129, z), BlockType.Air), (mined.coords[0], mined.blockType));

		peer.Send("buildBlock", o => o.PutSFSObject("block", Block(21, 20, 50, BlockType.Brick).ToSFSObject()));
		Until(() => world.GetBlockType(21, 20, 50) == BlockType.Brick);
		peer.Send("mineBlock", o =>
		{
			o.PutSFSObject("block", Block(21, 20, 50, BlockType.Brick).ToSFSObject());
			o.PutByte("fillType", (byte)BlockType.Air);
		});
		Until(() => world.GetBlockType(21, 20, 50) == BlockType.Air);

		ISFSArray updates = new Peer(Network.serverPort, "Late").Take("joinRoom").GetSFSArray("worldData");
		BlockType[] types = Enumerable.Range(0, updates.Size()).Select(i => new NetworkBlockUpdate(updates.GetSFSObject(i)).blockType).ToArray();
		// The late joiner receives every update in the order made: the Plank, its mining to Air,
		// the peer's Brick and its mining to Air. The room therefore keeps each change, not only
		// the final state of each cell.
		Assert.Equal(new[] { BlockType.Plank, BlockType.Air, BlockType.Brick, BlockType.Air }, types);
	}

	[Fact]
	public void ChatGoesBothWaysWithTheSendersName()
	{
		Peer peer = Play();
		peer.Send("spawnPlayer", o => o.PutSFSObject("transform", At(5f, 40f, 6f)));
		peer.Send("sendChat", o => o.PutUtfString("message", "hello"));
		// The sender's name is followed by NGUI's "[-]" tag, which ends its colour.
		Until(() => Chat().Contains("Peer:[-] hello"));
		Commands.Execute("send NGUI/Navigation Panel/Chat Button OnClick");
		// The chat button opens the window, then "hi" is submitted to its Input.
		Commands.Execute("send NGUI/Chat Window/Input Submit hi");
		Assert.Contains("Guest:[-] hi", Chat());
		ISFSObject chat = peer.Take("sendChat");
		// The userId on the game's chat must match the one in the game's own spawnPlayer, so the
		// peer can tell who sent it.
		Assert.Equal(("hi", peer.Take("spawnPlayer").GetInt("userId")), (chat.GetUtfString("message"), chat.GetInt("userId")));
	}

	[Fact]
	public void TheOwnersPermissionGivesOthersTheItemBarWhileItLasts()
	{
		// The game logs in as "visitor", not as the owner "guest", so it starts with no Item Bar.
		Scene.Start("online", n => n.userName = "visitor");
		Until(() => GameObject.Find("Game") != null);
		Commands.Execute("frames 1");
		Assert.Null(GameObject.Find("Item Bar"));
		Peer owner = new Peer(Network.serverPort, "guest");
		owner.Take("joinRoom");
		owner.Send("setPermission", o => o.PutBool("permission", true));
		Until(() => Chat().Contains("Editing has been enabled."));
		Commands.Execute("frames 1");
		Assert.NotNull(GameObject.Find("Item Bar"));
		owner.Send("setPermission", o => o.PutBool("permission", false));
		Until(() => GameObject.Find("Item Bar") == null);
		Assert.Contains("Editing has been disabled.", Chat());
	}

	[Fact]
	public void ServerTimeSetsTheTimeOfDayAndTheSkyColour()
	{
		Play();
		TimeBehavior time = GameObject.Find("Game").GetComponent<TimeBehavior>();
		Until(() => time.hour != 0f);
		// The expected hour is the Unix time in seconds, taken modulo dayLength and scaled to 24.
		// With dayLength 1200 and 300 s into the cycle, it gives 6.0. The check allows the game's
		// hour to lag by up to 0.02 h, counting across midnight.
		double hour = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0 % time.dayLength / time.dayLength * 24.0;
		Assert.InRange((hour - time.hour + 24.0) % 24.0, 0.0, 0.02);
		Material sky = GameObject.Find("Ocean Floor").renderer.sharedMaterial;
		time.ProcessServerTime(0);
		Assert.Equal(time.nightColor.ToString(), sky.GetColor("_Color").ToString());
		// dayLength × 500 ms is half of a day of dayLength seconds; ProcessServerTime(0) is taken
		// as night. Colours are compared through ToString, to three decimals.
		time.ProcessServerTime((long)(time.dayLength * 500));
		Assert.Equal(time.dayColor.ToString(), sky.GetColor("_Color").ToString());
	}

	[Fact]
	public void ALoginRefusedTwiceShowsTheServerIsBusyWithTheMainMenu()
	{
		// A peer logs in as "guest" first, so the game's own login as "guest" is refused. The test
		// expects the busy alert and retryCount back at 0.
		Scene.Start("online", n => new Peer(n.serverPort, "guest").Take("joinRoom"));
		Until(() => Label("Alert Window") != "");
		Assert.Equal("Server is busy or full. Try again later.", Label("Alert Window"));
		Assert.Equal(0, Network.retryCount);
		Assert.NotNull(GameObject.Find("Network/Main Menu"));
	}

	[Fact]
	public void AFailedJoinDisconnects()
	{
		// An empty room name makes the join fail, which must lead to the Disconnection level.
		Scene.Start("online", n => n.roomName = "");
		Until(() => Label("Alert Window") != "");
		Assert.Equal("Failed to join.", Label("Alert Window"));
		Assert.Equal("Disconnection", Application.loadedLevelName);
	}

	[Fact]
	public void ALostConnectionDisconnectsAndNoServerMeansUnableToConnect()
	{
		// A server of the test's own, given to the game through setUp, so the test can stop it
		// mid-game.
		GameServer server = new GameServer(0);
		server.Start();
		Scene.Start("online", n => n.serverPort = server.Port);
		Until(() => GameObject.Find("Game") != null);
		server.Stop();
		Until(() => Label("Alert Window") != "");
		Assert.Equal("Connection was lost.", Label("Alert Window"));
		Assert.Equal("Disconnection", Application.loadedLevelName);
		Assert.Null(GameObject.Find("Game"));
		// The "state" command's text must list the main menu under Network as open.
		Assert.Contains("open Network/Main Menu\n", Commands.Execute("state"));
		Assert.NotNull(GameObject.Find("Network/Alert Window"));

		// Playing again while the server is still stopped must give the unable-to-connect alert
		// instead.
		Network.Play();
		Until(() => Label("Alert Window") != "Connection was lost.");
		Assert.Equal("Unable to connect. Try again later.", Label("Alert Window"));
		Assert.NotNull(GameObject.Find("Network/Main Menu"));
	}
}
