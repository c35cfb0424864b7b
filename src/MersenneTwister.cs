/// <summary>
/// MT19937 random number generator: the world's random numbers
/// </summary>
public class MersenneTwister
{
	public MersenneTwister(int seed)
	{
	}
}
