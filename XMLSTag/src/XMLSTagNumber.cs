/*
 * Maps number-tag method names to integer codes, lists the parameter names each code accepts, and
 * sends a node to the matching XMLSTagNumberMethod handler at run time. GetMethodCode,
 * GetParameters and Parse share the Code constants, so the code chosen for a name is the one Parse
 * later reads back from node.MethodCode. Adding a method means adding its constant to all three
 * switches.
 */
using System;

namespace XMLSTag
{
	#region XMLSTagNumber

	class XMLSTagNumber
	{
		const int CodeDefault = 0;
		const int CodeEval = 1;
		const int CodeToAbs = 2;
		const int CodeToCeiling = 3;
		const int CodeToFloor = 4;
		const int CodeToRound = 5;
		const int CodeToString = 6;
		const int CodeRandom = 7;
		const int CodeAbs = 8;
		const int CodeInteger = 9;
		const int CodeRound = 10;
		const int CodeMin = 11;
		const int CodeMax = 12;

		/// <summary>
		/// Result-type tags returned as the second element of GetMethodCode's pair; only toString
		/// gets TypeString.
		/// </summary>
		const int TypeNumber = 280;
		const int TypeString = 270;

		public static WELVINIA.XMLSReturn Parse(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			// Codes outside 0 to 12 match no case and fall through to return Normal without
			// calling any handler.
			switch (node.MethodCode)
			{
				case CodeDefault: return XMLSTagNumberMethod.Default(shell, node);
				case CodeEval: return XMLSTagNumberMethod.Eval(shell, node);
				case CodeToAbs: return XMLSTagNumberMethod.ToAbs(shell, node);
				case CodeToCeiling: return XMLSTagNumberMethod.ToCeiling(shell, node);
				case CodeToFloor: return XMLSTagNumberMethod.ToFloor(shell, node);
				case CodeToRound: return XMLSTagNumberMethod.ToRound(shell, node);
				case CodeToString: return XMLSTagNumberMethod.ToString(shell, node);
				case CodeRandom: return XMLSTagNumberMethod.Random(shell, node);
				case CodeAbs: return XMLSTagNumberMethod.Abs(shell, node);
				case CodeInteger: return XMLSTagNumberMethod.Integer(shell, node);
				case CodeRound: return XMLSTagNumberMethod.Round(shell, node);
				case CodeMin: return XMLSTagNumberMethod.Min(shell, node);
				case CodeMax: return XMLSTagNumberMethod.Max(shell, node);
			}
			return WELVINIA.XMLSReturn.Normal;
		}
		public static int[] GetMethodCode(string name)
		{
			// Matching is case-sensitive, so "ToString" returns null while "toString" returns { 6,
			// 270 }; the empty name selects CodeDefault.
			switch (name)
			{
				case "":
					return new int[] { CodeDefault, TypeNumber };
				case "eval":
					return new int[] { CodeEval, TypeNumber };
				case "toAbs":
					return new int[] { CodeToAbs, TypeNumber };
				case "toCeiling":
					return new int[] { CodeToCeiling, TypeNumber };
				case "toFloor":
					return new int[] { CodeToFloor, TypeNumber };
				case "toRound":
					return new int[] { CodeToRound, TypeNumber };
				case "toString":
					return new int[] { CodeToString, TypeString };
				case "random":
					return new int[] { CodeRandom, TypeNumber };
				case "abs":
					return new int[] { CodeAbs, TypeNumber };
				case "int":
					return new int[] { CodeInteger, TypeNumber };
				case "round":
					return new int[] { CodeRound, TypeNumber };
				case "min":
					return new int[] { CodeMin, TypeNumber };
				case "max":
					return new int[] { CodeMax, TypeNumber };
			}
			// Null marks an unrecognised name, so callers must check for it before indexing the
			// pair.
			return null;
		}
		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				case CodeDefault: return new string[] { "value" };
				case CodeEval: return new string[] { "value" };
				// Null here means the method takes no parameters, but an unknown code also returns
				// null, so the two cases look the same.
				case CodeToAbs: return null;
				case CodeToCeiling: return null;
				case CodeToFloor: return null;
				case CodeToRound: return new string[] { "digits" };
				case CodeToString: return new string[] { "format" };
				case CodeRandom: return new string[] { "max" };
				case CodeAbs: return new string[] { "value" };
				case CodeInteger: return new string[] { "value" };
				// Names are in order, so round takes value first and digits second.
				case CodeRound: return new string[] { "value", "digits" };
				case CodeMin: return new string[] { "value", "compare" };
				case CodeMax: return new string[] { "value", "compare" };
			}
			return null;
		}
	}

	#endregion
}
