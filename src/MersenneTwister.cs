/// <summary>
/// MT19937 random number generator: the world's random numbers
/// </summary>
public class MersenneTwister
{
	private uint[] state = new uint[624];

	/// <summary>
	/// Next state word to temper; 624 means the state must be twisted first
	/// </summary>
	private int index = 624;

	/// <summary>
	/// Seeds the state as the reference init_genrand does
	/// </summary>
	public MersenneTwister(int seed)
	{
		state[0] = (uint)seed;
		for (int i = 1; i < 624; i++)
		{
			state[i] = 1812433253u * (state[i - 1] ^ (state[i - 1] >> 30)) + (uint)i;
		}
	}

	/// <summary>
	/// Gets the next 32-bit number
	/// </summary>
	public uint NextUInt()
	{
		if (index == 624)
		{
			for (int i = 0; i < 624; i++)
			{
				uint y = (state[i] & 0x80000000u) | (state[(i + 1) % 624] & 0x7fffffffu);
				state[i] = state[(i + 397) % 624] ^ (y >> 1) ^ ((y & 1) * 0x9908b0dfu);
			}
			index = 0;
		}
		uint x = state[index++];
		x ^= x >> 11;
		x ^= (x << 7) & 0x9d2c5680u;
		x ^= (x << 15) & 0xefc60000u;
		return x ^ (x >> 18);
	}

	/// <summary>
	/// Gets a number from 0 up to but not including maxValue
	/// </summary>
	public int Next(int maxValue)
	{
		return (int)(NextUInt() % (uint)maxValue);
	}
}
