/*
 * Reads and writes the income plan rows stored in Contract_ContractSquarePlan. Paging is set up
 * the same way as for income entries: the SessionID constructor registers a session key and fixed
 * clauses, and SetWhereSql adds caller conditions. InsertData and UpdateData take a '§'-separated
 * string of twelve positions and, in the same transaction, keep the owning contract's PlanFund in
 * step with the plan amounts. ExistSquareFact reports whether any income entries point at the
 * given plan IDs.
 */
using System;
using System.Data;
using System.Collections;
using COSystemLib.Base;
using COSystemLib;

namespace ContractManagerLib
{
	/// <summary>
	/// 合同收入计划
	/// </summary>
	public class ContractSquarePlan : PaginationQuery
	{
		/// <summary>
		/// 构造函数，一个实例中，只能用同一个SessionID；如果SessionID不同，则数据将无法调取
		/// 在本构造函数定义了分页查询的各子句，表名，结果集字段，主键字段名
		/// </summary>
		public ContractSquarePlan(string SessionID)
		{
			//定义本组件Session区数据驻留所需的关键字
			base.DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");

			//定义缺省的SELECT关键字字段子句
			base.DefineSelectKeySql(GetSelectKeySql());
		
			//定义缺省的SELECT数据字段子句
			base.DefineSelectDataSql(GetSelectDataSql());

			//定义FROM和JOIN子句，特别是Join子句，在大结果集下，是影响查询效率的关键
			//若没有特别的需求，应该是相对固定的内容
			base.DefineFromAndJoinSql(GetFromAndJoinSql());

			//定义缺省的WHERE子句内容，特别是结果集中的常驻条件等内容
			base.DefineWhereSql(GetWhereSql());

			//Order必须定义，SQLServer 2000未定义排序规则，主键获得的顺序可能是无序的。
			base.DefineOrderSql(GetOrderSql());

		}
		/// <summary>
		/// Defines no query clauses; only the SessionID constructor prepares paging.
		/// </summary>
		public ContractSquarePlan()
		{
		}

		#region 方法函数

		/// <summary>
		/// 获取缺省的select关键字语句部分
		/// </summary>
		/// <returns></returns>
		private string GetSelectKeySql()
		{
			string sSelectKeySql = "select a.ID\r\n";
			return sSelectKeySql;
		}

		/// <summary>
		/// 获取缺省的select数据语句部分
		/// </summary>
		/// <returns></returns>
		private string GetSelectDataSql()
		{
			// Customer and supplier names are merged into one isnull-wrapped CustomerName, so
			// either name alone still shows.
			string sSelectDataSql = "select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName SquareTypeIDName,e.ParamValueName ContractStatusName, g.UserName,f.departmentname,h.name ancestorname \r\n";
			return sSelectDataSql;
		}

		/// <summary>
		/// 定义from和join子句
		/// </summary>
		/// <returns></returns>
		private string GetFromAndJoinSql()
		{
			//定义from和join子句
			string sFromAndJoinSql = "from Contract_ContractSquarePlan a\r\n";
			// Left joins keep plan rows whose lookups are missing; c, d and e read
			// System_ParamValue under different ParamTypeIDs.
			sFromAndJoinSql = sFromAndJoinSql + "left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join System_department f on f.departmentid = a.departmentid\r\n" ;
			sFromAndJoinSql = sFromAndJoinSql + "left join System_Users g on g.UserID = a.DealUserID\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join Contract_ContractCatalog h on h.ID = a.CatalogID\r\n";
			sFromAndJoinSql = sFromAndJoinSql + "left join CRM_PurveyCompany i on i.ID = a.supplierid\r\n";
			return sFromAndJoinSql;
		}

		/// <summary>
		/// 获取缺省的Where子句 
		/// </summary>
		/// <returns></returns>
		private string GetWhereSql()
		{
			//定义where子句，如果没有特别的要求，可以是where 1 = 1
			string sWhereSql = "where 1 = 1 ";
			return sWhereSql;

		}

		/// <summary>
		/// 获取缺省的排序子句
		/// </summary>
		/// <returns></returns>
		private string GetOrderSql()
		{
			string sOrderSql = "order by a.ID desc";
			return sOrderSql;
			
		}

