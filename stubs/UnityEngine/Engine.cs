// Stand-in for the Unity engine's player loop and its services: Application, Time, Input, Screen,
// PlayerPrefs, Debug, Random, Security, SystemInfo and WWW.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace UnityEngine
{
	/// <summary>
	/// The engine's frame loop, which a host runs: Start before the first Update, FixedUpdate,
	/// Update, then the frame's destroys and level load
	/// </summary>
	public static class Engine
	{
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		/// <summary>
		/// Builds the named level's objects; set by the host
		/// </summary>
		public static Action<string> levelBuilder;

		/// <summary>
		/// Exceptions thrown by scripts, which are logged and do not stop the frame
		/// </summary>
		public static int exceptionCount;

		public static void RunFrame()
		{
			Time.deltaTime = Time.fixedDeltaTime;
			Time.time += Time.deltaTime;
			Time.timeSinceLevelLoad += Time.deltaTime;
			foreach (MonoBehaviour behaviour in Running())
			{
				if (!behaviour.started)
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			}
			// Those woken during this frame start on the next one, before their first update.
			foreach (MonoBehaviour behaviour in Running().Where(b => b.started))
			{
				Call(behaviour, "FixedUpdate");
			}
			foreach (MonoBehaviour behaviour in Running().Where(b => b.started))
			{
				Call(behaviour, "Update");
			}
			Input.touches = new Touch[0];
			Input.keysUp.Clear();
			EndFrame();
		}

		/// <summary>
		/// Does the frame's destroys and loads the level that Application.LoadLevel asked for, then
		/// sends OnLevelWasLoaded(Application.loadedLevel) to the active behaviours
		/// </summary>
		public static void EndFrame()
		{
			foreach (Object obj in destroyQueue.ToList())
			{
				if (obj is GameObject)
				{
					((GameObject)obj).DestroyNow();
				}
				else if (obj is Component)
				{
					((Component)obj).DestroyNow();
					((Component)obj).gameObject.components.Remove((Component)obj);
				}
			}
			destroyQueue.Clear();
			string level = Application.pendingLevel;
			if (level != null)
			{
				Application.pendingLevel = null;
				foreach (GameObject gameObject in GameObject.sceneObjects.Where(g => g.transform.parent == null && !g.keptOnLoad && !g.isPrefab).ToList())
				{
					gameObject.DestroyNow();
				}
				Time.timeSinceLevelLoad = 0f;
				levelBuilder(level);
				foreach (MonoBehaviour behaviour in Running())
				{
					Call(behaviour, "OnLevelWasLoaded", Application.loadedLevel);
				}
			}
		}

		/// <summary>
		/// Ends the scene: OnApplicationQuit, then every object is destroyed
		/// </summary>
		public static void Quit()
		{
			foreach (MonoBehaviour behaviour in behaviours.ToList())
			{
				Call(behaviour, "OnApplicationQuit");
			}
			foreach (GameObject gameObject in GameObject.sceneObjects.Where(g => g.transform.parent == null).ToList())
			{
				gameObject.DestroyNow();
			}
			destroyQueue.Clear();
			Application.pendingLevel = null;
		}

		private static List<MonoBehaviour> Running()
		{
			return behaviours.Where(b => b.enabled && !b.destroyed && b.gameObject.activeInHierarchy).ToList();
		}

		/// <summary>
		/// The named instance method of the type or its base classes, private ones included
		/// </summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			string key = type.FullName + "." + name + "/" + parameterCount;
			MethodInfo method;
			if (!methods.TryGetValue(key, out method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
				}
				methods[key] = method;
			}
			return method;
		}

		internal static void Call(MonoBehaviour behaviour, string name, params object[] args)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), name, args.Length);
			if (method != null && !behaviour.destroyed)
			{
				Invoke(behaviour, method, args);
			}
		}

		internal static void Invoke(Component component, MethodInfo method, object[] args)
		{
			try
			{
				object result = method.Invoke(component, args);
				if (result is System.Collections.IEnumerator && component is MonoBehaviour)
				{
					((MonoBehaviour)component).StartCoroutine((System.Collections.IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				exceptionCount++;
				Debug.LogException(e.InnerException);
			}
		}
	}

	public static class Application
	{
		internal static string pendingLevel;

		public static string loadedLevelName = string.Empty;
		/// <summary>
		/// The loaded level's number in the host's list of levels
		/// </summary>
		public static int loadedLevel;
		public static bool isWebPlayer { get { return false; } }

		/// <summary>
		/// At the end of the frame, destroys what is not kept and has the host build the level
		/// </summary>
		public static void LoadLevel(string name)
		{
			pendingLevel = name;
		}
	}

	public static class Time
	{
		public static float fixedDeltaTime = 1f / 30f;
		public static float deltaTime;
		public static float time;
		public static float timeSinceLevelLoad;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended
	}

	public enum KeyCode
	{
		Escape
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	/// <summary>
	/// The touches and released keys of the current frame, which the host sets
	/// </summary>
	public static class Input
	{
		internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

		public static Touch[] touches = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return keysUp.Contains(key);
		}

		public static void ReleaseKey(KeyCode key)
		{
			keysUp.Add(key);
		}
	}

	public static class Screen
	{
		public static int width = 960;
		public static int height = 640;
	}

	/// <summary>
	/// Preferences kept as name=value lines in a file
	/// </summary>
	public static class PlayerPrefs
	{
		public static string path = "playerprefs.txt";
		private static Dictionary<string, string> values;

		private static Dictionary<string, string> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, string>();
					if (File.Exists(path))
					{
						foreach (string line in File.ReadAllLines(path))
						{
							int split = line.IndexOf('=');
							values[line.Substring(0, split)] = line.Substring(split + 1);
						}
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Drops what was read, so the file is read again on next use
		/// </summary>
		public static void Reload()
		{
			values = null;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static string GetString(string key)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : string.Empty;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			File.WriteAllLines(path, Values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine(exception);
		}
	}

	public static class Random
	{
		private static readonly System.Random generator = new System.Random();

		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}
	}

	public static class Security
	{
		/// <summary>
		/// Only a web player needs a socket policy, so any other player goes ahead
		/// </summary>
		public static bool PrefetchSocketPolicy(string ip, int port, int timeout)
		{
			return !Application.isWebPlayer;
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get { return Environment.MachineName; }
		}
	}

	/// <summary>
	/// A download, done in the constructor through the HTTP proxy setting of the machine
	/// </summary>
	public class WWW
	{
		/// <summary>
		/// A root certificate trusted beside the system's, as one installed on the device; set by the host
		/// </summary>
		public static X509Certificate2 trustedRoot;

		public string text = string.Empty;
		public string error;

		public WWW(string url)
		{
			try
			{
				// A client of its own takes the proxy setting in force now.
				using HttpClient client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = Validate });
				HttpResponseMessage response = client.GetAsync(url).Result;
				text = response.Content.ReadAsStringAsync().Result;
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
			}
		}

		/// <summary>
		/// The system's checks, and where only the chain fails, a chain to trustedRoot instead
		/// </summary>
		private static bool Validate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors != SslPolicyErrors.RemoteCertificateChainErrors || trustedRoot == null)
			{
				return errors == SslPolicyErrors.None;
			}
			using X509Chain ownChain = new X509Chain();
			ownChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
			ownChain.ChainPolicy.CustomTrustStore.Add(trustedRoot);
			ownChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			return ownChain.Build(certificate);
		}
	}
}
