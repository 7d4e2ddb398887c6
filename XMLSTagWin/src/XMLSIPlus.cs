/*
 * Defines what a pluggable tag method provides: an Execute over a shell and node, parameter names,
 * a method name, a root and a return code.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag{
	public interface XMLSIPlus{
		XMLSReturn Execute(XMLSShell shell, XMLSNode node);

		string[] Parameters{get;}
		string MethodName{get; set;}
		string Root{get; set;}

		int ReturnCode{get;}
	}
}
