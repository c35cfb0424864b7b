using UnityEngine;

/// <summary>
/// The app store's events ("StoreEvents", kept across levels): buying premium
/// </summary>
public class StoreBehavior : MonoBehaviour
{
	/// <summary>
	/// Asks the billing service for premium; only a paid purchase grants it and unlocks the game
	/// </summary>
	public void BuyPremium()
	{
		if (Billing.BillingService.Purchase("premium"))
		{
			NetworkHelper.networkScript.GrantPremium();
			GameObject.Find("Game").GetComponent<ScreenBehavior>().ActivatePremium();
		}
	}
}
