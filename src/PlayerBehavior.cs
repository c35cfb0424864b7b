using UnityEngine;

/// <summary>
/// The player: spawned on the ground at the middle of the world; online it tells the server
/// where it is
/// </summary>
public class PlayerBehavior : MonoBehaviour
{
	/// <summary>
	/// Seconds standing still between keep-alives
	/// </summary>
	public float keepAliveInterval = 1f;

	private NetworkBehavior networkScript;
	private Vector3 sentPosition;
	private float stillTime;

	/// <summary>
	/// Stands the player on the ground at the middle of the world and, online, announces it
	/// </summary>
	public void SpawnPlayer()
	{
		World world = World.gameInstance;
		int x = world.blocksWide / 2;
		int y = world.blocksDeep / 2;
		// The box is two high around the position, so it stands 2 above the ground block's bottom.
		transform.position = new Vector3(x + 0.5f, world.heightMap[x, y] + 2f, y + 0.5f);
		sentPosition = transform.position;
		networkScript = NetworkHelper.networkScript;
		if (networkScript != null && networkScript.gameMode != GameMode.SinglePlayer)
		{
			networkScript.SpawnPlayer(new NetworkTransform(transform));
		}
		else
		{
			networkScript = null;
		}
	}

	private void Update()
	{
		if (networkScript == null)
		{
			return;
		}
		stillTime += Time.deltaTime;
		if (transform.position != sentPosition)
		{
			sentPosition = transform.position;
			stillTime = 0f;
			networkScript.SendTransform(new NetworkTransform(transform));
		}
		else if (stillTime >= keepAliveInterval)
		{
			stillTime = 0f;
			networkScript.SendKeepAlive();
		}
	}
}
