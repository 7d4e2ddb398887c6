/*
 * Implements the script's datetime operations as independent static handlers with no shared state,
 * each taking the shell and the current node and reporting OK or Failed. Most handlers read the
 * value to work on through node.TryGetRef, and the rest read it from attributes by index. A
 * DateTime is used directly, and some getters also accept a TimeSpan. Any other value goes through
 * Convert.ToDateTime, and an exception there becomes a ConversionFailed error raised through the
 * shell. Every result is handed back with node.SetReturnValue.
 */
namespace XMLSTag {
	using System;
	using XMLSCore;
	using WELVINIA;

	// these are all the static functions for the different Datetime methods
	internal class XMLSTagDatetimeMethod {
		/// <summary>
		/// Reads attribute 0 as a DateTime and returns it unchanged; if the attribute can't be
		/// read, it returns Failed without setting a return value.
		/// </summary>
		public static XMLSReturn Default(XMLSShell shell, XMLSNode node) {
			DateTime dt;
			if (!node.TryGetAttribute(shell, 0, out dt)) return XMLSReturn.Failed;
			node.SetReturnValue(shell, dt);
			return XMLSReturn.OK;
		}

		/// <summary>
		/// DateTime.Now is local time including the time of day, while Today below is the same date
		/// with the time set to midnight.
		/// </summary>
		public static XMLSReturn Now(XMLSShell shell, XMLSNode node) {
			node.SetReturnValue(shell, DateTime.Now);
			return XMLSReturn.OK;
		}

