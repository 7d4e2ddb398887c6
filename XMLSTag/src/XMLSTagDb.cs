/*
 * Routes one database-tag node to its handler in XMLSTagDbMethod, using the same scheme as the
 * content tag. GetMethodCode maps a method name to a pair whose first element is the code,
 * GetParameters lists the attribute names for that code, and Parse switches on node.MethodCode.
 * Codes run from 1 (dataTable) to 11 (sql), and the three switches must stay numbered in step or a
 * name would reach the wrong handler.
 */
using System.Data;
using System.Data.Common;
using System.Web;
using WELVINIA;
using XMLSCore;

namespace XMLSTag {
	class XMLSTagDb {
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node) {
			// An unrecognised code returns Ready without running any handler.
			switch( node.MethodCode ) {
				case 1:
					return XMLSTagDbMethod.DataTable(shell, node);
				case 2:
					return XMLSTagDbMethod.DataRow(shell, node);
				case 3:
					return XMLSTagDbMethod.DataMap(shell, node);
				case 4:
					return XMLSTagDbMethod.DataScalar(shell, node);
				case 5:
					return XMLSTagDbMethod.NonQuery(shell, node);
				case 6:
					return XMLSTagDbMethod.Transaction(shell, node);
				case 7:
					return XMLSTagDbMethod.Select(shell, node);
				case 8:
					return XMLSTagDbMethod.Insert(shell, node);
				case 9:
					return XMLSTagDbMethod.Update(shell, node);
				case 10:
					return XMLSTagDbMethod.Delete(shell, node);
				case 11:
					return XMLSTagDbMethod.Sql(shell, node);
			}
			return XMLSReturn.Ready;
		}
		/// <summary>
		/// Unknown or differently cased names return null.
		/// </summary>
		public static int[] GetMethodCode(string name) {
			switch( name ) {
				case "dataTable":
					return new int[2] { 1, 330 };
				case "dataRow":
					return new int[2] { 2, 340 };
				case "dataMap":
					return new int[2] { 3, 310 };
				case "dataScalar":
					return new int[2] { 4, 270 };
				case "nonQuery":
					return new int[2] { 5, 280 };
				case "transaction":
					return new int[2] { 6, 280 };
				case "select":
					return new int[2] { 7, 330 };
				case "insert":
					return new int[2] { 8, 280 };
				case "update":
					return new int[2] { 9, 280 };
				case "delete":
					return new int[2] { 10, 280 };
				case "sql":
					return new int[2] { 11, 270 };
			}
			return null;
		}
		/// <summary>
		/// The raw-SQL methods (codes 1 to 6 and 11) all take sql and connect; select adds paging
		/// fields, and update and delete share one list that adds id to insert's.
		/// </summary>
		public static string[] GetParameters(int methodCode) {
			switch( methodCode ) {
				case 1:
					return new string[2] { "sql", "connect" };
				case 2:
					return new string[2] { "sql", "connect" };
				case 3:
					return new string[2] { "sql", "connect" };
				case 4:
					return new string[2] { "sql", "connect" };
				case 5:
					return new string[2] { "sql", "connect" };
				case 6:
					return new string[2] { "sql", "connect" };
				case 7:
					return new string[8] { "table", "columns", "where", "order", "count", "size", "page", "connect" };
				case 8:
					return new string[4] { "table", "data", "test", "connect" };
				case 9:
					return new string[5] { "table", "id", "data", "test", "connect" };
				case 10:
					return new string[5] { "table", "id", "data", "test", "connect" };
				case 11:
					return new string[2] { "sql", "connect" };
			}
			return null;
		}
	}
}
