/*
 * Reads and writes contract records in Contract_ContractInfo through the DataSource that
 * ContractInfo inherits from PaginationQuery. The session constructor registers the parts of a
 * paged list query: key select, data select, joins, where and order. SetWhereSql later appends
 * filters to that where clause. The other query methods build complete SQL themselves, joining the
 * same lookup tables under the same aliases, and add a caller-written condition after "where 1 =
 * 1". Inserts and updates take one '§'-separated string whose pieces bind by position as @p0, @p1
 * and so on. They can also turn a ContractID template with [Year] and [Number]{n} markers into the
 * next free number inside the SQL batch.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using COSystemLib;
using COSystemLib.Base;
namespace ContractManagerLib
{
    /// <summary>
    /// 合同基本信息操作类
    /// </summary>
    public class ContractInfo:COSystemLib.PaginationQuery
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="SessionID"></param>
        public ContractInfo(string SessionID)
        {
            // The business key joins the session ID to a fixed suffix, so each session gets its
            // own key. Each Define call stores one clause made by the private builders below.
            // Those clauses share table aliases: a is the contract, and b to i are the lookups.
            // Renaming an alias in one builder therefore means renaming it in all of them.
            DefineBusinessKey(SessionID + "_PRIMARYBUFFERKEY");
            DefineSelectKeySql(GetSelectKeySql());
            DefineSelectDataSql(GetSelectDataSql());
            DefineFromAndJoinSql(GetFromAndJoinSql());
            DefineWhereSql(GetWhereSql());
            DefineOrderSql(GetOrderSql());
        }

        /// <summary>
        /// This constructor registers no query clauses, so the paged query parts stay undefined.
        /// The query, insert, update and lookup methods below build their full SQL themselves and
        /// do not read those clauses.
        /// </summary>
        public ContractInfo()
        { 
        }
       
        /// <summary>
        /// 获得键值
        /// </summary>
        /// <returns></returns>
        private string GetSelectKeySql()
        {
            // Only the contract ID is selected here, under alias a, which the from clause in
            // GetFromAndJoinSql defines.
            return "select a.ID\r\n";
        }
        /// <summary>
        /// 获得查询数据
        /// </summary>
        /// <returns></returns>
        private string GetSelectDataSql()
        {
            // Each name column is wrapped in isnull(...,'') before concatenation because adding
            // NULL to a string gives NULL in SQL Server. With customer name "X" and no matching
            // supplier the result is "X", and if both joins match, the two names run together. The
            // c, d and e lookups return readable names next to the raw codes in a.*.
            return "select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName"
             +" SquareTypeIDName,e.ParamValueName ContractStatusName, g.UserName,f.departmentname,h.name ancestorname \r\n";
        }
        /// <summary>
        /// 获得from和Join的表
        /// </summary>
        /// <returns></returns>
        private string GetFromAndJoinSql()
        {
            // Every join is a left join, so a contract still appears when its customer, supplier,
            // department, user, catalog or code value is missing, with NULL in those columns. The
            // three System_ParamValue joins read the same table. The ParamTypeID in each join
            // picks which code list the value comes from, and without that filter one contract
            // could match several rows.
            string sql = "";
            sql += "from Contract_ContractInfo a\r\n";
            ///左联租户客户表
            sql += "left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID\r\n";
            /// 左联付款方向表
            sql += "left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection\r\n";
            ///左联合同种类表
            sql += "left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID\r\n";
            /// 左联合同状态表
            sql += "left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus\r\n";
            ///左联归口部门
            sql += "left join System_department f on f.departmentid = a.departmentid\r\n";
            ///左联经办人
            sql += "left join System_Users g on g.UserID = a.DealUserID\r\n";
            ///左联合同目录
            sql += "left join Contract_ContractCatalog h on h.ID = a.CatalogID\r\n";
            ///左联供给方
            sql += "left join CRM_PurveyCompany i on i.ID = a.supplierid\r\n";
            return sql;
        }
        /// <summary>
        /// 获得where条件
        /// </summary>
        /// <returns></returns>
        private string GetWhereSql()
        {
            // The always-true condition lets every filter appended later begin with "and" without
            // checking whether it is the first.
            return "where 1 = 1 ";
        }
        /// <summary>
        /// 获得order排序
        /// </summary>
        /// <returns></returns>
        private string GetOrderSql()
        {
            // Highest IDs come first, so the newest records lead the list.
            return "order by a.ID desc";
        }
        /// <summary>
        /// 得到[plan版本]所要内容
        /// </summary>
        /// <returns></returns>
        public DataTable QueryWithPlan(string whereCondition)
        {
            //创建对象
            StringBuilder strSql = new StringBuilder();
            // The query yields one row for each combination of contract, settlement plan and
            // actual settlement. A contract with no plan still appears once, with NULL plan and
            // fact columns. RemainFund is the plan amount minus the plan's factFund and
            // discountFund, each NULL read as 0: 1000 planned, 600 paid and 100 discount give 300.
            // planRemark takes the fact's remark when it is non-empty, otherwise the plan's
            // remark.
            strSql.AppendLine("select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ," );
            strSql.AppendLine("c.ParamValueName PayDirectionName,d.ParamValueName SquareTypeIDName,");
            strSql.AppendLine("e.ParamValueName ContractStatusName,g.UserName,f.departmentname,f.fixedPersons,p1.ParamValueName FormatTypeName,h.name ancestorname, ");
            strSql.AppendLine("j.ID as PlanID,k.id as FactID,isnull(j.squareFund,0) as squareFund,isnull(j.factFund,0) as SubFactFund,j.squareDate,isnull(j.squareFund,0)-isnull(j.factFund,0)-isnull(j.discountFund,0)  as RemainFund,j.installment,case when isnull(k.Remark,'')='' then j.remark else k.Remark end as planRemark,");
            strSql.AppendLine("k.squareDate as SquareFactDate,isnull(k.squareFund,0) as squareFactFund,ISNULL(k.discountFund,0) FactDiscountFund ");
                strSql.AppendLine("from Contract_ContractInfo a");
                //左联租户客户表
                strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                //左联付款方向表
                strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                //左联合同种类表
                strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                //左联合同状态表
                strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                //左联归口部门
                strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                // The department's FormatType is turned into a display name through its own code
                // list; no other query in this class joins it.
                strSql.AppendLine("left join System_ParamValue p1 on f.FormatType = p1.ParamValue and p1.ParamTypeID='90104004' ");
                //左联经办人
                strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                //左联合同目录
                strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                //左联供给方
                strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                //左联结算计划
                strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                //左联实际结算
                strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
            strSql.AppendLine("where 1 = 1 ");
            // whereCondition is inserted as it stands, so it must be empty or start with "and". It
            // may use any alias from the joins above, including j and k for plan and fact columns.
            strSql.AppendLine(whereCondition);
            // Rows are ordered by department, then newest contract first, then each contract's
            // plans by date and installment, so one contract's plan rows stay together.
            strSql.AppendLine("order by a.departmentid asc, a.ID desc,j.SquareDate ,j.Installment");
            
            //开启服务
            DataTable queryData = new DataTable();
            // No parameter list is passed, because all values are already written into the SQL
            // text; the result rows are loaded into queryData.
            DataSource.Query(strSql.ToString(), null, queryData);
            //返回值
            return queryData;
        }

        /// <summary>
        /// 得到[合同金额统计]
        /// </summary>
        /// <returns></returns>
        public DataTable SumFund(string whereCondition)
        {
            StringBuilder strSql = new StringBuilder();
            // The outer select sums four union-all branches. Each branch fills one or two of the
            // six columns and sets the rest to 0, so the result is a single row of totals. Every
            // branch filters through the same join chain and whereCondition, then keeps only IDs,
            // so a value is not counted once per joined row.
            strSql.AppendLine("select sum(sumFund) sumFund,sum(sumFactFund) sumFactFund,sum(sumPlanFund) sumPlanFund,sum(sumdiscountFund) sumdiscountFund,sum(debtFund) sumdebtFund,sum(remindFund) sumremindFund ");
            strSql.AppendLine("from (");
            strSql.AppendLine("select a.Fund sumFund,0 sumFactFund,0 sumPlanFund,0 sumdiscountFund,0 debtFund,0 remindFund");
                // Contract funds are read straight from Contract_ContractInfo for IDs in the
                // filtered set. A contract with Fund 5000 and three plans appears three times in
                // the join, but the IN list matches its row once, so 5000 is added once.
                strSql.AppendLine("from Contract_ContractInfo as a where id in (");
                    strSql.AppendLine("select a.ID");
                        strSql.AppendLine("from Contract_ContractInfo a");
                        //左联租户客户表
                        strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                        //左联付款方向表
                        strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                        //左联合同种类表
                        strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                        //左联合同状态表
                        strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                        //左联归口部门
                        strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                        //左联经办人
                        strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                        //左联合同目录
                        strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                        //左联供给方
                        strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                        //左联结算计划
                        strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                        //左联实际结算
                        strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
                        strSql.AppendLine("where 1 = 1 ");
                        // whereCondition comes before the group by, so it must be a plain
                        // predicate and cannot carry its own group by or order by. The same holds
                        // for the three matching subqueries below.
                        strSql.AppendLine(whereCondition + " group by a.ID");
                strSql.AppendLine(")");
            strSql.AppendLine("union all");
            // Paid amounts and discounts are summed from settlement fact rows. Each fact is
            // counted once through the k.ID list, however many joined rows it appeared in.
            strSql.AppendLine("select 0 sumFund,sum(isnull(k.squareFund,0)) sumFactFund,0 sumPlanFund,sum(ISNULL(k.discountFund,0)) sumdiscountFund,0 debtFund,0 remindFund");
                strSql.AppendLine("from Contract_ContractSquareFact as k where id in (");
                    // A contract or plan with no facts yields a NULL k.ID here, which matches no
                    // row in the IN test.
                    strSql.AppendLine("select k.ID");
                        strSql.AppendLine("from Contract_ContractInfo a");
                        //左联租户客户表
                        strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                        //左联付款方向表
                        strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                        //左联合同种类表
                        strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                        //左联合同状态表
                        strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                        //左联归口部门
                        strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                        //左联经办人
                        strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                        //左联合同目录
                        strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                        //左联供给方
                        strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                        //左联结算计划
                        strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                        //左联实际结算
                        strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
                        strSql.AppendLine("where 1 = 1 ");
                        strSql.AppendLine(whereCondition + " group by k.ID");
                strSql.AppendLine(")");
            strSql.AppendLine("union all");
            // Planned amounts are summed from plan rows, each plan counted once through the j.ID
            // list.
            strSql.AppendLine("select 0 sumFund,0 sumFactFund,sum(isnull(j.squareFund,0)) sumPlanFund,0 sumdiscountFund,0 debtFund,0 remindFund");
                strSql.AppendLine("from Contract_ContractSquarePlan as j where id in (");
                    strSql.AppendLine("select j.ID");
                        strSql.AppendLine("from Contract_ContractInfo a");
                        //左联租户客户表
                        strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                        //左联付款方向表
                        strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                        //左联合同种类表
                        strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                        //左联合同状态表
                        strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                        //左联归口部门
                        strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                        //左联经办人
                        strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                        //左联合同目录
                        strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                        //左联供给方
                        strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                        //左联结算计划
                        strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                        //左联实际结算
                        strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
                        strSql.AppendLine("where 1 = 1 ");
                        strSql.AppendLine(whereCondition + " group by j.ID");
                strSql.AppendLine(")");
            strSql.AppendLine("union all");
            // For each plan, paid plus discount is compared with the planned amount: any shortfall
            // goes to debtFund and any excess to remindFund. A plan of 1000 with 700 paid and 100
            // discount reaches 800, giving debtFund 200 and remindFund 0. The same plan with 1100
            // paid and no discount gives debtFund 0 and remindFund 100.
            strSql.AppendLine("select 0 sumFund,0 sumFactFund,0 sumPlanFund,0 sumdiscountFund,");
            strSql.AppendLine("sum(case when isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)>=isnull(a.SquareFund,0) then 0 else isnull(a.SquareFund,0)-isnull(b.SquareFund,0)-ISNULL(b.discountFund,0) end) debtFund,");
            strSql.AppendLine("sum(case when isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)>=isnull(a.SquareFund,0) then isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)-isnull(a.SquareFund,0) else 0 end) remindFund");
            strSql.AppendLine("from Contract_ContractSquarePlan as a  left join ");
            //根据计划id进行汇总，否则查出来的金额不对
            strSql.AppendLine("(select b.SquarePlanID,sum(ISNULL( b.SquareFund,0)) SquareFund,sum(ISNULL(b.discountFund,0)) discountFund from Contract_ContractSquareFact b group by b.SquarePlanID) b ");
            // The left join keeps plans that have no facts; their b columns are NULL and read as
            // 0, so the whole planned amount counts as debt.
            strSql.AppendLine("on a.ID = b.SquarePlanID ");
            // In this branch alias a is the plan table and b the per-plan fact totals. Inside the
            // IN subquery below, a and b again mean contract and customer; the two scopes do not
            // clash, but edits must keep them apart.
            strSql.AppendLine("where a.id in (");
                strSql.AppendLine("select j.ID");
                        strSql.AppendLine("from Contract_ContractInfo a");
                        //左联租户客户表
                        strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                        //左联付款方向表
                        strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                        //左联合同种类表
                        strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                        //左联合同状态表
                        strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                        //左联归口部门
                        strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                        //左联经办人
                        strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                        //左联合同目录
                        strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                        //左联供给方
                        strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                        //左联结算计划
                        strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                        //左联实际结算
                        strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
                        strSql.AppendLine("where 1 = 1 ");
                        strSql.AppendLine(whereCondition + " group by j.ID");
                strSql.AppendLine(")");
            // SQL Server requires a derived table to have an alias, so the union is wrapped as a.
            // The outer sums then fold all branch rows into one row.
            strSql.AppendLine(") a ");
            //开启服务
            DataTable queryData = new DataTable();
            DataSource.Query(strSql.ToString(), null, queryData);
            //返回值
            return queryData;
        }
        /// <summary>
        /// 查询合同基本信息
        /// </summary>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public DataTable queryContractInfo(string Condition)
        {
            // This builds the same select, joins and order as the registered paged query, but runs
            // it directly and returns all matching rows without paging.
            string sql = " select a.*,isnull(b.CustomerName,'') + isnull( i.CompanyName,'') CustomerName ,c.ParamValueName PayDirectionName,d.ParamValueName  \n" +
             " SquareTypeIDName,e.ParamValueName ContractStatusName, g.UserName,f.departmentname,h.name ancestorname  \n" +
             " from Contract_ContractInfo a \n" +
             " left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID \n" +
             " left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection \n" +
             " left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID \n" +
             " left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus \n" +
             " left join System_department f on f.departmentid = a.departmentid \n" +
             " left join System_Users g on g.UserID = a.DealUserID \n" +
             " left join Contract_ContractCatalog h on h.ID = a.CatalogID \n" +
             " left join CRM_PurveyCompany i on i.ID = a.supplierid \n" +
             " where 1=1 \n";
            #region 查询条件
            // A null Condition adds no filter, so every contract is returned. Any other value
            // follows "where 1=1", so it should start with "and" and must not contain an order by,
            // since one is appended next.
            if (Condition != null)
            {
                sql += Condition;
            }
            #endregion
            sql += " order by a.ID desc \n";
            DataTable dt = new DataTable();
            DataSource.Query(sql, null, dt);
            return dt;
        }
        /// <summary>
        /// 催款提醒计算已付 
        /// </summary>
        public DataTable getRemindData(string whereCondition)
        {
            StringBuilder strSql = new StringBuilder();
                // The query returns one row per ContractID that has settlement plans in the
                // filtered set, with debtFund and remindFund summed over its plans by the same
                // shortfall and excess rule as SumFund. A contract with plans of 1000 (800
                // settled) and 500 (600 settled) gets debtFund 200 and remindFund 100. Contracts
                // without plans do not appear, because rows come from the plan table.
                strSql.AppendLine("select ContractID,");
                strSql.AppendLine("sum(case when isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)>=isnull(a.SquareFund,0) then 0 else isnull(a.SquareFund,0)-isnull(b.SquareFund,0)-ISNULL(b.discountFund,0) end) debtFund,");
                strSql.AppendLine("sum(case when isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)>=isnull(a.SquareFund,0) then isnull(b.SquareFund,0)+ISNULL(b.discountFund,0)-isnull(a.SquareFund,0) else 0 end) remindFund");
                strSql.AppendLine("from Contract_ContractSquarePlan as a  left join ");
                //根据计划id进行汇总，否则查出来的金额不对
                strSql.AppendLine("(select b.SquarePlanID,sum(ISNULL( b.SquareFund,0)) SquareFund,sum(ISNULL(b.discountFund,0)) discountFund from Contract_ContractSquareFact b group by b.SquarePlanID) b ");
                strSql.AppendLine("on a.ID = b.SquarePlanID ");
                // The IN list limits the plans to those whose contract passes whereCondition
                // through the shared join chain.
                strSql.AppendLine("where a.id in (");
                        strSql.AppendLine("select j.ID");
                        strSql.AppendLine("from Contract_ContractInfo a");
                        //左联租户客户表
                        strSql.AppendLine("left join Wygl_Tenement_CustomerInfo b on b.ID = a.CustomerID");
                        //左联付款方向表
                        strSql.AppendLine("left join System_ParamValue c on c.ParamTypeID='10101501' and  c.ParamValue = a.PayDirection");
                        //左联合同种类表
                        strSql.AppendLine("left join System_ParamValue d on d.ParamTypeID='30350002' and  d.ParamValue = a.SquareTypeID");
                        //左联合同状态表
                        strSql.AppendLine("left join System_ParamValue e on e.ParamTypeID='10101502' and  e.ParamValue = a.ContractStatus");
                        //左联归口部门
                        strSql.AppendLine("left join System_department f on f.departmentid = a.departmentid");
                        //左联经办人
                        strSql.AppendLine("left join System_Users g on g.UserID = a.DealUserID");
                        //左联合同目录
                        strSql.AppendLine("left join Contract_ContractCatalog h on h.ID = a.CatalogID");
                        //左联供给方
                        strSql.AppendLine("left join CRM_PurveyCompany i on i.ID = a.supplierid");
                        //左联结算计划
                        strSql.AppendLine("left join Contract_ContractSquarePlan j on a.id=j.ContractID");
                        //左联实际结算
                        strSql.AppendLine("left join Contract_ContractSquareFact k on j.id=k.SquarePlanID");
                        strSql.AppendLine("where 1 = 1 ");
                        strSql.AppendLine(whereCondition + " group by j.ID");
                strSql.AppendLine(")");
                // ContractID belongs to the plan table, because alias a in this outer query is
                // Contract_ContractSquarePlan and the derived table b has no such column.
                strSql.AppendLine(" group by ContractID");
            //开启服务
            DataTable queryData = new DataTable();
            DataSource.Query(strSql.ToString(), null, queryData);
            //返回值
            return queryData;
           
        }

        /// <summary>
        /// 设置where条件
        /// </summary>
        /// <param name="BindCondition"></param>
        /// <returns></returns>
        public override void SetWhereSql(string BindCondition)
        {
            Hashtable htSearchFields;
            // GetStandardWhereSql turns BindCondition into a where fragment. The fragment is
            // appended to the current WhereSql rather than replacing it, so each call adds to the
            // filters of earlier calls.
            WhereSql += PaginationQuery.GetStandardWhereSql(BindCondition, out htSearchFields);
            // The combined clause is passed back through DefineWhereSql, as the constructor did
            // with the first one.
            DefineWhereSql(WhereSql);
        }
        #region 增删改方法
        /// <summary>
        /// 添加合同基本信息
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <returns></returns>
        public string InsertData(string ParamValue, string UserID)
        {
            string ret = "";
            string Sql = string.Empty;
            string paramNames = "";
            // Splitting on '§' gives the values in column order. The list below names the first
            // 27, and the insert takes seven more (Number through CellNum), so the statement needs
            // exactly 34 pieces, one per column. An empty string still splits into one empty
            // piece.
            string[] ParamValues = ParamValue.Split('§');
            #region 参数
            //1. 合同编号
            //2. 合同名称
            //3. 客户签约人
            //4. 供给方
            //5. 归口部门
            //6. 合同种类
            //7. 付款类型
            //8. 合同类型
            //9. 合同状态
            //10.合同金额
            //11.合同签署日期
            //12.合同生效日期
            //13.合同失效日期
            //14.合同经办人
            //15.详细内容
            //16.备注
            //17.甲方名称
            //18.服务类型
            //19.合同建筑面积
            //20.合同建筑总面积
            //21.合同服务总面积
            //22.审批(合同正式启用)日期
            //23.年度总金额
            //24.文档ID
            //25.业务类型
            //26.交付日期
            //27.独立服务费
            #endregion

            for (int i = 0; i < ParamValues.Length; i++)
            {
                // Placeholders are numbered from 0, one per piece: three pieces give
                // "@p0,@p1,@p2,", and the trailing comma is trimmed next.
                paramNames += "@p" + i + ",";
            }
            paramNames = paramNames.TrimEnd(',');
            Sql += "insert into Contract_ContractInfo (ContractID, ContractName, CustomerID,SupplierID, DepartmentID,CatalogID  ," +
                "PayDirection, SquareTypeID ,ContractStatus ,Fund ,SignDate, BeginDate ,EndDate ,DealUserID ," +
                "Content,Remark,PartyCName,ServiceType,FloorArea,BuildingArea,ServicesArea,ApproveDate,YearFund," +
            "FileID,BusinessType,DeliverDate,ChargeFund ,Number,ContractPeriod,SupportArea,ProjectAddress,StreetCommunity,ArchiveContractCount,CellNum)  values (" +
            paramNames + ")\r\n";
            // The @pN names in the SQL must line up, in order, with the parameters ToParameterList
            // builds from the pieces. A negative Code from Execute becomes an exception carrying
            // its Summary; otherwise an empty string is returned.
            ReturnCode mRet = DataSource.Execute(Sql, ParamValueHelper.ToParameterList(ParamValues));
            if (mRet.Code < 0)
            {
                throw new Exception(mRet.Summary);
            }
            return ret;

        }
        /// <summary>
        /// 添加合同基本信息 添加合同流水号
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <returns></returns>
        public string InsertData(string ParamValue, string UserID, string RelateID)
        {
            string ret = "";
            string Sql = string.Empty;
            string paramNames = "";
            // Piece 0 here is a ContractID that may be a numbering template. The placeholder loop
            // therefore starts at 1 and the first value comes from @ContractID. The insert still
            // needs 34 pieces, with RelateID bound as a separate parameter.
            string[] ParamValues = ParamValue.Split('§');
            #region 参数
            //1. 合同编号
            //2. 合同名称
            //3. 客户签约人
            //4. 供给方
            //5. 归口部门
            //6. 合同种类
            //7. 付款类型
            //8. 合同类型
            //9. 合同状态
            //10.合同金额
            //11.合同签署日期
            //12.合同生效日期
            //13.合同失效日期
            //14.合同经办人
            //15.详细内容
            //16.备注
            //17.甲方名称
            //18.服务类型
            //19.合同建筑面积
            //20.合同建筑总面积
            //21.合同服务总面积
            //22.审批(合同正式启用)日期
            //23.年度总金额
            //24.文档ID
            //25.业务类型
            //26.交付日期
            //27.独立服务费
            #endregion

            for (int i = 1; i < ParamValues.Length; i++)
            {
                paramNames += "@p" + i + ",";
            }
            paramNames = paramNames.TrimEnd(',');
            // The batch declares working variables and copies piece 0 into @ContractID, which is
            // inserted unchanged when no template markers are found. Stored IDs are read at the
            // template's character positions, so the count only lines up when earlier IDs in the
            // catalog share the template's prefix length.
            Sql += " declare @ContractID varchar(100) \r\n declare @MaxID bigint \r\n declare @year varchar(4) \r\n " +
"declare @number int \r\n declare @begin int \r\n declare @end int  \r\n declare @yearbegin int \r\n " +
 " set @year = '' \r\n set @number = 0 \r\n select @ContractID = @p0 \r\n";
            // IndexOf must return more than 0, so a marker has to follow at least one character. A
            // template that starts with a marker gives index 0 and is stored as typed.
            if (ParamValues[0].IndexOf("[Year]") > 0 || ParamValues[0].IndexOf("[Number]{") > 0)
            {
                // For "HT[Year][Number]{4}", [Year] is at position 3, so @year becomes the current
                // four-digit year. '{' is at @begin 17 and '}' at @end 19, so @number is 4. @MaxID
                // is the largest four-character number after the year among IDs with the same
                // CatalogID (@p5) and year, plus 1, say 13. "[Year][Number]{4}" is then replaced
                // by the year plus the last four digits of 10000+13, giving HT, the year, then
                // 0013. Without [Year], @yearbegin becomes @begin-8, the '[' of [Number].
                Sql += " select @yearbegin = charindex('[Year]',@ContractID) \r\n if (  @yearbegin > 0  \r\n" +
                        ") begin  \r\n" +
                        "     select @year = convert(char(4),getdate(),112) \r\n" +
                    "end  \r\n " +
                "if ( charindex('[Number]{',@ContractID ) )> 0 \r\n" +
                "begin \r\n" +
		"\t\tselect @begin = charindex('[Number]{',@ContractID ) + 8 \r\n" +
		"\t\tselect @end = charindex('}',@ContractID ) \r\n" +
		"\t\tselect @number = substring (@ContractID,@begin+1,@end-@begin-1) \r\n"+
		"end \r\n "+
"if ( @year <> '' and @number <> 0 ) \r\n" +
"begin " +
		"\t\tselect @MaxID = isnull(max( convert(int,substring ( ContractID,@yearbegin + 4,@number))),0) + 1 from Contract_ContractInfo where CatalogID = @p5 and substring(ContractID,@yearbegin ,4) = @year and substring ( ContractID,@yearbegin + 4,@number) != '' \r\n" +
	"end \r\n " +
"if ( @year = '' and @number <> 0 ) \r\n" +
"begin " +
		"\t\tselect @MaxID = isnull(max( convert(int,substring ( ContractID,@begin-8,@number))),0) + 1 from Contract_ContractInfo where CatalogID = @p5 and substring ( ContractID,@begin-8,@number) != '' \r\n" +
	"end \r\n "
 +  "if ( @yearbegin = 0 ) \r\n" +
		"\t\tselect @yearbegin = @begin - 8  \r\n" +
	"else \r\n" +
		"\t\tselect @yearbegin = @yearbegin \r\n " +
 " select @ContractID = replace(@ContractID,substring(@ContractID,@yearbegin,@end-@yearbegin+1),@year + substring(convert(varchar(50),power(10,@number) + @MaxID),2,50)) \r\n";
            }

            // The values are @ContractID (resolved or as typed), then @p1 to @p33, then @RelateID,
            // matching the 35 listed columns.
            Sql += "insert into Contract_ContractInfo (ContractID, ContractName, CustomerID,SupplierID, DepartmentID,CatalogID  ," +
                "PayDirection, SquareTypeID ,ContractStatus ,Fund ,SignDate, BeginDate ,EndDate ,DealUserID ," +
                "Content,Remark,PartyCName,ServiceType,FloorArea,BuildingArea,ServicesArea,ApproveDate,YearFund," +
            "FileId,BusinessType,DeliverDate,ChargeFund,Number,ContractPeriod,SupportArea,ProjectAddress,StreetCommunity,ArchiveContractCount,CellNum,RelateID  )  values ( @ContractID," +
            paramNames + ", @RelateID)\r\n";
            ParameterList lst = ParamValueHelper.ToParameterList(ParamValues);
            // RelateID is added as its own varchar(100) parameter after those built from the
            // pieces.
            lst.addParameter("@RelateID", SqlDbType.VarChar, 100, RelateID);
            ReturnCode mRet = DataSource.Execute(Sql, lst);
            // A negative Code becomes an exception carrying its Summary; on success the method
            // returns an empty string.
            if (mRet.Code < 0)
            {
                throw new Exception(mRet.Summary);
            }
            return ret;

        }
        /// <summary>
        /// 修改合同基本信息
        /// </summary>
        /// <param name="ParamValue"></param>
        /// <param name="RowID"></param>
        /// <returns></returns>
        public string UpdateData(string ParamValue, string RowID)
        {
            string ret = "";
            string Sql = string.Empty;
            string[] ParamValues = ParamValue.Split('§');
            // @ContractID is always declared because the update below always sets ContractID from
            // it. The numbering variables are declared only when a template is present.
            Sql += " declare @ContractID varchar(100) \r\n select @ContractID = @p0 \r\n";
            // The template resolution matches the three-argument InsertData. A ContractID piece
            // that still holds a template therefore gets the next number in its catalog when the
            // record is saved.
            if (ParamValues[0].IndexOf("[Year]") > 0 || ParamValues[0].IndexOf("[Number]{") > 0)
            {
                Sql += " declare @MaxID bigint \r\n declare @year varchar(4) \r\n " +
"declare @number int \r\n declare @begin int \r\n declare @end int  \r\n declare @yearbegin int \r\n " +
 " set @year = '' \r\n set @number = 0 \r\n select @yearbegin = charindex('[Year]',@ContractID) \r\n if (  @yearbegin > 0  \r\n" +
                        ") begin  \r\n" +
                        "     select @year = convert(char(4),getdate(),112) \r\n" +
                    "end  \r\n " +
                "if ( charindex('[Number]{',@ContractID ) )> 0 \r\n" +
                "begin \r\n" +
		"\t\tselect @begin = charindex('[Number]{',@ContractID ) + 8 \r\n" +
		"\t\tselect @end = charindex('}',@ContractID ) \r\n" +
		"\t\tselect @number = substring (@ContractID,@begin+1,@end-@begin-1) \r\n"+
		"end \r\n "+
"if ( @year <> '' and @number <> 0 ) \r\n" +
"begin " +
		"\t\tselect @MaxID = isnull(max( convert(int,substring ( ContractID,@yearbegin + 4,@number))),0) + 1 from Contract_ContractInfo where CatalogID = @p5 and substring(ContractID,@yearbegin ,4) = @year and substring ( ContractID,@yearbegin + 4,@number) != '' \r\n" +
	"end \r\n " +
"if ( @year = '' and @number <> 0 ) \r\n" +
"begin " +
		"\t\tselect @MaxID = isnull(max( convert(int,substring ( ContractID,@begin-8,@number))),0) + 1 from Contract_ContractInfo where CatalogID = @p5 and substring ( ContractID,@begin-8,@number) != '' \r\n" +
	"end \r\n "
 +  "if ( @yearbegin = 0 ) \r\n" +
		"\t\tselect @yearbegin = @begin - 8  \r\n" +
	"else \r\n" +
		"\t\tselect @yearbegin = @yearbegin \r\n " +
 " select @ContractID = replace(@ContractID,substring(@ContractID,@yearbegin,@end-@yearbegin+1),@year + substring(convert(varchar(50),power(10,@number) + @MaxID),2,50)) \r\n";
            }
            // Each listed column is overwritten from its piece by position: @p1 ContractName
            // through @p33 CellNum, with @p24 BusinessType and @p25 DeliverDate. Callers must send
            // all 34 pieces, even for fields that did not change. The update-from form touches
            // only the row whose ID equals @RowID.
            Sql += " update Contract_ContractInfo set " +
                " ContractID = @ContractID ," +
                "ContractName = @p1, " +
                "CustomerID = @p2, " +
                "SupplierID = @p3, " +
                "DepartmentID = @p4, " +
                "CatalogID = @p5, " +
                "PayDirection = @p6, " +
                "SquareTypeID = @p7, " +
                "ContractStatus = @p8, " +
                "Fund = @p9, " +
                "SignDate = @p10, " +
                "BeginDate = @p11, " +
                "EndDate = @p12, " +
                "DealUserID = @p13, " +
                "Content = @p14, " +
                "Remark = @p15, " +
                "PartyCName = @p16, " +
                "ServiceType = @p17, " +
                "FloorArea  = @p18, " +
                "BuildingArea  = @p19, " +
                "ServicesArea   = @p20, " +
                "ApproveDate  = @p21, " +
                "YearFund = @p22, " +
                "FileID = @p23, " +
                "DeliverDate = @p25, " +
                "BusinessType = @p24, " +
                "ChargeFund = @p26, " +
                        " Number = @p27, " +
                         " ContractPeriod = @p28, " +
                          " SupportArea = @p29, " +
                           " ProjectAddress = @p30, " +
                            " StreetCommunity = @p31, " +
                             " ArchiveContractCount = @p32, " +
                                " CellNum = @p33" +
                 
                 " from Contract_ContractInfo  where ID = @RowID\r\n";
            ParameterList lst = ParamValueHelper.ToParameterList(ParamValues);
            // RowID is bound as varchar(100) and compared with ID; a RowID that matches no row
            // updates nothing.
            lst.addParameter("@RowID", SqlDbType.VarChar, 100, RowID);
            ReturnCode mRet = DataSource.Execute(Sql, lst);
            if (mRet.Code < 0)
            {
                // As in the inserts, a negative Code is raised as an exception with its Summary;
                // success returns an empty string.
                throw new Exception(mRet.Summary);
            }
            return ret;
        }
        #endregion
        /// <summary>
        /// 获得目录的最大的合同编号
        /// </summary>
        /// <param name="contractCatalogId"></param>
        /// <returns></returns>
        public string GetMaxContractID(long contractCatalogId)
        {
            // This runs the stored procedure Contract_GetMaxContractID for the catalog and returns
            // the first column of its first row as text. If the procedure returns no rows, today's
            // date as yyyyMMdd, an eight-digit string, is returned instead.
            ParameterList lst = new ParameterList();
            // The long catalog ID is passed as a varchar(100) parameter.
            lst.addParameter("@ContractCatalogId", SqlDbType.VarChar, 100, contractCatalogId);
            DataTable dt = new DataTable();
            DataSource.RunProc("Contract_GetMaxContractID", lst, dt);
            if (dt.Rows.Count > 0)
                return dt.Rows[0][0].ToString();
            else
                return DateTime.Today.ToString("yyyyMMdd");
        }
        /// <summary>
        /// 是否存在合同编号
        /// </summary>
        /// <param name="contractId"></param>
        /// <param name="Id"></param>
        /// <returns></returns>
        public bool ExistsContractID(string contractId, long Id)
        {
            ParameterList lst = new ParameterList();
            lst.addParameter("@ContractId", SqlDbType.VarChar, 100, contractId);
            lst.addParameter("@ID", SqlDbType.BigInt, 8, Id);
            // The result is true when another record, one whose ID differs from Id, already uses
            // contractId, so an edited record is not reported as clashing with itself. The select
            // returns one row per match, and only whether any row exists matters.
            string sql = "select 1 from Contract_ContractInfo where ContractId=@ContractId and ID<> @ID";
            DataTable dt = new DataTable();
            DataSource.Query(sql, lst, dt);
            return dt.Rows.Count > 0;
        }
    }
}
