/*
 * Reads data out of a System.Data DataRow held in a script reference, and every method first
 * requires that the reference is a DataRow. Get returns one column value. GetMap and GetArray
 * parse an XML fragment stored in a column into a Hashtable or an ArrayList. ToMap and ToArray
 * turn the whole row into strings, and Count gives the column count. List walks the columns,
 * running the node's script body and a text format for each one, and gathers the format output
 * into one string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WELVINIA;
using System.Data;
using XMLSCore;
using System.Collections;
using System.IO;
using System.Xml;

namespace XMLSTag
{
	/// <summary>
	/// Row is a place reference tags to manipulate a row from the Database.
	/// <example>
	/// rowRef:=db.FirstRow();
	/// $row.Get(rowRef,possible,xgroup);
	/// </example>
	/// </summary>
	internal class XMLSTagRowMethod
	{
		public static XMLSReturn Get(XMLSShell shell, XMLSNode node)
		{
			// $row.Get(ref);
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			string member;
			if (!node.TryGetAttribute(shell, 0, out member))
				return XMLSReturn.Error;
			DataRow row = (DataRow)o;
			try
			{
				// An unknown column name makes the DataRow indexer throw, which is caught and
				// reported as LogicError with code 0.
				node.SetReturnValue(shell, row[member]);
			}
			catch
			{
				return shell.ThrowError(node, XMLSError.LogicError, 0);
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetMap(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			string member;
			if (!node.TryGetAttribute(shell, 0, out member))
				return XMLSReturn.Error;
			try
			{
				Hashtable table = new Hashtable();
				DataRow item = o as DataRow;
				// The column is read as text holding a fragment such as <list><item
				// name="a">1</item><item name="b">2</item></list>, which gives a Hashtable with
				// a→"1" and b→"2". A repeated name keeps its last value.
				StringReader reader = new StringReader(
					Convert.ToString(item[member]));
				XmlTextReader xml = new XmlTextReader(reader);
				// With XmlResolver set to null, the reader does not resolve external resources
				// named in the text.
				xml.XmlResolver = null;
				xml.MoveToContent();
				// If there is no item element, the table stays empty. ReadString consumes each
				// item's text before ReadToNextSibling moves on to the next item.
				if (xml.ReadToDescendant("item"))
				do
				{
					table[xml.GetAttribute("name")] =
						xml.ReadString();
				} while (xml.ReadToNextSibling("item"));
				node.SetReturnValue(shell, table);
			}
			catch
			{
				// Any failure, including a missing column or malformed XML, yields null and
				// Success instead of an error.
				node.SetReturnValue(shell, null);
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetArray(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			string member;
			if (!node.TryGetAttribute(shell, 0, out member))
				return XMLSReturn.Error;
			ArrayList list = new ArrayList();
			try
			{
				string text = Convert.ToString(((DataRow)o)[member]);
				StringReader reader = new StringReader(text);
				XmlTextReader xml = new XmlTextReader(reader);
				xml.XmlResolver = null;
				xml.MoveToContent();
				if (xml.ReadToDescendant("item"))
				do
				{
					// Uses the same item walk as GetMap, but ignores the name attributes and keeps
					// values in document order.
					list.Add(xml.ReadString());
				} while (xml.ReadToNextSibling("item"));
				node.SetReturnValue(shell, list);
			}
			catch
			{
				node.SetReturnValue(shell, null);
			}
			return XMLSReturn.Success;
		}

		/// <summary>
		/// reference에 모인 Row를 순환합니다.
		/// <example>
		/// $row.List(ref, format, columns)
		/// <code>
		/// $row.List(id,
		/// {"<row>$row.Get(ref)</row>\n"},"*");
		/// $row.List(id,
		/// {"<row>$row.Get(ref,num)</row>\n"},"num|id");
		/// $row.List(id,{"
		/// \t\t<tr>
		/// <td id=\"num\" width=\"60\">$row.Get(ref,num)</td>
		/// <td id=\"id\" width=\"60\">$row.Get(ref,id)</td>
		/// <td><a href=\"show_total.xms?trip=$row.Get(ref,id)\">$row.Get(ref,name)</a></td>
		/// <td>$row.Get(ref,target)</td>
		/// <td>$row.Get(ref,guide)</td>
		/// <td>$row.Get(ref,terms)</td>
		/// <td>$row.Get(ref,hashtag)</td>
		/// <td>$row.Get(ref,time)</td>
		/// </tr>\n"},
		/// c:{num|id|name|target|guide|terms|hashtag|time});
		/// </code>
		/// </example>
		/// </summary>
		/// <hint>reference는 여러개의 Row Ref를 가지고 있을 수 있으며
		/// Row는 $db.FirstRow나 $row.Get이나 $var에서 얻어낸 Row Ref들입니다.
		/// 이 함수는 Database를 검색한 결과를 순환할 때 매우 유용합니다.
		/// 또한 표현의 강력함과 풍부함을 위해 XMLSCore.XMLSTextFormat의 
		/// 기능이 들어있습니다.</hint>
		public static XMLSReturn List(XMLSShell shell, XMLSNode node)
		{
			object rowObject;
			if (!node.TryGetRef(shell, out rowObject))
				return XMLSReturn.Error;
            if (!(rowObject is DataRow))
                return shell.ThrowRef(node, XMLSError.RefTypeError);
			object formatRef;
			if (!node.TryGetAttribute(shell, 0, out formatRef))
				return XMLSReturn.Error;
			XMLSTextFormat format;
			// A format that arrives already built is reused; anything else is converted to text
			// and built into a new format.
			if (formatRef is XMLSTextFormat) format = (XMLSTextFormat)formatRef;
			else format = new XMLSTextFormat(Convert.ToString(formatRef));
			string column;
			if (!node.TryGetAttribute(shell, 1, out column))
				return XMLSReturn.Error;
			// Attributes 2 and 3 are optional variable names. When one is absent, that variable is
			// simply not set.
			string varValue = null;
			if (node.ContainsAttribute(2))
				if (!node.TryGetAttribute(shell, 2, out varValue))
					return XMLSReturn.Error;
			string varId = null;
			if (node.ContainsAttribute(3))
				if (!node.TryGetAttribute(shell, 3, out varId))
					return XMLSReturn.Error;
			DataRow refRow = (DataRow)rowObject;
			XMLSReturn ret;
			StringBuilder text = new StringBuilder();
			// With "*", columns are visited by position and the id variable receives the index,
			// with type code 280. Otherwise the id variable receives the column name.
			if (column == "*")
			{
				int colCount = refRow.Table.Columns.Count;
				for (int colIndex = 0; colIndex < colCount; colIndex++)
				{
					if(varId != null) shell.SetVarObject(varId, 280, colIndex);
					if(varValue != null) shell.SetVarObject(varValue, 270, refRow[colIndex]);
					ret = shell.Script.Parse(shell, node);
					switch (ret)
					{
						case XMLSReturn.Success:
							ret = format.Parse(shell, node, text);
							if (ret != XMLSReturn.Success)
								return ret;
							break;
						// Exit still renders the format once, ignoring its result, and the loop
						// goes on, because break leaves only the switch.
						case XMLSReturn.Exit:
							format.Parse(shell, node, text);
							break;
						default:
							return ret;
					}
				}
			}
			else
			{
				// For "num|id" the loop runs twice, with the id variable set first to "num" and
				// then to "id".
				string[] columns = column.Split('|');
				for (int colIndex = 0; colIndex < columns.Length; colIndex++)
				{
					if(varId != null) shell.SetVarObject(varId, 270, columns[colIndex]);
					// A name missing from the table throws only when the value variable is set,
					// and it becomes LogicError with code 1.
					try
					{
					   if(varValue != null) shell.SetVarObject(varValue, 270, refRow[columns[colIndex]]);
					}
					catch
					{
						return shell.ThrowError(node, XMLSError.LogicError, 1);
					}
					ret = shell.Script.Parse(shell, node);
					switch (ret)
					{
						// In this branch Exit skips the format for this column, and the loop
						// continues with the next one.
						case XMLSReturn.Exit:
							// Nothing done.
							break;
						case XMLSReturn.Success:
							ret = format.Parse(shell, node, text);
							if (ret != XMLSReturn.Success)
								return ret;
							break;
						default:
							return ret;
					}
				}
			}
			// The result is every rendered format joined in column order, or an empty string if
			// nothing was rendered.
			node.SetReturnValue(shell, text.ToString());
			return XMLSReturn.Success;
		}

		public static XMLSReturn Count(XMLSShell shell, XMLSNode node)
		{
			object src;
			if (!node.TryGetRef(shell, out src))
				return XMLSReturn.Error;
			if (!(src is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			// This counts the columns of the row's table, not rows.
			node.SetReturnValue(shell,
				((DataRow)src).Table.Columns.Count);
			return XMLSReturn.Success;
		}

		public static XMLSReturn ToMap(XMLSShell shell, XMLSNode node)
		{
			object src;
			if (!node.TryGetRef(shell, out src))
				return XMLSReturn.Error;
			if (!(src is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			DataRow item = src as DataRow;
			DataColumnCollection columns = item.Table.Columns;
			int count = columns.Count;
			Hashtable map = new Hashtable();
			for (int i = 0; i < count; i++)
			{
				// Keys are column names and values are strings; Convert.ToString turns a DBNull
				// into an empty string.
				map[columns[i].ColumnName] = Convert.ToString(item[columns[i].ColumnName]);
			}
			node.SetReturnValue(shell, map);
			return XMLSReturn.Success;
		}

		public static XMLSReturn ToArray(XMLSShell shell, XMLSNode node)
		{
			object src;
			if (!node.TryGetRef(shell, out src))
				return XMLSReturn.Error;
			if (!(src is DataRow))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			DataRow item = src as DataRow;
			DataColumnCollection columns = item.Table.Columns;
			int count = columns.Count;
			ArrayList list = new ArrayList();
			for (int i = 0; i < count; i++)
			{
				list.Add(Convert.ToString(item[i]));
			}
			node.SetReturnValue(shell, list);
			return XMLSReturn.Success;
		}
	}
}
