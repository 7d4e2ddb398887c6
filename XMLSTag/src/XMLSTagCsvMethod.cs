/*
 * Implements the script methods that act on a CSV variable of type WELVINIA.XMLSCsv. New creates
 * an empty instance and stores it as the node's return value. Every other method first resolves
 * the node's reference with TryGetRef and returns KO if that fails; it raises VarConflict through
 * ThrowRef when the referenced object is not an XMLSCsv. Attributes are read by position from
 * index 0 upward, and a failed read stops the method with KO before the CSV is touched. Within
 * this class only New creates an instance, and the other methods need the reference to point to
 * one already.
 */
using System;
using System.Text;
using System.Web;
using System.Collections;
using System.Data;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
	class XMLSTagCsvMethod
	{
		public static XMLSReturn New(XMLSShell shell, XMLSNode node)
		{
			WELVINIA.XMLSCsv value = new WELVINIA.XMLSCsv();			
			node.SetReturnValue(shell, value);
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn Load(XMLSShell shell, XMLSNode node)
		{				
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			// Because of this type check, the as cast below never yields null.
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
										
			
			string path;
			if(!node.TryGetAttribute(shell, 0, out path))
			{
				return XMLSReturn.KO;
			}
			
			// Attribute 1 is optional, and when it is left out null is passed to Load. When it is
			// given, it is an encoding name such as "utf-8" looked up with Encoding.GetEncoding,
			// which throws for a name it does not know instead of returning KO.
			Encoding encode = null;
			if(node.ContainsAttribute(1))
			{
				string str;
				if(!node.TryGetAttribute(shell, 1, out str))
				{
					return XMLSReturn.KO;
				}
				
				encode = System.Text.Encoding.GetEncoding(str);
			}
			// The path from attribute 0 is resolved through shell.Environ before use, and Save
			// resolves its path the same way.
			path = shell.Environ.GetAbsoluteFilePath(path);
			value.Load(path, encode);
			
			
			return XMLSReturn.OK;
		}

		public static XMLSReturn Save(XMLSShell shell, XMLSNode node)
		{				
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
										
			
			string path;
			if(!node.TryGetAttribute(shell, 0, out path))
			{
				return XMLSReturn.KO;
			}
			
			Encoding encode = null;
			if(node.ContainsAttribute(1))
			{
				string str;
				if(!node.TryGetAttribute(shell, 1, out str))
				{
					return XMLSReturn.KO;
				}
				
				encode = System.Text.Encoding.GetEncoding(str);
			}				
			path = shell.Environ.GetAbsoluteFilePath(path);
			value.Save(path, encode);					
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn GetAt(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
												
			
			string str;
			int row;
			if(!node.TryGetAttribute(shell, 0, out row))
			{
				return XMLSReturn.KO;
			}
			
			int col;
			if(!node.TryGetAttribute(shell, 1, out col))
			{
				return XMLSReturn.KO;
			}					
			
			// Attribute 0 is the row and attribute 1 the column. Any exception from the indexer
			// becomes a CsvException script error carrying the exception's message, so it does not
			// escape.
			try
			{
				str = value[row, col];
			}
			catch(Exception e)
			{				
				return shell.ThrowError(node, XMLSError.CsvException, e.Message);
			}
			
			node.SetReturnValue(shell, str);
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn SetAt(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
												
			
			string str;
			int row;
			if(!node.TryGetAttribute(shell, 0, out row))
			{
				return XMLSReturn.KO;
			}
			
			int col;
			if(!node.TryGetAttribute(shell, 1, out col))
			{
				return XMLSReturn.KO;
			}
			
			if(!node.TryGetAttribute(shell, 2, out str))
			{
				return XMLSReturn.KO;
			}					
			
			// SetAt reads the new cell text from attribute 2 and reports indexer failures the same
			// way GetAt does.
			try
			{
				value[row, col] = str;
			}
			catch(Exception e)
			{				
				return shell.ThrowError(node, XMLSError.CsvException, e.Message);
			}			
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn AddTable(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
																
			object table;
			if(!node.TryGetAttribute(shell, 0, out table))
			{
				return XMLSReturn.KO;
			}
			
			// startRow is 1 when attribute 1 is absent. Attribute 0 must hold a
			// System.Data.DataTable for the cast below to succeed.
			int startRow = 1;
			if(node.ContainsAttribute(1))
			{
				if(!node.TryGetAttribute(shell, 1, out startRow))
				{
					return XMLSReturn.KO;
				}
			}
			
			value.AddDataTable((System.Data.DataTable)table, startRow);
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn GetTable(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
			
			// These are the defaults used when optional attributes 1 to 4 are absent: start row
			// and start column are 1, maximum row and maximum column are -1. All four are passed
			// unchanged to GetDataTable, together with the required column list from attribute 0.
			int startRow = 1;
			int maxRow = -1;
			int startCol = 1;
			int maxCol = -1;
																
			string columns;
			if(!node.TryGetAttribute(shell, 0, out columns))
			{
				return XMLSReturn.KO;
			}
			
			if(node.ContainsAttribute(1))
			{
				if(!node.TryGetAttribute(shell, 1, out startRow))
				{
					return XMLSReturn.KO;
				}
			}
			
			if(node.ContainsAttribute(2))
			{
				if(!node.TryGetAttribute(shell, 2, out maxRow))
				{
					return XMLSReturn.KO;
				}
			}
			
			if(node.ContainsAttribute(3))
			{
				if(!node.TryGetAttribute(shell, 3, out startCol))
				{
					return XMLSReturn.KO;
				}
			}
			
			if(node.ContainsAttribute(4))
			{
				if(!node.TryGetAttribute(shell, 4, out maxCol))
				{
					return XMLSReturn.KO;
				}
			}			
									
			node.SetReturnValue(shell,
								value.GetDataTable(columns, startRow, maxRow, startCol, maxCol));
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn RowCount(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
															
			// RowCount, ColCount and ToString take no attributes; each only stores a value read
			// from the instance as the return value.
			node.SetReturnValue(shell,
								value.RowCount);
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn ColCount(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
															
			node.SetReturnValue(shell,
								value.ColCount);
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
															
			node.SetReturnValue(shell,
								value.ToString());
			
			return XMLSReturn.OK;
		}
		
		public static XMLSReturn AddArray(XMLSShell shell, XMLSNode node)
		{						
			//Set var
			object obj;
			if(!node.TryGetRef(shell, out obj))
			{
				return XMLSReturn.KO;
			}
			if(!(obj is WELVINIA.XMLSCsv))
			{
				return shell.ThrowRef(node, XMLSError.VarConflict);
			}
			WELVINIA.XMLSCsv value = obj as WELVINIA.XMLSCsv;
			
			object array;
			if(!node.TryGetAttribute(shell, 0, out array))
			{
				return XMLSReturn.KO;
			}
			
			// Attribute 0 must hold an ArrayList for this cast to succeed.
			value.AddArray((ArrayList)array);
			
			return XMLSReturn.OK;
		}		
	}
}
