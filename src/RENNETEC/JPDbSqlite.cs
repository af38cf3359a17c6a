/*
 * Maps plain classes onto SQLite tables named t_ plus the class name, building SQL text from each
 * type's public properties by reflection. The constructor only creates the database file when it
 * is absent. Open must run before the other members, because they pass mConn to SQLiteHelper or
 * use it directly. InsertNewObject and UpdateObject write rows, and QueryData reads them back by
 * filling new instances property by property; the code column serves as the lookup key.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;

namespace RENNETEC
{
	/// <summary>
	/// Sqlite数据库管理类，可以方便的创建一个sqlite数据库，并对其进行相关的操作，只实现了一些基本的操作，如创建表，根据类型添加数据，删除数据表等功能。
	/// </summary>
	public class JPDbSqlite
	{

		/// <summary>
		/// Path given to the constructor; Open builds the connection string from it.
		/// </summary>
		private string mDbFileName;
		private SQLiteConnection mConn;
		/// <summary>
		/// 构造函数，传入要创建或打开的数据库名称
		/// </summary>
		/// <param name="fn"></param>
		public JPDbSqlite(string fn)
		{
			mDbFileName = fn;
			if (!File.Exists(fn))
			{
				SQLiteConnection.CreateFile(fn);
			}
		}

		/// <summary>
		/// Doubles single quotes so that text can sit inside a quoted SQL literal, so it's becomes
		/// it''s.
		/// </summary>
		private static string EscapeText(string text)
		{
			return text == null ? null : text.Replace("'", "''");
		}


		/// <summary>
		/// 将传入的类型自动转换为数据表格式，并在数据库中生成对应表格，表格名为 （t_ + className）。类型属性类型必须是Int32，int16，datetime或string。
		/// </summary>
		/// <param name="type"></param>
		public void CreateTableForClass(Type type)
		{
			if (!type.IsClass)
			{
				throw new Exception("传入的类型必须是一个类");
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("CREATE TABLE t_" + type.Name + " \n");
			sb.Append("(\n");
			PropertyInfo[] propInfoArray = type.GetProperties();
			foreach (PropertyInfo pi in propInfoArray)
			{
				// A property named id, in any letter case, becomes the autoincrement primary key
				// whatever its type. A property of a type not listed below gets no column.
				if (pi.Name.ToLower() == "id")
				{
					sb.Append(pi.Name + " INTEGER PRIMARY KEY AUTOINCREMENT,");
				}
				else if (pi.PropertyType.Equals(typeof(string)))
				{
					sb.Append(pi.Name + " TEXT,");
				}
				else if (pi.PropertyType.Equals(typeof(Int32)))
				{
					sb.Append(pi.Name + " INT,");
				}
				else if (pi.PropertyType.Equals(typeof(Int16)))
				{
					sb.Append(pi.Name + " INT,");
				}
				else if (pi.PropertyType.Equals(typeof(Single)))
				{
					sb.Append(pi.Name + " SINGLE,");
				}
				else if (pi.PropertyType.Equals(typeof(Boolean)))
				{
					sb.Append(pi.Name + " BOOL,");
				}
				else if (pi.PropertyType.Equals(typeof(DateTime)))
				{
					sb.Append(pi.Name + " TIMESTAMP,");
				}
			}
			sb.Remove(sb.Length - 1, 1); //去除末端逗号.
			sb.Append(")"); //数据表末端括号.
			SQLiteHelper.ExecuteNonQuery(this.mConn, sb.ToString());
		}

		/// <summary>
		/// 将传入的类型自动转换为数据表格式，并在数据库中删除对应表格
		/// </summary>
		/// <param name="type"></param> 
		public void DropTableForClass(Type type)
		{
			if (!type.IsClass)
			{
				throw new Exception("传入的类型必须是一个类");
			}
			StringBuilder sb = new StringBuilder();
			sb.Append("DROP TABLE t_" + type.Name + " \n");
			SQLiteHelper.ExecuteNonQuery(this.mConn, sb.ToString());
		}


		/// <summary>
		/// 将一个新的对象插入到数据库中
		/// </summary>
		/// <param name="obj"></param>
		public long InsertNewObject(Object obj)
		{
			Type type = obj.GetType();
			StringBuilder sb = new StringBuilder();
			StringBuilder sbStr = new StringBuilder();
			sb.Append("INSERT INTO t_" + type.Name + " (");
			sbStr.Append(" values(");
			foreach (PropertyInfo pi in type.GetProperties())
			{
				if (pi.Name.ToLower() == "id") { continue; }//自动增加内容，直接跳过
				Object value = pi.GetValue(obj);
				if (value == null) { continue; }//为空对象不写入
				sb.Append(pi.Name + ",");
				if (pi.PropertyType.Equals(typeof(string)))
				{
					sbStr.Append("'" + EscapeText(value.ToString()) + "',");
				}
				else if (pi.PropertyType.Equals(typeof(DateTime)))
				{
					// The "s" format gives sortable ISO 8601 text with no fractional seconds, so
					// times are stored only to the whole second.
					sbStr.Append("'" + ((DateTime)value).ToString("s") + "',");
				}
				else sbStr.Append(value.ToString() + ",");

			}
			sb.Remove(sb.Length - 1, 1); //去除末端逗号.
			sbStr.Remove(sbStr.Length - 1, 1); //去除末端逗号.
			sb.Append(")");
			sb.Append(sbStr);
			sb.Append(")");
			using (var command = mConn.CreateCommand())
			{
				command.CommandText = sb.ToString();
				// The connection is closed after every insert below, so the next insert has to
				// reopen it here.
				if (mConn.State == ConnectionState.Closed)
				{
					mConn.Open();
				}
				command.ExecuteNonQuery();
				var idCommand = mConn.CreateCommand();
				idCommand.CommandText = "select last_insert_rowid()";
				// last_insert_rowid is read on the same connection before it closes, which gives
				// the id assigned to the new row.
				long result = Convert.ToInt64(idCommand.ExecuteScalar());
				idCommand.Dispose();
				command.Dispose();
				// After this the connection stays closed until something reopens it.
				mConn.Close();
				return result;
			}



		}
		/// <summary>
		/// 查询这个表是否存在
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public bool IsTableExist(Type type)
		{
			//check table exist
			string strSQL = "select count(*) from sqlite_master where type='table' and name='t_" + type.Name + "'";
			// sqlite_master lists the schema, so the count is 1 when the table t_ plus the type
			// name exists and 0 otherwise.
			DataTable table = SQLiteHelper.ExecuteDataSet(mConn, strSQL).Tables[0];     //根据SQL，获取记录数 


			// An empty result counts as the table not existing, which avoids indexing a missing
			// row.
			if (table.Rows.Count == 0)
			{
				return false;
			}
			return (Convert.ToInt32(table.Rows[0][0]) > 0);
		}

		/// <summary>
		/// 打开这个SQLite数据库
		/// </summary>
		public void Open()
		{
			string connectStr = "Data Source=" + mDbFileName + ";";
			mConn = new SQLiteConnection(connectStr);
			mConn.Open();

		}

		/// <summary>
		/// 返回所有主码
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public string[] QueryAllMainCode(Type type)
		{
			if (type == null)
			{
				return null;
			}
			// Needs a column named code. Repeated codes collapse through distinct, and an empty
			// table returns null rather than an empty array.
			string strSQL = "select distinct code from t_" + type.Name;
			DataTable table = SQLiteHelper.ExecuteDataSet(mConn, strSQL).Tables[0];
			if (table.Rows.Count == 0)
			{
				return null;
			}
			string[] result = new string[table.Rows.Count];
			for (int i = 0; i < table.Rows.Count; i++)
			{
				result[i] = table.Rows[i][0].ToString();
			}
			return result;
		}
		/// <summary>
		/// 根据码，查询记录，以对象数组的方式返回（如果只有一条记录，则数组中只有一个对象）
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="code"></param>
		/// <returns></returns>
		public object[] QueryByCode<T>(string code)
		{
			Type t = typeof(T);
			return QueryByCodeAndType(t, code);
		}

		/// <summary>
		/// 根据码和类型查询具体的内容
		/// </summary>
		/// <param name="type"></param>
		/// <param name="code"></param>
		/// <returns></returns>
		public object[] QueryByCodeAndType(Type type, string code)
		{
			string SelectStr = "select * from t_" + type.Name;
			// An empty code drops the where clause, so every row of the table is returned.
			if (code.Length > 0)
			{
				SelectStr += " where code='" + EscapeText(code) + "'";
			}
			return QueryData(type, SelectStr);
		}

		/// <summary>
		///  //根据类型和语句执行并返回相应对象
		/// </summary>
		/// <param name="type"></param>
		/// <param name="sqlStr"></param>
		/// <returns></returns>
		public object[] QueryData(Type type, string sqlStr)
		{
			DataTable table = SQLiteHelper.ExecuteDataSet(mConn, sqlStr).Tables[0];
			if (table.Rows.Count == 0) { return null; }
			object[] result = new object[table.Rows.Count];
			for (int i = 0; i < table.Rows.Count; i++)
			{
				DataRow dr = table.Rows[i];
				// CreateInstance relies on the type having a public parameterless constructor.
				Object obj = type.Assembly.CreateInstance(type.FullName);
				foreach (PropertyInfo pi in type.GetProperties())
				{
					// Every public property needs a column of the same name in the result, or the
					// DataRow indexer throws. NULL cells come back as DBNull and leave the
					// property at its default.
					Object x = dr[pi.Name];
					if (x.GetType() == typeof(DBNull))
					{
						continue;
					}
					// The cell value is assigned without conversion, so its runtime type has to
					// match the property type or SetValue throws.
					pi.SetValue(obj, dr[pi.Name]);
				}
				result[i] = obj;
			}
			return result;
		}


		/// <summary>
		/// 查询数据库条目个数
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public int QueryCount(Type type)
		{
			string strSQL = "select count(*) from t_" + type.Name;
			DataTable table = SQLiteHelper.ExecuteDataSet(mConn, strSQL).Tables[0];
			// count(*) returns a single row even for an empty table, so the value read here is 0
			// in that case.
			if (table.Rows.Count == 0)
			{
				return 0;
			}
			return Convert.ToInt32(table.Rows[0][0]);
		}

		/// <summary>
		/// 返回数据库中最大行数
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public long QueryMaxId(Type type)
		{

			// ifnull turns the NULL that max returns on an empty table into 0.
			string strSQL = "select ifnull(max(id), 0) from t_" + type.Name;
			return Convert.ToInt64(SQLiteHelper.ExecuteScalar(mConn, strSQL));
		}
		/// <summary>
		/// 根据类型对数据表中具有相同编码的内容更新。
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="code"></param>
		public void UpdateObject(Object obj, string code)
		{
			Type type = obj.GetType();
			StringBuilder sb = new StringBuilder();
			sb.Append("Update t_" + type.Name + " set ");
			foreach (PropertyInfo pi in type.GetProperties())
			{
				// Names are compared in lower case, so Id or CODE are skipped too. code is the
				// value the where clause matches, so it is never rewritten.
				string pName = pi.Name.ToLower();
				if (pName == "id")//注意，不可以修改ID
				{
					continue;
				}
				if (pName == "code")//注意，不可以修改主码
				{
					continue;
				}
				Object value = pi.GetValue(obj); //从obj对象中将属性的值提取出来
				if (value == null)//如果是空值，则不设置。
				{
					continue;
				}
				sb.Append(pi.Name + "=");
				if (pi.PropertyType.Equals(typeof(string)))
				{
					sb.Append("'" + EscapeText((string)value) + "',");
				}
				else if (pi.PropertyType.Equals(typeof(DateTime)))
				{
					sb.Append("'" + ((DateTime)value).ToString("s") + "',");
				}
				else sb.Append(value.ToString() + ",");
			}
			sb.Remove(sb.Length - 1, 1); //去除末端逗号.
			// Every row whose code equals the argument gets the same new values.
			sb.Append(" where code='" + EscapeText(code) + "'");
			SQLiteHelper.ExecuteNonQuery(mConn, sb.ToString());
		}

	}


}
