/*
 * Turns Unity touch input into empty virtual callbacks for subclasses. Update lazily caches all
 * GUITextures and the GUI and NGUI cameras in statics shared by every instance. It then filters
 * each touch through HitTest, and touches that pass drive the plain callbacks and a tap detector
 * kept in the lastTap fields. Every touch, hit or not, also drives the Anywhere callbacks.
 */
using UnityEngine;

public class TouchLogic : MonoBehaviour 
{
	
	protected static Camera guiCamera;
	protected static Camera nguiCamera;
	protected static bool guiInitiated;
	protected float lastTapTime;
	protected Vector2 lastTapPosition;
	/// <summary>
	/// Seconds the tracked finger may be held, counted only on Stationary and Moved frames that
	/// pass HitTest, before the tap is dropped.
	/// </summary>
	protected float tapTimeThreshold = 1.0f;
	/// <summary>
	/// -1 means no tap is being tracked.
	/// </summary>
	protected int lastTapFingerId = -1;
	
	protected static GUITexture[] guis = null;
	
	/// <summary>
	/// Passes only when this object's GUITexture is hit, no other hit GUITexture has a larger z,
	/// and rays from both cameras hit no collider. Its own texture is also in guis but has an equal
	/// z, so it never rejects itself.
	/// </summary>
	protected virtual bool HitTest(Touch touch)
	{
		if (guiTexture == null || !guiTexture.HitTest(touch.position))
		{
			return false;
		}
		
		float z = guiTexture.transform.position.z;
		
		foreach (GUITexture g in guis)
		{
			if (g.HitTest(touch.position))
			{
				if (g.transform.position.z > z)
				{
					return false;
				}
			}
		}
				
		RaycastHit hit;
		
		if (Physics.Raycast(guiCamera.ScreenPointToRay(touch.position), out hit))
		{
			return false;
		}
		
		if (Physics.Raycast(nguiCamera.ScreenPointToRay(touch.position), out hit))
		{
			return false;
		}
		
		return true;
	}
	
	public void OnDestroy()
	{
		// Clearing the shared flag makes the next Update of any instance redo the lookup of
		// textures and cameras.
		guiInitiated = false;
	}
		
	public virtual void Update()
	{
		if (!guiInitiated)
		{
			guis = FindObjectsOfType(typeof(GUITexture)) as GUITexture[];
			
			guiCamera = GameObject.Find("GUI/Camera").GetComponent<Camera>();
			nguiCamera = GameObject.Find("NGUI/Camera").GetComponent<Camera>();
			
			guiInitiated = true;
		}
		
		if (Input.touches.Length <= 0)
		{
			OnNoTouches();
		}
		else
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				
				if (HitTest(touch))
				{
					switch (touch.phase) 
					{
		                case TouchPhase.Began:
		     				lastTapFingerId = touch.fingerId;
		     				lastTapPosition = touch.position;
		                    OnTouchBegan(touch);
		                    break;
		                case TouchPhase.Stationary:
							if (touch.fingerId == lastTapFingerId)
							{
								UpdateTapState();
							}
							OnTouchStayed(touch);
							break;
		                case TouchPhase.Ended:
							if (touch.fingerId == lastTapFingerId)
							{
								// A tap needs the lift point under 10 pixels from the start on
								// both axes: a start of (100,200) and an end of (108,195) is a
								// tap, while an end of (111,200) is not. Tracking resets either
								// way.
								float tapTolerance = 10f;

								if (Mathf.Abs(touch.position.x - lastTapPosition.x) < tapTolerance)
								{
									if (Mathf.Abs(touch.position.y - lastTapPosition.y) < tapTolerance)
									{
										OnTap(touch);
									}
								}
								ResetTapState();
							}
							OnTouchEnded(touch);
							break;
		                case TouchPhase.Moved:
							if (touch.fingerId == lastTapFingerId)
							{
								UpdateTapState();
							}
							OnTouchMoved(touch);
		                    break;
					}
				}
				
				// Runs for every touch, hit or not. Canceled touches reach neither switch.
				switch (touch.phase) 
				{
	                case TouchPhase.Began:
	                    OnTouchBeganAnywhere(touch);
	                    break;
	                case TouchPhase.Stationary:
						OnTouchStayedAnywhere(touch);
						break;
	                case TouchPhase.Ended:
						OnTouchEndedAnywhere(touch);
						break;
	                case TouchPhase.Moved:
						OnTouchMovedAnywhere(touch);
	                    break;
				}
			}
		}
	}
	
	protected void UpdateTapState()
	{
		// The first call after the threshold is reached clears the finger id, so the Ended case no
		// longer matches and no tap fires.
		if (lastTapTime < tapTimeThreshold)
		{
			lastTapTime += Time.deltaTime;
		}
		else
		{
			ResetTapState();
		}
	}
	
	protected void ResetTapState()
	{
		lastTapFingerId = -1;
		lastTapTime = 0;
	}
	
	public virtual void OnNoTouches() { }
	public virtual void OnTouchBegan(Touch touch) { }
	public virtual void OnTouchStayed(Touch touch) { }
	public virtual void OnTouchEnded(Touch touch) { }
	public virtual void OnTouchMoved(Touch touch) { }
	public virtual void OnTap (Touch touch) { }
	
	public virtual void OnTouchBeganAnywhere(Touch touch) { }
	public virtual void OnTouchStayedAnywhere(Touch touch) { }
	public virtual void OnTouchEndedAnywhere(Touch touch) { }
	public virtual void OnTouchMovedAnywhere(Touch touch) { }
}
