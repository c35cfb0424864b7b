/*
 * Finds the object named "Network" on every access and returns its NetworkBehavior, or null when
 * no such object exists.
 */
using UnityEngine;

public class NetworkHelper
{
	public static NetworkBehavior networkScript
	{
		get
		{
			GameObject networkObject = GameObject.Find("Network");
			if (networkObject == null)
			{
				return null;
			}
			return networkObject.GetComponent<NetworkBehavior>();
		}
	}
}
