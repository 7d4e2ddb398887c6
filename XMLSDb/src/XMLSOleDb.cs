/*
 * Runs SQL text and stored procedures through OLE DB, with the same Open, query and Close pattern
 * as XMLSMSSql. Each method opens sqlConn on demand, and most close it in a finally block. For
 * ExecuteTransaction, SplitSql cuts multi-statement text into single statements by scanning for
 * semicolons outside quoted literals, and each statement runs in one shared transaction.
 * Stored-procedure calls put the ReturnValue parameter first because OLE DB binds parameters by
 * position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace XMLSDb
{
    /// <summary>
    /// Access & OleDB 資料庫連線
    /// </summary>
    public class XMLSOleDb : IDisposable, XMLSIDb
    {
        private string connect;
        private string connectName;
        /// <summary>
        /// Named sqlConn as in XMLSMSSql, but holds an OleDbConnection. Open creates it, and Close
        /// and Dispose set it back to null.
        /// </summary>
        private OleDbConnection sqlConn;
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

        /// <summary>
        /// 資料庫類型
        /// </summary>
        public WELVINIA.XMLSDbType DbType
        {
            get { return WELVINIA.XMLSDbType.OleDb; }
        }

        /// <summary>
        /// 建構函數
        /// </summary>
        public XMLSOleDb() { }
        /// <summary>
        /// 建構函數
        /// </summary>
        /// <param name="directoryName">目錄</param>
        /// <param name="connectionName">連結名稱</param>
        public XMLSOleDb(string directoryName, string connectionName)
        {
            // An unknown connection name makes GetAt return null, and reading ConnectionStrings
            // then throws NullReferenceException.
            XMLSDbProvider dp = XMLSDbFactory.GetAt(directoryName, connectionName);
            this.connect = dp.ConnectionStrings;
            this.connectName = connectionName;
        }

        /// <summary>
        /// 開啟 OleDbConnection
        /// </summary>
        public void Open()
        {
            if (this.connect == null)
                return;

            // Reuses any connection that is not Closed. This matters after DataMap and DataReader,
            // which both leave sqlConn open.
            if (this.sqlConn == null || this.sqlConn.State == ConnectionState.Closed)
            {
                this.sqlConn = new OleDbConnection(this.connect);
                this.sqlConn.Open();
            }
        }

        /// <summary>
        /// 關閉 OleDbConnection
        /// </summary>
        public void Close()
        {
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
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public DataSet DataSet(string strSql)
        {
            // Runs a text command and fills one DataSet table per result set. The connection is
            // closed afterwards whether or not Fill succeeded.
            Open();

            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter da = new OleDbDataAdapter();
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

            OleDbCommand cmd = new OleDbCommand();
            OleDbDataAdapter da = new OleDbDataAdapter();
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

            // Returns the first row of the first table, or null when the query produced no rows.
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

            Hashtable map = new Hashtable();
            OleDbDataReader dr = null;
            OleDbCommand cmd = new OleDbCommand();

            cmd.Connection = this.sqlConn;
            cmd.CommandText = strSql;

            try
            {
                dr = cmd.ExecuteReader();

                // Column names of the first row become keys. A repeated name makes Hashtable.Add
                // throw, and that error is rewrapped with the SQL.
                if (dr.Read())
                {
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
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
                // Only the reader is closed here, not the connection. sqlConn therefore stays open
                // after DataMap, and the next Open reuses it.
                if (dr != null)
                    dr.Close();
            }

            if (map.Count > 0)
                return map;
            else
                return null;
        }

        /// <summary>
        /// 返回 OleDbDataReader
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <returns></returns>
        public OleDbDataReader DataReader(string strSql)
        {
            // The returned reader needs the connection, so nothing here closes it. The caller
            // closes the reader and then calls Close or Dispose.
            Open();

            OleDbDataReader reader = null;
            OleDbCommand cmd = new OleDbCommand();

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
        /// 傳回 OleDbDataReader
        /// </summary>
        /// <param name="strSql">SQL 語句</param>
        /// <param name="cb">CommandBehavior</param>
        /// <returns></returns>
        public OleDbDataReader DataReader(string strSql, CommandBehavior cb)
        {
            // With CommandBehavior.CloseConnection, closing the reader also closes sqlConn. The
            // next Open replaces it because its state is then Closed.
            Open();

            OleDbDataReader reader = null;
            OleDbCommand cmd = new OleDbCommand();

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

            // Overwritten by ExecuteScalar with the first column of the first row, null for no
            // rows, or DBNull.Value for a SQL null.
            object result = new object();
            OleDbCommand cmd = new OleDbCommand();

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
            int result = 0;
            Open();

            OleDbCommand cmd = new OleDbCommand();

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
        /// <param name="cmd">OleDbCommand</param>
        /// <returns>Insert、Delete、Update 筆數</returns>
        public int ExecuteNonQuery(ref OleDbCommand cmd)
        {
            int result = 0;
            Open();
            // Binds the caller's command to this connection, so its parameters remain readable by
            // the caller after the call.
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

        public bool ExecuteFile(string fileName)
        {
            return false;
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
            OleDbCommand cmd = new OleDbCommand();
            // Every statement from SplitSql shares this transaction. A failure in any one rolls
            // back those already run, and the error message carries the whole original text.
            OleDbTransaction tran = this.sqlConn.BeginTransaction();
            cmd.Connection = this.sqlConn;
            cmd.Transaction = tran;
            List<string> sqls = SplitSql(strSql);
            try
            {
                for (int i = 0; i < sqls.Count; i++)
                {
                    cmd.CommandText = sqls[i];
                    cmd.ExecuteNonQuery();
                }

                tran.Commit();
                result = true;
            }
            catch (Exception e)
            {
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
        /// Splits SQL text on semicolons that lie outside single-quoted literals, treating two
        /// quotes in a row inside a literal as an escaped quote. For example, INSERT INTO t VALUES
        /// ('a;b');DELETE FROM t gives INSERT INTO t VALUES ('a;b') and DELETE FROM t, because the
        /// first semicolon sits inside quotes. An empty string yields an empty list.
        /// </summary>
        private List<string> SplitSql(string sql)
        {
            List<string> data = new List<string>();

            unsafe
            {
                fixed (char* p = sql)
                {
                    char* start = p;
                    char* end = start + sql.Length;
                    int index = 0;
                    string s;

                    do
                    {
                        //單引號跳過
                        if (*start == '\'')
                        {
                            // Walks forward to the closing quote. On a quote followed by another
                            // quote it steps over the pair and keeps going, so 'it''s' is treated
                            // as one literal.
                            while (start < end)
                            {
                                start += 1;
                                if (*start == '\'')
                                {
                                    if (start + 1 < end)
                                    {
                                        if (*(start + 1) == '\'')
                                        {
                                            start += 1;
                                            continue;
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                        else if (*start == ';')
                        {
                            // The piece runs from index up to just before the semicolon. Pieces of
                            // one character or less, such as those produced by two adjacent
                            // semicolons, are dropped.
                            s = sql.Substring(index, (int)(start - p) - index);
                            if (s.Length > 1)
                                data.Add(s);
                            // The next piece starts right after the semicolon.
                            index = (int)(start - p) + 1;
                        }

                        start += 1;
                    } while (start < end);

                    // Text after the last semicolon is kept only when it is longer than 10
                    // characters. DELETE FROM t, at 13 characters, is kept, while a short
                    // remainder such as a trailing line break is dropped.
                    if (sql.Length - index > 10)
                        data.Add(sql.Substring(index));
                }
            }

            return data;
        }

        /// <summary>
        /// 傳回 OleDbCommand
        /// </summary>
        /// <param name="procName">預存程序</param>
        /// <param name="prams">參數集合</param>
        /// <returns></returns>
        private OleDbCommand CreateCommand(string procName, OleDbParameter[] prams)
        {
            Open();
            OleDbCommand cmd = new OleDbCommand(procName, this.sqlConn);

            cmd.CommandType = CommandType.StoredProcedure;

            if (prams != null)
            {
                foreach (OleDbParameter parameter in prams)
                {
                    cmd.Parameters.Add(parameter);
                }
            }

            // Inserted at position 0 rather than appended. OLE DB binds parameters by position,
            // and a procedure's return value comes before its arguments, so it has to be the first
            // parameter.
            cmd.Parameters.Insert(0, new OleDbParameter("ReturnValue",
                System.Data.OleDb.OleDbType.Integer, 4,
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
        public int ExecuteProcedure(string procName, OleDbParameter[] prams)
        {
            OleDbCommand cmd = CreateCommand(procName, prams);
            try
            {
                cmd.ExecuteNonQuery();
            }
            finally
            {
                this.Close();
            }

            // Read after Close, because the provider fills the return value when execution
            // finishes. The cast expects an int.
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
            // Same as the array overload, but each SqlParams entry is converted with
            // ToOleDbParameter in list order before ReturnValue is put in front.
            Open();
            OleDbCommand cmd = new OleDbCommand(procName, this.sqlConn);

            cmd.CommandType = CommandType.StoredProcedure;

            if (sqlPrams != null)
            {
                foreach (SqlDataValue parameter in sqlPrams.Params)
                {
                    cmd.Parameters.Add(sqlPrams.ToOleDbParameter(parameter));
                }
            }

            cmd.Parameters.Insert(0, new OleDbParameter("ReturnValue",
                System.Data.OleDb.OleDbType.Integer, 4,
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
