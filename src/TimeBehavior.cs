using UnityEngine;

public class TimeBehavior : MonoBehaviour
{
	public void ProcessServerTime(long time)
	{
	}
}
