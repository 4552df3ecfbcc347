/*
 * Static data access over a pluggable DbProviderFactory. Every call opens its own connection from
 * Factory and ConnectionString, builds one command with named parameters, runs it and disposes the
 * connection. Execute reports database errors through a ReturnCode, while the query methods let
 * them propagate.
 */
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace COSystemLib
{
	/// <summary>
	/// 数据访问：每次调用打开一个连接，执行一条命令后关闭
	/// </summary>
	public static class DataSource
	{
		/// <summary>
		/// 数据库提供程序，调用程序启动时设定
		/// </summary>
		public static DbProviderFactory Factory = SqlClientFactory.Instance;

		/// <summary>
		/// 连接字符串，调用程序启动时设定
		/// </summary>
		public static string ConnectionString;

		/// <summary>
		/// 执行SQL批处理，Code为影响的行数；数据库出错时Code为-1，Summary为出错信息
		/// </summary>
		public static ReturnCode Execute(string sSql, ParameterList pl)
		{
			ReturnCode oReturnCode = new ReturnCode();
			// Open sits outside the try, so a failure to connect throws instead of giving Code -1;
			// only DbException is caught.
			using(DbConnection conn = Open())
			{
				try
				{
					oReturnCode.Code = CreateCommand(conn, sSql, pl).ExecuteNonQuery();
				}
				catch(DbException e)
				{
					oReturnCode.Code = -1;
					oReturnCode.Summary = e.Message;
				}
			}
			return oReturnCode;
		}

		/// <summary>
		/// 查询数据，结果装入dt
		/// </summary>
		public static void Query(string sSql, ParameterList pl, DataTable dt)
		{
			using(DbConnection conn = Open())
			using(DbDataReader dr = CreateCommand(conn, sSql, pl).ExecuteReader())
			{
				dt.Load(dr);
			}
		}

		/// <summary>
		/// 查询数据，结果作为一个表加入ds
		/// </summary>
		public static void Query(string sSql, DataSet ds)
		{
			DataTable dt = new DataTable();
			Query(sSql, null, dt);
			ds.Tables.Add(dt);
		}

		/// <summary>
		/// 执行存储过程，每个结果集依次作为一个表加入ds
		/// </summary>
		public static void RunProc(string sProcName, ParameterList pl, DataSet ds)
		{
			using(DbConnection conn = Open())
			{
				DbCommand cmd = CreateCommand(conn, sProcName, pl);
				cmd.CommandType = CommandType.StoredProcedure;
				using(DbDataReader dr = cmd.ExecuteReader())
				{
					// DataTable.Load moves the reader on to the next result set and closes it
					// after the last one, which ends this loop.
					while(!dr.IsClosed)
					{
						DataTable dt = new DataTable();
						dt.Load(dr);
						ds.Tables.Add(dt);
					}
				}
			}
		}

		private static DbConnection Open()
		{
			DbConnection conn = Factory.CreateConnection();
			conn.ConnectionString = ConnectionString;
			conn.Open();
			return conn;
		}

		private static DbCommand CreateCommand(DbConnection conn, string sSql, ParameterList pl)
		{
			DbCommand cmd = conn.CreateCommand();
			cmd.CommandText = sSql;
			if(pl != null)
			{
				foreach(DictionaryEntry de in pl)
				{
					DbParameter p = cmd.CreateParameter();
					// The key becomes the parameter name exactly as written, e.g. @V0 from
					// SqlLiteral.
					p.ParameterName = de.Key.ToString();
					p.Value = de.Value;
					cmd.Parameters.Add(p);
				}
			}
			return cmd;
		}
	}
}
