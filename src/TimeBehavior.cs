using UnityEngine;

/// <summary>
/// The time of day, taken from the server's clock, and the sky colour that follows from it
/// </summary>
public class TimeBehavior : MonoBehaviour
{
	/// <summary>
	/// Real seconds in one game day
	/// </summary>
	public float dayLength = 1440f;
	public Color dayColor = new Color(1f, 1f, 1f);
	public Color nightColor = new Color(0.2f, 0.2f, 0.35f);

	/// <summary>
	/// The hour of the day, 0 to 24
	/// </summary>
	public float hour;

	public void ProcessServerTime(long time)
	{
		hour = (float)(time / 1000.0 % dayLength / dayLength * 24.0);
		// Full daylight at noon, full night at midnight.
		float daylight = (1f - Mathf.Cos(hour / 24f * 2f * Mathf.PI)) / 2f;
		Color sky = new Color(Mathf.Lerp(nightColor.r, dayColor.r, daylight), Mathf.Lerp(nightColor.g, dayColor.g, daylight),
			Mathf.Lerp(nightColor.b, dayColor.b, daylight));
		GameObject.Find("Ocean Floor").renderer.sharedMaterial.SetColor("_Color", sky);
	}
}
