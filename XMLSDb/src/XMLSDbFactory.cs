/*
 * Loads named connection settings from a connection.xml file under a per-directory data folder,
 * keeps them per directory in HttpRuntime.Cache, and hands out database objects built from them.
 * GetConnectionFromFile parses the XML into a dictionary of XMLSDbProvider keyed by connection
 * name, rewriting relative Jet data-source paths into absolute ones. GetAt, SetAt, Add and Remove
 * share that cached dictionary. They load it from file when the cache has none and lock on the
 * dictionary instance while changing it. GetDb looks a provider up through GetAt and returns an
 * XMLSMSSql or XMLSOleDb preset with its connection string and name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Xml;

namespace XMLSDb
{
    /// <summary>
    /// 將 connection.xml 中的資訊,取出來放到 XMLSDbProvider 並放至 HttpRuntime.Cache
    /// </summary>
    public class XMLSDbProvider
    {
        /// <summary>
        /// 連結名稱
        /// </summary>
        private string _ConnectionName;
        /// <summary>
        /// 連結字串
        /// </summary>
        private string _ConnectionStrings;
        /// <summary>
        /// 供應者名稱
        /// </summary>
        private string _ProviderName;
        /// <summary>
        /// Derived from the provider name by SetConnectionType. An unrecognised name leaves the
        /// previous value in place.
        /// </summary>
        private WELVINIA.XMLSDbType _connectionType;

        /// <summary>
        /// 建構函數
        /// </summary>
        public XMLSDbProvider() { }
        /// <summary>
        /// 建構函數
        /// </summary>
        /// <param name="connectionName">連結名稱</param>
        /// <param name="connectionStrings">連結字串</param>
        /// <param name="providerName">供應者名稱</param>
        public XMLSDbProvider(string connectionName, string connectionStrings, string providerName)
        {
            _ConnectionName = connectionName;
            _ConnectionStrings = connectionStrings;
            _ProviderName = providerName;
            // Sets DbType from the provider name so that GetDb can later pick the matching
            // database class.
            SetConnectionType(providerName);
        }

        /// <summary>
        /// Uses an exact, case-sensitive match on the two ADO.NET provider invariant names. Any
        /// other text changes nothing.
        /// </summary>
        private void SetConnectionType(string providerName)
        {
            switch (providerName)
            {
                case "System.Data.SqlClient":
                    _connectionType = WELVINIA.XMLSDbType.MsSql;
                    break;

                case "System.Data.OleDb":
                    _connectionType = WELVINIA.XMLSDbType.OleDb;
                    break;
            }
        }

        /// <summary>
        /// 連結名稱
        /// </summary>
        public string ConnectionName
        {
            get { return _ConnectionName; }
            set { _ConnectionName = value; }
        }

        /// <summary>
        /// 連結字串
        /// </summary>
        public string ConnectionStrings
        {
            get { return _ConnectionStrings; }
            set { _ConnectionStrings = value; }
        }

        /// <summary>
        /// 供應者名稱
        /// </summary>
        public string ProviderName
        {
            get { return _ProviderName; }
            // Keeps DbType in step with the provider name. Assigning DbType directly afterwards
            // overrides the derived value.
            set { _ProviderName = value; SetConnectionType(value); }
        }

        /// <summary>
        /// 資料庫類型
        /// </summary>
        public WELVINIA.XMLSDbType DbType
        {
            get { return _connectionType;}
            set { _connectionType = value;}
        }
    }

    /// <summary>
    /// 工廠模式 (讀取、管理連結設定)
    /// </summary>
    public class XMLSDbFactory
    {
        /// <summary>
        /// 回傳連線清單
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <returns>連線清單</returns>
        public static Dictionary<string, XMLSDbProvider> GetConnectionFromFile(string directoryName)
        {
            // Returned empty, not null, when the file is missing, so callers can always cache the
            // result and look names up in it.
            Dictionary<string, XMLSDbProvider> dictionary = new Dictionary<string, XMLSDbProvider>();

            // The path is the local path of XMLSGlobal.Directory followed by directoryName and
            // \data\connection.xml. The parts are plainly concatenated, so the directory path must
            // end with a separator for them to join.
            string configFile = new Uri(WELVINIA.XMLSGlobal.Directory).LocalPath + directoryName + @"\data\connection.xml";
            if (File.Exists(configFile))
            {
                using (XmlReader reader = XmlReader.Create(configFile))
                {
                    // These three values carry over from row to row and are never reset. A row
                    // that omits an element therefore reuses the value read for the previous row.
                    string connectionName = "";
                    string connectionStrings = "";
                    string providerName = "";

                    reader.MoveToContent();
                    // Skips to the first rows element. The loop below then reads every following
                    // node to the end of the document.
                    reader.ReadToDescendant("rows");
                    while (reader.Read())
                    {
                        //開始標籤
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "connectionName")
                            {
                                // ReadString returns the element's text content. The connection
                                // name becomes this row's dictionary key.
                                connectionName = reader.ReadString();
                            }
                            else if (reader.Name == "connectionStrings")
                            {
                                connectionStrings = reader.ReadString();
                            }
                            if (reader.Name == "providerName")
                            {
                                providerName = reader.ReadString();
                            }
                        }
                        //結束標籤
                        else if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            // A closing row tag marks a complete entry, so the values gathered
                            // since the previous row are turned into a provider here.
                            if (reader.Name == "row")
                            {
                                int fromIndex, toIndex;
                                string file;

                                // Only Jet connection strings get their data source rewritten. The
                                // rewrite happens only when a directory name was given and the
                                // provider text appears after the first character.
                                if (directoryName != null && connectionStrings.IndexOf("Microsoft.Jet.OLEDB") > 0)
                                {
                                    // 11 is the length of "Data Source". The search then moves on
                                    // to the following equals sign and starts one character after
                                    // it. Spaces before the equals sign are therefore passed over,
                                    // but any after it become part of the file name.
                                    fromIndex = connectionStrings.IndexOf("Data Source") + 11;
                                    fromIndex = connectionStrings.IndexOf("=", fromIndex) + 1;

                                    // The file name runs to the next semicolon, or to the end of
                                    // the string when the data source is the last setting.
                                    toIndex = connectionStrings.IndexOf(";", fromIndex);
                                    if (toIndex < 0)
                                        toIndex = connectionStrings.Length;

                                    file = connectionStrings.Substring(fromIndex, toIndex - fromIndex);

                                    // With root as the local path of XMLSGlobal.Directory, /x.mdb
                                    // becomes root + directoryName + \ + /x.mdb. A name like
                                    // \x.mdb becomes root + x.mdb, and x.mdb becomes root +
                                    // directoryName + \data\x.mdb. Replace swaps every occurrence
                                    // of the file text in the connection string, not only the one
                                    // after Data Source.
                                    if (file.StartsWith("/"))
                                    {
                                        connectionStrings = connectionStrings.Replace(file, new Uri(WELVINIA.XMLSGlobal.Directory).LocalPath + directoryName + @"\" + file);
                                    }
                                    else if (file.StartsWith("\\"))
                                    {
                                        connectionStrings = connectionStrings.Replace(file, new Uri(WELVINIA.XMLSGlobal.Directory).LocalPath + file.Substring(1));
                                    }
                                    else
                                    {
                                        connectionStrings = connectionStrings.Replace(file, new Uri(WELVINIA.XMLSGlobal.Directory).LocalPath + directoryName + @"\data\" + file);
                                    }
                                }

                                XMLSDbProvider xmlsProvider = new XMLSDbProvider(connectionName, connectionStrings, providerName);
                                // Dictionary.Add throws ArgumentException when two rows share a
                                // connection name, which aborts the whole load.
                                dictionary.Add(connectionName, xmlsProvider);
                            }
                        }
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// 用來取得資料庫連線資訊
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <param name="connectionName">連線名稱</param>
        public static XMLSDbProvider GetAt(string directoryName, string connectionName)
        {
            // The cache key is the directory name itself, so each directory has its own
            // dictionary.
            Dictionary<string, XMLSDbProvider> cs = (Dictionary<string, XMLSDbProvider>)HttpRuntime.Cache[directoryName];

            // In Debug mode the file is reread on every call, discarding changes made through
            // SetAt, Add or Remove. Otherwise it is read only when the cache entry is absent. The
            // entry has a five-minute sliding expiration, so it lasts as long as it is accessed at
            // least every five minutes.
            if (cs == null || WELVINIA.XMLSGlobal.Debug)
            {
                cs = GetConnectionFromFile(directoryName);
                HttpRuntime.Cache.Insert(directoryName, cs, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
            }

            XMLSDbProvider dp;

            // Locks the same dictionary instance that SetAt, Add and Remove lock while changing
            // it, so this lookup does not overlap their writes.
            lock (cs)
            {
                if (cs.TryGetValue(connectionName, out dp))
                    return dp;
            }

            // Null means the name is not in this directory's dictionary. GetDb turns that into a
            // null result of its own.
            return null;
        }

        /// <summary>
        /// 用來設定資料庫連線資訊
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <param name="cs">連線資訊</param>
        public static void SetAt(string directoryName, XMLSDbProvider cs)
        {
            Dictionary<string, XMLSDbProvider> dic = (Dictionary<string, XMLSDbProvider>)HttpRuntime.Cache[directoryName];

            // When the dictionary is already cached, the entry is overwritten in place under the
            // lock. The indexer adds the name if it is new, so SetAt works as add-or-replace.
            if (dic != null)
            {
                lock (dic)
                    dic[cs.ConnectionName] = cs;
            }
            else
            {
                // When nothing is cached yet, this loads from file, applies the change, then
                // caches the result. No lock is taken because the new dictionary is not reachable
                // by other calls until Insert runs.
                dic = GetConnectionFromFile(directoryName);

                dic[cs.ConnectionName] = cs;

                HttpRuntime.Cache.Insert(directoryName, dic, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
            }
        }

        /// <summary>
        /// 用來新增資料庫連線資訊
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <param name="cs">連線資訊</param>
        public static void Add(string directoryName, XMLSDbProvider cs)
        {
            Dictionary<string, XMLSDbProvider> dic = (Dictionary<string, XMLSDbProvider>)HttpRuntime.Cache[directoryName];

            if (dic != null)
            {
                // Unlike SetAt, Add throws ArgumentException when the name already exists.
                lock (dic)
                    dic.Add(cs.ConnectionName, cs);
            }
            else
            {
                dic = GetConnectionFromFile(directoryName);

                dic.Add(cs.ConnectionName, cs);

                HttpRuntime.Cache.Insert(directoryName, dic, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
            }
        }

        /// <summary>
        /// 用來刪除連線資訊
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <param name="connectionName">連線名稱</param>
        public static void Remove(string directoryName, string connectionName)
        {
            Dictionary<string, XMLSDbProvider> dic = (Dictionary<string, XMLSDbProvider>)HttpRuntime.Cache[directoryName];

            if (dic != null)
            {
                // Removing a name that is not present does nothing.
                lock (dic)
                    dic.Remove(connectionName);
            }
            else
            {
                dic = GetConnectionFromFile(directoryName);

                dic.Remove(connectionName);

                HttpRuntime.Cache.Insert(directoryName, dic, null,
                    System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5));
            }
        }

        /// <summary>
        /// 取出資料庫連線物件
        /// </summary>
        /// <param name="directoryName">目錄名稱</param>
        /// <param name="connectionName">連線名稱</param>
        /// <returns>資料庫連線物件</returns>
        public static XMLSIDb GetDb(string directoryName, string connectionName)
        {
            // Returns null both when the name is unknown and when its DbType is neither MsSql nor
            // OleDb.
            XMLSDbProvider dp = XMLSDbFactory.GetAt(directoryName, connectionName);
            if (dp != null)
            {
                switch (dp.DbType)
                {
                    case WELVINIA.XMLSDbType.MsSql:
                        // The object only stores the connection string and name here. No
                        // connection is opened until one of its query methods calls Open.
                        XMLSMSSql db = new XMLSMSSql();
                        db.Connect = dp.ConnectionStrings;
                        db.ConnectName = connectionName;
                        return db;
                    case WELVINIA.XMLSDbType.OleDb:
                        XMLSOleDb odb = new XMLSOleDb();
                        odb.Connect = dp.ConnectionStrings;
                        odb.ConnectName = connectionName;
                        return odb;
                }
            }
            return null;
        }
    }
}
