using System;
using System.Linq;
using System.Threading;
using UnityEngine;

/// <summary>
/// The example: starts the game in a mode, then plays the input lines from standard input
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		string mode = args.Length > 0 ? args[0] : "offline";
		if (mode != "offline" && mode != "single" && mode != "online")
		{
			Console.Error.WriteLine("usage: Host offline|single|online");
			return 2;
		}
		Scene.Start(mode);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.Trim().Length > 0)
			{
				Console.WriteLine(Commands.Execute(line.Trim()));
			}
		}
		Engine.Quit();
		return Engine.exceptionCount == 0 ? 0 : 1;
	}
}

/// <summary>
/// The input lines: frames N, tap X Y, key Escape, send PATH METHOD [ARG], block X Y Z, state
/// </summary>
public static class Commands
{
	public static string Execute(string line)
	{
		string[] words = line.Split(' ');
		switch (words[0])
		{
		case "frames":
			for (int i = int.Parse(words[1]); i > 0; i--)
			{
				Frame();
			}
			return "ran " + words[1] + " frames";
		case "tap":
			Vector2 point = new Vector2(float.Parse(words[1]), float.Parse(words[2]));
			foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
			{
				Input.touches = new[] { new Touch { fingerId = 0, position = point, phase = phase } };
				Frame();
			}
			return "tapped " + point;
		case "key":
			Input.ReleaseKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
			Frame();
			return "released " + words[1];
		case "send":
			return Send(words);
		case "block":
			return Block(int.Parse(words[1]), int.Parse(words[2]), int.Parse(words[3]));
		case "state":
			return State();
		}
		return "unknown command: " + line;
	}

	/// <summary>
	/// One frame; online, frames keep to real time so that the server's answers come in between
	/// </summary>
	private static void Frame()
	{
		Engine.RunFrame();
		if (Scene.mode == "online")
		{
			Thread.Sleep((int)(Time.fixedDeltaTime * 1000));
		}
	}

	/// <summary>
	/// What a UI button does: the longest leading words that name an active object are its path
	/// </summary>
	private static string Send(string[] words)
	{
		for (int split = words.Length - 1; split > 1; split--)
		{
			GameObject target = GameObject.Find(string.Join(" ", words, 1, split - 1));
			if (target != null)
			{
				// Premium comes from the store alone, as no button of the game grants it.
				if (words[split] == "GrantPremium" || words[split] == "GenerateKey")
				{
					return "premium is granted by the store only";
				}
				string argument = split + 1 < words.Length ? string.Join(" ", words.Skip(split + 1)) : null;
				target.SendMessage(words[split], argument);
				Engine.EndFrame();
				return "sent " + words[split] + " to " + target.name;
			}
		}
		return "no such object";
	}

	private static string Block(int x, int y, int z)
	{
		World world = WorldBehavior.world;
		if (world == null)
		{
			return "no world yet";
		}
		BlockType type = world.GetBlockType(x, y, z);
		if (type == BlockType.Null)
		{
			return "block (" + x + ", " + y + ", " + z + ") is outside the world";
		}
		Block block = world.GetBlock(x, y, z);
		return "block (" + x + ", " + y + ", " + z + ") " + type + " flags " + (BlockFlag)block.flags
			+ " sky " + block.skyLightLevel + " emission " + block.emissionLightLevel;
	}

	private static string State()
	{
		string state = "level " + Application.loadedLevelName;
		GameObject player = GameObject.Find("Player");
		if (player != null)
		{
			state += "\nplayer " + player.transform.position;
		}
		GameObject gui = GameObject.Find("GUI");
		if (gui != null)
		{
			GUIBehavior guiScript = gui.GetComponent<GUIBehavior>();
			state += "\nmode " + guiScript.activeMode;
			// The bar is empty until the level's first frame, when the GUI starts.
			if (guiScript.activeMode == GUIMode.Build && guiScript.activeIndex >= 0 && Time.timeSinceLevelLoad > 0f)
			{
				state += " block " + guiScript.activeBlockType;
			}
		}
		string[] windows = { "GUI/Inventory", "NGUI/Game Menu", "NGUI/Chat Window", "NGUI/Premium Window", "Network/Main Menu", "Network/Login Window" };
		state += "\nopen " + string.Join(", ", windows.Where(w => GameObject.Find(w) != null));
		GameObject chatBox = GameObject.Find("NGUI/Chat Box/Container/Label");
		if (chatBox != null)
		{
			state += "\nchat " + chatBox.GetComponent<UILabel>().text.Replace("\n", " | ");
		}
		GameObject network = GameObject.Find("Network");
		if (network != null)
		{
			state += "\nlogin " + network.transform.Find("Login Window/Label").GetComponent<UILabel>().text;
			state += "\nalert " + network.transform.Find("Alert Window/Label").GetComponent<UILabel>().text;
			state += "\npremium " + network.GetComponent<NetworkBehavior>().userPremium;
		}
		if (WorldBehavior.world != null && GameObject.Find("World") != null)
		{
			state += "\nchunks pending " + WorldBehavior.world.pendingChunks.Count;
		}
		return state + "\nexceptions " + Engine.exceptionCount;
	}
}
