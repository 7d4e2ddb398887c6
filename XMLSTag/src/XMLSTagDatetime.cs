/*
 * Maps datetime tag method names to numeric codes and dispatches those codes to
 * XMLSTagDatetimeMethod. GetMethodCode gives a two-element array. Its first element uses the
 * numbering that Parse reads from node.MethodCode and that GetParameters takes to list accepted
 * attribute names, and its second element is returned as written. Codes run from 0 to 23, and code
 * 0 is the default method, reached by an empty name.
 */
using System;
using System.Web;

using WELVINIA;
using XMLSCore;
using XMLSDb;

namespace XMLSTag
{
	class XMLSTagDatetime
	{
		/// <summary>
		/// An unmatched code falls through to XMLSReturn.Normal instead of raising an error.
		/// </summary>
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
		{
			switch (node.MethodCode)
			{
				case 0:
					return XMLSTagDatetimeMethod.Default(shell, node);
				case 1:
					return XMLSTagDatetimeMethod.Now(shell, node);
				case 2:
					return XMLSTagDatetimeMethod.Today(shell, node);
				case 3:
					return XMLSTagDatetimeMethod.Year(shell, node);
				case 4:
					return XMLSTagDatetimeMethod.Month(shell, node);
				case 5:
					return XMLSTagDatetimeMethod.Day(shell, node);
				case 6:
					return XMLSTagDatetimeMethod.Hour(shell, node);
				case 7:
					return XMLSTagDatetimeMethod.Minute(shell, node);
				case 8:
					return XMLSTagDatetimeMethod.Second(shell, node);
				case 9:
					return XMLSTagDatetimeMethod.Millisecond(shell, node);
				case 10:
					return XMLSTagDatetimeMethod.Ticks(shell, node);
				case 11:
					return XMLSTagDatetimeMethod.DayOfWeek(shell, node);
				case 12:
					return XMLSTagDatetimeMethod.DayOfYear(shell, node);
				case 13:
					return XMLSTagDatetimeMethod.Span(shell, node);
				case 14:
					return XMLSTagDatetimeMethod.AddYears(shell, node);
				case 15:
					return XMLSTagDatetimeMethod.AddMonths(shell, node);
				case 16:
					return XMLSTagDatetimeMethod.AddDays(shell, node);
				case 17:
					return XMLSTagDatetimeMethod.AddHours(shell, node);
				case 18:
					return XMLSTagDatetimeMethod.AddMinutes(shell, node);
				case 19:
					return XMLSTagDatetimeMethod.AddSeconds(shell, node);
				case 20:
					return XMLSTagDatetimeMethod.AddMilliseconds(shell, node);
				case 21:
					return XMLSTagDatetimeMethod.ToString(shell, node);
				case 22:
					return XMLSTagDatetimeMethod.ConvertToString(shell, node);
				case 23:
					return XMLSTagDatetimeMethod.Compare(shell, node);
				default:
					break;
			}

			return XMLSReturn.Normal;
		}
		
		public static int[] GetMethodCode(string name)
		{
			switch(name)
			{
				// An empty name is a valid key here and selects code 0.
				case "":
					return new int[] {0, 290};
				case "now":
					return new int[] {1, 290};
				case "today":
					return new int[] {2, 290};
				case "year":
					return new int[] {3, 280};
				case "month":
					return new int[] {4, 280};
				case "day":
					return new int[] {5, 280};
				case "hour":
					return new int[] {6, 280};
				case "minute":
					return new int[] {7, 280};
				case "second":
					return new int[] {8, 280};
				case "millisecond":
					return new int[] {9, 280};
				case "ticks":
					return new int[] {10, 270};
				case "dayOfWeek":
					return new int[] {11, 280};
				case "dayOfYear":
					return new int[] {12, 280};
				case "span":
					return new int[] {13, 290};
				case "addYears":
					return new int[] {14, 290};
				// Both addMonth and addMonths map to code 15, so either spelling reaches
				// AddMonths. Every other name has one spelling and is matched case-sensitively, so
				// "AddDays" returns null.
				case "addMonth":
				case "addMonths":
					return new int[] {15, 290};
				case "addDays":
					return new int[] {16, 290};
				case "addHours":
					return new int[] {17, 290};
				case "addMinutes":
					return new int[] {18, 290};
				case "addSeconds":
					return new int[] {19, 290};
				case "addMilliseconds":
					return new int[] {20, 290};
				case "toString":
					return new int[] {21, 270};
				case "convertToString":
					return new int[] {22, 270};
				case "compare":
					return new int[] {23, 280};
				default:
					break;
			}
			
			return null;
		}

		/// <summary>
		/// Codes 1 to 12 return null, just as an unknown code does, so a null result alone does not
		/// show whether the code exists.
		/// </summary>
		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				// The trailing comma in the initializer is allowed by C# and adds no empty entry,
				// so the array holds one name.
				case 0:
					// default
					return new string[]
					{
						"value",
					};
				case 1:
					// now
					return null;
				case 2:
					// today
					return null;
				case 3:
					// year
					return null;
				case 4:
					// month
					return null;
				case 5:
					// day
					return null;
				case 6:
					// hour
					return null;
				case 7:
					// minute
					return null;
				case 8:
					// second
					return null;
				case 9:
					// millisecond
					return null;
				case 10:
					// ticks
					return null;
				case 11:
					// dayOfWeek
					return null;
				case 12:
					// dayOfYear
					return null;
				// span and compare take the same two names, value and compare, while each add
				// method takes a single value.
				case 13:
					// span
					return new string[]
					{
						"value",
						"compare"
					};
				case 14:
					// addYears
					return new string[]
					{
						"value"
					};
				case 15:
					// addMonths
					return new string[]
					{
						"value"
					};
				case 16:
					// addDays
					return new string[]
					{
						"value"
					};
				case 17:
					// addHours
					return new string[]
					{
						"value"
					};
				case 18:
					// addMinutes
					return new string[]
					{
						"value"
					};
				case 19:
					// addSeconds
					return new string[]
					{
						"value"
					};
				case 20:
					// addMilliseconds
					return new string[]
					{
						"value"
					};
				// toString takes only a format, while convertToString also takes the value to
				// format.
				case 21:
					// toString
					return new string[]
					{
						"format"
					};
				case 22:
					// convertToString
					return new string[]
					{
						"value",
						"format"
					};
				case 23:
					// compare
					return new string[]
					{
						"value",
						"compare"
					};
				default:
					break;
			}

			return null;
		}	
	}
}
