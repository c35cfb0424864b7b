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
	/// BlockControlBehavior's build or mine at a block, as a tap on it does
	/// </summary>
	private static void Edit(string method, int x, int y, int z)
	{
		BlockControlBehavior control = GameObject.Find("GUI/Block Control").GetComponent<BlockControlBehavior>();
		typeof(BlockControlBehavior).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new IntVector3(x, y, z) });
	}

	/// <summary>
	/// The world's saved changes as "x:type", by x
	/// </summary>
	private static string Updates(int world)
	{
		return string.Join(" ", DatabaseHelper.ExecuteQuery("SELECT x, block_type FROM world_updates WHERE world_id = " + world + " ORDER BY x").Rows.Select(r => r["x"] + ":" + r["block_type"]));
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
		Assert.Equal(exceptions, Engine.exceptionCount);
		Engine.Quit();
	}

	[Fact]
	public void BuiltAndMinedBlocksAreSavedAtOnceAndShownOnTheNextStart()
	{
		EmptyFolder();
		Play();
		Assert.Contains(") Stone", Commands.Execute("block 128 128 5"));
		Edit("ProcessBuild", 100, 100, 60);
		Edit("ProcessDestroy", 128, 128, 5);
		Assert.Equal("100:" + (int)BlockType.Grass + " 128:0", Updates(1));
		Engine.Quit();
		Reopen();
		Play();
		Assert.Contains(") Grass", Commands.Execute("block 100 100 60"));
		Assert.Contains(") Air", Commands.Execute("block 128 128 5"));
		Engine.Quit();
	}

	[Fact]
	public void ASecondWorldLoadsItsOwnSeedAndKeepsItsChangesApart()
	{
		EmptyFolder();
		DatabaseHelper.CreateWorld("Second", WorldType.Normal);
		Play();
		Edit("ProcessBuild", 100, 100, 60);
		Network().worldIdentifier = "2";
		Application.LoadLevel("Game");
		Commands.Execute("frames 2");
		AssertSeedOf(2);
		Assert.Contains(") Air", Commands.Execute("block 100 100 60"));
		Edit("ProcessBuild", 102, 100, 60);
		Edit("ProcessDestroy", 128, 128, 5);
		Assert.Equal("100:" + (int)BlockType.Grass, Updates(1));
		Assert.Equal("102:" + (int)BlockType.Grass + " 128:0", Updates(2));
		Engine.Quit();
	}

	[Fact]
	public void UnknownStoredTypesLoadAsRockAndStoredLightsShine()
	{
		EmptyFolder();
		DatabaseHelper.ExecuteNonQuery("INSERT INTO world_updates VALUES (1, 100, 100, 60, 250), (1, 110, 100, 60, " + (int)BlockType.Light + ")");
		Play();
		Assert.Contains(") Rock", Commands.Execute("block 100 100 60"));
		Assert.Contains("Air flags 0 sky 15 emission 15", Commands.Execute("block 111 100 60"));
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
	public void ReopeningFindsTheTablesAndKeepsTheOneWorld()
	{
		EmptyFolder();
		DatabaseHelper.ExecuteNonQuery("UPDATE meta SET key = NULL");
		Reopen();
		Assert.Equal(1L, DatabaseHelper.ExecuteScalar("SELECT count(*) FROM world"));
	}

	[Fact]
	public void ScalarIsNullWithNoRowAndWithSqlNull()
	{
		EmptyFolder();
		Assert.Null(DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 2"));
		Assert.Null(DatabaseHelper.ExecuteScalar("SELECT key FROM meta WHERE id = 1"));
	}
}
