/*
 * Tests the XMLSDb database layer against a local TDS server process. TdsFixture picks a free port
 * and starts the server, waiting for its first output line. It then writes connection.xml with
 * that port into the module's data folder and loads people.sql once. Every test gets its database
 * through f.Db(), which first points XMLSGlobal.Directory at the fixture folder and then asks
 * XMLSDbFactory. All tests share one database, so rows from people.sql are read everywhere. The
 * tables the tests create have distinct names.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using WELVINIA;
using XMLSDb;
using Xunit;

namespace Welneza.Tests
{
    /// <summary>Starts stubs/tds_server.py (the SQL Server stand-in) on a free port and writes the
    /// module's connection.xml pointing at it; people.sql is loaded through XMLSIDb.ExecuteFile.</summary>
    public class TdsFixture : IDisposable
    {
        /// <summary>
        /// Used both as the module folder under Dir and as the HttpRuntime.Cache key cleared in
        /// SetAtAndRemoveHoldWhenNothingIsCachedYet.
        /// </summary>
        public const string Module = "xmlsdb";
        /// <summary>
        /// Dir is a temp folder ending in '/', so the paths below can be built by concatenation.
        /// Data is the folder holding the source .sql and connection.xml files.
        /// </summary>
        public readonly string Dir, Data;
        /// <summary>
        /// Holds the result of loading people.sql, which ExecuteFileRunsGoSeparatedStatements
        /// asserts.
        /// </summary>
        public readonly bool FileLoaded;
        readonly Process server;

        public TdsFixture()
        {
            Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "XMLSDb");
            string config = File.ReadAllText(Path.Combine(Data, "connection.xml"));
            // Binding port 0 lets the OS choose an unused port. The listener is stopped at once so
            // the server can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The port is part of the folder name, so two fixtures at once get separate folders.
            Dir = Path.Combine(Path.GetTempPath(), "xmlsdb_" + port) + "/";
            Directory.CreateDirectory(Dir + Module + "/data");
            // Quotes keep paths with spaces whole. The database file lives in Dir, so Dispose
            // removes it.
            server = Process.Start(new ProcessStartInfo("python3", "\"" + ServerScript() + "\" --port " + port + " --db \"" + Dir + "db.sqlite\"")
                { UseShellExecute = false, RedirectStandardOutput = true });
            server.StandardOutput.ReadLine(); // "listening": the port is bound
            // XMLSDbFactory's path has backslashes: MONO_IOMAP=all maps them to the module's data/; without it,
            // File.Exists sees the file named as written and XmlReader (through a Uri) reads data/ itself.
            config = config.Replace("{port}", port.ToString());
            File.WriteAllText(Dir + Module + "/data/connection.xml", config);
            // new Uri(Dir).LocalPath gives the same local folder. Because the rest of the name
            // uses backslashes, on Unix this writes one file whose name contains them.
            File.WriteAllText(new Uri(Dir).LocalPath + Module + @"\data\connection.xml", config);
            // Uses Db(), so XMLSGlobal.Directory is set before the factory reads the
            // configuration.
            FileLoaded = Db().ExecuteFile(Path.Combine(Data, "people.sql"));
        }

        /// <summary>
        /// CallerFilePath is filled in at compile time with this source file's path. Two levels up
        /// from its folder sits stubs/tds_server.py.
        /// </summary>
        static string ServerScript([CallerFilePath] string here = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(here), "..", "..", "stubs", "tds_server.py"));
        }

        /// <summary>
        /// Directory is reset on every call because other tests point the static elsewhere. A name
        /// missing from the configuration yields null.
        /// </summary>
        public XMLSIDb Db(string name = "default")
        {
            XMLSGlobal.Directory = Dir;
            return XMLSDbFactory.GetDb(Module, name);
        }

        public void Dispose()
        {
            // The server is killed before the folder is deleted, so the database file is no longer
            // held open.
            server.Kill();
            server.WaitForExit(5000);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds one TdsFixture and passes it to every test of this class.
    /// </summary>
    public class XMLSDbTests : IClassFixture<TdsFixture>
    {
        readonly TdsFixture f;
        public XMLSDbTests(TdsFixture f) { this.f = f; }

        [Fact]
        public void ExecuteFileRunsGoSeparatedStatements()
        {
            Assert.True(f.FileLoaded);
            Assert.Equal(WELVINIA.XMLSDbType.MsSql, f.Db().DbType);
            // people.sql leaves five rows in people.
            Assert.Equal(5, Convert.ToInt32(f.Db().ExecuteScalar("select count(*) from people")));
        }

        [Fact]
        public void ExecuteFileRollsBackAllWhenOneStatementFails()
        {
            // broken.sql throws the provider's SqlException rather than returning false.
            Assert.Throws<System.Data.SqlClient.SqlException>(() => f.Db().ExecuteFile(Path.Combine(f.Data, "broken.sql")));
            // No row from broken.sql, such as Zed, remains after the failure.
            Assert.Equal(0, Convert.ToInt32(f.Db().ExecuteScalar("select count(*) from people where name = 'Zed'")));
            // A file that does not exist gives false instead of an exception.
            Assert.False(f.Db().ExecuteFile(Path.Combine(f.Data, "missing.sql")));
        }

        [Fact]
        public void ExecuteFileRunsCommentsLowerCaseGoAndTheLastBatchWithoutGo()
        {
            Assert.True(f.Db().ExecuteFile(Path.Combine(f.Data, "tail.sql")));
            Assert.Equal(1, Convert.ToInt32(f.Db().ExecuteScalar("select count(*) from tail")));
        }

        [Fact]
        public void ConnectionOpensAgainAfterAReaderClosedIt()
        {
            XMLSMSSql db = (XMLSMSSql)f.Db();
            // CloseConnection closes the connection together with the reader. The next call must
            // open it again on its own.
            db.DataReader("select name from people", CommandBehavior.CloseConnection).Close();
            Assert.Equal(5, Convert.ToInt32(db.ExecuteScalar("select count(*) from people")));
        }

        [Fact]
        public void DataSetReadsNumbersTextNullsAndCjk()
        {
            // The filter id < 3 gives ids 1 and 2 in order.
            DataTable t = f.Db().DataSet("select id, name, score, note from people where id < 3 order by id").Tables[0];
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal("王小明", t.Rows[0]["name"]);
            // A decimal score comes back as a double.
            Assert.Equal(2.5, t.Rows[0]["score"]);
            // A SQL NULL comes back as DBNull.Value, not null.
            Assert.Equal(DBNull.Value, t.Rows[1]["note"]);
        }

        [Fact]
        public void ExecuteScalarReturnsTheFirstValue()
        {
            Assert.Equal("Eve", f.Db().ExecuteScalar("select top 1 name from people order by score desc"));
        }

        [Fact]
        public void ExecuteNonQueryReturnsRowCounts()
        {
            XMLSIDb db = f.Db();
            db.ExecuteNonQuery("create table counted(n int)");
            // Counts add up across the three statements, one row each, giving 3.
            Assert.Equal(3, db.ExecuteNonQuery("insert into counted values(1);insert into counted values(2);insert into counted values(3)"));
            // Only the rows with values 2 and 3 match, so 2 rows are updated.
            Assert.Equal(2, db.ExecuteNonQuery("update counted set n = n * 10 where n > 1"));
            Assert.Equal(1, db.ExecuteNonQuery("delete from counted where n = 1"));
        }

        [Fact]
        public void ExecuteTransactionCommits()
        {
            f.Db().ExecuteNonQuery("create table committed(n int)");
            // Both inserts are committed together, so the count is 2.
            Assert.True(f.Db().ExecuteTransaction("insert into committed values(1);insert into committed values(2)"));
            Assert.Equal(2, Convert.ToInt32(f.Db().ExecuteScalar("select count(*) from committed")));
        }

        [Fact]
        public void ExecuteTransactionRollsBackOnAFailingStatement()
        {
            f.Db().ExecuteNonQuery("create table rolledback(n int)");
            // The error surfaces as a plain Exception, not SqlException, and its message names the
            // missing table.
            Exception e = Assert.Throws<Exception>(() => f.Db().ExecuteTransaction("insert into rolledback values(1);insert into nothere values(2)"));
            Assert.Contains("nothere", e.Message);
            // The first insert succeeded on its own but is rolled back with the failing one.
            Assert.Equal(0, Convert.ToInt32(f.Db().ExecuteScalar("select count(*) from rolledback")));
        }

        [Fact]
        public void DataMapHoldsTheFirstRowByColumnOrNull()
        {
            // The map is keyed by column name and holds the values of the first row.
            Hashtable map = f.Db().DataMap("select name, score from people where id = 2");
            Assert.Equal("Bob", map["name"]);
            Assert.Equal(1.5, map["score"]);
            // No matching row gives null, not an empty map.
            Assert.Null(f.Db().DataMap("select name from people where id = 99"));
        }

        [Fact]
        public void DataRowGivesTheFirstRowOrNull()
        {
            // Carol is the only row with a score below 1.
            Assert.Equal("Carol", f.Db().DataRow("select * from people where score < 1")["name"]);
            Assert.Null(f.Db().DataRow("select * from people where id = 99"));
        }

        [Fact]
        public void SqlErrorCarriesMessageAndStatement()
        {
            Exception e = Assert.Throws<Exception>(() => f.Db().DataSet("select * from nothere"));
            Assert.Contains("nothere", e.Message);
            // The message ends with CRLF followed by the failing statement.
            Assert.EndsWith("\r\nselect * from nothere", e.Message);
        }

        [Fact]
        public void PagedSelectOfXMLSSqlGivesTheAskedPage()
        {
            // Ordered by id with a page of two rows, the asked page holds the third and fourth
            // people, Carol and Dan.
            DataTable t = f.Db().DataSet(XMLSSql.CreatePage("people", "id, name", "", "id", 5, 2, 2)).Tables[0];
            Assert.Equal(new[] { "Carol", "Dan" }, new[] { t.Rows[0]["name"], t.Rows[1]["name"] });
        }

        [Fact]
        public void JetDataSourceIsPlacedInTheModulesDataFolder()
        {
            // GetAt only: an XMLSOleDb is never created on Mono.
            XMLSGlobal.Directory = f.Dir;
            // Reads the "access" entry of the module's connection.xml without creating a
            // connection.
            XMLSDbProvider dp = XMLSDbFactory.GetAt(TdsFixture.Module, "access");
            Assert.Equal(WELVINIA.XMLSDbType.OleDb, dp.DbType);
            // The data source is placed in the module's data folder. It is joined to Dir with
            // backslashes.
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + f.Dir + TdsFixture.Module + @"\data\shop.mdb", dp.ConnectionStrings);
        }

        [Fact]
        public void SetAtAndRemoveHoldWhenNothingIsCachedYet()
        {
            XMLSGlobal.Directory = f.Dir;
            bool debug = XMLSGlobal.Debug;
            // With Debug off, GetAt uses the cached provider list instead of the file.
            XMLSGlobal.Debug = false; // debug reads the file again on every GetAt
            try
            {
                // Clears the module's cache entry, so SetAt runs with nothing cached yet.
                System.Web.HttpRuntime.Cache.Remove(TdsFixture.Module);
                XMLSDbFactory.SetAt(TdsFixture.Module, new XMLSDbProvider("access", "Data Source=other.mdb", "System.Data.OleDb"));
                Assert.Equal("Data Source=other.mdb", XMLSDbFactory.GetAt(TdsFixture.Module, "access").ConnectionStrings);
                System.Web.HttpRuntime.Cache.Remove(TdsFixture.Module);
                // The cache is cleared again so that Remove also starts from an empty cache.
                XMLSDbFactory.Remove(TdsFixture.Module, "access");
                Assert.Null(XMLSDbFactory.GetAt(TdsFixture.Module, "access"));
            }
            finally
            {
                // Clears the test's providers from the cache, so later tests read connection.xml
                // again.
                System.Web.HttpRuntime.Cache.Remove(TdsFixture.Module);
                XMLSGlobal.Debug = debug;
            }
        }

        [Fact]
        public void IntAndImageParametersKeepTheirTypes()
        {
            SqlParams p = new SqlParams();
            // Both the SqlClient and the OleDb mapping are checked for the same two SqlDataType
            // values.
            Assert.Equal(SqlDbType.Int, p.ToSqlDbType(SqlDataType.Int));
            Assert.Equal(SqlDbType.Image, p.ToSqlDbType(SqlDataType.Image));
            Assert.Equal(System.Data.OleDb.OleDbType.Integer, p.ToOleDbType(SqlDataType.Int));
            Assert.Equal(System.Data.OleDb.OleDbType.LongVarBinary, p.ToOleDbType(SqlDataType.Image));
        }

        [Fact]
        public void UnknownConnectionNameGivesNoDb()
        {
            // A connection name missing from connection.xml gives null rather than throwing.
            Assert.Null(f.Db("nothere"));
        }
    }
}
