/*
 * Implements database tag methods for the script shell, each of which reads its arguments from the
 * calling node's positional attributes, resolves a database object by connection name, builds SQL
 * text and stores the query result on the node. Most methods pass a script-supplied text through
 * XMLSTextFormat.Parse, which writes the finished SQL into a StringBuilder for the database's
 * DbType. Insert, Update and Delete instead build statements themselves and run each value through
 * an XMLSTest column filter. Argument failures return SyntaxError at once, a missing connection or
 * a failed execution goes through shell.ThrowError, and Normal is returned only after
 * SetReturnValue has run, except that Delete returns Normal early when it has no keys.
 */
using System;
using System.Collections;
using System.Text;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
    /// <summary>
    /// Holds only static methods with the same (shell, node) signature returning XMLSReturn; none
    /// of them keeps state between calls, so each call depends only on the node's attributes and
    /// the shell's environment.
    /// </summary>
    internal class XMLSTagDbMethod
    {
        #region -- Static Method -----------------------------------------------


        /// <summary>
        /// 取得一個 System.Data.DataTable 實例。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn DataTable( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            // Starts empty so that when the optional p1 attribute is absent, GetDb is asked for
            // the connection registered under the empty name.
            string connectName = "";

            // p0 is required; if it is missing or cannot be read as a string, the method stops
            // before any database lookup.
            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            // The optional argument is read only when present, so a present but unreadable p1 is a
            // syntax error while an absent one keeps the empty default.
            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            // The number passed here is the attribute position of the connection name, so the
            // reported error points at p1.
            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            // The raw command text is formatted rather than run directly, because Parse needs
            // db.DbType to write values in the target database's form; that is why the database
            // has to be resolved first.
            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            // Any result other than Normal from Parse is passed back unchanged, so formatting
            // errors or warnings surface as-is and no query is sent.
            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // Only the first table of the returned DataSet is stored; if the query yields no
                // table, the indexer throws and the catch below turns it into a Method error.
                node.SetReturnValue( shell, db.DataSet( sql.ToString() ).Tables[0] );
            }
            catch( Exception ex )
            {
                // Any exception from execution, including driver errors and the indexer failure,
                // becomes a Method error carrying the exception text instead of propagating out of
                // the tag.
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            // Normal is reached only after SetReturnValue has stored the result on the node.
            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 取得一個 System.Data.DataRow 實例。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn DataRow( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // Same steps as DataTable; only the database call differs, and what DataRow
                // returns for an empty result is up to the XMLSIDb implementation.
                node.SetReturnValue( shell, db.DataRow( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 取得一個 XMLSCore.XMLSMap 實例。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn DataMap( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // Stores whatever db.DataMap returns; per the summary this is an XMLSMap built
                // from the query.
                node.SetReturnValue( shell, db.DataMap( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 取得一個記錄集的第一個欄位值。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn DataScalar( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // ExecuteScalar's result is stored as-is, so the node may receive a database null
                // or a null object, depending on the implementation.
                node.SetReturnValue( shell, db.ExecuteScalar( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 執行多個交易記錄。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn Transaction( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // The whole formatted text goes to ExecuteTransaction in one string, so several
                // statements in p0 are handed over together rather than split here.
                node.SetReturnValue( shell, db.ExecuteTransaction( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 執行一個 SQL 指令異動資料行，會回傳受影響的資料行數。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn NonQuery( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // Per the summary, the stored value is the affected-row count returned by
                // ExecuteNonQuery.
                node.SetReturnValue( shell, db.ExecuteNonQuery( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }




        /// <summary>
        /// 取得一個資料分頁集。
        /// <para>p0 : 資料庫表格。:字串型別。</para>
        /// <para>p1 : 欄位。:字串型別。</para>
        /// <para>p2 : 包含字串。:字串型別。</para>
        /// <para>p3 : 排序字串。:字串型別。</para>
        /// <para>p4 : 資料總筆數。:正整數型別。</para>
        /// <para>p5 : 一頁幾筆資料。:正整數型別。</para>
        /// <para>p6 : 第幾頁。:正整數型別。</para>
        /// <para>p7 : 資料庫標籤名稱，選擇性。</para>
        /// </summary>
        public static XMLSReturn Select( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string tableName, columns, cmdText, sort;

            // p4 to p6 are read as integers; TryGetAttribute fails, and the method returns
            // SyntaxError, when they cannot be converted.
            int count, pageSize, page;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out tableName ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 1, out columns ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 2, out cmdText ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 3, out sort ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 4, out count ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 5, out pageSize ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 6, out page ) ) return XMLSReturn.SyntaxError;

            if( node.ContainsAttribute( 7 ) && !node.TryGetAttribute( shell, 7, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            // The error index is 7 here because the connection name is the eighth attribute in
            // this method.
            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 7 );

            //取得過濾的字串

            StringBuilder where = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            // Only p2 goes through the formatter; table name, columns and sort text are passed to
            // CreatePage exactly as read.
            XMLSReturn rt = Text.Parse( shell, node, db.DbType, where );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // The formatted filter and the paging numbers are combined by XMLSSql.CreatePage
                // into one statement, and the first table of its result becomes the return value.
                node.SetReturnValue( shell, db.DataSet( XMLSSql.CreatePage( tableName, columns, where.ToString(), sort, count, pageSize, page ) ).Tables[0] );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 取得資料庫表格的資料行數。
        /// <para>p0 : 資料庫表格名稱。:字串型別。</para>
        /// <para>p1 : 過濾字串。:字串型別。</para>
        /// <para>p3 : 資料庫標籤名稱，選擇性。</para>
        /// </summary>
        public static XMLSReturn Count( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string tableName, cmdText;

            string connectName = "";

            if( !node.TryGetAttribute( shell, 0, out tableName ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 1, out cmdText ) ) return XMLSReturn.SyntaxError;

            // The connection name is read from position 3, so position 2 is never read by this
            // method.
            if( node.ContainsAttribute( 3 ) && !node.TryGetAttribute( shell, 3, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 3 );

            //建立字串包含檢查

            StringBuilder where = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, where );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            try
            {
                // CreateCount turns the table name and formatted filter into a statement whose
                // scalar result is stored.
                node.SetReturnValue( shell, db.ExecuteScalar( XMLSSql.CreateCount( tableName, where.ToString() ) ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 新增一筆資料到資料庫表格。
        /// <para>p0 : 資料庫表格名稱。:字串型別。</para>
        /// <para>p1 : 欄位型別。:雜湊表型別。</para>
        /// <para>p2 : 欄位規則。:字串型別。</para>
        /// <para>p3 : 資料庫標籤名稱，選擇性。</para>
        /// </summary>
        public static XMLSReturn Insert( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            object data;

            string connectName = "";

            // The connection is resolved before the other attributes because the XMLSTest filter
            // below needs db.DbType.
            if( node.ContainsAttribute( 3 ) && !node.TryGetAttribute( shell, 3, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 3 );

            //取出欄位

            if( !node.TryGetAttribute( shell, 1, out data ) ) return XMLSReturn.SyntaxError;

            Hashtable column = data as Hashtable;

            // Rejecting an empty table matters later: with no columns the trailing-comma trims
            // would remove characters from empty builders and produce invalid text.
            if( column == null || column.Count == 0 ) return shell.ThrowError( node, XMLSError.ArgumentType, 1 );

            //取出欄位過濾器

            if( !node.TryGetAttribute( shell, 2, out data ) ) return XMLSReturn.SyntaxError;

            XMLSCore.XMLSTest test;

            // p2 may already be a parsed XMLSTest object, used directly, or rule text that is
            // parsed into a new XMLSTest for this node.
            if( data is XMLSCore.XMLSTest )
            {
                test = (XMLSCore.XMLSTest)data;
            }
            else
            {
                test = new XMLSCore.XMLSTest( shell, node );

                if( !test.TryParse( Convert.ToString( data ) ) ) return XMLSReturn.SyntaxError;
            }

            // DbType is assigned after either branch, so a reused test object is switched to the
            // current database before GetDbValue formats any value.
            test.DbType = db.DbType;

            //建立語法

            string item;

            StringBuilder sql = new StringBuilder();

            StringBuilder col = new StringBuilder();

            StringBuilder val = new StringBuilder();

            if( !node.TryGetAttribute( shell, 0, out item ) ) return XMLSReturn.SyntaxError;

            // p0 is read late and stored in the same variable that later holds each column value;
            // its text goes into the statement without brackets.
            sql.Append( @"insert into " + item + "(" );

            // Column names and values are appended in the same pass, so they stay paired even
            // though Hashtable enumeration order is not defined.
            foreach( DictionaryEntry d in column )
            {
                // Each key is wrapped in brackets with any closing bracket doubled, so a key x]y
                // is written as [x]]y] and stays one identifier.
                col.Append( "[" + d.Key.ToString().Replace( "]", "]]" ) + "]," );

                item = Convert.ToString( d.Value );

                // Test can rewrite the value through ref before GetDbValue formats it; the first
                // value that fails stops the method with the filter's warning and nothing is
                // executed.
                if( test.Test( d.Key.ToString(), ref item ) )
                {
                    val.AppendFormat( "{0},", test.GetDbValue( d.Key.ToString(), item ) );
                }
                else
                {
                    return test.ThrowWarn();
                }
            }

            // Removes the comma after the last column and value; with keys a and b this gives
            // "[a],[b]" and "va,vb".
            col.Length = col.Length - 1;

            val.Length = val.Length - 1;

            sql.Append( col );

            sql.Append( ") values(" );

            sql.Append( val );

            sql.Append( ");" );

            //執行語法函數

            try
            {
                // The statement is a single insert, and the stored value is what ExecuteNonQuery
                // returns.
                node.SetReturnValue( shell, db.ExecuteNonQuery( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 依主鍵更新一筆資料到資料庫表格。
        /// <para>p0 : 資料庫表格名稱。:字串型別。</para>
        /// <para>p1 : 主鍵。:字串型別。</para>
        /// <para>p2 : 欄位型別。:雜湊表型別。</para>
        /// <para>p3 : 欄位規則。:字串型別。</para>
        /// <para>p4 : 資料庫標籤名稱，選擇性。</para>
        /// </summary>
        public static XMLSReturn Update( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            object data;

            string connectName = "";

            // As in Insert, the connection is resolved first so the filter can receive db.DbType.
            if( node.ContainsAttribute( 4 ) && !node.TryGetAttribute( shell, 4, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 4 );

            //取出表格主鍵

            string tb, id;

            if( !node.TryGetAttribute( shell, 0, out tb ) ) return XMLSReturn.SyntaxError;

            // p1 names the key column; its value is taken from the same hashtable as the other
            // fields.
            if( !node.TryGetAttribute( shell, 1, out id ) ) return XMLSReturn.SyntaxError;

            //取出欄位

            if( !node.TryGetAttribute( shell, 2, out data ) ) return XMLSReturn.SyntaxError;

            Hashtable column = data as Hashtable;

            // Unlike Insert, an empty hashtable is not rejected here.
            if( column == null ) return shell.ThrowError( node, XMLSError.ArgumentType, 2 );


            //取出欄位過濾器

            if( !node.TryGetAttribute( shell, 3, out data ) ) return XMLSReturn.SyntaxError;

            XMLSCore.XMLSTest test;

            if( data is XMLSCore.XMLSTest )
            {
                test = (XMLSCore.XMLSTest)data;
            }
            else
            {
                test = new XMLSCore.XMLSTest( shell, node );

                if( !test.TryParse( Convert.ToString( data ) ) ) return XMLSReturn.SyntaxError;
            }

            test.DbType = db.DbType;

            //建立語法

            string item;

            StringBuilder sql = new StringBuilder();

            sql.Append( "update " + tb + " set " );

            foreach( DictionaryEntry d in column )
            {
                // The key column is left out of the set list so it only appears in the where
                // clause.
                if( d.Key.ToString() != id )
                {
                    item = Convert.ToString( d.Value );

                    if( test.Test( d.Key.ToString(), ref item ) )
                    {
                        // Each pair is written as "[name]= value ," and the trailing comma of the
                        // last pair is removed below.
                        sql.AppendFormat( "[{0}]= {1} ,", d.Key.ToString().Replace( "]", "]]" ), test.GetDbValue( d.Key.ToString(), item ) );
                    }
                    else
                    {
                        return test.ThrowWarn();
                    }
                }
            }

            // Trims one character, the final comma, so "set [a]= 1 ,[b]= 2 ," becomes "set [a]= 1
            // ,[b]= 2 ".
            sql.Length = sql.Length - 1;

            // The key value comes from the field hashtable; Convert.ToString turns a missing
            // entry, which reads as null, into an empty string before testing.
            item = Convert.ToString( column[id] );

            if( test.Test( id, ref item ) )
            {
                // The key value is checked and formatted by the same filter as the other fields
                // before the where clause is added.
                sql.AppendFormat( " where [{0}]={1};", id.Replace( "]", "]]" ), test.GetDbValue( id, item ) );
            }
            else
            {
                return test.ThrowWarn();
            }

            //執行語法函數

            try
            {
                node.SetReturnValue( shell, db.ExecuteNonQuery( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 依主鍵刪除一個或多個資料到資料庫表格。
        /// <para>p0 : 資料庫表格名稱。:字串型別。</para>
        /// <para>p1 : 主鍵。:字串型別。</para>
        /// <para>p2 : 主鍵值。: 任何型別。</para>
        /// <para>p3 : 過濾字串。:字串型別。</para>
        /// <para>p4 : 資料庫標籤名稱，選擇性。</para>
        /// </summary>
        public static XMLSReturn Delete( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            object data;

            string connectName = "";

            if( node.ContainsAttribute( 4 ) && !node.TryGetAttribute( shell, 4, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 4 );

            //取出表格主鍵

            string tb, id;

            if( !node.TryGetAttribute( shell, 0, out tb ) ) return XMLSReturn.SyntaxError;

            if( !node.TryGetAttribute( shell, 1, out id ) ) return XMLSReturn.SyntaxError;

            //取出欄位

            if( !node.TryGetAttribute( shell, 2, out data ) ) return XMLSReturn.SyntaxError;

            ArrayList value;

            // p2 may be a list of key values or one string, int, double or DateTime value, which
            // is wrapped in a one-item list; any other type is an argument-type error at position
            // 2.
            if( data is ArrayList )
            {
                value = (ArrayList)data;
            }
            else if( data is string || data is int || data is double || data is DateTime )
            {
                value = new ArrayList();

                value.Add( data );
            }
            else
            {
                return shell.ThrowError( node, XMLSError.ArgumentType, 2 );
            }

            // An empty key list ends the call with Normal before p3 is read, without building SQL
            // or setting a return value.
            if( value.Count == 0 ) return XMLSReturn.Normal;

            //取出欄位過濾器

            if( !node.TryGetAttribute( shell, 3, out data ) ) return XMLSReturn.SyntaxError;

            XMLSCore.XMLSTest test;

            // A ready XMLSTest gets the current DbType assigned; otherwise the DbType goes to the
            // constructor, and either way it is set before GetDbValue runs.
            if( data is XMLSCore.XMLSTest )
            {
                test = (XMLSCore.XMLSTest)data;

                test.DbType = db.DbType;
            }
            else
            {
                test = new XMLSCore.XMLSTest( shell, node, db.DbType );

                if( !test.TryParse( Convert.ToString( data ) ) ) return XMLSReturn.SyntaxError;
            }

            //建立語法

            string item;

            StringBuilder sql = new StringBuilder();

            // Both the table name and the key column are bracketed with closing brackets doubled,
            // and the keys go into an in list so one statement removes every row listed.
            sql.Append( "delete from [" + tb.Replace( "]", "]]" ) + "] where [" + id.Replace( "]", "]]" ) + "] in (" );

            // Every key is checked against the rule for the key column; for keys 3, 5 and 8 the
            // list becomes "in (3,5,8" once the trailing comma is removed.
            for( int i = 0; i < value.Count; i++ )
            {
                item = Convert.ToString( value[i] );

                if( test.Test( id, ref item ) )
                {
                    sql.AppendFormat( "{0},", test.GetDbValue( id, item ) );
                }
                else
                {
                    return test.ThrowWarn();
                }
            }

            // value.Count is at least 1 here, so a trailing comma is always present to remove.
            sql.Length = sql.Length - 1;

            sql.Append( ");" );

            //執行語法函數

            try
            {
                node.SetReturnValue( shell, db.ExecuteNonQuery( sql.ToString() ) );
            }
            catch( Exception ex )
            {
                return shell.ThrowError( node, XMLSError.Method, ex.Message );
            }

            return XMLSReturn.Normal;
        }


        /// <summary>
        /// 取得一個字串。
        /// <para>p0 : sql 指令，字串型別。</para>
        /// <para>p1 : 資料庫設定標籤名稱，字串型別，選擇性。</para>
        /// </summary>
        public static XMLSReturn Sql( XMLSShell shell, XMLSNode node )
        {
            //取得屬性參數 p0... 檢查參數

            string cmdText;

            string connectName = "";

            // The connection is resolved before p0 is read so the formatter knows the DbType; no
            // statement is executed.
            if( node.ContainsAttribute( 1 ) && !node.TryGetAttribute( shell, 1, out connectName ) ) return XMLSReturn.SyntaxError;

            //取得資料庫存取物件

            XMLSDb.XMLSIDb db = shell.Environ.GetDb( connectName );

            if( db == null ) return shell.ThrowError( node, XMLSError.Method, 1 );

            //建立字串包含檢查

            if( !node.TryGetAttribute( shell, 0, out cmdText ) ) return XMLSReturn.SyntaxError;

            StringBuilder sql = new StringBuilder();

            XMLSCore.XMLSTextFormat Text = new XMLSCore.XMLSTextFormat( cmdText );

            XMLSReturn rt = Text.Parse( shell, node, db.DbType, sql );

            if( rt != XMLSReturn.Normal ) return rt;

            //執行函數

            node.SetReturnValue( shell, sql.ToString() );

            // The node receives the formatted SQL string itself, so scripts can inspect or reuse
            // text produced by the same Parse step as the other methods.
            return XMLSReturn.Normal;
        }

        #endregion
    }
}
