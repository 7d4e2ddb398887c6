/*
 * Implements the script's string methods. Most read the referenced variable and coerce it with
 * Convert.ToString, so a null becomes an empty string. They then apply the matching .NET string
 * operation and store the result as the node's return value. Boolean tests come back as 1 or 0
 * through Convert.ToInt32. StringBuilder is the mutable form: ToString with no argument and Eval
 * hand one back, and Append grows it in place.
 */
using System;
using System.Text;
using System.Collections;
using WELVINIA;
using XMLSCore;
using System.Web;

namespace XMLSTag {
	class XMLSTagStringMethod {
		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node) {
			// With an argument the result is a plain string; without one, an empty StringBuilder,
			// which Append can then grow without creating a new object.
			if( node.ContainsAttribute(0) ) {
				string value;
				if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
				node.SetReturnValue(shell, value);
			}
			else {
				node.SetReturnValue(shell, new StringBuilder());
			}
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Eval(XMLSShell shell, XMLSNode node) {
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			XMLSTextFormat format = new XMLSTextFormat(value);
			StringBuilder sb = new StringBuilder();
			// Attribute 0 is treated as a format template and rendered once; on a non-Ready status
			// the partial text is dropped and only the status is returned.
			XMLSReturn ret = format.Parse(shell, node, sb);
			if( ret != XMLSReturn.Ready ) {
				return ret;
			}
			// The builder itself is returned, not a string.
			node.SetReturnValue(shell, sb);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn IndexOf(XMLSShell shell, XMLSNode node) {
			object var;
			string value;
			int position = 0;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			// Attribute 1 is optional; when it is absent, position stays 0 and the search starts
			// at the beginning.
			if( node.ContainsAttribute(1) && !node.TryGetAttribute(shell, 1, out position) ) return XMLSReturn.Error;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).IndexOf(value, position));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn LastIndexOf(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string value;
			int position = 0;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			// Without a start position String.LastIndexOf searches from the end; with one it
			// searches backward from that position.
			if( node.ContainsAttribute(1) ) {
				if( !node.TryGetAttribute(shell, 1, out position) ) return XMLSReturn.Error;
				node.SetReturnValue(shell, Convert.ToString(var).LastIndexOf(value, position));
			}
			else {
				node.SetReturnValue(shell, Convert.ToString(var).LastIndexOf(value));
			}
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Replace(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string src;
			if( !node.TryGetAttribute(shell, 0, out src) ) return XMLSReturn.Error;
			string newStr;
			if( !node.TryGetAttribute(shell, 1, out newStr) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).Replace(src, newStr));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Length(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).Length);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn ToUpper(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).ToUpper());
			return XMLSReturn.Ready;
		}
		public static XMLSReturn ToLower(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).ToLower());
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Trim(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).Trim());
			return XMLSReturn.Ready;
		}
		public static XMLSReturn TrimStart(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).TrimStart());
			return XMLSReturn.Ready;
		}
		public static XMLSReturn StartsWith(XMLSShell shell, XMLSNode node) {
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToInt32(Convert.ToString(var).StartsWith(value)));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn EndsWith(XMLSShell shell, XMLSNode node) {
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToInt32(Convert.ToString(var).EndsWith(value)));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Like(XMLSShell shell, XMLSNode node) {
			object value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			ArrayList attr;
			// Attribute 0 must evaluate to an ArrayList of candidates; anything else raises
			// FoundTypeRef for argument 0.
			if( value is ArrayList ) {
				attr = value as ArrayList;
			}
			else {
				return shell.ThrowError(node, XMLSError.FoundTypeRef, 0);
			}
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string v = Convert.ToString(var).ToLower();
			// Matching is a case-insensitive substring test that takes the first hit in list
			// order. For "Hello World" and the list ("xyz", "WORLD") the result is "WORLD", the
			// list item as stored; if nothing matches, the result is null.
			for( int i=0; i<attr.Count; i++ ) {
				if( v.IndexOf(Convert.ToString(attr[i]).ToLower()) >= 0 ) {
					node.SetReturnValue(shell, attr[i]);
					return XMLSReturn.Ready;
				}
			}
			node.SetReturnValue(shell, null);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn TrimEnd(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			node.SetReturnValue(shell, Convert.ToString(var).TrimEnd());
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Substring(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string v = Convert.ToString(var);
			int index;
			if( !node.TryGetAttribute(shell, 0, out index) ) return XMLSReturn.Error;
			if( node.ContainsAttribute(1) ) {
				int count;
				if( !node.TryGetAttribute(shell, 1, out count) ) return XMLSReturn.Error;
				// Count is clamped to the end of the string. For "abcdef" with index 2 and count
				// 3, 2+3<6 holds and the result is "cde". Count 9 fails that test and falls back
				// to "cdef". An index at or past the length yields null.
				if( index+count < v.Length ) {
					node.SetReturnValue(shell, Convert.ToString(var).Substring(index, count));
				}
				else if( index < v.Length ) {
					node.SetReturnValue(shell, v.Substring(index, v.Length-index));
				}
				else {
					node.SetReturnValue(shell, null);
				}
			}
			else if( index < v.Length ) {
				node.SetReturnValue(shell, v.Substring(index));
			}
			else {
				node.SetReturnValue(shell, null);
			}
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Append(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			// A StringBuilder is changed in place, so the variable needs no reassignment.
			if( var is StringBuilder ) {
				((StringBuilder)var).Append(value);
			}
			else {
				// Any other value is copied into a new StringBuilder with the text appended and
				// stored back under the same reference, so later Appends take the in-place path.
				StringBuilder n = new StringBuilder();
				n.Append(var);
				n.Append(value);
				shell.SetVarObject(node.Ref, 270, n);
			}
			return XMLSReturn.Ready;
		}
		public static XMLSReturn CompareTo(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string v = Convert.ToString(var);
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			// Returns 1 when the two strings are equal ignoring case and 0 otherwise, not a
			// sign-based ordering.
			node.SetReturnValue(shell, Convert.ToInt32(v.ToLower() == value.ToLower()));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn Split(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			string str;
			if( !node.TryGetAttribute(shell, 0, out str) ) return XMLSReturn.Error;
			// Each character of attribute 0 is a separate delimiter. Splitting "a,,b;c" on ",;"
			// gives a, empty, b, c when option is 0 or absent, and a, b, c for any non-zero
			// option, which drops empty entries.
			if( node.ContainsAttribute(1) ) {
				int option = 0;
				if( !node.TryGetAttribute(shell, 1, out option) ) return XMLSReturn.Error;
				if( option == 0 ) {
					node.SetReturnValue(shell, new ArrayList(Convert.ToString(var).Split(str.ToCharArray(), StringSplitOptions.None)));
				}
				else {
					node.SetReturnValue(shell, new ArrayList(Convert.ToString(var).Split(str.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)));
				}
			}
			else {
				node.SetReturnValue(shell, new ArrayList(Convert.ToString(var).Split(str.ToCharArray())));
			}
			return XMLSReturn.Ready;
		}
	}
}
