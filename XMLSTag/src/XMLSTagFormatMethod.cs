/*
 * Handles XMLSTextFormat objects. New builds one from attribute 0 and returns it, the SetIndex
 * variants choose which entry of an existing format is active, and ToString renders that format
 * into text. The chosen index is held by the format object itself, so a SetIndex call affects
 * every later ToString on the same variable. Each method except New first checks that the
 * reference resolves to an XMLSTextFormat, raising FoundTypeRef otherwise.
 */
using System;
using System.Text;
using WELVINIA;
using XMLSCore;

namespace XMLSTag {
	class XMLSTagFormatMethod {
		public static XMLSReturn New(XMLSShell shell, XMLSNode node) {
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			XMLSTextFormat format = new XMLSTextFormat(value);
			node.SetReturnValue(shell, format);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn SetIndex(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			if( !(var is XMLSTextFormat) ) return shell.ThrowRef(node, XMLSError.FoundTypeRef);
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			// A numeric attribute such as "2" picks by position and any other string picks by
			// name; SetIndexByName skips this test, so a numeric-looking name can still be chosen
			// there.
			if( XMLSVerify.IsNumeric(value) ) {
				if( !((XMLSTextFormat)var).SetIndex(Convert.ToInt32(value)) ) return shell.ThrowError(node, XMLSError.OutOfIndex, value);
			}
			else if( !((XMLSTextFormat)var).SetIndex(value) ) return shell.ThrowError(node, XMLSError.OutOfIndex, value);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn SetIndexByName(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			if( !(var is XMLSTextFormat) ) return shell.ThrowRef(node, XMLSError.FoundTypeRef);
			string value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			if( !((XMLSTextFormat)var).SetIndex(value) ) return shell.ThrowError(node, XMLSError.OutOfIndex, value);
			return XMLSReturn.Ready;
		}
		public static XMLSReturn SetIndexById(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			if( !(var is XMLSTextFormat) ) return shell.ThrowRef(node, XMLSError.FoundTypeRef);
			int value;
			if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
			if( !((XMLSTextFormat)var).SetIndex(value) ) return shell.ThrowError(node, XMLSError.OutOfIndex, Convert.ToString(value));
			return XMLSReturn.Ready;
		}
		public static XMLSReturn ToString(XMLSShell shell, XMLSNode node) {
			object var;
			if( !node.TryGetRef(shell, out var) ) return XMLSReturn.Error;
			if( !(var is XMLSTextFormat) ) return shell.ThrowRef(node, XMLSError.FoundTypeRef);
			string value;
			// Without attribute 0 the index already held by the object is used.
			if( node.ContainsAttribute(0) ) {
				if( !node.TryGetAttribute(shell, 0, out value) ) return XMLSReturn.Error;
				if( !((XMLSTextFormat)var).SetIndex(value) ) return shell.ThrowError(node, XMLSError.OutOfIndex, value);
			}
			StringBuilder sb = new StringBuilder();
			XMLSReturn ret = ((XMLSTextFormat)var).Parse(shell, node, sb);
			// On a non-Ready result the partially rendered text is flushed to the environment
			// buffer before the status is passed up, so output produced before the stop is kept.
			if( ret != XMLSReturn.Ready ) {
				shell.Environ.Buffer.Append(sb);
				return ret;
			}
			node.SetReturnValue(shell, sb.ToString());
			return XMLSReturn.Ready;
		}
	}
}
