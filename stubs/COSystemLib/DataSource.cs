// 替身：公司框架 COSystemLib 的 DataSource，同时代替 SQL Server。
// 每个批处理用 ScriptDom 解析为 T-SQL 语法树：变量、IF、WHILE、事务、建表、存储过程在 C# 中执行，
// 其余语句改写后交给进程内的 SQLite 内存数据库；首次使用时执行程序目录下的 ContractManager.sql。
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Mono.Data.Sqlite;

namespace COSystemLib
{
    /// <summary>
    /// 数据源
    /// </summary>
    public static class DataSource
    {
        static readonly object locker = new object();
        static SqliteConnection conn;
        static Dictionary<string, CreateProcedureStatement> procs = new Dictionary<string, CreateProcedureStatement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// 一个批处理的变量与结果
        /// </summary>
        class Batch
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<string, DataTypeReference> Types = new Dictionary<string, DataTypeReference>(StringComparer.OrdinalIgnoreCase);
            public DataTable Table;
            public DataSet Set;
            public int Changes;
        }

        /// <summary>
        /// 查询，dt 得到第一个结果集
        /// </summary>
        public static ReturnCode Query(string sql, ParameterList pl, DataTable dt)
        {
            return Run(sql, null, pl, null, dt);
        }

        /// <summary>
        /// 查询，每个结果集一个表
        /// </summary>
        public static ReturnCode Query(string sql, DataSet ds)
        {
            return Run(sql, null, null, ds, null);
        }

        /// <summary>
        /// 执行
        /// </summary>
        public static ReturnCode Execute(string sql, ParameterList pl)
        {
            return Run(sql, null, pl, null, null);
        }

        /// <summary>
        /// 执行存储过程，每个结果集一个表
        /// </summary>
        public static ReturnCode RunProc(string name, ParameterList pl, DataSet ds)
        {
            return Run(null, name, pl, ds, null);
        }

        /// <summary>
        /// 执行存储过程，dt 得到第一个结果集
        /// </summary>
        public static ReturnCode RunProc(string name, ParameterList pl, DataTable dt)
        {
            return Run(null, name, pl, null, dt);
        }

        static ReturnCode Run(string sql, string proc, ParameterList pl, DataSet ds, DataTable dt)
        {
            ReturnCode rc = new ReturnCode();
            lock (locker)
            {
                Batch b = new Batch();
                b.Set = ds;
                b.Table = dt;
                bool begun = false;
                try
                {
                    Open();
                    // 整个批处理是一个保存点：出错时只回滚这个批处理
                    NonQuery(b, "SAVEPOINT batch");
                    begun = true;
                    IList<TSqlStatement> statements;
                    if (proc != null)
                    {
                        CreateProcedureStatement p = procs[proc];
                        foreach (ProcedureParameter pp in p.Parameters)
                        {
                            Declare(b, pp);
                        }
                        statements = p.StatementList.Statements;
                    }
                    else
                    {
                        statements = Parse(sql);
                    }
                    for (int i = 0; pl != null && i < pl.Names.Count; i++)
                    {
                        Assign(b, pl.Names[i], pl.Values[i]);
                    }
                    Exec(b, statements);
                    NonQuery(b, "RELEASE batch");
                    rc.Code = b.Changes;
                }
                catch (Exception ex)
                {
                    if (begun)
                    {
                        // Any error ends the rest of the call and undoes everything it changed,
                        // inner COMMITs included; SQL Server, by default, ends only the failing
                        // statement for errors such as a key violation and goes on with the next.
                        NonQuery(b, "ROLLBACK");
                    }
                    rc.Code = -1;
                    rc.Message = ex.Message;
                    rc.Summary = ex.Message;
                }
            }
            return rc;
        }

        /// <summary>
        /// 首次使用时打开内存数据库并建库
        /// </summary>
        static void Open()
        {
            if (conn != null)
            {
                return;
            }
            SqliteFunction.RegisterFunction(typeof(TSqlAdd));
            SqliteFunction.RegisterFunction(typeof(TSqlSubtract));
            SqliteFunction.RegisterFunction(typeof(TSqlSum));
            SqliteFunction.RegisterFunction(typeof(TSqlConvert));
            SqliteFunction.RegisterFunction(typeof(TSqlCharIndex));
            SqliteFunction.RegisterFunction(typeof(TSqlGetDate));
            SqliteFunction.RegisterFunction(typeof(TSqlPower));
            conn = new SqliteConnection("Data Source=:memory:");
            conn.Open();
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContractManager.sql");
            Exec(new Batch(), Parse(File.ReadAllText(file)));
        }

