// Stands in for the SmartFoxServer 2X client API's requests: each is the message that SmartFox.Send writes.
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace Sfs2X.Requests;

/// <summary>A request to the server.</summary>
public interface IRequest
{
	// What SmartFox.Send writes.
	internal SFSObject Message { get; }
}

/// <summary>A command to the server's extension.</summary>
public class ExtensionRequest : IRequest
{
	readonly SFSObject message;

	/// <summary>Makes the command.</summary>
	public ExtensionRequest(string cmd, ISFSObject parameters) : this(cmd, parameters, null, false)
	{
	}

	/// <summary>Makes the command; the room is the user's own, and UDP goes over TCP here.</summary>
	public ExtensionRequest(string cmd, ISFSObject parameters, Room room, bool useUDP)
	{
		message = SFSObject.Of(("a", "ext"), ("cmd", cmd), ("p", parameters));
	}

	SFSObject IRequest.Message => message;
}

/// <summary>A login to a zone.</summary>
public class LoginRequest : IRequest
{
	readonly SFSObject message;

	/// <summary>Makes the login; the parameters are kept with the user.</summary>
	public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
	{
		message = SFSObject.Of(("a", "login"), ("user", userName), ("password", password), ("zone", zoneName), ("p", parameters));
	}

	SFSObject IRequest.Message => message;
}
