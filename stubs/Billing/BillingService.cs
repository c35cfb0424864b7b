// Stand-in for the app store's billing service: no store is reached, so every purchase answers
// unpaid, unless a test's own call has set purchases paid.
namespace Billing
{
	public static class BillingService
	{
		/// <summary>
		/// Purchases answer paid; set only by tests
		/// </summary>
		public static bool paid;

		/// <summary>
		/// Buys the product; true when it was paid for
		/// </summary>
		public static bool Purchase(string productId)
		{
			return paid;
		}
	}
}
