/*
 * Runs SQL text on a given SQLite connection as a non-query, a DataSet or a single value. Each
 * call opens the connection first if it is closed and leaves it open afterwards, while the command
 * and adapter are disposed.
 */
using System.Data;
using System.Data.SQLite;

namespace RENNETEC
{
	/// <summary>
	/// SQLite语句执行帮助类，连接关闭时先打开连接
	/// </summary>
	public static class SQLiteHelper
	{
		private static SQLiteCommand CreateCommand(SQLiteConnection conn, string sql)
		{
			// Only the Closed state triggers Open; a connection in any other state is used as it
			// is.
			if (conn.State == ConnectionState.Closed)
			{
				conn.Open();
			}
			var command = conn.CreateCommand();
			command.CommandText = sql;
			return command;
		}

		public static int ExecuteNonQuery(SQLiteConnection conn, string sql)
		{
			using (var command = CreateCommand(conn, sql))
			{
				return command.ExecuteNonQuery();
			}
		}

		public static DataSet ExecuteDataSet(SQLiteConnection conn, string sql)
		{
			using (var command = CreateCommand(conn, sql))
			using (var adapter = new SQLiteDataAdapter(command))
			{
				var ds = new DataSet();
				adapter.Fill(ds);
				return ds;
			}
		}

		public static object ExecuteScalar(SQLiteConnection conn, string sql)
		{
			using (var command = CreateCommand(conn, sql))
			{
				return command.ExecuteScalar();
			}
		}
	}
}
