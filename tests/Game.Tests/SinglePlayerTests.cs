using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Single-player worlds and their block changes kept in main.db
/// </summary>
public class SinglePlayerTests
{
	/// <summary>
	/// A first start: an empty current folder, nothing opened yet
	/// </summary>
	private static void EmptyFolder()
	{
		Engine.Quit();
		Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
		PlayerPrefs.Reload();
		Reopen();
	}

	/// <summary>
	/// A new run of the program opens main.db again
	/// </summary>
	private static void Reopen()
	{
		typeof(DatabaseHelper).GetField("_db", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// Starts the example in single mode and runs the level's first frame
	/// </summary>
	private static void Play()
	{
		Scene.Start("single");
		Commands.Execute("frames 1");
	}

	private static NetworkBehavior Network()
	{
		return GameObject.Find("Network").GetComponent<NetworkBehavior>();
	}

	/// <summary>
	/// A UI button of the GUI, then, past BlockControlBehavior's half second between taps, a tap
	/// on the screen's middle column
	/// </summary>
	private static void Tap(string button, int y)
	{
		Commands.Execute("send GUI " + button);
		Commands.Execute("frames 15");
		Commands.Execute("tap 480 " + y);
	}

	/// <summary>
	/// The world's saved changes, built ones first
	/// </summary>
	private static DataRow[] Updates(int world)
	{
		return DatabaseHelper.ExecuteQuery("SELECT x, y, z, block_type FROM world_updates WHERE world_id = " + world + " ORDER BY block_type DESC").Rows.ToArray();
	}

	private static string Block(DataRow update)
	{
		return Commands.Execute("block " + update["x"] + " " + update["y"] + " " + update["z"]);
	}

	/// <summary>
	/// The level's terrain is the one of the stored world's seed
	/// </summary>
	private static void AssertSeedOf(int world)
	{
		World expected = new World(Convert.ToInt32(DatabaseHelper.ExecuteScalar("SELECT seed FROM world WHERE id = " + world)), WorldType.Normal);
		expected.terrainGenerator.GenerateTerrain();
		Assert.Equal(expected.heightMap, WorldBehavior.world.heightMap);
	}

	[Fact]
	public void FirstStartMakesTheTablesAndTheDefaultWorldAndPlaysIt()
	{
		EmptyFolder();
		int exceptions = Engine.exceptionCount;
		Play();
		Assert.Equal("world,sqlite_sequence,world_updates,meta", DatabaseHelper.ExecuteScalar("SELECT group_concat(name) FROM sqlite_master WHERE type = 'table'"));
		DataRow world = Assert.Single(DatabaseHelper.ExecuteQuery("SELECT * FROM world").Rows);
		Assert.Equal("1 My iLand 0", world["id"] + " " + world["title"] + " " + world["type"]);
		Assert.InRange(Convert.ToInt32(world["seed"]), 1, 9999);
		AssertSeedOf(1);
		Assert.Contains("open \n", Commands.Execute("state"));
		Assert.Equal(exceptions, Engine.exceptionCount);
		Engine.Quit();
	}

	[Fact]
	public void BuiltAndMinedBlocksAreSavedAtOnceAndShownOnTheNextStart()
	{
		EmptyFolder();
		// Seed 1's island, where both taps hit
		DatabaseHelper.ExecuteNonQuery("UPDATE world SET seed = 1");
		Play();
		Tap("ActivateBlock Brick", 320);
		Tap("ActivateDestroy", 200);
		DataRow[] updates = Updates(1);
		Assert.Equal(new object[] { (long)BlockType.Brick, 0L }, updates.Select(u => u["block_type"]));
		Engine.Quit();
		Reopen();
		Play();
		Assert.Contains(") Brick", Block(updates[0]));
		Assert.Contains(") Air", Block(updates[1]));
		Engine.Quit();
	}

	[Fact]
	public void ASecondWorldLoadsItsOwnSeedAndKeepsItsChangesApart()
	{
		EmptyFolder();
		DatabaseHelper.CreateWorld("Second", WorldType.Normal);
		// Seeds 1 and 2: islands where the taps hit
		DatabaseHelper.ExecuteNonQuery("UPDATE world SET seed = id");
		Play();
		Tap("ActivateBlock Brick", 320);
		DataRow first = Assert.Single(Updates(1));
		Network().worldIdentifier = "2";
		Application.LoadLevel("Game");
		Commands.Execute("frames 2");
		AssertSeedOf(2);
		Assert.DoesNotContain(") Brick", Block(first));
		Tap("ActivateBlock Brick", 320);
		Tap("ActivateDestroy", 200);
		Assert.Equal(2, Updates(2).Length);
		Assert.Equal(first, Assert.Single(Updates(1)));
		Engine.Quit();
	}

	[Fact]
	public void UnknownStoredTypesLoadAsRockAndStoredLightsShine()
	{
		EmptyFolder();
		DatabaseHelper.ExecuteNonQuery("INSERT INTO world_updates VALUES (1, 100, 100, 60, 250), (1, 110, 100, 60, " + (int)BlockType.Light + ")");
		Play();
		Assert.Contains(") Rock", Commands.Execute("block 100 100 60"));
		Assert.EndsWith("emission 15", Commands.Execute("block 111 100 60"));
		Engine.Quit();
	}

	[Fact]
	public void CheckPremiumFindsNoKeyAndLeavesTheUserNotPremium()
	{
		EmptyFolder();
		Play();
		Network().userPremium = true;
		Network().CheckPremium();
		Assert.False(Network().userPremium);
		Engine.Quit();
	}

	[Fact]
	public void ReopeningFindsTheTablesAndAddsNoDefaultWorld()
	{
		EmptyFolder();
		DatabaseHelper.CreateWorld("Second", WorldType.Normal);
		Reopen();
		Assert.Equal(2L, DatabaseHelper.ExecuteScalar("SELECT count(*) FROM world"));
	}

	[Fact]
	public void ScalarIsNullWithNoRowAndWithSqlNull()
	{
		EmptyFolder();
		Assert.Null(DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 2"));
		Assert.Null(DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 1"));
	}
}
