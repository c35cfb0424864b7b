// Stand-in for the Unity SQLite plug-in's SqliteDatabase, DataTable and DataRow; it hands on to
// Microsoft.Data.Sqlite.
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

/// <summary>
/// A database file, opened for each statement
/// </summary>
public class SqliteDatabase
{
	private readonly string connectionString;

	public SqliteDatabase(string path)
	{
		connectionString = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString();
	}

	public void ExecuteNonQuery(string sql)
	{
		using (SqliteConnection connection = Open())
		using (SqliteCommand command = new SqliteCommand(sql, connection))
		{
			command.ExecuteNonQuery();
		}
	}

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
	public List<string> Columns = new List<string>();
	public List<DataRow> Rows = new List<DataRow>();
}

/// <summary>
/// One row by column name; SQL NULL reads as null
/// </summary>
public class DataRow : Dictionary<string, object>
{
}
