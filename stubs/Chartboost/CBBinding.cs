// Stand-in for the Chartboost ad SDK: no ad is ever showing, so it never takes the back button.
namespace Chartboost
{
	public class CBBinding
	{
		public static bool onBackPressed()
		{
			return false;
		}
	}
}
