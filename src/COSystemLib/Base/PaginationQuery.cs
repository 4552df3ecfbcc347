/*
 * Two-step paging. QueryKey runs the key query built from the defined clauses and keeps the
 * ordered key list in a static buffer under the business key. QueryData then slices one page of
 * those keys and fetches full rows with an in list. The Define methods must be called before
 * QueryKey, and QueryKey must run before QueryData for the same business key.
 */
using System;
using System.Collections;
using System.Data;

namespace COSystemLib.Base
{
	/// <summary>
	/// 分页查询基类：派生类在构造函数中定义各子句，QueryKey取得全部主键并驻留在Session区，QueryData按页取数据
	/// </summary>
	public class PaginationQuery
	{
		/// <summary>
		/// Session区：业务关键字对应该次查询的主键
		/// </summary>
		private static Hashtable htSessionBuffer = new Hashtable();

		/// <summary>
		/// Key into the static buffer shared by every instance, so a second query with the same
		/// BusinessKey replaces the first one's keys.
		/// </summary>
		private string BusinessKey;
		private string SelectKeySql;
		private string SelectDataSql;
		private string FromAndJoinSql;
		private string OrderSql;

		/// <summary>
		/// Where子句
		/// </summary>
		protected string WhereSql;

		/// <summary>
		/// 定义Session区数据驻留所需的关键字
		/// </summary>
		public void DefineBusinessKey(string sBusinessKey)
		{
			BusinessKey = sBusinessKey;
		}

		/// <summary>
		/// 定义select关键字字段子句
		/// </summary>
		public void DefineSelectKeySql(string sSelectKeySql)
		{
			SelectKeySql = sSelectKeySql;
		}

		/// <summary>
		/// 定义select数据字段子句
		/// </summary>
		public void DefineSelectDataSql(string sSelectDataSql)
		{
			SelectDataSql = sSelectDataSql;
		}

		/// <summary>
		/// 定义from和join子句
		/// </summary>
		public void DefineFromAndJoinSql(string sFromAndJoinSql)
		{
			FromAndJoinSql = sFromAndJoinSql;
		}

		/// <summary>
		/// 定义where子句
		/// </summary>
		public void DefineWhereSql(string sWhereSql)
		{
			WhereSql = sWhereSql;
		}

		/// <summary>
		/// 定义排序子句
		/// </summary>
		public void DefineOrderSql(string sOrderSql)
		{
			OrderSql = sOrderSql;
		}

		/// <summary>
		/// 根据查询参数定义Where子句，由派生类实现
		/// </summary>
		/// <param name="BindCondition">查询参数</param>
		public virtual void SetWhereSql(string BindCondition)
		{
		}

		/// <summary>
		/// 把以§分隔的“字段=值”转为and条件，值为空的不生成条件
		/// </summary>
		/// <param name="BindCondition">查询参数</param>
		/// <param name="htConditionKeyValue">字段对应值</param>
		/// <returns>where子句的条件部分</returns>
		public static string GetStandardWhereSql(string BindCondition, out Hashtable htConditionKeyValue)
		{
			string sWhereSql = "";
			htConditionKeyValue = new Hashtable();
			// Splits at the first =, so a value may itself contain =; pairs with no = or an empty
			// value add nothing. Example: a.ContractID=1§a.BillNo=§a.Remark=x'y gives " and
			// a.ContractID = '1' and a.Remark = 'x''y'", and the table gets two entries holding
			// the unescaped values.
			foreach(string sPair in BindCondition.Split('§'))
			{
				int i = sPair.IndexOf('=');
				if(i < 0 || sPair.Substring(i + 1) == "")
				{
					continue;
				}
				string sField = sPair.Substring(0, i);
				string sValue = sPair.Substring(i + 1);
				sWhereSql = sWhereSql + " and " + sField + " = '" + sValue.Replace("'", "''") + "'";
				htConditionKeyValue[sField] = sValue;
			}
			return sWhereSql;
		}

		/// <summary>
		/// 查询全部主键，按顺序驻留在Session区
		/// </summary>
		/// <returns>主键个数</returns>
		public int QueryKey()
		{
			DataTable dt = new DataTable();
			DataSource.Query(SelectKeySql + "\r\n" + FromAndJoinSql + "\r\n" + WhereSql + "\r\n" + OrderSql, null, dt);
			ArrayList alKey = new ArrayList();
			foreach(DataRow dr in dt.Rows)
			{
				alKey.Add(dr[0]);
			}
			htSessionBuffer[BusinessKey] = alKey;
			return alKey.Count;
		}

		/// <summary>
		/// 查询第PageIndex页（从1开始）的数据
		/// </summary>
		public DataTable QueryData(int PageIndex, int PageSize)
		{
			DataTable dt = new DataTable();
			ArrayList alKey = (ArrayList)htSessionBuffer[BusinessKey];
			// Example: with 2 keys, page 2 of size 1 starts at 1 and takes one key; page 3 starts
			// at 2, past the end, so it returns an empty table.
			int iStart = (PageIndex - 1) * PageSize;
			if(alKey == null || iStart >= alKey.Count)
			{
				return dt;
			}
			string sKeys = String.Join(",", alKey.GetRange(iStart, Math.Min(PageSize, alKey.Count - iStart)).ToArray());
			// Strips the leading select, so SelectKeySql must be exactly select plus one column,
			// e.g. "select a.ID" gives a.ID; the keys are joined unquoted.
			string sKeyColumn = SelectKeySql.Trim().Substring("select".Length).Trim();
			// WhereSql must already hold a where clause, because the key filter is appended with
			// and.
			DataSource.Query(SelectDataSql + "\r\n" + FromAndJoinSql + "\r\n" + WhereSql + " and " + sKeyColumn + " in (" + sKeys + ")\r\n" + OrderSql, null, dt);
			return dt;
		}
	}
}
