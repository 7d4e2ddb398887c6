/*
 * Routes the csv tag's methods: Parse sends a node to the XMLSTagCsvMethod routine for its method
 * code. The two tables turn a method name into a code pair and a method code into its ordered
 * parameter names. All three switches share the numbering 0 to 10, so a method has to keep the
 * same number in each of them.
 */
using WELVINIA;
using XMLSCore;
using XMLSTag;

namespace XMLSTag
{
	/// <summary>
	/// csv タグ処理を行います
	/// </summary>
	class XMLSTagCsv
	{
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			// Method codes outside 0 to 10 do nothing and return Success.
			switch(node.MethodCode)
			{
			case 0: return XMLSTagCsvMethod.New(shell, node);
			case 1: return XMLSTagCsvMethod.Load(shell, node);
			case 2: return XMLSTagCsvMethod.Save(shell, node);
			case 3: return XMLSTagCsvMethod.GetAt(shell, node);
			case 4: return XMLSTagCsvMethod.SetAt(shell, node);
			case 5: return XMLSTagCsvMethod.GetTable(shell, node);
			case 6: return XMLSTagCsvMethod.AddTable(shell, node);
			case 7: return XMLSTagCsvMethod.RowCount(shell, node);
			case 8: return XMLSTagCsvMethod.ColCount(shell, node);
			case 9: return XMLSTagCsvMethod.ToString(shell, node);
			case 10: return XMLSTagCsvMethod.AddArray(shell, node);
			}
			return XMLSReturn.Success;
		}

		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
			// The empty name maps to code 0, which Parse handles with New. Its second value is
			// 450, the csv tag's own code.
			case "": return new int[]{0, 450};
			case "load": return new int[]{1, -1};
			case "save": return new int[]{2, -1};
			case "getAt": return new int[]{3, 270};
			case "setAt": return new int[]{4, 270};
			case "getTable": return new int[]{5, 330};
			case "addTable": return new int[]{6, -1};
			case "rowCount": return new int[]{7, 280};
			case "colCount": return new int[]{8, 280};
			case "toString": return new int[]{9, 270};
			case "addArray": return new int[]{10, -1};
			}
			return null;
		}

		public static string[] GetParameters(int methodCode)
		{
			switch(methodCode)
			{
			// Codes 0, 7, 8 and 9 return null, the same result as an unknown code, so they list no
			// fixed parameter names.
			case 0: return null;
			case 1: return new string[]{ "file", "encodding" };
			case 2: return new string[]{ "file", "encodding" };
			case 3: return new string[]{ "row", "col" };
			case 4: return new string[]{ "row", "col", "value" };
			case 5: return new string[]{ "columns", "row", "maxRow", "col", "maxCol" };
			case 6: return new string[]{ "table", "beginCol" };
			case 7: return null;
			case 8: return null;
			case 9: return null;
			case 10: return new string[]{ "array" };
			}
			return null;
		}
	}
}