		public static XMLSReturn Today(XMLSShell shell, XMLSNode node) {
			node.SetReturnValue(shell, DateTime.Today);
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Both branches return 100-nanosecond units: for a DateTime the count since 0001-01-01,
		/// for a TimeSpan its length, so a one-second span yields 10,000,000.
		/// </summary>
		public static XMLSReturn Ticks(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Ticks);
			else if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).Ticks);
			else {
				// Convert.ToDateTime parses strings with the current culture and turns null into
				// DateTime.MinValue, so a null ref yields 0 ticks rather than an error.
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Ticks);
				} catch {
					// The handler returns whatever ThrowRef returns, so the shell decides how the
					// failed conversion propagates.
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Only a DateTime or a convertible value is accepted here; a TimeSpan has no year and
		/// falls into the conversion attempt.
		/// </summary>
		public static XMLSReturn Year(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Year);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Year);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Month(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Month);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Month);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Day(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			// A TimeSpan returns TotalDays, a fractional double for the whole span, whereas a
			// DateTime returns the day of the month as an int; a 36-hour span gives 1.5.
			if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).TotalDays);
			else if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Day);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Day);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Hour(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			// Same split as Day: a 90-minute TimeSpan gives TotalHours 1.5, while a DateTime at
			// 14:30 gives 14.
			if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).TotalHours);
			else if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Hour);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Hour);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Minute(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			// A TimeSpan of 2 hours gives TotalMinutes 120.0, not its minutes component 0.
			if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).TotalMinutes);
			else if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Minute);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Minute);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Second(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).TotalSeconds);
			else if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Second);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Second);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// A two-second TimeSpan gives TotalMilliseconds 2000.0; a DateTime gives only its 0 to 999
		/// millisecond component.
		/// </summary>
		public static XMLSReturn Millisecond(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)value).TotalMilliseconds);
			else if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).Millisecond);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.Millisecond);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// The amount in attribute 0 is read before the ref, so a missing amount fails before the
		/// ref is evaluated. AddYears moves February 29 to February 28 in a non-leap year. Inside
		/// the try, any exception from the add itself, such as an out-of-range result, is also
		/// reported as ConversionFailed.
		/// </summary>
		public static XMLSReturn AddYears(XMLSShell shell, XMLSNode node) {
			int years;
			if (!node.TryGetAttribute(shell, 0, out years)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddYears(years));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddYears(years));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// AddMonths clamps to the end of the target month, so January 31 plus 1 month gives
		/// February 28, or February 29 in a leap year.
		/// </summary>
		public static XMLSReturn AddMonths(XMLSShell shell, XMLSNode node) {
			int months;
			if (!node.TryGetAttribute(shell, 0, out months)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddMonths(months));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddMonths(months));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// The amount is read as an int, so only whole days can be added; a negative value moves
		/// the date backwards.
		/// </summary>
		public static XMLSReturn AddDays(XMLSShell shell, XMLSNode node) {
			int days;
			if (!node.TryGetAttribute(shell, 0, out days)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddDays(days));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddDays(days));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Like the other Add handlers, this returns a new DateTime; the referenced value itself is
		/// not changed by this code.
		/// </summary>
		public static XMLSReturn AddHours(XMLSShell shell, XMLSNode node) {
			int hours;
			if (!node.TryGetAttribute(shell, 0, out hours)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddHours(hours));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddHours(hours));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddMinutes(XMLSShell shell, XMLSNode node) {
			int minutes;
			if (!node.TryGetAttribute(shell, 0, out minutes)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddMinutes(minutes));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddMinutes(minutes));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddSeconds(XMLSShell shell, XMLSNode node) {
			int seconds;
			if (!node.TryGetAttribute(shell, 0, out seconds)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddSeconds(seconds));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddSeconds(seconds));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddMilliseconds(XMLSShell shell, XMLSNode node) {
			int msec;
			if (!node.TryGetAttribute(shell, 0, out msec)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).AddMilliseconds(msec));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.AddMilliseconds(msec));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}


		/// <summary>
		/// The enum is cast to int, so Sunday is 0 and Saturday is 6.
		/// </summary>
		public static XMLSReturn DayOfWeek(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, (int)((DateTime)value).DayOfWeek);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, (int)dt.DayOfWeek);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Returns 1 to 366; February 1 gives 32.
		/// </summary>
		public static XMLSReturn DayOfYear(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).DayOfYear);
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.DayOfYear);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// The format in attribute 0 is applied with the current culture; a null or empty format
		/// gives the general "G" pattern. An invalid format string throws inside ToString, and on
		/// the converted path that is caught and reported as ConversionFailed.
		/// </summary>
		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node) {
			string format;
			if (!node.TryGetAttribute(shell, 0, out format)) return XMLSReturn.Failed;
			object value;
			if (!node.TryGetRef(shell, out value)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).ToString(format));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.ToString(format));
				}
				catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Unlike ToString, the value comes from attribute 0 instead of the ref, and the format
		/// comes from attribute 1. The failure is therefore raised with ThrowError rather than
		/// ThrowRef.
		/// </summary>
		public static XMLSReturn ConvertToString(XMLSShell shell, XMLSNode node) {
			object value;
			if (!node.TryGetAttribute(shell, 0, out value)) return XMLSReturn.Failed;
			string format;
			if (!node.TryGetAttribute(shell, 1, out format)) return XMLSReturn.Failed;
			if (value is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)value).ToString(format));
			else {
				try {
					var dt = Convert.ToDateTime(value);
					node.SetReturnValue(shell, dt.ToString(format));
				} catch {
					return shell.ThrowError(node, XMLSError.ConversionFailed, 0);
				}
			}
			return XMLSReturn.OK;
		}

		/// <summary>
		/// Subtracting gives a TimeSpan that is negative when dt1 is earlier; 10:00 minus 08:30
		/// gives 01:30:00. The result can be fed to the Ticks, Day, Hour, Minute, Second and
		/// Millisecond handlers, which accept TimeSpan.
		/// </summary>
		public static XMLSReturn Span(XMLSShell shell, XMLSNode node) {
			DateTime dt1;
			if (!node.TryGetAttribute(shell, 0, out dt1)) return XMLSReturn.Failed;
			DateTime dt2;
			if (!node.TryGetAttribute(shell, 1, out dt2)) return XMLSReturn.Failed;
			node.SetReturnValue(shell, dt1 - dt2);
			return XMLSReturn.OK;
		}

		/// <summary>
		/// CompareTo compares ticks only, ignoring DateTimeKind, and returns a value less than
		/// zero, zero or greater than zero as dt1 is earlier than, equal to or later than dt2.
		/// </summary>
		public static XMLSReturn Compare(XMLSShell shell, XMLSNode node) {
			DateTime dt1;
			if (!node.TryGetAttribute(shell, 0, out dt1)) return XMLSReturn.Failed;
			DateTime dt2;
			if (!node.TryGetAttribute(shell, 1, out dt2)) return XMLSReturn.Failed;
			node.SetReturnValue(shell, dt1.CompareTo(dt2));
			return XMLSReturn.OK;
		}
	}
}
