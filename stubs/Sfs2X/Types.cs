// Stands in for the SmartFoxServer 2X client API's small types: events, log levels, entities, bytes, disconnection reasons.
using System.Collections.Generic;

namespace Sfs2X.Core
{
	/// <summary>Handles an event.</summary>
	public delegate void EventListenerDelegate(BaseEvent evt);

	/// <summary>An event with its arguments.</summary>
	public class BaseEvent
	{
		internal BaseEvent(IDictionary<string, object> args)
		{
			Params = args;
		}

		/// <summary>The event's arguments by name.</summary>
		public IDictionary<string, object> Params { get; }
	}

	/// <summary>The event types.</summary>
	public static class SFSEvent
	{
		/// <summary>An extension's answer: cmd, params.</summary>
		public const string EXTENSION_RESPONSE = "extensionResponse";
		/// <summary>A connection attempt's end: success.</summary>
		public const string CONNECTION = "connection";
		/// <summary>The connection closed: reason.</summary>
		public const string CONNECTION_LOST = "connectionLost";
		/// <summary>Logged in: user.</summary>
		public const string LOGIN = "login";
		/// <summary>Login refused: errorMessage.</summary>
		public const string LOGIN_ERROR = "loginError";
		/// <summary>Another user left the room: user.</summary>
		public const string USER_EXIT_ROOM = "userExitRoom";
		/// <summary>InitUDP's end: success.</summary>
		public const string UDP_INIT = "udpInit";
	}
}

namespace Sfs2X.Logging
{
	/// <summary>Log levels, lowest first.</summary>
	public enum LogLevel
	{
		/// <summary>Steps of the connection.</summary>
		DEBUG,
		/// <summary>Failures.</summary>
		WARN
	}
}

namespace Sfs2X.Entities
{
	/// <summary>A logged-in user.</summary>
	public class User
	{
		/// <summary>Makes a user.</summary>
		public User(int id, string name)
		{
			Id = id;
			Name = name;
		}

		/// <summary>The server's id of the user.</summary>
		public int Id { get; }
		/// <summary>The login name.</summary>
		public string Name { get; }
	}

	/// <summary>A room; requests here go to the user's room when none is named.</summary>
	public class Room
	{
	}
}

namespace Sfs2X.Util
{
	/// <summary>Bytes as a value.</summary>
	public class ByteArray
	{
		/// <summary>Wraps the bytes.</summary>
		public ByteArray(byte[] bytes)
		{
			Bytes = bytes;
		}

		/// <summary>The bytes.</summary>
		public byte[] Bytes { get; }
	}

	/// <summary>Reasons in CONNECTION_LOST.</summary>
	public static class ClientDisconnectionReason
	{
		/// <summary>The client called Disconnect.</summary>
		public const string MANUAL = "manual";
		/// <summary>The server or the network closed the connection.</summary>
		public const string UNKNOWN = "unknown";
	}
}
