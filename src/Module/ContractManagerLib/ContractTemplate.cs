/*
 * Manages OA_Contract_Template rows. Inserts and updates build SQL from a Hashtable of column
 * names and values, Query pages through a stored procedure, and the remaining methods are direct
 * reads and a delete. The insert, update and delete methods return the ReturnCode from DataSource
 * rather than throwing on a negative code.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using COSystemLib;
using COSystemLib.Base;

namespace ContractManagerLib
{
	/// <summary>
	/// 合同模板
	/// </summary>
	public class ContractTemplate : PaginationQuery
	{
		public ContractTemplate()
		{

		}
		/// <summary>
		/// 插入记录
		/// </summary>
		/// <param name="ht"></param>
		/// <returns></returns>
		public ReturnCode InsertData(Hashtable ht,long UserID)
		{
			ReturnCode oReturnCode = null;
			string strSql = string.Empty;
			string sValues = "";
			string sFields="";
			// Keys and values are added in the same loop, so the column and value lists stay
			// aligned whatever order the Hashtable enumerates in. Each value is quoted with
			// embedded single quotes doubled.
			foreach(DictionaryEntry de in ht)
			{
				sFields=sFields + de.Key.ToString() + ",";
				sValues=sValues+"'"+de.Value.ToString().Replace("'","''")+"',";
			}
			// Both audit columns get the caller's UserID, unquoted; with an empty Hashtable only
			// these two columns are inserted.
			sFields+="CreateUserID,UpdateUserID";
			sValues=sValues+UserID+","+UserID;
			strSql =  strSql  
				+"insert into OA_Contract_Template (" + sFields+") values ("
				+ sValues + ")";
			oReturnCode = DataSource.Execute(strSql,null);
			return oReturnCode;
		}
		/// <summary>
		/// 查询数据
		/// </summary>
		/// <param name="ht"></param>
		/// <param name="totalCount"></param>
		/// <returns></returns>
		public DataTable Query(Hashtable ht,out int totalCount)
		{
			ParameterList pl = PublicFunction.Hashtable2PlNoTrans(ht);
			DataSet ds = new DataSet();
			DataSource.RunProc("OA_Contract_Template_Query", pl, ds);
			
			// The procedure must return two result sets: the page rows first, then a single cell
			// holding the total count.
			totalCount=PublicFunction.CNullToInt(ds.Tables[1].Rows[0][0]);

			return ds.Tables[0];
		}
		/// <summary>
		/// 修改数据
		/// </summary>
		/// <param name="ht"></param>
		/// <returns></returns>
		public ReturnCode UpdateData(Hashtable ht,long UserID,long RowID)
		{
			ReturnCode oReturnCode = null;
			string strSql = string.Empty;
			string sValues = "";
			foreach(DictionaryEntry de in ht)
			{
				sValues=sValues  + de.Key.ToString() + "='"+ de.Value.ToString().Replace("'","''")+"',";
			}
			sValues=sValues + " UpdateUserID="+UserID+",";
			// UpdateTime is the local clock, written as text in the current culture's date format.
			sValues=sValues + " UpdateTime='"+DateTime.Now+"'";
			strSql = "update OA_Contract_Template set " + sValues+" where id="+RowID;
			oReturnCode = DataSource.Execute(strSql,null);
			return oReturnCode;
		}
		/// <summary>
		/// 删除数据
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public ReturnCode Delete(int id)
		{
			string strSql="";
			ReturnCode oReturnCode = new ReturnCode();
			strSql="delete OA_Contract_Template where id="+id;
			oReturnCode=DataSource.Execute(strSql,null);
			return oReturnCode;

		}
		//获取全部数据
		public DataTable QueryAll(string Condition)
		{
			// Condition is appended after 'where 1=1 ', so it must begin with its own 'and'.
			// NOLOCK reads without taking shared locks.
			string strSql="select * from OA_Contract_Template  WITH (NOLOCK) where 1=1 "+ Condition;
			DataSet dsMyDataSet=new DataSet();
			DataSource.Query(strSql,dsMyDataSet);
			return dsMyDataSet.Tables[0];
		}
		/// <summary>
		/// 获取部门名称
		/// </summary>
		/// <param name="DepartmentID"></param>
		/// <returns></returns>
		public DataTable GetDepartMentColumnValue(string DepartmentID)
		{
			string strSql="";
			ParameterList pl=new ParameterList();
			pl["@DepartmentID"]=DepartmentID;
			strSql="select * from System_Department WITH (NOLOCK) where DepartmentID = @DepartmentID";
			DataSet dsMyDataSet=new DataSet();
			DataSource.Query(strSql,pl,dsMyDataSet.Tables.Add());
			return dsMyDataSet.Tables[0];
		}
		/// <summary>
		/// 获取合同类型
		/// </summary>
		/// <param name="ParentID"></param>
		/// <returns></returns>
		public DataTable ContractCatalogQuery(string ParentID)
		{
			ParameterList pl=new ParameterList();
			pl["@ParentID"]=ParentID;
			// HasChild is 1 when any template references the catalog through ContractCategoryID;
			// it does not reflect sub-catalogs.
			string sqlMain="select *,case when Exists(Select Top 1 1 From OA_Contract_Template B WITH(NOLOCK) Where B.ContractCategoryID=A.ID) then 1 else 0 end as HasChild"
									+ "   from Contract_ContractCatalog A where ParentID=@ParentID";
			DataTable dtRet=new DataTable();
			DataSource.Query(sqlMain,pl,dtRet);
			return dtRet;
		}
	}
}
