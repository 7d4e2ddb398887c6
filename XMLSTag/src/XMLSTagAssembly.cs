/*
 * Lets a script load another script file as a separate shell and run its functions. New builds an
 * XMLSEnviron for the resolved path, loads it and returns the new XMLSShell as the tag's value.
 * setQuery, clear and the catch-all Transfer then act on a shell stored in the variable named by
 * node.Ref. Execute and Call run one named function, either in a fresh shell or, for functions
 * flagged Sub, in the caller's shell. In each of these call paths a Return result becomes the
 * node's return value and Normal, while other results pass through.
 */
using System;

using XMLSCore;

namespace XMLSTag
{
	#region XMLSTagAssembly

	class XMLSTagAssembly
	{
		const int CodeNew = 0;
		const int CodeExecute = 1;
		const int CodeSetQuery = 2;
		const int CodeWait = 3;
		const int CodeClear = 4;
		const int CodeSleep = 5;
		const int CodeAddTask = 8;
		const int CodeCall = 9;
		const int CodeTransfer = 100;

		/// <summary>
		/// Second elements of the GetMethodCode pairs, kept as given.
		/// </summary>
		const int TypeAssembly = 380;
		const int TypeValue = 260;

		public static WELVINIA.XMLSReturn Parse(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			switch (node.MethodCode)
			{
				case CodeNew: return XMLSTagAssembly.New(shell, node);
				case CodeExecute: return XMLSTagAssembly.Execute(shell, node);
				case CodeSetQuery: return XMLSTagAssembly.SetQuery(shell, node);
				case CodeWait: return XMLSTagAssembly.Wait(shell, node);
				case CodeClear: return XMLSTagAssembly.Clear(shell, node);
				case CodeSleep: return XMLSTagAssembly.Sleep(shell, node);
				case CodeCall: return XMLSTagAssembly.Call(shell, node);
				// Any name GetMethodCode does not know maps to CodeTransfer, so unknown methods on
				// an assembly reference all arrive here.
				case CodeTransfer: return XMLSTagAssembly.Transfer(shell, node);
			}
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn New(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			string path;
			if (!node.TryGetAttribute(shell, 0, out path))
				return WELVINIA.XMLSReturn.Error;

			// The path is resolved relative to the current script before the new environment is
			// built.
			path = shell.Environ.GetCurrentWebPath(path);

			string modeText;
			// Defaults to the caller's mode. Only the texts "standard" and "task" change it; any
			// other text keeps the default.
			WELVINIA.XMLSMode mode = shell.Environ.Mode;

			if (node.ContainsAttribute(1))
			{
				if (!node.TryGetAttribute(shell, 1, out modeText))
					return WELVINIA.XMLSReturn.Error;

				switch (modeText)
				{
					case "standard":
						mode = WELVINIA.XMLSMode.Standard;
						break;
					case "task":
						mode = WELVINIA.XMLSMode.Task;
						break;
				}
			}

			XMLSEnviron environ = new XMLSEnviron(shell.Environ.ROOT, path, shell.Environ.QueryString, mode);
			// Outside task mode the new environment shares the caller's Buffer and Content
			// objects; a task-mode environment keeps its own.
			if (mode != WELVINIA.XMLSMode.Task)
			{
				environ.Buffer = shell.Environ.Buffer;
				environ.Content = shell.Environ.Content;
			}
			// If loading fails, no return value is set and the tag still reports Normal.
			if (environ.Load(shell.Script))
			{
				XMLSCore.XMLSShell other = new XMLSCore.XMLSShell(shell.Script, environ);
				node.SetReturnValue(shell, other);
			}
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn Wait(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			int time;
			if (!node.TryGetAttribute(shell, 0, out time))
				return WELVINIA.XMLSReturn.Error;
			// Joining the current thread with a timeout blocks for time milliseconds, because the
			// thread cannot end while it waits on itself. Unlike Thread.Sleep in Sleep, Join keeps
			// pumping messages on an STA thread.
			System.Threading.Thread.CurrentThread.Join(time);
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn Sleep(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			int time;
			if (!node.TryGetAttribute(shell, 0, out time))
				return WELVINIA.XMLSReturn.Error;
			System.Threading.Thread.Sleep(time);
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn Execute(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			string path;
			if (!node.TryGetAttribute(shell, 0, out path))
				return WELVINIA.XMLSReturn.Error;

			// The function name defaults to "main" when attribute 1 is absent.
			string method = "main";
			if (node.ContainsAttribute(1) && !node.TryGetAttribute(shell, 1, out method))
				return WELVINIA.XMLSReturn.Error;

			path = shell.Environ.GetCurrentWebPath(path);

			XMLSEnviron other = new XMLSEnviron(shell.Environ.ROOT, path, shell.Environ.QueryString, shell.Environ.Mode);
			// A file that fails to load, or that lacks the named function, ends the call with
			// Normal and no return value.
			if (other.Load(shell.Script))
			{
				XMLSFunction target;
				if (!other.Method.TryGetValue(method, out target))
					return WELVINIA.XMLSReturn.Normal;

				XMLSShell child;
				// A Sub function runs in the caller's own shell, so it reads and writes the
				// caller's variables, and the loaded environment takes over the caller's FILE and
				// Buffer. Otherwise a new shell is built over the loaded environment. Content is
				// shared in both cases.
				if (target.Sub)
				{
					child = shell;
					other.FILE = shell.Environ.FILE;
					other.Buffer = shell.Environ.Buffer;
				}
				else child = new XMLSShell(shell.Script, other);
				other.Content = shell.Environ.Content;

				XMLSVar param = new XMLSVar();
				if (target.Parameters != null)
				{
					// Function parameters are bound from attribute index 2 onward, after path and
					// method. A function with parameters (a, b) takes attributes 2 and 3, and if
					// either is missing the call aborts with Error.
					for (int i = 0; i < target.Parameters.Length; i++)
						if (node.TryGetAttribute(shell, i + 2, out param))
							child.SetVar(target.Parameters[i], param);
						else return WELVINIA.XMLSReturn.Error;
				}

				// Return stops at this call boundary and becomes the tag's value. Any other result
				// sets the return value to null and is passed up unchanged.
				WELVINIA.XMLSReturn result = child.Parse(target.Node);
				if (result == WELVINIA.XMLSReturn.Return)
				{
					node.SetReturnValue(shell, child.Return);
					return WELVINIA.XMLSReturn.Normal;
				}
				node.SetReturnValue(shell, null);
				return result;
			}
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn SetQuery(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			XMLSVar var = new XMLSVar();
			string id;
			if (!node.TryGetAttribute(shell, 0, out id))
				return WELVINIA.XMLSReturn.Error;
			string value;
			if (!node.TryGetAttribute(shell, 1, out value))
				return WELVINIA.XMLSReturn.Error;

			// node.Ref names the variable holding a shell created by New. The pair is written into
			// that shell's QueryString, replacing any earlier value for id.
			if (shell.TryGetVar(node.Ref, out var))
			{
				XMLSShell sub = var.Value as XMLSShell;
				if (sub == null)
					return shell.ThrowError(node, WELVINIA.XMLSError.RefType, node.Ref);
				sub.Environ.QueryString[id] = value;
			}
			else return shell.ThrowRef(node, WELVINIA.XMLSError.RefNotExists);
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn Clear(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			XMLSVar var = new XMLSVar();
			if (shell.TryGetVar(node.Ref, out var))
			{
				XMLSShell sub = var.Value as XMLSShell;
				if (sub == null)
					return shell.ThrowError(node, WELVINIA.XMLSError.RefType, node.Ref);
				// Both the referenced shell and its environment are cleared.
				sub.Clear();
				sub.Environ.Clear();
			}
			else return shell.ThrowRef(node, WELVINIA.XMLSError.RefNotExists);
			return WELVINIA.XMLSReturn.Normal;
		}
		public static WELVINIA.XMLSReturn Transfer(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			XMLSVar var = new XMLSVar();
			if (shell.TryGetVar(node.Ref, out var))
			{
				XMLSShell sub = var.Value as XMLSShell;
				if (sub == null)
					return shell.ThrowError(node, WELVINIA.XMLSError.RefType, node.Ref);
				XMLSFunction func;
				// The function name comes from node.Value and is looked up in the referenced
				// shell's environment, not the caller's.
				if (!sub.Environ.Method.TryGetValue(node.Value, out func))
					return shell.ThrowError(node, WELVINIA.XMLSError.RefNotExists, node.Value);
				XMLSVar param = new XMLSVar();
				if (func.Parameters != null)
				{
					// Unlike Call and Execute, parameters start at attribute 0. A missing
					// attribute leaves that parameter unbound instead of failing the call.
					for (int i = 0; i < func.Parameters.Length; i++)
						if (node.TryGetAttribute(shell, i, out param))
							sub.SetVar(func.Parameters[i], param);
				}
				// The function runs in the referenced shell itself, so parameters bound above stay
				// set in that shell after the call.
				WELVINIA.XMLSReturn result = sub.Parse(func.Node);
				if (result == WELVINIA.XMLSReturn.Return)
				{
					node.SetReturnValue(shell, sub.Return);
					return WELVINIA.XMLSReturn.Normal;
				}
				else if (result == WELVINIA.XMLSReturn.Normal)
					return WELVINIA.XMLSReturn.Normal;
				return result;
			}
			return shell.ThrowRef(node, WELVINIA.XMLSError.RefNotExists);
		}
		public static WELVINIA.XMLSReturn Call(XMLSCore.XMLSShell shell, XMLSCore.XMLSNode node)
		{
			string method;
			if (!node.TryGetAttribute(shell, 0, out method))
				return WELVINIA.XMLSReturn.Error;
			XMLSShell target;
			XMLSFunction func;
			if (!shell.Environ.Method.TryGetValue(method, out func))
				return shell.ThrowError(node, WELVINIA.XMLSError.RefNotExists, method);
			// A Sub function runs in the current shell; otherwise a new XMLSShell is built over
			// the same environment.
			if (func.Sub)
				target = shell;
			else target = new XMLSShell(shell.Script, shell.Environ);
			XMLSVar param = new XMLSVar();
			if (func.Parameters != null)
			{
				// Parameters start at attribute 1, after the method name, and a missing one aborts
				// with Error.
				for (int i = 0; i < func.Parameters.Length; i++)
					if (node.TryGetAttribute(shell, i + 1, out param))
						target.SetVar(func.Parameters[i], param);
					else return WELVINIA.XMLSReturn.Error;
			}
			WELVINIA.XMLSReturn result = target.Parse(func.Node);
			if (result == WELVINIA.XMLSReturn.Return)
			{
				node.SetReturnValue(shell, target.Return);
				return WELVINIA.XMLSReturn.Normal;
			}
			return result;
		}

		public static int[] GetMethodCode(string name)
		{
			switch (name)
			{
				case "": return new int[] { CodeNew, TypeAssembly };
				case "execute": return new int[] { CodeExecute, TypeValue };
				case "setQuery": return new int[] { CodeSetQuery, -1 };
				case "wait": return new int[] { CodeWait, -1 };
				case "clear": return new int[] { CodeClear, -1 };
				case "sleep": return new int[] { CodeSleep, -1 };
				case "addTask": return new int[] { CodeAddTask, -1 };
				case "call": return new int[] { CodeCall, TypeValue };
				// The fallback never returns null, so every name is accepted and treated as a
				// function of the referenced assembly.
				default: return new int[] { CodeTransfer, TypeValue };
			}
		}
		public static string[] GetParameters(int methodCode)
		{
			switch (methodCode)
			{
				case CodeNew: return new string[] { "path", "mode" };
				// Entries after the fixed names are marked "?"; Execute reads function arguments
				// from index 2 onward, just past path and method.
				case CodeExecute: return new string[] { "path", "method", "?" };
				case CodeSetQuery: return new string[] { "id", "value" };
				case CodeWait: return new string[] { "time" };
				case CodeClear: return null;
				case CodeSleep: return new string[] { "time" };
				case CodeAddTask: return new string[] { "path" };
				case CodeCall: return new string[] { "method", "?" };
				default: return new string[] { "?" };
			}
		}
	}

	#endregion
}
