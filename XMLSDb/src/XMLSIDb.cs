/*
 * Declares a database access contract: a settable connection name, a read-only backend type, and
 * methods that run SQL text, a named file, or a stored procedure with parameters.
 */
using System.Data;
using System.Web;
using System.Data.SqlClient;
using System.Collections;
using WELVINIA;

namespace XMLSDb
{
	public interface XMLSIDb 
	{
		string ConnectName{get;set;}
		XMLSDbType DbType{get;}
		DataSet DataSet(string strSql);
		object ExecuteScalar(string strSql);
		int ExecuteNonQuery(string strSql);
		bool ExecuteTransaction(string strSql);
		// 获取一个DataMap
		Hashtable DataMap(string strSql);
		DataRow DataRow(string strSql);
		bool ExecuteFile(string fileName);
		int ExecuteProcedure(string procName,SqlParams sqlPrams);
	}
}