        /// <summary>
        /// 解析 T-SQL 并改写为 SQLite 可执行的语法树
        /// </summary>
        static IList<TSqlStatement> Parse(string sql)
        {
            IList<ParseError> errors;
            TSqlScript script = (TSqlScript)new TSql160Parser(true).Parse(new StringReader(sql), out errors);
            if (errors.Count > 0)
            {
                throw new Exception(errors[0].Message + " (" + errors[0].Line + ")");
            }
            List<TSqlStatement> statements = new List<TSqlStatement>();
            foreach (TSqlBatch batch in script.Batches)
            {
                foreach (TSqlStatement s in batch.Statements)
                {
                    statements.Add((TSqlStatement)Rewrite(s));
                }
            }
            return statements;
        }

        static void Exec(Batch b, IList<TSqlStatement> statements)
        {
            foreach (TSqlStatement s in statements)
            {
                Exec(b, s);
            }
        }

        static void Exec(Batch b, TSqlStatement s)
        {
            if (s is DeclareVariableStatement)
            {
                foreach (DeclareVariableElement d in ((DeclareVariableStatement)s).Declarations)
                {
                    Declare(b, d);
                }
            }
            else if (s is SetVariableStatement)
            {
                SetVariableStatement set = (SetVariableStatement)s;
                Assign(b, set.Variable.Name, Eval(b, set.Expression));
            }
            else if (s is IfStatement)
            {
                IfStatement ifs = (IfStatement)s;
                if (Test(b, ifs.Predicate))
                {
                    Exec(b, ifs.ThenStatement);
                }
                else if (ifs.ElseStatement != null)
                {
                    Exec(b, ifs.ElseStatement);
                }
            }
            else if (s is WhileStatement)
            {
                while (Test(b, ((WhileStatement)s).Predicate))
                {
                    Exec(b, ((WhileStatement)s).Statement);
                }
            }
            else if (s is BeginEndBlockStatement)
            {
                Exec(b, ((BeginEndBlockStatement)s).StatementList.Statements);
            }
            else if (s is BeginTransactionStatement || s is CommitTransactionStatement || s is RollbackTransactionStatement)
            {
                // Each BEGIN TRAN opens a savepoint named tran, so in nested transactions ROLLBACK
                // goes back only to the innermost BEGIN; in SQL Server a ROLLBACK without a
                // savepoint name undoes the outermost transaction and all inside it.
                NonQuery(b, s is BeginTransactionStatement ? "SAVEPOINT tran" : s is CommitTransactionStatement ? "RELEASE tran" : "ROLLBACK TO tran; RELEASE tran");
            }
            else if (s is CreateProcedureStatement)
            {
                // Procedures are kept in memory under their name without schema, and creating one
                // that already exists replaces it; SQL Server rejects a CREATE PROCEDURE for an
                // existing name.
                procs[((CreateProcedureStatement)s).ProcedureReference.Name.BaseIdentifier.Value] = (CreateProcedureStatement)s;
            }
            else if (s is CreateTableStatement)
            {
                CreateTableStatement ct = (CreateTableStatement)s;
                string columns = "";
                // Only column names and types are kept: lengths, NULL rules, defaults, keys and
                // checks are dropped and never enforced. An identity column starts at 1 and steps
                // by 1 whatever seed and increment IDENTITY gives, unlike SQL Server.
                foreach (ColumnDefinition c in ct.Definition.ColumnDefinitions)
                {
                    // 标识值不重复使用；文本比较不分大小写，如 SQL Server 的 Chinese_PRC_CI_AS
                    string type = c.IdentityOptions != null ? "INTEGER PRIMARY KEY AUTOINCREMENT" : Affinity(c.DataType);
                    columns += (columns == "" ? "" : ", ") + "[" + c.ColumnIdentifier.Value + "] " + type + (type == "TEXT" ? " COLLATE NOCASE" : "");
                }
                NonQuery(b, "CREATE TABLE [" + ct.SchemaObjectName.BaseIdentifier.Value + "] (" + columns + ")");
            }
            else if (s is SelectStatement && IsAssignment((SelectStatement)s))
            {
                SelectAssign(b, (SelectStatement)s);
            }
            else if (s is SelectStatement)
            {
                DataTable t = b.Table;
                b.Table = null;
                if (t == null && b.Set != null)
                {
                    t = b.Set.Tables.Add();
                }
                Select(b, Sql(s), t ?? new DataTable());
            }
            else
            {
                int n = NonQuery(b, Sql(s));
                if (s is InsertStatement || s is UpdateStatement || s is DeleteStatement)
                {
                    b.Changes += n;
                }
            }
        }

