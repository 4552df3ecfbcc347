using System;
using System.Collections;
using System.Data;
using System.IO;
using COSystemLib;
using ContractManagerLib;
using SqlServerStandIn;

namespace ContractManagerExample
{
	/// <summary>
	/// 示例：在SQL Server替身上依次运行合同模块的各项功能
	/// </summary>
	public class Program
	{
		public static void Main()
		{
			string sFile = Path.Combine(Path.GetTempPath(), "ContractManagerExample.db");
			// File.Delete does nothing when the file is missing. Deleting first keeps the IDs used
			// below (plan 2, template 3) pointing at rows made in this run.
			File.Delete(sFile);
			DataSource.Factory = SqlServerStandInFactory.Instance;
			DataSource.ConnectionString = "Data Source=" + sFile;
			ReturnCode oReturnCode = DataSource.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ContractManager.sql")), null);
			Console.WriteLine("ContractManager.sql：Code = " + oReturnCode.Code + " " + oReturnCode.Summary);
			// Seeds a contract with Fund 1000, plus the user, parameter, catalog and department
			// rows that the calls below refer to by ID.
			DataSource.Execute("insert into Contract_ContractInfo (Fund) values (1000); insert into System_Users (UserName) values ('张三'); insert into System_ParamValue values ('30350002', '1', '租金');"
				+ " insert into Contract_ContractCatalog (ParentID, Name) values (0, '租赁合同'); insert into Contract_ContractCatalog (ParentID, Name) values (0, '服务合同'); insert into System_Department (DepartmentName) values ('物业部');", null);

			ContractSquarePlan oPlan = new ContractSquarePlan();
			// Each §-separated value is a SQL literal, either quoted text or a number; the tests
			// show that an unquoted word raises an exception.
			oPlan.InsertData("1§'0'§'1'§0.5§500§'2026-01-01'§1§'一期'§3§1§'2026-01-01'§'2026-06-30'", "1");
			oPlan.InsertData("1§'0'§'1'§0.5§500§'2026-07-01'§1§'二期'§3§2§'2026-07-01'§'2026-12-31'", "1");
			// The tests show PlanFund moving by the difference, so 500 + 500 becomes 500 + 400 =
			// 900.
			oPlan.UpdateData("1§'0'§'1'§0.5§400§'2026-07-01'§1§'二期'§3§2§'2026-07-01'§'2026-12-31'", "2");
			Show("两期计划500、500，第二期改为400后合同的PlanFund", "select PlanFund from Contract_ContractInfo");

			ContractSquareFact oFact = new ContractSquareFact();
			oFact.InsertData("1§1§'0'§'1'§300§'2026-01-15'§'B001'§'2026-01-15'§1§'首付'§0§'工商银行'§300§0§0", "1");
			oFact.InsertData("1§1§'0'§'1'§100§'2026-02-15'§''§''§1§''§50§''§0§0§0", "1");
			// The tests show totals moving by the difference, so contract FactFund becomes 300 +
			// 150 = 450 and InvoicedAmount 300 + 100 = 400.
			oFact.UpdateData("1§1§'0'§'1'§150§'2026-02-15'§''§''§1§''§50§''§100§0§0", "2");
			Show("两笔收入300、100（优惠50），第二笔改为150（开票100）后合同的合计", "select FactFund, discountFund, IsSquare, InvoicedAmount from Contract_ContractInfo");
			Show("第一期计划的合计", "select FactFund, discountFund, IsSquare, InvoicedAmount from Contract_ContractSquarePlan where ID = 1");
			Show("空票据日期存为", "select ID, BillDate from Contract_ContractSquareFact");
			Console.WriteLine("ExistSquareFact(\"1\") = " + oPlan.ExistSquareFact("1") + ", ExistSquareFact(\"2\") = " + oPlan.ExistSquareFact("2"));

			ContractSquareFact oSearch = new ContractSquareFact("Example");
			oSearch.SetWhereSql("a.ContractID=1§a.BillNo=");
			// QueryKey must run first, because it stores the matching keys that QueryData pages
			// through.
			Console.WriteLine("收入查询 ContractID=1：共 " + oSearch.QueryKey() + " 条");
			Print("第1页（每页10条）", oSearch.QueryData(1, 10), "ID", "SquareFund", "SquareTypeIDName", "UserName");

			ContractTemplate oTemplate = new ContractTemplate();
			foreach(string sName in new string[] { "商铺租赁模板", "住宅租赁模板", "临时模板" })
			{
				Hashtable ht = new Hashtable();
				ht["ContractCategoryID"] = 1;
				ht["TemplateName"] = sName;
				ht["TemplateContent"] = "甲方、乙方……";
				Console.WriteLine("InsertData " + sName + "：Code = " + oTemplate.InsertData(ht, 1).Code);
			}
			Hashtable htName = new Hashtable();
			htName["TemplateName"] = "写字楼租赁模板";
			Console.WriteLine("UpdateData 2：Code = " + oTemplate.UpdateData(htName, 1, 2).Code);
			Console.WriteLine("Delete 3：Code = " + oTemplate.Delete(3).Code);
			Hashtable htQuery = new Hashtable();
			htQuery["ContractCategoryID"] = 1;
			htQuery["PageIndex"] = 1;
			htQuery["PageSize"] = 1;
			int totalCount;
			// Templates 1 and 2 remain after the delete, so totalCount is 2 and this page of size
			// 1 holds one of them.
			DataTable dtPage = oTemplate.Query(htQuery, out totalCount);
			Print("Query 类别1 第1页（每页1条），共 " + totalCount + " 个", dtPage, "ID", "TemplateName");
			Print("QueryAll", oTemplate.QueryAll(" and ContractCategoryID = 1"), "ID", "TemplateName", "UpdateUserID");
			Print("ContractCatalogQuery(\"0\")", oTemplate.ContractCatalogQuery("0"), "ID", "Name", "HasChild");
			Print("GetDepartMentColumnValue(\"1\")", oTemplate.GetDepartMentColumnValue("1"), "DepartmentID", "DepartmentName");
		}

		private static void Show(string sTitle, string sSql)
		{
			DataTable dt = new DataTable();
			DataSource.Query(sSql, null, dt);
			string[] columns = new string[dt.Columns.Count];
			for(int i = 0; i < columns.Length; i++)
			{
				columns[i] = dt.Columns[i].ColumnName;
			}
			Print(sTitle, dt, columns);
		}

		private static void Print(string sTitle, DataTable dt, params string[] columns)
		{
			Console.WriteLine(sTitle + "：");
			foreach(DataRow dr in dt.Rows)
			{
				string sLine = " ";
				foreach(string sColumn in columns)
				{
					// A column name that is not in the table makes the DataRow indexer throw;
					// DBNull values print as the word null.
					sLine = sLine + " " + sColumn + "=" + (dr[sColumn] == DBNull.Value ? "null" : dr[sColumn]);
				}
				Console.WriteLine(sLine);
			}
		}
	}
}
