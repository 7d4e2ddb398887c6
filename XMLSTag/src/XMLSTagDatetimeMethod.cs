namespace XMLSTag {
	using System;
	using XMLSCore;
	using WELVINIA;

	// these are all the static functions for the different Datetime methods
	internal class XMLSTagDatetimeMethod {
		public static XMLSReturn Default(XMLSShell shell, XMLSNode node) {
			DateTime dt;
			if (!node.TryGetAttribute(shell, 0, out dt)) return XMLSReturn.Failed;
			node.SetReturnValue(shell, dt);
			return XMLSReturn.OK;
		}

		public static XMLSReturn Now(XMLSShell shell, XMLSNode node) {
			node.SetReturnValue(shell, DateTime.Now);
			return XMLSReturn.OK;
		}

		public static XMLSReturn Today(XMLSShell shell, XMLSNode node) {
			node.SetReturnValue(shell, DateTime.Today);
			return XMLSReturn.OK;
		}

		public static XMLSReturn Ticks(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Ticks);
			else if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).Ticks);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Ticks);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Year(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Year);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Year);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Month(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Month);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Month);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Day(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).TotalDays);
			else if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Day);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Day);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Hour(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).TotalHours);
			else if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Hour);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Hour);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Minute(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).TotalMinutes);
			else if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Minute);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Minute);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Second(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).TotalSeconds);
			else if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Second);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Second);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Millisecond(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.TimeSpan)
				node.SetReturnValue(shell, ((TimeSpan)z).TotalMilliseconds);
			else if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).Millisecond);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.Millisecond);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddYears(XMLSShell shell, XMLSNode node) {
			int years;
			if (!node.TryGetAttribute(shell, 0, out years)) return XMLSReturn.Failed;
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddYears(years));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.AddYears(years));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddMonths(XMLSShell shell, XMLSNode node) {
			int months;
			if (!node.TryGetAttribute(shell, 0, out months)) return XMLSReturn.Failed;
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddMonths(months));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.AddMonths(months));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddDays(XMLSShell shell, XMLSNode node) {
			int days;
			if (!node.TryGetAttribute(shell, 0, out days)) return XMLSReturn.Failed;
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddDays(days));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.AddDays(days));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn AddHours(XMLSShell shell, XMLSNode node) {
			int hours;
			if (!node.TryGetAttribute(shell, 0, out hours)) return XMLSReturn.Failed;
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddHours(hours));
			else {
				try {
					var dt = Convert.ToDateTime(z);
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
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddMinutes(minutes));
			else {
				try {
					var dt = Convert.ToDateTime(z);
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
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddSeconds(seconds));
			else {
				try {
					var dt = Convert.ToDateTime(z);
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
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).AddMilliseconds(msec));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.AddMilliseconds(msec));
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}


		public static XMLSReturn DayOfWeek(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, (int)((DateTime)z).DayOfWeek);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, (int)dt.DayOfWeek);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn DayOfYear(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).DayOfYear);
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.DayOfYear);
				} catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node) {
			string format;
			if (!node.TryGetAttribute(shell, 0, out format)) return XMLSReturn.Failed;
			object z;
			if (!node.TryGetRef(shell, out z)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).ToString(format));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.ToString(format));
				}
				catch {
					return shell.ThrowRef(node, XMLSError.ConversionFailed);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn ConvertToString(XMLSShell shell, XMLSNode node) {
			object z;
			if (!node.TryGetAttribute(shell, 0, out z)) return XMLSReturn.Failed;
			string format;
			if (!node.TryGetAttribute(shell, 1, out format)) return XMLSReturn.Failed;
			if (z is System.DateTime)
				node.SetReturnValue(shell, ((DateTime)z).ToString(format));
			else {
				try {
					var dt = Convert.ToDateTime(z);
					node.SetReturnValue(shell, dt.ToString(format));
				} catch {
					return shell.ThrowError(node, XMLSError.ConversionFailed, 0);
				}
			}
			return XMLSReturn.OK;
		}

		public static XMLSReturn Span(XMLSShell shell, XMLSNode node) {
			DateTime dt1;
			if (!node.TryGetAttribute(shell, 0, out dt1)) return XMLSReturn.Failed;
			DateTime dt2;
			if (!node.TryGetAttribute(shell, 1, out dt2)) return XMLSReturn.Failed;
			node.SetReturnValue(shell, dt1 - dt2);
			return XMLSReturn.OK;
		}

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
