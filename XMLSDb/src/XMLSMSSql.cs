/*
 * Runs SQL text and stored procedures against SQL Server through SqlClient, returning DataSets,
 * rows, maps, readers, scalars or affected-row counts. Every query method first calls Open, which
 * creates a new SqlConnection in sqlConn when none is open. Most methods close it again in a
 * finally block, so each call normally uses its own short-lived connection. The DataReader
 * overloads leave the connection open for the reader. ExecuteFile and ExecuteCommand run a script
 * split on GO lines inside one transaction, and ExecuteProcedure reads the procedure's return code
 * through an added ReturnValue parameter.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace XMLSDb 
{  
    /// <summary>
    /// MS Sql 資料庫連線
    /// </summary>
    public class XMLSMSSql : IDisposable, XMLSIDb
    {
        /// <summary>
        /// Set through Connect, the two-argument constructor or GetDb. While it is null, Open
        /// returns without opening anything.
        /// </summary>
        private string connect;
        private string connectName;
        /// <summary>
        /// Created by Open and set back to null by Close and Dispose. It is the single connection
        /// field shared by every method of this instance.
        /// </summary>
        private SqlConnection sqlConn;

        /// <summary>
        /// 連線字串
        /// </summary>
        public string Connect
        {
            set { connect = value; }
        }

        /// <summary>
        /// 連線識別碼
        /// </summary>
        public string ConnectName
        {
            get { return connectName; }
            set { connectName = value; }
        }

        public WELVINIA.XMLSDbType DbType
        {
            get { return WELVINIA.XMLSDbType.MsSql; }
        }

        /// <summary>
        /// 建構函數
        /// </summary>
        public XMLSMSSql() { }
        /// <summary>
        /// 建構函數
        /// </summary>
        /// <param name="directoryName">目錄</param>
        /// <param name="connectionName">連結名稱</param>
        public XMLSMSSql(string directoryName, string connectionName)
        {
            // Looks the provider up in the cached connection.xml settings. If the name is unknown,
            // GetAt returns null and reading ConnectionStrings throws NullReferenceException.
            XMLSDbProvider dp = XMLSDbFactory.GetAt(directoryName, connectionName);
            this.connect = dp.ConnectionStrings;
            this.connectName = connectionName;
        }

        /// <summary>
        /// 取得連線識別碼
        /// </summary>
        public string GetConnectName()
        {
            return this.connectName;
        }

        /// <summary>
        /// 開啟 SqlConnection
        /// </summary>
        public void Open()
        {
            // With no connection string the method returns at once and leaves sqlConn as it was.
            if (this.connect == null)
                return;

            // An existing connection in any state other than Closed is kept. Consecutive calls
            // therefore reuse a connection that is still open instead of opening another.
            if (this.sqlConn == null || this.sqlConn.State == ConnectionState.Closed)
            {
                this.sqlConn = new SqlConnection(this.connect);
                this.sqlConn.Open();
            }
        }

        /// <summary>
        /// 關閉 SqlConnection
        /// </summary>
        public void Close()
        {
            // Close nulls the field, so the next Open always builds a new SqlConnection.
            if (this.sqlConn != null)
            {
                this.sqlConn.Close();
                this.sqlConn = null;
            }
        }

        /// <summary>
        /// 釋放資源
        /// </summary>
        public void Dispose()
        {
            if (this.sqlConn != null)
            {
                this.sqlConn.Dispose();
                this.sqlConn = null;
            }
        }

        /// <summary>
        /// 傳回 DataSet
        /// </summary>
        /// <param name="procName">預存程序</param>
        /// <param name="prams">參數集合</param>
        /// <returns></returns>
        public DataSet DataSet(string procName, SqlParameter[] prams)
        {
            // Runs the stored procedure with the given parameters and fills every returned result
            // set into the DataSet, one table each.
            Open();

            SqlCommand cmd = new SqlCommand(procName, this.sqlConn);
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();

            try
            {
                cmd.CommandType = CommandType.StoredProcedure;

                if (prams != null)
                {
                    foreach (SqlParameter parameter in prams)
                        cmd.Parameters.Add(parameter);
                }

                da.SelectCommand = cmd;
                da.Fill(ds);
            }
            catch (Exception e)
            {
                // The DataSet is cleared but never returned. The new Exception keeps only the
                // message, not the original type or stack trace, and unlike the text overloads it
                // adds no command text.
                ds.Clear();

                throw new Exception(e.Message);
            }
            finally
            {
                Close();
            }
            return ds;
        }

        /// <summary>
        /// 傳回 DataSet
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public DataSet DataSet(string strSql)
        {
            Open();

            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();
            cmd.Connection = this.sqlConn;

            try
            {
                // CommandType stays at its default, Text, so strSql is sent as a batch of SQL
                // text.
                cmd.CommandText = strSql;
                da.SelectCommand = cmd;
                da.Fill(ds);
            }
            catch (Exception e)
            {
                ds.Clear();

                // Appends the failing SQL after a line break so the message shows both the server
                // error and the statement that caused it.
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                Close();
            }
            return ds;
        }

        /// <summary>
        /// 傳回 DataRow
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public DataRow DataRow(string strSql)
        {
            Open();

            SqlCommand cmd = new SqlCommand();
            SqlDataAdapter da = new SqlDataAdapter();
            DataSet ds = new DataSet();

            cmd.Connection = this.sqlConn;
            try
            {
                cmd.CommandText = strSql;
                da.SelectCommand = cmd;
                da.Fill(ds);
            }
            catch (Exception e)
            {
                ds.Clear();

                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                Close();
            }

            // Returns only the first row of the first result table, or null when that table is
            // empty. A statement that returns no result set leaves Tables empty, and indexing it
            // throws.
            if (ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0];
            else
                return null;
        }

        /// <summary>
        /// 傳回 Hashtable
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns>Hashtable</returns>
        public Hashtable DataMap(string strSql)
        {
            Open();

            SqlDataReader dr = null;
            SqlCommand cmd = new SqlCommand();
            Hashtable map = new Hashtable();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;

            try
            {
                dr = cmd.ExecuteReader();

                // Only the first row is read. Column names become keys, and values are stored as
                // returned, with DBNull.Value for SQL nulls.
                if (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // Hashtable.Add throws on a repeated column name, such as two unaliased
                        // columns with the same name. That error is rewrapped with the SQL below.
                        map.Add(dr.GetName(i), dr[i]);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                // The reader is closed before Close, so both are released even when the read
                // failed.
                if (dr != null)
                    dr.Close();
                Close();
            }

            // Null stands for no row. A row read always yields at least one key, so an empty map
            // is never returned.
            if (map.Count > 0)
                return map;
            else
                return null;
        }

        /// <summary>
        /// 返回 SqlDataReader
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public SqlDataReader DataReader(string strSql)
        {
            // Nothing here closes the connection, because the returned reader still needs it. It
            // stays open in sqlConn until the caller closes it through the reader with
            // CommandBehavior.CloseConnection, or calls Close or Dispose on this object.
            Open();

            SqlDataReader reader = null;
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;

            try
            {
                reader = cmd.ExecuteReader();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            return reader;
        }

        /// <summary>
        /// 傳回 SqlDataReader
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <param name="cb">CommandBehavior</param>
        /// <returns></returns>
        public SqlDataReader DataReader(string strSql, CommandBehavior cb)
        {
            // With CommandBehavior.CloseConnection, closing the returned reader also closes
            // sqlConn. The field still points at that closed connection, and the next Open
            // replaces it because its state is Closed.
            Open();

            SqlDataReader reader = null;
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;

            try
            {
                reader = cmd.ExecuteReader(cb);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            return reader;
        }

        /// <summary>
        /// 傳回資料查詢第一筆結果
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public object ExecuteScalar(string strSql)
        {
            Open();

            // The placeholder is replaced by ExecuteScalar's result: the first column of the first
            // row, null when there are no rows, or DBNull.Value for a SQL null.
            object result = new object();
            SqlCommand cmd = new SqlCommand();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;
            try
            {
                result = cmd.ExecuteScalar();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                Close();
            }
            return result;
        }

        /// <summary>
        /// 傳回 Insert、Delete、Update 筆數
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns>Insert、Delete、Update 筆數</returns>
        public int ExecuteNonQuery(string strSql)
        {
            // Returns the affected-row count reported by SQL Server. Statements with no such
            // count, such as DDL, yield -1.
            int result = 0;
            Open();

            SqlCommand cmd = new SqlCommand();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;
            try
            {
                result = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;

                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                Close();
            }

            return result;
        }

        /// <summary>
        /// 傳回 Insert、Delete、Update 筆數
        /// </summary>
        /// <param name="cmd">SqlCommand</param>
        /// <returns>Insert、Delete、Update 筆數</returns>
        public int ExecuteNonQuery(ref SqlCommand cmd)
        {
            int result = 0;
            Open();
            // Binds the caller's command to this object's connection before running it. Parameters
            // the caller added, including output ones, can be read from the command afterwards.
            cmd.Connection = this.sqlConn;

            try
            {
                result = cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                result = -1;

                throw new Exception(e.Message);
            }
            finally
            {
                Close();
            }

            return result;
        }

        /// <summary>
        /// 執行交易指令
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns>執行結果</returns>
        public bool ExecuteTransaction(string strSql)
        {
            bool result = false;
            Open();
            SqlCommand cmd = new SqlCommand();
            // The whole of strSql runs as one command inside this transaction. It either commits
            // as a unit or is rolled back.
            SqlTransaction tran = this.sqlConn.BeginTransaction();
            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;
            cmd.Transaction = tran;
            try
            {
                cmd.ExecuteNonQuery();
                tran.Commit();
                result = true;
            }
            catch (Exception e)
            {
                // Rollback undoes everything strSql did before the failure. The error is then
                // rethrown with the SQL text appended.
                tran.Rollback();
                throw new Exception(e.Message + "\r\n" + strSql);
            }
            finally
            {
                Close();
            }
            return result;
        }

        /// <summary>
        /// 執行交易檔案
        /// </summary>
        /// <param name="fileName">Sql 檔名</param>
        /// <returns>執行結果</returns>
        public bool ExecuteFile(string fileName)
        {
            // A missing file returns false without touching the database. Otherwise true is
            // returned once every batch has committed, and any failure surfaces as an exception
            // from ExecuteCommand rather than as false.
            if (!File.Exists(fileName))
                return false;

            StreamReader sr = File.OpenText(fileName);

            ArrayList sqlArr = new ArrayList();
            string data = "";
            string line = "";
            while (sr.Peek() > -1)
            {
                line = sr.ReadLine();
                // Only truly empty lines are skipped. A line of spaces stays in the current batch.
                if (line == "")
                    continue;

                // A line whose trimmed text is GO, in any letter case, ends the batch and is not
                // sent to the server. For example, the lines CREATE TABLE a (x int), GO and INSERT
                // INTO a VALUES (1) give two batches, the second closed by the end of the file.
                if (string.Compare(line.Trim(), "GO", true) != 0)
                {
                    data += line;
                    data += "\r\n";
                }
                else
                {
                    sqlArr.Add(data);
                    data = "";
                }
            }

            sr.Close();
            // Text after the last GO becomes a final batch unless it is blank.
            if (data.Trim() != "")
                sqlArr.Add(data);
            ExecuteCommand(sqlArr);

            return true;
        }

        /// <summary>
        /// 執行 Sql 集合
        /// </summary>
        /// <param name="sqlList">Sql 集合</param>
        void ExecuteCommand(ArrayList sqlList)
        {
            // Runs every batch in order on one command inside one transaction. Either all batches
            // commit, or a failure in any batch rolls back the earlier ones too.
            Open();
            SqlCommand cmd = new SqlCommand();
            SqlTransaction tran = this.sqlConn.BeginTransaction();

            cmd.Connection = this.sqlConn;
            cmd.Transaction = tran;

            try
            {
                foreach (string strSql in sqlList)
                {
                    cmd.CommandText = strSql;
                    cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch (Exception e)
            {
                tran.Rollback();
                // throw e rethrows the same exception object, keeping its type, but restarts its
                // stack trace at this method.
                throw e;
            }
            finally
            {
                Close();
            }
        }

        /// <summary>
        /// 傳回 SqlCommand
        /// </summary>
        /// <param name="procName">預存程序</param>
        /// <param name="prams">參數集合</param>
        /// <returns></returns>
        private SqlCommand CreateCommand(string procName, SqlParameter[] prams)
        {
            // Opens the connection and leaves it open. ExecuteProcedure closes it after execution.
            Open();
            SqlCommand cmd = new SqlCommand(procName, this.sqlConn);

            cmd.CommandType = CommandType.StoredProcedure;

            if (prams != null)
            {
                foreach (SqlParameter parameter in prams)
                {
                    cmd.Parameters.Add(parameter);
                }
            }

            // Appended after the caller's parameters. SqlClient matches stored-procedure
            // parameters by name and uses the ReturnValue direction to receive the procedure's
            // integer return code, so its position in the list does not matter.
            cmd.Parameters.Add(new SqlParameter("ReturnValue",
                System.Data.SqlDbType.Int, 4,
                ParameterDirection.ReturnValue, false, 0, 0, string.Empty,
                DataRowVersion.Default, null));

            return cmd;
        }

        /// <summary>
        /// 執行預存程序使用
        /// </summary>
        /// <param name="procName">預存程序名稱</param>
        /// <param name="prams">參數</param>
        /// <returns>return value</returns>
        public int ExecuteProcedure(string procName, System.Data.SqlClient.SqlParameter[] prams)
        {
            SqlCommand cmd = CreateCommand(procName, prams);
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.Close();
            }

            // Read after Close, because SqlClient fills the return value once ExecuteNonQuery
            // completes. The unboxing cast expects the int that a SQL Server procedure returns.
            return (int)cmd.Parameters["ReturnValue"].Value;
        }

        /// <summary>
        /// 執行預存程序使用
        /// </summary>
        /// <param name="procName">預存程序名稱</param>
        /// <param name="sqlPrams">參數</param>
        /// <returns>return value</returns>
        public int ExecuteProcedure(string procName, SqlParams sqlPrams)
        {
            // Same flow as the array overload, except that ToSqlParameter converts the SqlParams
            // entries, in list order.
            Open();
            SqlCommand cmd = new SqlCommand(procName, this.sqlConn);

            cmd.CommandType = CommandType.StoredProcedure;

            if (sqlPrams != null)
            {
                foreach (SqlDataValue parameter in sqlPrams.Params)
                {
                    cmd.Parameters.Add(sqlPrams.ToSqlParameter(parameter));
                }
            }

            cmd.Parameters.Add(new SqlParameter("ReturnValue",
                System.Data.SqlDbType.Int, 4,
                ParameterDirection.ReturnValue, false, 0, 0, string.Empty,
                DataRowVersion.Default, null));

            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.Close();
            }

            return (int)cmd.Parameters["ReturnValue"].Value;
        }
    }
}
