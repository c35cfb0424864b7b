using UnityEngine;
using Sfs2X.Entities.Data;

/// <summary>
/// A player's position as it is sent to and received from the server
/// </summary>
public class NetworkTransform
{
	public Vector3 position;

	public NetworkTransform(ISFSObject data)
	{
		position = new Vector3(data.GetFloat("x"), data.GetFloat("y"), data.GetFloat("z"));
	}

	public NetworkTransform(Transform transform)
	{
		position = transform.position;
	}

	public ISFSObject ToSFSObject()
	{
		ISFSObject data = new SFSObject();
		data.PutFloat("x", position.x);
		data.PutFloat("y", position.y);
		data.PutFloat("z", position.z);
		return data;
	}
}
