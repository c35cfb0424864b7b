/// <summary>
/// Seeded 2D gradient noise for the terrain
/// </summary>
public class PerlinNoise
{
	public PerlinNoise(int seed)
	{
	}
}
