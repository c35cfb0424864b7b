// Stand-in for the Unity SQLite plug-in's SqliteDatabase, DataTable and DataRow; it hands on to
// Microsoft.Data.Sqlite.
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

/// <summary>
/// A database file, opened for each statement
/// </summary>
public class SqliteDatabase
{
	private readonly string connectionString;

	/// <summary>
	/// The file at the path, taken from the current folder now; it is made on first use
	/// </summary>
	public SqliteDatabase(string path)
	{
		connectionString = new SqliteConnectionStringBuilder { DataSource = Path.GetFullPath(path), Pooling = false }.ToString();
	}

	/// <summary>
	/// Runs a statement that returns no rows
	/// </summary>
	public void ExecuteNonQuery(string sql)
	{
		using (SqliteConnection connection = Open())
		using (SqliteCommand command = new SqliteCommand(sql, connection))
		{
			command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Runs a query and returns all its rows
	/// </summary>
	public DataTable ExecuteQuery(string sql)
	{
		DataTable table = new DataTable();
		using (SqliteConnection connection = Open())
		using (SqliteCommand command = new SqliteCommand(sql, connection))
		using (SqliteDataReader reader = command.ExecuteReader())
		{
			for (int i = 0; i < reader.FieldCount; i++)
			{
				table.Columns.Add(reader.GetName(i));
			}
			while (reader.Read())
			{
				DataRow row = new DataRow();
				for (int i = 0; i < reader.FieldCount; i++)
				{
					row[table.Columns[i]] = reader.IsDBNull(i) ? null : reader.GetValue(i);
				}
				table.Rows.Add(row);
			}
		}
		return table;
	}

	private SqliteConnection Open()
	{
		SqliteConnection connection = new SqliteConnection(connectionString);
		connection.Open();
		return connection;
	}
}

/// <summary>
/// The result of a query: its column names and rows
/// </summary>
public class DataTable
{
	/// <summary>
	/// The column names in the query's order
	/// </summary>
	public List<string> Columns = new List<string>();
	/// <summary>
	/// The rows in the query's order
	/// </summary>
	public List<DataRow> Rows = new List<DataRow>();
}

/// <summary>
/// One row by column name; SQL NULL reads as null
/// </summary>
public class DataRow : Dictionary<string, object>
{
}
