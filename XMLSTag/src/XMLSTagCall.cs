/*
 * Runs a script-defined function named by the node's Ref. It looks the function up in the
 * environment's method table and picks a shell to run it in. It then binds the node's attributes
 * to the function's parameters by position and parses the function body. A Return result becomes
 * the caller's return value and is reported as OK.
 */
using WELVINIA;
using XMLSCore;

namespace XMLSTag
{
    class XMLSTagCall
    {
        public static XMLSReturn Parse(XMLSShell shell, XMLSNode node)
        {
            XMLSShell call;
            XMLSFunction fun;
            //取出方法名
            if (!shell.Environ.Method.TryGetValue(node.Ref, out fun))
            {
                shell.ThrowError(node, XMLSError.NoFunctionName, node.Ref);
                return XMLSReturn.Error;
            }

            // A Sub runs in the caller's shell, so its parameters land in the caller's variables;
            // otherwise a fresh shell shares only Script and Environ.
            if (fun.Sub)
            {
                call = shell;
            }
            else
            {
                call = new XMLSShell(shell.Script, shell.Environ);
            }

            XMLSVar var = new XMLSVar();
            if (fun.Parameters != null)
            {
                for (int i = 0; i < fun.Parameters.Length; ++i)
                {
                    if (node.TryGetAttribute(shell, i, out var))
                    {
                        call.SetVar(fun.Parameters[i], var);
                    }
                    else
                    {
                        return XMLSReturn.Error;
                    }
                }
            }

            XMLSReturn code = call.Parse(fun.Node);
            if (code == XMLSReturn.Return)
            {
                node.SetReturnValue(shell, call.Return);
                return XMLSReturn.OK;
            }
            return code;
        }
    }
}
