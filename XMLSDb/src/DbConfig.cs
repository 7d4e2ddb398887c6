/*
 * Declares a set of SQL column types and a struct bundling one parameter's type, direction, size,
 * value and name.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace XMLSDb
{	
	public enum SqlDataType {
		Text,
		VarChar,
		Int,
		DateTime,
		Smallint,
		Tinyint,
		Bit,
		Char,
		Float,
		Binary,
		Image,
		NVarChar
	}

	public struct SqlDataValue {
		public SqlDataType Type;
		public ParameterDirection Direction;
		public int Size;
		public object Value;
		public string Name;
	}
}
