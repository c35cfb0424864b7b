using UnityEngine;

public class StoreBehavior : MonoBehaviour
{
	public void BuyPremium()
	{
	}
}
