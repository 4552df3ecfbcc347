// SQL Server 的替身：不是 SQL Server，只供本机运行和测试本模块。
// 一个 DbProviderFactory，其连接是 SQLite 连接（Microsoft.Data.Sqlite，连接字符串指定 SQLite 文件），
// 只把本模块及其数据库结构用到的 T-SQL 写法改写为 SQLite 的写法后执行。
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	/// <summary>
	/// 替代 SqlClientFactory，供 DataSource.Factory 使用
	/// </summary>
	public class SqlServerStandInFactory : DbProviderFactory
	{
		public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

		public override DbConnection CreateConnection()
		{
			return new StandInConnection();
		}
	}

	/// <summary>
	/// SQLite 连接；DbConnection.CreateCommand 给出改写 T-SQL 的命令，SQLite 自己的命令不变
	/// </summary>
	public class StandInConnection : SqliteConnection
	{
		protected override DbCommand CreateDbCommand()
		{
			return new StandInCommand { Connection = this };
		}
	}

	/// <summary>
	/// 改写 T-SQL 后交给 SQLite 执行的命令
	/// </summary>
	public class StandInCommand : SqliteCommand
	{
		private const RegexOptions ri = RegexOptions.IgnoreCase;

		public override CommandType CommandType { get; set; }

		/// <summary>
		/// 执行批处理：go 分隔脚本，create procedure 保存过程体，begin tran 的批处理在一个事务中执行，出错回滚
		/// </summary>
		public override int ExecuteNonQuery()
		{
			int iRows = 0;
			foreach(string sBatch in Regex.Split(CommandText, @"^\s*go\s*$", ri | RegexOptions.Multiline))
			{
				Match m = Regex.Match(sBatch, @"^\s*create\s+procedure\s+(\w+).*?\bas\b(.*)$", ri | RegexOptions.Singleline);
				if(m.Success)
				{
					SqliteCommand cmdProc = Plain("create table if not exists StandIn_Procedure (Name text primary key, Body text); insert or replace into StandIn_Procedure values (@Name, @Body);");
					cmdProc.Parameters.AddWithValue("@Name", m.Groups[1].Value);
					cmdProc.Parameters.AddWithValue("@Body", m.Groups[2].Value);
					iRows += cmdProc.ExecuteNonQuery();
					continue;
				}
				SqliteCommand cmd = Plain(Translate(Declare(sBatch)));
				cmd.Transaction = Regex.IsMatch(sBatch, @"\bbegin\s+tran\b", ri) ? Connection.BeginTransaction() : null;
				try
				{
					iRows += cmd.ExecuteNonQuery();
					cmd.Transaction?.Commit();
				}
				catch
				{
					cmd.Transaction?.Rollback();
					throw;
				}
			}
			return iRows;
		}

		/// <summary>
		/// 执行查询；存储过程取出保存的过程体，以本命令的参数执行
		/// </summary>
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			if(CommandType == CommandType.StoredProcedure)
			{
				SqliteCommand cmd = Plain("select Body from StandIn_Procedure where Name = @Name");
				cmd.Parameters.AddWithValue("@Name", CommandText);
				CommandText = (string)cmd.ExecuteScalar();
				CommandType = CommandType.Text;
			}
			CommandText = Translate(CommandText);
			return base.ExecuteDbDataReader(behavior);
		}

		/// <summary>
		/// declare @v 类型 与 select @v = 表达式 ... from ...：先执行该 select，其值作为参数 @v 供批处理其余部分使用
		/// </summary>
		private string Declare(string sBatch)
		{
			Match m = Regex.Match(sBatch, @"\bdeclare\s+@\w+\s+\w+(\s*,\s*@\w+\s+\w+)*\s+(select\s+@[^\r\n]*)", ri);
			if(!m.Success)
			{
				return sBatch;
			}
			string sSelect = m.Groups[2].Value;
			SqliteCommand cmd = Plain(Translate(Regex.Replace(sSelect, @"@\w+\s*=", "")));
			using(SqliteDataReader dr = cmd.ExecuteReader())
			{
				bool bRow = dr.Read();
				int i = 0;
				foreach(Match v in Regex.Matches(sSelect, @"(@\w+)\s*="))
				{
					Parameters.AddWithValue(v.Groups[1].Value, bRow ? dr.GetValue(i++) : DBNull.Value);
				}
			}
			return sBatch.Remove(m.Index, m.Length);
		}

		/// <summary>
		/// 把本模块用到的 T-SQL 写法改写为 SQLite 的写法
		/// </summary>
		private static string Translate(string sSql)
		{
			sSql = Regex.Replace(sSql, @"\b(begin|commit)\s+tran\b", "", ri);
			sSql = Regex.Replace(sSql, @"\bif\s*\(\s*@@error\s*!=\s*0\s*\)\s*rollback\b", ";", ri);
			sSql = Regex.Replace(sSql, @"\bint\s+identity\s*\(\s*1\s*,\s*1\s*\)", "integer", ri);
			// Dropping top N means such a query returns every row here, unlike SQL Server, which
			// returns at most N.
			sSql = Regex.Replace(sSql, @"\bwith\s*\(\s*nolock\s*\)|\btop\s+\d+|\bset\s+xact_abort\s+on\b", "", ri);
			sSql = Regex.Replace(sSql, @"\bdelete\s+(\w+)\s+where\b", "delete from $1 where", ri);
			sSql = Regex.Replace(sSql, @"\b(update\s+(\w+)\s+set\b[^;]*?)\sfrom\s+\2\s+where\b", "$1 where", ri);
			sSql = Regex.Replace(sSql, @"(\bisnull\s*\([^()]*,\s*''\s*\))\s*\+", "$1 ||", ri);
			return Regex.Replace(sSql, @"\bisnull\s*\(", "ifnull(", ri);
		}

		private SqliteCommand Plain(string sSql)
		{
			SqliteCommand cmd = Connection.CreateCommand();
			cmd.CommandText = sSql;
			foreach(SqliteParameter p in Parameters)
			{
				cmd.Parameters.AddWithValue(p.ParameterName, p.Value);
			}
			return cmd;
		}
	}
}
