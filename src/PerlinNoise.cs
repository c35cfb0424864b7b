using System;

/// <summary>
/// Seeded 2D gradient noise for the terrain
/// </summary>
public class PerlinNoise
{
	/// <summary>
	/// Shuffled lattice hashes, repeated once so that lookups need no wrapping
	/// </summary>
	private int[] permutation = new int[512];

	/// <summary>
	/// Shuffles the lattice hashes with the seed's random numbers
	/// </summary>
	public PerlinNoise(int seed)
	{
		MersenneTwister random = new MersenneTwister(seed);
		for (int i = 0; i < 256; i++)
		{
			permutation[i] = i;
		}
		for (int i = 255; i > 0; i--)
		{
			int j = random.Next(i + 1);
			int swap = permutation[i];
			permutation[i] = permutation[j];
			permutation[j] = swap;
		}
		Array.Copy(permutation, 0, permutation, 256, 256);
	}

	/// <summary>
	/// Gets the noise at the specified point: between -1 and 1, and 0 on whole coordinates
	/// </summary>
	public float Noise(float x, float y)
	{
		int xi = (int)Math.Floor(x);
		int yi = (int)Math.Floor(y);
		x -= xi;
		y -= yi;
		int a = permutation[xi & 255] + (yi & 255);
		int b = permutation[(xi & 255) + 1] + (yi & 255);
		float u = Fade(x);
		float bottom = Lerp(Gradient(permutation[a], x, y), Gradient(permutation[b], x - 1, y), u);
		float top = Lerp(Gradient(permutation[a + 1], x, y - 1), Gradient(permutation[b + 1], x - 1, y - 1), u);
		return Lerp(bottom, top, Fade(y));
	}

	/// <summary>
	/// Dot product of the offset with one of eight gradients: the diagonals and the axes
	/// </summary>
	private static float Gradient(int hash, float x, float y)
	{
		switch(hash & 7)
		{
		case 0:
			return x + y;
		case 1:
			return y - x;
		case 2:
			return x - y;
		case 3:
			return -x - y;
		case 4:
			return x;
		case 5:
			return -x;
		case 6:
			return y;
		default:
			return -y;
		}
	}

	/// <summary>
	/// Smooths t so that the noise has no creases at the cell edges
	/// </summary>
	private static float Fade(float t)
	{
		return t * t * t * (t * (t * 6 - 15) + 10);
	}

	private static float Lerp(float a, float b, float t)
	{
		return a + t * (b - a);
	}
}
