/*
 * Gives scripts access to System.Text.RegularExpressions results. Each method takes the call's
 * reference with TryGetRef and answers RefTypeError unless it is a Match, or a MatchCollection for
 * the collection methods. It then reads its arguments and hands one value back through
 * SetReturnValue. ListCollection works differently: it binds each Match in turn to a script
 * variable and runs the node's own script body once per match.
 */
using System;
using WELVINIA;
using XMLSCore;
using System.Text.RegularExpressions;

namespace XMLSTag
{
	/// <summary>
	/// XRE의 매치값을 다룹니다.
	/// <example>
	/// $match.GetLength(x:searchMatch);
	/// reference 값을 얻어들일 수 없다면 지역 변수로 선언되어 
	/// 사용한 변수이며 반드시 Match 함수 안에서 사용해야 합니다.
	/// </example>
	/// </summary>
	/// <hint>
	/// 대상 문자열에 대한 XRE 값을 정의합니다.
	/// </hint>
	internal class XMLSTagMatchMethod
	{
		/// <summary>
		/// Attribute 0 gives the group number. Groups[n] with no such group yields an unsuccessful
		/// group, so the result is an empty string rather than an error.
		/// </summary>
		public static XMLSReturn GetGroupIndexValue(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			int index;
			if (!node.TryGetAttribute(shell, 0, out index))
				return XMLSReturn.Error;
			Match match = (Match)o;
			node.SetReturnValue(shell, match.Groups[index].Value);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// An unknown group name likewise gives an empty string, because the lookup returns an
		/// unsuccessful group.
		/// </summary>
		public static XMLSReturn GetGroupNameValue(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			string groupName;
			if (!node.TryGetAttribute(shell, 0, out groupName))
				return XMLSReturn.Error;
			Match match = (Match)o;
			node.SetReturnValue(shell, match.Groups[groupName].Value);
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetLength(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			Match match = (Match)o;
			node.SetReturnValue(shell, match.Length);
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetValue(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			Match match = (Match)o;
			node.SetReturnValue(shell, match.Value);
			return XMLSReturn.Success;
		}

		/// <summary>
		/// Success is reported as an integer: Convert.ToInt32 maps true to 1 and false to 0.
		/// </summary>
		public static XMLSReturn IsSuccess(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			Match match = (Match)o;
			node.SetReturnValue(shell, Convert.ToInt32(match.Success));
			return XMLSReturn.Success;
		}

		public static XMLSReturn NextMatch(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is Match))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			Match match = (Match)o;
			// NextMatch yields a new Match object and leaves the referenced one as it was, so
			// stepping forward means using the returned value.
			node.SetReturnValue(shell, match.NextMatch());
			return XMLSReturn.Success;
		}

		public static XMLSReturn ListCollection(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is MatchCollection))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			string variable;
			if (!node.TryGetAttribute(shell, 0, out variable))
				return XMLSReturn.Error;
			MatchCollection list = (MatchCollection)o;
			XMLSReturn ret;
			// Before the body is parsed, each match is stored under the variable name from
			// attribute 0, with type code 241 passed to SetVarObject, so the body sees the current
			// match.
			foreach (Match match in list)
			{
				shell.SetVarObject(variable, 241, match);
				ret = shell.Script.Parse(shell, node);
				// Break ends the loop early but is reported to the caller as Success. Any other
				// non-Success result stops the loop and is passed up unchanged.
				switch (ret)
				{
					case XMLSReturn.Success:
						break;
					case XMLSReturn.Break:
						return XMLSReturn.Success;
					default:
						return ret;
				}
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetCollectionValue(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is MatchCollection))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			int index;
			if (!node.TryGetAttribute(shell, 0, out index))
				return XMLSReturn.Error;
			MatchCollection list = (MatchCollection)o;
			// Only indices below Count are read. With index 3 and 3 matches, the shell reports
			// LogicError, no return value is set, and the method returns Success.
			if (index < list.Count)
			{
				node.SetReturnValue(shell, list[index]);
			}
			else
			{
				shell.ThrowError(node, XMLSError.LogicError, 0);
			}
			return XMLSReturn.Success;
		}

		public static XMLSReturn GetCollectionCount(XMLSShell shell, XMLSNode node)
		{
			object o;
			if (!node.TryGetRef(shell, out o))
				return XMLSReturn.Error;
			if (!(o is MatchCollection))
				return shell.ThrowRef(node, XMLSError.RefTypeError);
			MatchCollection list = (MatchCollection)o;
			node.SetReturnValue(shell, list.Count);
			return XMLSReturn.Success;
		}

	}
}
