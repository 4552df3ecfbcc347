using System;
using System.Collections;
using System.Data;
using System.IO;
using COSystemLib;
using COSystemLib.Base;
using ContractManagerLib;
using SqlServerStandIn;
using Xunit;

namespace ContractManagerLib.Tests
{
	/// <summary>
	/// 合同模块各项功能的测试：每个测试使用SQL Server替身上的一个新数据库
	/// </summary>
	public class ContractManagerTests : IDisposable
	{
		/// <summary>
		/// GetTempFileName creates an empty file, which SQLite opens as a new database.
		/// </summary>
		private readonly string sFile = Path.GetTempFileName();

		public ContractManagerTests()
		{
			DataSource.Factory = SqlServerStandInFactory.Instance;
			DataSource.ConnectionString = "Data Source=" + sFile;
			Assert.True(DataSource.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ContractManager.sql")), null).Code >= 0);
			DataSource.Execute("insert into Contract_ContractInfo (Fund) values (1000); insert into System_Users (UserName) values ('张三'); insert into System_ParamValue values ('30350002', '1', '租金');"
				+ " insert into Contract_ContractCatalog (ParentID, Name) values (0, '租赁合同'); insert into Contract_ContractCatalog (ParentID, Name) values (0, '服务合同'); insert into System_Department (DepartmentName) values ('物业部');", null);
		}

		public void Dispose()
		{
			File.Delete(sFile);
		}

		private static string Plan(int SquareFund)
		{
			return "1§'0'§'1'§0.5§" + SquareFund + "§'2026-01-01'§1§'一期'§3§1§'2026-01-01'§'2026-06-30'";
		}

		private static string Fact(int SquareFund, string BillDate, int discountFund, int InvoicedAmount)
		{
			// Takes fifteen values. BillDate is inserted as given, so callers pass it quoted
			// ('...' or ''), or padded with spaces to test trimming.
			return "1§1§'0'§'1'§" + SquareFund + "§'2026-01-15'§'B001'§" + BillDate + "§1§'首付'§" + discountFund + "§'工商银行'§" + InvoicedAmount + "§0§0";
		}

		private static DataRow Row(string sSql)
		{
			DataTable dt = new DataTable();
			DataSource.Query(sSql, null, dt);
			// Throws IndexOutOfRangeException when the query returns no row.
			return dt.Rows[0];
		}

		private static void AssertTotals(string sTable, int FactFund, int discountFund, int IsSquare, int InvoicedAmount)
		{
			DataRow dr = Row("select FactFund, discountFund, IsSquare, InvoicedAmount from " + sTable + " where ID = 1");
			// Converting to decimal lets integer and real columns compare alike; a null column
			// would throw here.
			Assert.Equal(new decimal[] { FactFund, discountFund, IsSquare, InvoicedAmount }, Array.ConvertAll(dr.ItemArray, Convert.ToDecimal));
		}

		[Fact]
		public void InsertPlanAddsSquareFundToPlanFund()
		{
			new ContractSquarePlan().InsertData(Plan(500), "1");
			new ContractSquarePlan().InsertData(Plan(300), "1");
			Assert.Equal(800m, Convert.ToDecimal(Row("select PlanFund from Contract_ContractInfo").ItemArray[0]));
		}

		[Fact]
		public void UpdatePlanMovesPlanFundByDifference()
		{
			new ContractSquarePlan().InsertData(Plan(500), "1");
			new ContractSquarePlan().InsertData(Plan(300), "1");
			new ContractSquarePlan().UpdateData(Plan(200), "1");
			// 500 + 300 = 800; plan 1 then goes from 500 to 200, a change of -300, which leaves
			// 500.
			Assert.Equal(500m, Convert.ToDecimal(Row("select PlanFund from Contract_ContractInfo").ItemArray[0]));
			Assert.Equal(200m, Convert.ToDecimal(Row("select SquareFund from Contract_ContractSquarePlan where ID = 1").ItemArray[0]));
		}

		[Fact]
		public void ExistSquareFactTellsPlansWithIncome()
		{
			new ContractSquarePlan().InsertData(Plan(500), "1");
			new ContractSquarePlan().InsertData(Plan(500), "1");
			new ContractSquareFact().InsertData(Fact(100, "''", 0, 0), "1");
			// The income belongs to plan 1, so the list "1,2" is true through plan 1, while plan 2
			// alone is false.
			Assert.True(new ContractSquarePlan().ExistSquareFact("1,2"));
			Assert.False(new ContractSquarePlan().ExistSquareFact("2"));
		}

		[Fact]
		public void InsertFactAddsToContractAndPlanTotals()
		{
			new ContractSquarePlan().InsertData(Plan(400), "1");
			new ContractSquareFact().InsertData(Fact(300, "'2026-01-15'", 0, 300), "1");
			// The spaced '' trims to empty text, which is stored as null; the remark with one
			// inner quote keeps that quote as text.
			new ContractSquareFact().InsertData(Fact(100, " '' ", 50, 0).Replace("'首付'", "'O'Brien'"), "1");
			AssertTotals("Contract_ContractInfo", 400, 50, 0, 300);
			// Both incomes count: FactFund 300 + 100 = 400, discount 50, invoiced 300. Only the
			// plan of 400 is marked square, not the contract of 1000.
			AssertTotals("Contract_ContractSquarePlan", 400, 50, 1, 300);
			Assert.Equal(new object[] { DBNull.Value, "O'Brien" }, Row("select BillDate, Remark from Contract_ContractSquareFact where ID = 2").ItemArray);
		}

		[Fact]
		public void UpdateFactMovesTotalsByDifference()
		{
			new ContractSquarePlan().InsertData(Plan(400), "1");
			new ContractSquarePlan().InsertData(Plan(100), "1");
			new ContractSquareFact().InsertData(Fact(300, "'2026-01-15'", 0, 300), "1");
			new ContractSquareFact().InsertData(Fact(100, "''", 0, 0), "1");
			// Fact 1 becomes 150 with discount 20 and invoice 100, and fact 2 moves to plan 2.
			// That gives the contract 150 + 100 = 250, plan 1 150, and plan 2 100 of 100, marked
			// square.
			new ContractSquareFact().UpdateData(Fact(150, "''", 20, 100), "1");
			new ContractSquareFact().UpdateData(Fact(100, "''", 0, 0).Replace("1§1§", "1§2§"), "2");
			AssertTotals("Contract_ContractInfo", 250, 20, 0, 100);
			AssertTotals("Contract_ContractSquarePlan", 150, 20, 0, 100);
			Assert.Equal(new decimal[] { 100, 1 }, Array.ConvertAll(Row("select FactFund, IsSquare from Contract_ContractSquarePlan where ID = 2").ItemArray, Convert.ToDecimal));
			// Updating fact 1 with '' clears its earlier bill date to null.
			Assert.Equal(DBNull.Value, Row("select BillDate from Contract_ContractSquareFact where ID = 1")[0]);
		}

		[Fact]
		public void RefusedFactThrowsAndKeepsTotals()
		{
			new ContractSquarePlan().InsertData(Plan(400), "1");
			new ContractSquareFact().InsertData(Fact(300, "''", 0, 300), "1");
			// A sixteenth value, and below an unquoted word, make the call throw; the totals
			// afterwards still show only the first income of 300.
			Exception e = Assert.Throws<Exception>(() => new ContractSquareFact().InsertData(Fact(100, "''", 0, 0) + "§0", "1"));
			Assert.Contains("16 values", e.Message);
			e = Assert.Throws<Exception>(() => new ContractSquareFact().UpdateData(Fact(100, "''", 0, 0).Replace("'工商银行'", "工商银行"), "1"));
			Assert.Contains("工商银行", e.Message);
			AssertTotals("Contract_ContractInfo", 300, 0, 0, 300);
			AssertTotals("Contract_ContractSquarePlan", 300, 0, 0, 300);
		}

		[Fact]
		public void SearchPlansAndFactsPageByPage()
		{
			new ContractSquarePlan().InsertData(Plan(500), "1");
			new ContractSquarePlan().InsertData(Plan(300), "1");
			// Replacing the first value puts the third plan on contract 2, so the ContractID=1
			// search finds two rows.
			new ContractSquarePlan().InsertData(Plan(200).Replace("1§'0'", "2§'0'"), "1");
			new ContractSquareFact().InsertData(Fact(100, "''", 0, 0), "1");
			new ContractSquareFact().InsertData(Fact(200, "''", 0, 0), "1");
			foreach(PaginationQuery oQuery in new PaginationQuery[] { new ContractSquarePlan("s1"), new ContractSquareFact("s2") })
			{
				oQuery.SetWhereSql("a.ContractID=1§a.Remark=");
				Assert.Equal(2, oQuery.QueryKey());
				// With keys ordered ID 2 then ID 1, page 2 of size 1 holds ID 1 and page 3 is
				// empty.
				DataTable dt = oQuery.QueryData(2, 1);
				Assert.Single(dt.Rows);
				Assert.Equal(1L, dt.Rows[0]["ID"]);
				Assert.Equal("租金", dt.Rows[0]["SquareTypeIDName"]);
				Assert.Equal("张三", dt.Rows[0]["UserName"]);
				Assert.Equal(0, oQuery.QueryData(3, 1).Rows.Count);
			}
			// A business key whose QueryKey never ran has no stored keys, so the page is empty.
			Assert.Equal(0, new ContractSquareFact("s3").QueryData(1, 10).Rows.Count);
		}

		[Fact]
		public void GetStandardWhereSqlMakesAndClauses()
		{
			Hashtable ht;
			Assert.Equal(" and a.ContractID = '1' and a.Remark = 'O''Brien'", PaginationQuery.GetStandardWhereSql("a.ContractID=1§a.BillNo=§a.Remark=O'Brien", out ht));
			Assert.Equal(2, ht.Count);
			Assert.Equal("O'Brien", ht["a.Remark"]);
		}

		private static Hashtable Template(int ContractCategoryID, string TemplateName)
		{
			Hashtable ht = new Hashtable();
			ht["ContractCategoryID"] = ContractCategoryID;
			ht["TemplateName"] = TemplateName;
			return ht;
		}

		[Fact]
		public void KeepTemplates()
		{
			ContractTemplate oTemplate = new ContractTemplate();
			// Code is the affected row count; the quote in the name is inserted as data.
			Assert.Equal(1, oTemplate.InsertData(Template(1, "商铺'租赁"), 7).Code);
			Assert.Equal(1, oTemplate.InsertData(Template(1, "住宅租赁"), 7).Code);
			Hashtable ht = new Hashtable();
			ht["TemplateName"] = "写字楼租赁";
			Assert.Equal(1, oTemplate.UpdateData(ht, 8, 2).Code);
			Assert.Equal(1, oTemplate.Delete(1).Code);
			DataTable dt = oTemplate.QueryAll("");
			Assert.Single(dt.Rows);
			Assert.Equal("写字楼租赁", dt.Rows[0]["TemplateName"]);
			// UpdateData's second argument is recorded as UpdateUserID; SQLite returns integers as
			// long.
			Assert.Equal(8L, dt.Rows[0]["UpdateUserID"]);
		}

		[Fact]
		public void ListTemplates()
		{
			ContractTemplate oTemplate = new ContractTemplate();
			foreach(string sName in new string[] { "一", "二", "三" })
			{
				oTemplate.InsertData(Template(1, sName), 7);
			}
			oTemplate.InsertData(Template(2, "四"), 7);
			Hashtable ht = new Hashtable();
			ht["ContractCategoryID"] = 1;
			ht["PageIndex"] = 2;
			ht["PageSize"] = 2;
			int totalCount;
			DataTable dt = oTemplate.Query(ht, out totalCount);
			// Page 2 of size 2 among three templates holds only the first one inserted, so the
			// list runs newest first; category 2's template is left out of the count.
			Assert.Equal(3, totalCount);
			Assert.Single(dt.Rows);
			Assert.Equal("一", dt.Rows[0]["TemplateName"]);
			Assert.Equal("四", oTemplate.QueryAll(" and ContractCategoryID = 2").Rows[0]["TemplateName"]);
		}

		[Fact]
		public void TemplatePageLookups()
		{
			ContractTemplate oTemplate = new ContractTemplate();
			oTemplate.InsertData(Template(2, "服务"), 7);
			DataTable dt = oTemplate.ContractCatalogQuery("0");
			// HasChild comes back as a long 0 or 1 for the two seeded catalogs.
			Assert.Equal(new object[] { 0L, 1L }, new object[] { dt.Rows[0]["HasChild"], dt.Rows[1]["HasChild"] });
			Assert.Equal("物业部", oTemplate.GetDepartMentColumnValue("1").Rows[0]["DepartmentName"]);
		}
	}
}
