/*
 * Builds a bare scene by hand, with GUI and NGUI cameras and one TouchLogic control. It feeds that
 * control single-finger touches frame by frame and counts OnTap calls, which must rise only for a
 * short touch that barely moves.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// TouchLogic on a full-screen GUITexture telling a tap from a drag and from a long press
/// </summary>
public class TouchLogicTests
{
	private class TapCounter : TouchLogic
	{
		public int taps;

		public override void OnTap(Touch touch)
		{
			taps++;
		}
	}

	private static void Frame(TouchPhase phase, float x, float y)
	{
		Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(x, y), phase = phase } };
		Engine.RunFrame();
	}

	[Fact]
	public void OnlyAShortStillTouchIsATap()
	{
		Engine.Quit();
		foreach (string layer in new[] { "GUI", "NGUI" })
		{
			GameObject camera = new GameObject("Camera");
			camera.AddComponent<Camera>();
			camera.transform.parent = new GameObject(layer).transform;
		}
		GameObject control = new GameObject("Control");
		// A component added to an inactive object does not wake until the object is activated, so
		// TapCounter starts with its GUITexture and position already set.
		control.SetActive(false);
		control.AddComponent<GUITexture>();
		control.transform.position = new Vector3(0.5f, 0.5f, 0f);
		TapCounter counter = control.AddComponent<TapCounter>();
		control.SetActive(true);

		Frame(TouchPhase.Began, 100, 100);
		Frame(TouchPhase.Ended, 105, 95);
		Assert.Equal(1, counter.taps);

		Frame(TouchPhase.Began, 100, 100);
		Frame(TouchPhase.Moved, 110, 100);
		Frame(TouchPhase.Ended, 115, 100);
		// Moving 10 and then 15 pixels makes a drag, so the count stays 1.
		Assert.Equal(1, counter.taps);

		Frame(TouchPhase.Began, 100, 100);
		for (int i = 0; i < 40; i++)
		{
			Frame(TouchPhase.Stationary, 100, 100);
		}
		Frame(TouchPhase.Ended, 100, 100);
		// Forty still frames make a long press, not a tap.
		Assert.Equal(1, counter.taps);
		Engine.Quit();
	}
}
