/*
 * Opens the local SQLite file lazily through a static property and creates any missing tables on
 * first use. It seeds a starting world and the single meta row that the premium key is stored in.
 * All queries pass through the same connection, and ExecuteScalar reduces a result to its first
 * cell.
 */
using System;
using UnityEngine;

public class DatabaseHelper
{
	private static SqliteDatabase _db;

	private static SqliteDatabase db
	{
		get
		{
			if (_db == null)
			{
				// The field is set before CreateTables runs, so the queries it issues come back
				// through this getter without opening a second connection or recursing.
				_db = new SqliteDatabase("main.db");
				CreateTables();
			}
			return _db;
		}
	}

	private static void CreateTables()
	{
		if (!TableExists("world"))
		{
			ExecuteNonQuery(@"CREATE TABLE world (
				id INTEGER PRIMARY KEY AUTOINCREMENT,
				seed INTEGER NOT NULL,
				type INTEGER NOT NULL DEFAULT 0,
				title VARCHAR(255),
				hour REAL DEFAULT 12.0
			)");
			// A fresh database always starts with one world, which gets a random seed.
			CreateWorld("My iLand", WorldType.Normal);
		}

		if (!TableExists("world_updates"))
		{
			ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS world_updates (
				world_id INTEGER NOT NULL,
				x INTEGER NOT NULL,
				y INTEGER NOT NULL,
				z INTEGER NOT NULL,
				block_type INTEGER NOT NULL,
				PRIMARY KEY (world_id, x, y, z)
			)");
		}

		if (!TableExists("meta"))
		{
			ExecuteNonQuery(@"CREATE TABLE IF NOT EXISTS meta (
				id INTEGER PRIMARY KEY AUTOINCREMENT,
				key VARCHAR(255)
			)");
			// Row 1 is the one the premium key is later read from and written to. Its key stays
			// NULL until written.
			ExecuteNonQuery("INSERT INTO meta (id) VALUES (1)");
		}
	}

	private static bool TableExists(string tableName)
	{
		string query = "SELECT name FROM sqlite_master WHERE type = 'table' AND name = '" + tableName + "'";
		return ExecuteScalar(query) != null;
	}

	public static void CreateWorld(string title, WorldType type)
	{
		// The integer overload of Range excludes its upper bound, so seeds run from 1 to 9999.
		int seed = UnityEngine.Random.Range(1, 10000);
		// Single quotes are doubled so that the title stays inside the SQL string literal. A null
		// title is stored as an empty string.
		string safeTitle = (title ?? string.Empty).Replace("'", "''");
		ExecuteNonQuery("INSERT INTO world (seed, title, type) VALUES (" + seed + ",'" + safeTitle + "'," + (byte)type + ")");
	}

	public static void ExecuteNonQuery(string sql)
	{
		db.ExecuteNonQuery(sql);
	}

	public static DataTable ExecuteQuery(string sql)
	{
		return db.ExecuteQuery(sql);
	}

	/// <summary>
	/// Returns the first column of the first row, or null when the query returns no rows or that
	/// cell cannot be read.
	/// </summary>
	public static object ExecuteScalar(string sql)
	{
		DataTable dt = DatabaseHelper.ExecuteQuery(sql);
		if (dt.Rows.Count > 0)
		{
			DataRow row = dt.Rows[0];
			string column = dt.Columns[0];
			object scalar;
			if (row.TryGetValue(column, out scalar))
			{
				return scalar;
			}
		}
		return null;
	}
}
