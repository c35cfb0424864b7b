// Stands in for the SmartFoxServer 2X client API: a TCP client of GameServer whose events wait for ProcessEvents.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Logging;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X;

/// <summary>A connection to the game server.</summary>
public class SmartFox
{
	readonly ConcurrentQueue<(string type, BaseEvent evt)> queue = new ConcurrentQueue<(string, BaseEvent)>();
	readonly Dictionary<string, EventListenerDelegate> listeners = new Dictionary<string, EventListenerDelegate>();
	volatile TcpClient tcp;

	/// <summary>Whether the connection is open.</summary>
	public bool IsConnected => tcp != null;

	/// <summary>Whether InitUDP has succeeded.</summary>
	public bool UdpInited { get; private set; }

	/// <summary>Adds a listener for log lines of this level and above; Params["message"] is the line.</summary>
	public void AddLogListener(LogLevel level, EventListenerDelegate listener)
	{
		for (LogLevel l = level; l <= LogLevel.WARN; l++)
		{
			AddEventListener("log" + l, listener);
		}
	}

	/// <summary>Adds a listener for an SFSEvent type.</summary>
	public void AddEventListener(string type, EventListenerDelegate listener)
	{
		listeners.TryGetValue(type, out EventListenerDelegate old);
		listeners[type] = old + listener;
	}

	/// <summary>Removes every listener.</summary>
	public void RemoveAllEventListeners() => listeners.Clear();

	/// <summary>Hands the events queued so far to their listeners on the calling thread; later ones wait for the next call.</summary>
	public void ProcessEvents()
	{
		for (int n = queue.Count; n > 0 && queue.TryDequeue(out (string type, BaseEvent evt) e); n--)
		{
			if (listeners.TryGetValue(e.type, out EventListenerDelegate listener))
			{
				listener(e.evt);
			}
		}
	}

	/// <summary>Connects in the background; then a CONNECTION event tells whether it succeeded.</summary>
	public void Connect(string host, int port)
	{
		if (IsConnected)
		{
			Log("Already connected", LogLevel.WARN);
			return;
		}
		Log("Connecting to " + host + ":" + port);
		new Thread(() => Run(host, port)) { IsBackground = true }.Start();
	}

	/// <summary>Closes the connection; then a CONNECTION_LOST event with the reason MANUAL.</summary>
	public void Disconnect() => Close(tcp, ClientDisconnectionReason.MANUAL);

	/// <summary>Sends a request to the server.</summary>
	public void Send(IRequest request)
	{
		TcpClient c = tcp;
		if (c == null)
		{
			Log("Not connected", LogLevel.WARN);
			return;
		}
		try
		{
			request.Message.Send(c.GetStream());
		}
		catch (Exception e)
		{
			Log("Send failed: " + e.Message, LogLevel.WARN);
			Close(c, ClientDisconnectionReason.UNKNOWN);
		}
	}

	/// <summary>Readies UDP requests (they go over TCP here); then a UDP_INIT event.</summary>
	public void InitUDP(string host, int port)
	{
		UdpInited = IsConnected;
		Queue(SFSEvent.UDP_INIT, ("success", UdpInited));
	}

	void Run(string host, int port)
	{
		TcpClient c = new TcpClient();
		try
		{
			c.Connect(host, port);
		}
		catch (SocketException e)
		{
			c.Dispose();
			Log("Connection failed: " + e.Message, LogLevel.WARN);
			Queue(SFSEvent.CONNECTION, ("success", false));
			return;
		}
		tcp = c;
		Log("Connected");
		Queue(SFSEvent.CONNECTION, ("success", true));
		try
		{
			while (true)
			{
				Receive(SFSObject.Receive(c.GetStream()));
			}
		}
		catch (Exception e)
		{
			Log("Connection ended: " + e.Message);
		}
		Close(c, ClientDisconnectionReason.UNKNOWN);
	}

	// Turns a server message into an event.
	void Receive(SFSObject m)
	{
		User user = new User(m.GetInt("id"), m.GetUtfString("name"));
		switch (m.GetUtfString("a"))
		{
			case "ext":
				Queue(SFSEvent.EXTENSION_RESPONSE, ("cmd", m.GetUtfString("cmd")), ("params", m.GetSFSObject("p") ?? new SFSObject()));
				break;
			case "login":
				Log("Logged in as " + user.Name);
				Queue(SFSEvent.LOGIN, ("user", user));
				break;
			case "loginError":
				Queue(SFSEvent.LOGIN_ERROR, ("errorMessage", m.GetUtfString("errorMessage")));
				break;
			case "exit":
				Queue(SFSEvent.USER_EXIT_ROOM, ("user", user));
				break;
		}
	}

	// Closes c if it is still the connection, and tells why.
	void Close(TcpClient c, string reason)
	{
		lock (queue)
		{
			if (c == null || c != tcp)
			{
				return;
			}
			tcp = null;
			UdpInited = false;
		}
		c.Close();
		Log("Disconnected: " + reason);
		Queue(SFSEvent.CONNECTION_LOST, ("reason", reason));
	}

	void Log(string message, LogLevel level = LogLevel.DEBUG) => Queue("log" + level, ("message", message));

	void Queue(string type, params (string key, object value)[] pairs)
	{
		Dictionary<string, object> args = new Dictionary<string, object>();
		foreach ((string key, object value) in pairs)
		{
			args[key] = value;
		}
		queue.Enqueue((type, new BaseEvent(args)));
	}
}