        static bool IsAssignment(SelectStatement s)
        {
            QuerySpecification q = s.QueryExpression as QuerySpecification;
            return q != null && q.SelectElements.Count > 0 && q.SelectElements[0] is SelectSetVariable;
        }

        /// <summary>
        /// SELECT @v = …：取最后一行赋值，没有行则不变
        /// </summary>
        static void SelectAssign(Batch b, SelectStatement s)
        {
            QuerySpecification q = (QuerySpecification)s.QueryExpression;
            List<SelectElement> saved = new List<SelectElement>(q.SelectElements);
            q.SelectElements.Clear();
            foreach (SelectSetVariable v in saved)
            {
                SelectScalarExpression e = new SelectScalarExpression();
                e.Expression = v.Expression;
                q.SelectElements.Add(e);
            }
            DataTable t = new DataTable();
            try
            {
                Select(b, Sql(s), t);
            }
            finally
            {
                q.SelectElements.Clear();
                foreach (SelectElement e in saved)
                {
                    q.SelectElements.Add(e);
                }
            }
            for (int i = 0; t.Rows.Count > 0 && i < saved.Count; i++)
            {
                Assign(b, ((SelectSetVariable)saved[i]).Variable.Name, t.Rows[t.Rows.Count - 1][i]);
            }
        }

        /// <summary>
        /// 查询，行放入 t
        /// </summary>
        static void Select(Batch b, string sql, DataTable t)
        {
            using (SqliteCommand cmd = Command(b, sql))
            {
                using (SqliteDataReader r = cmd.ExecuteReader())
                {
                    Fill(t, r);
                }
            }
            Check();
        }

        /// <summary>
        /// 执行，返回改动的行数
        /// </summary>
        static int NonQuery(Batch b, string sql)
        {
            int n;
            using (SqliteCommand cmd = Command(b, sql))
            {
                n = cmd.ExecuteNonQuery();
            }
            Check();
            return n;
        }

        /// <summary>
        /// 函数在语句中记下的错误，语句执行完后抛出
        /// </summary>
        static void Check()
        {
            Exception ex = TSqlFunction.Error;
            TSqlFunction.Error = null;
            // A failing function leaves NULL in its place, and the statement runs to its end
            // before this throws, whereas SQL Server stops the statement at the error.
            if (ex != null)
            {
                throw ex;
            }
        }

        static void Fill(DataTable t, SqliteDataReader r)
        {
            for (int i = 0; i < r.FieldCount; i++)
            {
                string name = r.GetName(i);
                for (int k = 1; t.Columns.Contains(name); k++)
                {
                    name = r.GetName(i) + k;
                }
                t.Columns.Add(name, typeof(object));
            }
            while (r.Read())
            {
                object[] values = new object[r.FieldCount];
                r.GetValues(values);
                t.Rows.Add(values);
            }
        }

        /// <summary>
        /// 声明变量或存储过程的参数，有默认值则赋值
        /// </summary>
        static void Declare(Batch b, DeclareVariableElement d)
        {
            b.Types[d.VariableName.Value] = d.DataType;
            Assign(b, d.VariableName.Value, d.Value == null ? null : Eval(b, d.Value));
        }

