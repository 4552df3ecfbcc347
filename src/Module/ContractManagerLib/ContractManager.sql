-- 合同管理模块的数据库结构（SQL Server）
create table Contract_ContractInfo (ID int identity(1,1) primary key, Fund money, PlanFund money, FactFund money, discountFund money, IsSquare bit, InvoicedAmount money);
create table Contract_ContractSquarePlan (ID int identity(1,1) primary key, ContractID int, SquareKind varchar(50), SquareTypeID varchar(50), SquareRate decimal(18,4), SquareFund money, SquareDate datetime, DealUserID int, Remark varchar(500), RemindAdvanceDays int, Installment int, StageBeginDate datetime, StageEndDate datetime,
	FactFund money, discountFund money, IsSquare bit, InvoicedAmount money, CustomerID int, PayDirection varchar(50), ContractStatus varchar(50), DepartmentID int, CatalogID int, SupplierID int);
create table Contract_ContractSquareFact (ID int identity(1,1) primary key, ContractID int, SquarePlanID int, SquareKind varchar(50), SquareTypeID varchar(50), SquareFund money, SquareDate datetime, BillNo varchar(50), BillDate datetime, DealUserID int, Remark varchar(500), discountFund money, ReceivedBank varchar(100), InvoicedAmount money, VoucherFileID int, InvoiceFileID int,
	CustomerID int, PayDirection varchar(50), ContractStatus varchar(50), DepartmentID int, CatalogID int, SupplierID int);
create table Wygl_Tenement_CustomerInfo (ID int identity(1,1) primary key, CustomerName varchar(100));
create table CRM_PurveyCompany (ID int identity(1,1) primary key, CompanyName varchar(100));
create table System_ParamValue (ParamTypeID varchar(50), ParamValue varchar(50), ParamValueName varchar(100));
create table System_Department (DepartmentID int identity(1,1) primary key, DepartmentName varchar(100));
create table System_Users (UserID int identity(1,1) primary key, UserName varchar(50));
create table Contract_ContractCatalog (ID int identity(1,1) primary key, ParentID int, Name varchar(100));
create table OA_Contract_Template (ID int identity(1,1) primary key, ContractCategoryID int, TemplateName varchar(100), TemplateContent varchar(8000), CreateUserID int, UpdateUserID int, UpdateTime datetime);
go
create procedure OA_Contract_Template_Query @ContractCategoryID int, @PageIndex int, @PageSize int as
select * from (select *, row_number() over (order by ID desc) RowNo from OA_Contract_Template where ContractCategoryID = @ContractCategoryID) t
	where RowNo > (@PageIndex - 1) * @PageSize and RowNo <= @PageIndex * @PageSize;
select count(*) from OA_Contract_Template where ContractCategoryID = @ContractCategoryID;
