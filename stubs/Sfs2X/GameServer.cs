// Stands in for a SmartFoxServer 2X with the game's extension: an in-process server on loopback.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
using static Sfs2X.Entities.Data.SFSObject;

namespace Sfs2X.Server;

/// <summary>The game server: logins, and rooms by name with a seed, block updates and users.</summary>
public class GameServer
{
	class Session
	{
		public TcpClient Tcp;
		public User User;
		public string DisplayName;
		public GameRoom Room;
		public ISFSObject Transform;
	}

	class GameRoom
	{
		public string Name;
		public int Seed;
		public bool Permission;
		public SFSArray Updates = new SFSArray();
		public List<Session> Users = new List<Session>();
	}

	readonly TcpListener listener;
	readonly List<Session> sessions = new List<Session>();
	readonly Dictionary<string, GameRoom> rooms = new Dictionary<string, GameRoom>();
	readonly Random random = new Random();
	int lastId;
	bool stopped;

	/// <summary>Makes a server for 127.0.0.1 on the port (0: any free one).</summary>
	public GameServer(int port)
	{
		listener = new TcpListener(IPAddress.Loopback, port);
	}

	/// <summary>The port listened on, once started.</summary>
	public int Port => ((IPEndPoint) listener.LocalEndpoint).Port;

	/// <summary>Starts listening; each client is served on its own thread.</summary>
	public void Start()
	{
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	/// <summary>Stops listening and closes every client's connection.</summary>
	public void Stop()
	{
		listener.Stop();
		lock (sessions)
		{
			stopped = true;
			sessions.ForEach(s => s.Tcp.Close());
		}
	}

	void Accept()
	{
		try
		{
			while (true)
			{
				Session s = new Session { Tcp = listener.AcceptTcpClient() };
				lock (sessions)
				{
					if (stopped)
					{
						s.Tcp.Close();
						return;
					}
					sessions.Add(s);
				}
				new Thread(() => Serve(s)) { IsBackground = true }.Start();
			}
		}
		catch (Exception)
		{
			// The listener has stopped.
		}
	}

	void Serve(Session s)
	{
		try
		{
			while (true)
			{
				SFSObject m = SFSObject.Receive(s.Tcp.GetStream());
				lock (sessions)
				{
					Handle(s, m);
				}
			}
		}
		catch (Exception)
		{
			// Closed, or a message that made no sense: either ends the session.
		}
		lock (sessions)
		{
			Leave(s);
			sessions.Remove(s);
		}
		s.Tcp.Close();
	}

	void Handle(Session s, SFSObject m)
	{
		ISFSObject p = m.GetSFSObject("p") ?? new SFSObject();
		string name = m.GetUtfString("user");
		if (m.GetUtfString("a") == "login")
		{
			if (s.User != null || sessions.Exists(o => o.User?.Name == name))
			{
				Send(s, Of(("a", "loginError"), ("errorMessage", "Already logged in: " + name)));
				return;
			}
			s.User = new User(++lastId, name);
			s.DisplayName = p.GetUtfString("displayName");
			Send(s, Of(("a", "login"), ("id", s.User.Id), ("name", name)));
			return;
		}
		GameRoom room = s.Room;
		string cmd = m.GetUtfString("cmd");
		if (s.User == null || (room == null && cmd != "joinRoom"))
		{
			return;
		}
		switch (cmd)
		{
			case "joinRoom":
				Join(s, p.GetUtfString("roomName"));
				break;
			case "buildBlock":
			case "mineBlock":
				ISFSObject block = p.GetSFSObject("block");
				ByteArray coords = block?.GetByteArray("coords");
				if (coords != null)
				{
					// A mined block is kept as its fill.
					bool mined = cmd == "mineBlock";
					block = mined ? Of(("coords", coords), ("blockType", p.GetByte("fillType"))) : block;
					room.Updates.AddSFSObject(block);
					ToOthers(s, mined ? "removeBlock" : "addBlock", block);
				}
				break;
			case "spawnPlayer":
				// The clock follows the join once the client has loaded its level and spawned.
				if (s.Transform == null)
				{
					Send(s, Ext("serverTime", Of(("time", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()))));
				}
				s.Transform = p.GetSFSObject("transform");
				// The newcomer and those already spawned see each other once.
				room.Users.FindAll(o => o != s && o.Transform != null).ForEach(o =>
				{
					Send(o, Ext("spawnPlayer", Spawn(s)));
					Send(s, Ext("spawnPlayer", Spawn(o)));
				});
				break;
			case "sendTransform":
				s.Transform = p.GetSFSObject("transform");
				ToOthers(s, "sendTransform", Of(("userId", s.User.Id), ("transform", s.Transform)));
				break;
			case "sendChat":
				// Only those who have spawned know the sender.
				ISFSObject chat = Of(("userId", s.User.Id), ("message", p.GetUtfString("message")));
				room.Users.FindAll(o => o != s && o.Transform != null).ForEach(o => Send(o, Ext("sendChat", chat)));
				break;
			case "setPermission":
				if (s.User.Name == room.Name)
				{
					room.Permission = p.GetBool("permission");
					ToOthers(s, "setPermission", Of(("permission", room.Permission)));
				}
				break;
		}
	}

	void Join(Session s, string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			Send(s, Ext("joinRoom", Of(("success", false))));
			return;
		}
		Leave(s);
		if (!rooms.TryGetValue(name, out GameRoom room))
		{
			rooms[name] = room = new GameRoom { Name = name, Seed = random.Next(1, 10000) };
		}
		room.Users.Add(s);
		s.Room = room;
		Send(s, Ext("joinRoom", Of(("success", true), ("worldSeed", room.Seed), ("worldData", room.Updates), ("permission", room.Permission))));
	}

	void Leave(Session s)
	{
		if (s.Room != null)
		{
			s.Room.Users.Remove(s);
			s.Room.Users.ForEach(o => Send(o, Of(("a", "exit"), ("id", s.User.Id), ("name", s.User.Name))));
			s.Room = null;
			s.Transform = null;
		}
	}

	SFSObject Spawn(Session s) => Of(("userId", s.User.Id), ("displayName", s.DisplayName), ("transform", s.Transform));

	static SFSObject Ext(string cmd, ISFSObject p) => Of(("a", "ext"), ("cmd", cmd), ("p", p));

	void ToOthers(Session s, string cmd, ISFSObject p) => s.Room.Users.FindAll(o => o != s).ForEach(o => Send(o, Ext(cmd, p)));

	static void Send(Session to, SFSObject m)
	{
		try
		{
			m.Send(to.Tcp.GetStream());
		}
		catch (Exception)
		{
			// Its own thread ends the session.
			to.Tcp.Close();
		}
	}
}