		/// <summary>
		/// 根据传入的查询参数，定义缺省的Where子句
		/// </summary>
		/// <param name="BindCondition">查询参数</param>
		public override void SetWhereSql(string BindCondition)
		{
			System.Collections.Hashtable htConditionKeyValue;//返回按指定规则生产的散列结果集合
			// Adds to the current WhereSql and registers it again, so repeated calls accumulate
			// conditions.
			WhereSql = WhereSql + PaginationQuery.GetStandardWhereSql(BindCondition, out htConditionKeyValue);
			base.DefineWhereSql(WhereSql);
		}
		/// <summary>
		/// 插入收入计划数据函数
		/// </summary>
		/// <returns></returns>
		public string InsertData(string ParamValue,string UserID)
		{
			string returnString = "";
			string strSql = string.Empty;
			string sNameValue = "";
			// Positions follow the insert column list, from 0 ContractID and 4 SquareFund through
			// 11 StageEndDate. Unlike the income entry insert, no position is turned into null;
			// every element goes in as it stands.
			string[] Value = ParamValue.Split('§');
			ParameterList pl = SqlLiteral.ToParameterList(Value);

			for (int i = 0;i<Value.Length;i++)
			{
				sNameValue += Value[i]+",";
			}
			sNameValue = sNameValue.TrimEnd(',');
			// xact_abort on rolls back the whole batch on a runtime error. The contract at
			// position 0 has SquareFund added to PlanFund, so a PlanFund of 5000 plus a 1500 plan
			// gives 6500.
			strSql =  strSql + " begin tran  \r\n"
				+ " set xact_abort on \r\n"
				+ "insert into Contract_ContractSquarePlan (ContractID, SquareKind ,SquareTypeID ,SquareRate, SquareFund ,SquareDate ,DealUserID ,Remark ,RemindAdvanceDays,Installment,StageBeginDate,StageEndDate )  values ("
				+  sNameValue
				+ ")\r\n"
				+ " if ( @@error != 0 ) \r\n"
				+ " rollback \r\n"
				+ " update Contract_ContractInfo set PlanFund = isnull(PlanFund,0.00) + " + Value[4].ToString()
				+ " where ID = " + Value[0].ToString()
				+ "\r\n"
				+ " if ( @@error != 0 ) \r\n"
				+ " rollback \r\n"
				+ " commit tran ";
			ReturnCode oReturnCode = DataSource.Execute(strSql,pl);
			if(oReturnCode.Code < 0)
			{
				throw new Exception(oReturnCode.Summary);
			}
			return returnString;
		}
		/// <summary>
		/// 修改收入计划记录
		/// </summary>
		/// <returns></returns>
		public string UpdateData(string ParamValue, string RowID)
		{
			string returnString = "";
			string strSql = string.Empty;
			// Uses the same twelve positions as InsertData. Position 0 only selects the contract
			// to adjust; ContractID itself is not updated.
			string[] Value = ParamValue.Split('§');
			ParameterList pl = SqlLiteral.ToParameterList(Value);
			pl["@RowID"] = RowID;
			ReturnCode oReturnCode;
			// The old SquareFund is read through @RowID before the transaction, so PlanFund can
			// move by the difference. For example, PlanFund 5000, old 1000 and new 1500 give 5000
			// - 1000 + 1500 = 5500.
			strSql =  strSql	
				+ " declare @orgSquareFund money "
				+ " select @orgSquareFund = isnull(SquareFund,0.00) from Contract_ContractSquarePlan where ID = @RowID"
				+ "\r\n"
				+ " begin tran  \r\n"
				+ " set xact_abort on \r\n"
				+ "update Contract_ContractSquarePlan set "
				+ " SquareTypeID = " + Value[2]
				+ ",SquareKind = " + Value[1]
				+ ", SquareRate = " + Value[3]
				+ ", SquareFund = " + Value[4]
				+ ", SquareDate = " + Value[5]
				+ ", DealUserID = " + Value[6]
				+ ", Remark = " + Value[7]
				+ ", RemindAdvanceDays = " + Value[8]
				+ ", Installment = " + Value[9]
				+ ", StageBeginDate = " + Value[10]
				+ ", StageEndDate = " + Value[11]
				+ " from Contract_ContractSquarePlan "
				+ " where ID = @RowID"
				+ "\r\n"
				+ " if ( @@error != 0 ) \r\n"
				+ " rollback \r\n"
				+ " update Contract_ContractInfo set PlanFund = isnull(PlanFund,0.00) -@orgSquareFund + " + Value[4].ToString()
				+ " where ID = " + Value[0].ToString()
				+ "\r\n"
				+ " if ( @@error != 0 ) \r\n"
				+ " rollback \r\n"
				+ " commit tran ";
			// A negative Code throws with Summary; on success the method returns the empty string.
			oReturnCode = DataSource.Execute(strSql,pl);
			if(oReturnCode.Code < 0)
			{
				throw new Exception(oReturnCode.Summary);
			}

			return returnString;
		}
		/// <summary>
		/// 存在收入确认
		/// </summary>
		/// <param name="ids">收入计划</param>
		/// <returns>true/false</returns>
		public bool ExistSquareFact(string ids)
		{
			// Each comma-separated piece becomes one item of the IN list, so '3,7' gives
			// 'in(3,7)'. The result is true when at least one income entry uses any of those plan
			// IDs.
			string[] Value=ids.Split(',');
			ParameterList pl=SqlLiteral.ToParameterList(Value);
			string sql="select 1 from Contract_ContractSquareFact where SquarePlanID in("+string.Join(",",Value)+") ";
			DataTable dt=new DataTable();
			DataSource.Query(sql,pl,dt);
			bool hasSub=dt.Rows.Count>=1;
			return hasSub;
		}
		#endregion
	}
}
