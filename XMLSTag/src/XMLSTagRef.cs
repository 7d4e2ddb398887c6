/*
 * Resolves a method call on a script variable. When the node is a reference to a known variable,
 * the variable's type becomes the tag code and the script looks up the method name under it;
 * otherwise the node keeps its earlier codes.
 */
using System;
using System.Web;
using System.Text;
using WELVINIA;
using XMLSCore;

namespace XMLSTag {
	class XMLSTagRef {
		public static XMLSReturn Parse(XMLSShell shell, XMLSNode node) {
			XMLSVar var;
			if( node.NodeType == XMLSNodeType.Ref && shell.TryGetVar(node.Ref, out var) ) {
				node.TagCode = var.Type;
				int[] command = shell.Script.GetMethodCode(node.TagCode, node.Value);
				if( command != null ) {
					node.MethodCode   = command[0];
					node.ReturnTagCode = command[1];
				}
				else {
					node.MethodCode = -1;
				}
			}
			// The error text rebuilds the call as ref.method(arg,...) with arguments HTML-encoded
			// and the trailing comma trimmed.
			if( node.TagCode <= 0 || node.MethodCode < 0 ) {
				StringBuilder sb = new StringBuilder();
				sb.Append(node.Ref);
				if( node.Attribute != null ) {
					sb.Append(".");
					sb.Append(node.Value);
					sb.Append("(");
					for( int i=0; i<node.Attribute.Count; i++ ) {
						sb.Append(HttpUtility.HtmlEncode(node.GetAttributeDescription(i)) + ",");
					}
					sb.Length -= 1;
					sb.Append(")");
				}
				return shell.ThrowError(node, XMLSError.NameNotFoundMethod, sb.ToString());
			}
			return shell.Script.Process(shell, node);
		}
	}
}