        /// <summary>
        /// 变量取其声明的类型
        /// </summary>
        static void Assign(Batch b, string name, object value)
        {
            DataTypeReference type;
            string affinity = b.Types.TryGetValue(name, out type) ? Affinity(type) : "";
            if (value == null || value == DBNull.Value)
            {
                value = DBNull.Value;
            }
            else if (affinity == "INTEGER")
            {
                value = (long)decimal.Truncate(Convert.ToDecimal(value, CultureInfo.InvariantCulture));
            }
            else if (affinity == "NUMERIC")
            {
                // Money and decimal variables hold a double and are not rounded to their declared
                // scale: a decimal(10,2) set to 1.234 keeps 1.234 here, where SQL Server stores
                // 1.23.
                value = (double)TSqlFunction.Number(value);
            }
            else if (affinity == "TEXT")
            {
                // Text is not cut to the declared length: a varchar(4) set to 'abcdef' keeps all
                // six characters, where SQL Server keeps 'abcd'.
                value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            b.Values[name] = value;
        }

        static string Affinity(DataTypeReference type)
        {
            string name = type.Name.BaseIdentifier.Value.ToLower();
            if (name == "int" || name == "bigint")
            {
                return "INTEGER";
            }
            if (name == "money" || name == "decimal" || name == "numeric" || name == "float")
            {
                return "NUMERIC";
            }
            // All other types, smallint, datetime and bit among them, are treated as text, so
            // dates are stored and compared as strings rather than as date values as in SQL
            // Server.
            return "TEXT";
        }

        static object Eval(Batch b, ScalarExpression e)
        {
            return Scalar(b, "SELECT " + Script(e));
        }

        static bool Test(Batch b, BooleanExpression e)
        {
            return Convert.ToInt64(Scalar(b, "SELECT CASE WHEN " + Script(e) + " THEN 1 ELSE 0 END")) == 1;
        }

        /// <summary>
        /// 第一行第一列
        /// </summary>
        static object Scalar(Batch b, string sql)
        {
            DataTable t = new DataTable();
            Select(b, sql, t);
            return t.Rows[0][0];
        }

        /// <summary>
        /// 绑定 SQL 中用到的变量
        /// </summary>
        static SqliteCommand Command(Batch b, string sql)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            foreach (KeyValuePair<string, object> v in b.Values)
            {
                if (sql.IndexOf(v.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    cmd.Parameters.Add(new SqliteParameter(v.Key, v.Value));
                }
            }
            return cmd;
        }

        static string Script(TSqlFragment f)
        {
            string text;
            new Sql160ScriptGenerator().GenerateScript(f, out text);
            return text.Trim().TrimEnd(';');
        }

        /// <summary>
        /// 语句的 SQLite 文本：外层的 TOP n 改为 LIMIT n
        /// </summary>
        static string Sql(TSqlStatement s)
        {
            QuerySpecification q = s is SelectStatement ? ((SelectStatement)s).QueryExpression as QuerySpecification : null;
            TopRowFilter top = q != null ? q.TopRowFilter : null;
            if (top == null)
            {
                return Script(s);
            }
            q.TopRowFilter = null;
            string text = Script(s) + " LIMIT " + Script(top.Expression);
            q.TopRowFilter = top;
            return text;
        }

        /// <summary>
        /// 逐层改写语法树
        /// </summary>
        static TSqlFragment Rewrite(TSqlFragment f)
        {
            foreach (PropertyInfo p in f.GetType().GetProperties())
            {
                if (p.GetIndexParameters().Length > 0 || p.Name == "ScriptTokenStream")
                {
                    continue;
                }
                object v = p.GetValue(f, null);
                IList list = v as IList;
                if (v is TSqlFragment)
                {
                    TSqlFragment n = Rewrite((TSqlFragment)v);
                    if (n != v)
                    {
                        p.SetValue(f, n, null);
                    }
                }
                for (int i = 0; list != null && i < list.Count; i++)
                {
                    if (list[i] is TSqlFragment)
                    {
                        list[i] = Rewrite((TSqlFragment)list[i]);
                    }
                }
            }
            return Replace(f);
        }

        /// <summary>
        /// 把一个 T-SQL 节点换成 SQLite 的写法
        /// </summary>
        static TSqlFragment Replace(TSqlFragment f)
        {
            if (f is FunctionCall && ((FunctionCall)f).FunctionName.Value.ToUpper() == "ISNULL")
            {
                ((FunctionCall)f).FunctionName.Value = "IFNULL";
            }
            else if (f is BinaryExpression && (((BinaryExpression)f).BinaryExpressionType == BinaryExpressionType.Add || ((BinaryExpression)f).BinaryExpressionType == BinaryExpressionType.Subtract))
            {
                BinaryExpression e = (BinaryExpression)f;
                return Call(e.BinaryExpressionType == BinaryExpressionType.Add ? "TSQL_ADD" : "TSQL_SUBTRACT", e.FirstExpression, e.SecondExpression);
            }
            else if (f is FunctionCall && ((FunctionCall)f).FunctionName.Value.ToUpper() == "SUM")
            {
                ((FunctionCall)f).FunctionName.Value = "TSQL_SUM";
            }
            else if (f is ConvertCall)
            {
                ConvertCall c = (ConvertCall)f;
                return Call("TSQL_CONVERT", TypeName(c.DataType), TypeLength(c.DataType), c.Parameter, c.Style ?? new NullLiteral());
            }
            else if (f is CastCall)
            {
                CastCall c = (CastCall)f;
                return Call("TSQL_CONVERT", TypeName(c.DataType), TypeLength(c.DataType), c.Parameter, new NullLiteral());
            }
            else if (f is GlobalVariableExpression && ((GlobalVariableExpression)f).Name.ToUpper() == "@@ERROR")
            {
                // @@ERROR is always 0 here, because a failing statement throws and ends the batch
                // before the next one runs; in SQL Server it holds the error number of the
                // previous statement.
                IntegerLiteral zero = new IntegerLiteral();
                zero.Value = "0";
                return zero;
            }
            else if (f is NamedTableReference)
            {
                ((NamedTableReference)f).TableHints.Clear();
            }
            else if (f is Identifier && ((Identifier)f).Value.StartsWith("#"))
            {
                ((Identifier)f).QuoteType = QuoteType.SquareBracket;
            }
            else if (f is ExistsPredicate && ((ExistsPredicate)f).Subquery.QueryExpression is QuerySpecification)
            {
                ((QuerySpecification)((ExistsPredicate)f).Subquery.QueryExpression).TopRowFilter = null;
            }
            else if (f is DeleteSpecification && ((DeleteSpecification)f).FromClause == null)
            {
                // DELETE T WHERE … 印为 DELETE FROM T WHERE …
                DeleteSpecification d = (DeleteSpecification)f;
                d.FromClause = new FromClause();
                d.FromClause.TableReferences.Add(d.Target);
                d.Target = null;
            }
            else if (f is UpdateSpecification)
            {
                UpdateSpecification u = (UpdateSpecification)f;
                NamedTableReference target = u.Target as NamedTableReference;
                NamedTableReference from = u.FromClause != null && u.FromClause.TableReferences.Count == 1 ? u.FromClause.TableReferences[0] as NamedTableReference : null;
                if (target != null && from != null && from.Alias == null
                    && string.Equals(target.SchemaObject.BaseIdentifier.Value, from.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase))
                {
                    u.FromClause = null;
                }
            }
            return f;
        }

        static FunctionCall Call(string name, params ScalarExpression[] args)
        {
            FunctionCall call = new FunctionCall();
            call.FunctionName = new Identifier();
            call.FunctionName.Value = name;
            foreach (ScalarExpression arg in args)
            {
                call.Parameters.Add(arg);
            }
            return call;
        }

        static StringLiteral TypeName(DataTypeReference type)
        {
            StringLiteral name = new StringLiteral();
            name.Value = type.Name.BaseIdentifier.Value;
            return name;
        }

        static IntegerLiteral TypeLength(DataTypeReference type)
        {
            ParameterizedDataTypeReference p = type as ParameterizedDataTypeReference;
            IntegerLiteral length = new IntegerLiteral();
            length.Value = p != null && p.Parameters.Count > 0 && p.Parameters[0] is IntegerLiteral ? p.Parameters[0].Value : "0";
            return length;
        }
    }
}
