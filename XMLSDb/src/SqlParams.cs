/*
 * Collects stored-procedure parameter descriptions as SqlDataValue entries in an ArrayList and
 * converts each entry into a provider-specific parameter. Callers fill the list with AddInParam,
 * AddOutParam or AddParam. The SqlParams overloads of ExecuteProcedure in XMLSMSSql and XMLSOleDb
 * then walk Params and call ToSqlParameter or ToOleDbParameter for every entry. Those converters
 * map the library's SqlDataType onto SqlDbType or OleDbType through ToSqlDbType and ToOleDbType.
 * Entries keep insertion order, and that order becomes the order of the command's parameters.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace XMLSDb
{
    /// <summary>
    /// 參數用法
    /// </summary>
    public class SqlParams
    {
        /// <summary>
        /// Meant to hold SqlDataValue objects only. The ExecuteProcedure loops cast every element
        /// to SqlDataValue, so any other object placed here through the Params setter makes them
        /// throw InvalidCastException.
        /// </summary>
        private ArrayList _ArrayData = new ArrayList();
        /// <summary>
        /// Assigning a new list discards every parameter added so far, and assigning null makes the
        /// next Add call throw.
        /// </summary>
        public ArrayList Params
        {
            get { return _ArrayData; }
            set { _ArrayData = value; }
        }

        public void AddInParam(string paramName, SqlDataType dbType, int dbSize, object dbValue)
        {
            SqlDataValue s = new SqlDataValue();
            s.Name = paramName;
            s.Direction = ParameterDirection.Input;
            s.Size = dbSize;
            s.Type = dbType;
            s.Value = dbValue;
            _ArrayData.Add(s);
        }

        /// <summary>
        /// Value is not assigned here, so it keeps whatever SqlDataValue initialises it to.
        /// ToSqlParameter and ToOleDbParameter skip Value for an Output entry whose Value is null.
        /// </summary>
        public void AddOutParam(string paramName, SqlDataType dbType, int dbSize)
        {
            SqlDataValue s = new SqlDataValue();
            s.Name = paramName;
            s.Direction = ParameterDirection.Output;
            s.Size = dbSize;
            s.Type = dbType;
            _ArrayData.Add(s);
        }

        /// <summary>
        /// General form for any direction, such as InputOutput, where both a direction and a
        /// starting value have to be given.
        /// </summary>
        public void AddParam(string paramName, SqlDataType dbType, int dbSize, ParameterDirection dataDirection, object dbValue)
        {
            SqlDataValue s = new SqlDataValue();
            s.Name = paramName;
            s.Direction = dataDirection;
            s.Size = dbSize;
            s.Type = dbType;
            s.Value = dbValue;
            _ArrayData.Add(s);
        }

        /// <summary>
        /// A Size greater than zero selects the sized constructor. For example, Size 50 with
        /// VarChar gives a VarChar(50) parameter, while a Size of 0 or below leaves the size to the
        /// provider's default.
        /// </summary>
        public System.Data.SqlClient.SqlParameter ToSqlParameter(SqlDataValue sqlDataValue)
        {
            SqlParameter sp;

            if (sqlDataValue.Size > 0)
            {
                sp = new SqlParameter(sqlDataValue.Name, ToSqlDbType(sqlDataValue.Type), sqlDataValue.Size);
            }
            else
            {
                sp = new SqlParameter(sqlDataValue.Name, ToSqlDbType(sqlDataValue.Type));
            }

            sp.Direction = sqlDataValue.Direction;
            // Value is copied for every direction other than Output, even when it is null. An
            // Output entry gets a value only when one was supplied, so an Output parameter without
            // a value keeps the parameter's own default.
            if (sqlDataValue.Direction != System.Data.ParameterDirection.Output || sqlDataValue.Value != null)
            {
                sp.Value = sqlDataValue.Value;
            }

            return sp;
        }

        /// <summary>
        /// Follows the same rules as ToSqlParameter, but the type comes from ToOleDbType.
        /// </summary>
        public System.Data.OleDb.OleDbParameter ToOleDbParameter(SqlDataValue sqlDataValue)
        {
            OleDbParameter sp;

            if (sqlDataValue.Size > 0)
            {
                sp = new OleDbParameter(sqlDataValue.Name, ToOleDbType(sqlDataValue.Type), sqlDataValue.Size);
            }
            else
            {
                sp = new OleDbParameter(sqlDataValue.Name, ToOleDbType(sqlDataValue.Type));
            }

            sp.Direction = sqlDataValue.Direction;
            if (sqlDataValue.Direction != System.Data.ParameterDirection.Output || sqlDataValue.Value != null)
            {
                sp.Value = sqlDataValue.Value;
            }

            return sp;
        }

        /// <summary>
        /// Maps the twelve listed SqlDataType members one to one onto SqlDbType. Any other value
        /// falls through to VarChar.
        /// </summary>
        public System.Data.SqlDbType ToSqlDbType(SqlDataType dbType)
        {
            switch (dbType)
            {
                case SqlDataType.VarChar:   
                    return System.Data.SqlDbType.VarChar;
                case SqlDataType.NVarChar: 
                    return System.Data.SqlDbType.NVarChar;
                case SqlDataType.Binary:    
                    return System.Data.SqlDbType.Binary;
                case SqlDataType.Bit:       
                    return System.Data.SqlDbType.Bit;
                case SqlDataType.Tinyint:   
                    return System.Data.SqlDbType.TinyInt;
                case SqlDataType.Char:      
                    return System.Data.SqlDbType.Char;
                case SqlDataType.DateTime:  
                    return System.Data.SqlDbType.DateTime;
                case SqlDataType.Float:     
                    return System.Data.SqlDbType.Float;
                case SqlDataType.Text:      
                    return System.Data.SqlDbType.Text;
                case SqlDataType.Smallint:
                    return System.Data.SqlDbType.SmallInt;
                case SqlDataType.Int:
                    return System.Data.SqlDbType.Int;
                case SqlDataType.Image:
                    return System.Data.SqlDbType.Image;
            }

            return System.Data.SqlDbType.VarChar;
        }

        /// <summary>
        /// In the OLE DB mapping, Bit becomes TinyInt rather than a boolean type, and NVarChar
        /// becomes the wide VarWChar. DateTime becomes Date, Float becomes Double, and Text and
        /// Image become the long types LongVarChar and LongVarBinary. Anything not listed falls
        /// back to VarChar.
        /// </summary>
        public System.Data.OleDb.OleDbType ToOleDbType(SqlDataType dbType)
        {
            switch (dbType)
            {
                case SqlDataType.VarChar:
                    return System.Data.OleDb.OleDbType.VarChar;
                case SqlDataType.NVarChar:
                    return System.Data.OleDb.OleDbType.VarWChar;
                case SqlDataType.Binary:
                    return System.Data.OleDb.OleDbType.Binary;
                case SqlDataType.Bit:
                    return System.Data.OleDb.OleDbType.TinyInt;
                case SqlDataType.Tinyint:
                    return System.Data.OleDb.OleDbType.TinyInt;
                case SqlDataType.Char:
                    return System.Data.OleDb.OleDbType.Char;
                case SqlDataType.DateTime:
                    return System.Data.OleDb.OleDbType.Date;
                case SqlDataType.Float:
                    return System.Data.OleDb.OleDbType.Double;
                case SqlDataType.Text:
                    return System.Data.OleDb.OleDbType.LongVarChar;
                case SqlDataType.Smallint:
                    return System.Data.OleDb.OleDbType.SmallInt;
                case SqlDataType.Int:
                    return System.Data.OleDb.OleDbType.Integer;
                case SqlDataType.Image:
                    return System.Data.OleDb.OleDbType.LongVarBinary;
            }

            return System.Data.OleDb.OleDbType.VarChar;
        }
    }

    /// <summary>
    /// 資料傳送方向 (In、Out、Return)
    /// </summary>
    public enum SqlDataDirection
    {
        /// <summary>
        /// InputParameter
        /// </summary>
        In = 0,
        /// <summary>
        /// OutputParameter
        /// </summary>
        Out = 1,
        /// <summary>
        /// ReturnValue
        /// </summary>
        Return = 2
    }
}
