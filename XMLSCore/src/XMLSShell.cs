/*
 * Holds the state of one script run: the shared environment and script, the last return value, and
 * a private variable table keyed by name. Parse hands a node to the script, and without an
 * argument uses the node of the method named "main". The ThrowError, ThrowWarn and ThrowRef family
 * routes failures. With Try set, only the first message is kept in TryMessage and Normal is
 * returned so execution goes on. Otherwise errors go to the environment, or in Debug mode some are
 * appended to Environ.Buffer and Null is returned.
 */
using System;
using WELVINIA;
using System.Text;
using System.Collections.Generic;

namespace XMLSCore {
    public class XMLSShell {
        public XMLSEnviron Environ;
        public XMLSScript Script;
        /// <summary>
        /// Channel through which node evaluation reads a result after Script.Process.
        /// </summary>
        public XMLSVar Return;
        /// <summary>
        /// Variables belong to this shell alone; Clear empties them.
        /// </summary>
        private Dictionary<string, XMLSVar> _Var = new Dictionary<string, XMLSVar>(10);
        public bool Try;
        /// <summary>
        /// Only the first captured message is kept; nothing in this class resets it to null.
        /// </summary>
        public string TryMessage;
        public XMLSShell(XMLSScript script, XMLSEnviron environ) {
            Script = script;
            Environ = environ;
        }
        /// <summary>
        /// Overwrites any existing entry with the same key.
        /// </summary>
        public void SetVar(string key, XMLSVar objVar) {
            _Var[key] = objVar;
        }
        public void SetVarObject(string key, int type, object obj) {
            XMLSVar tmp = new XMLSVar();
            tmp.Type = type;
            tmp.Value = obj;
            _Var[key] = tmp;
        }
        /// <summary>
        /// A missing key and a stored null both give null; use TryGetVar or ContainsKey to tell
        /// them apart.
        /// </summary>
        public object GetVarObject(string key) {
            XMLSVar tmp;
            if (_Var.TryGetValue(key, out tmp)) {
                return tmp.Value;
            } else {
                return null;
            }
        }
        public bool TryGetVar(string key, out XMLSVar objVar) {
            if (_Var.TryGetValue(key, out objVar)) {
                return true;
            } else {
                return false;
            }
        }
        public bool ContainsKey(string key) {
            return _Var.ContainsKey(key);
        }
        public XMLSReturn Parse(XMLSNode node) {
            return Script.Parse(this, node);
        }
        public XMLSReturn Parse() {
            return Script.Parse(this, Environ.Method["main"].Node);
        }
        public void Clear() {
            _Var.Clear();
        }
        /// <summary>
        /// Lists each parameter name with its attribute's description and marks the failing one
        /// with "?=". With names {"src","dst"} and parameterCode 1 it gives "src=..." and
        /// "dst?=..." on separate lines. Without names it falls back to Ref and the index. Debug
        /// mode instead sends a one-line message naming only the failing parameter, or just the
        /// index when it is out of range.
        /// </summary>
        public XMLSReturn ThrowError(XMLSNode node, XMLSError errorCode, int parameterCode) {
            string[] para = Script.GetParameters(node.TagCode, node.MethodCode);
            StringBuilder error = new StringBuilder();
            if (para != null) {
                for (int i = 0; i < para.Length; i++) {
                    error.Append("\r\n");
                    if (parameterCode != i) {
                        error.Append(para[i] + "=" + node.GetAttributeDescription(i));
                    } else {
                        error.Append(para[i] + "?=" + node.GetAttributeDescription(i));
                    }
                }
            }
            else {
                error.Append(node.Ref + ":[" + parameterCode + "]");
            }
            if (Try) {
                if (TryMessage == null) {
                    if (para != null && para.Length > parameterCode) {
                        TryMessage = Environ.GetResourceString(errorCode.ToString().ToLower()) + para[parameterCode] + " >> " + node.GetAttributeDescription(parameterCode);
                    } else {
                        TryMessage = Environ.GetResourceString(errorCode.ToString().ToLower()) + parameterCode;
                    }
                }
                return XMLSReturn.Normal;
            } else {
                if (XMLSMode.Debug == Environ.Mode) {
                    if (para != null && para.Length > parameterCode) {
                        return Environ.ThrowError(Environ.GetResourceString(errorCode.ToString().ToLower()) + para[parameterCode] + " >> " + node.GetAttributeDescription(parameterCode));
                    } else {
                        return Environ.ThrowError(Environ.GetResourceString(errorCode.ToString().ToLower()) + parameterCode);
                    }
                } else {
                    return Environ.ThrowError(node, errorCode, error.ToString());
                }
            }
        }
        public XMLSReturn ThrowError(XMLSNode node, XMLSError errorCode, string error) {
            if (Try) {
                if (TryMessage == null) {
                    TryMessage = Environ.GetResourceString(errorCode.ToString().ToLower()) + error;
                }
                return XMLSReturn.Normal;
            } else {
                return Environ.ThrowError(node, errorCode, error);
            }
        }
        /// <summary>
        /// In Debug mode the raw text is appended to Environ.Buffer and Null is returned, bypassing
        /// Environ.ThrowError.
        /// </summary>
        public XMLSReturn ThrowError(string error) {
            if (Try) {
                if (TryMessage == null) {
                    TryMessage = error;
                }
                return XMLSReturn.Normal;
            } else {
                if (XMLSMode.Debug == Environ.Mode) {
                    Environ.Buffer.Append(error);
                    return XMLSReturn.Null;
                } else {
                    return Environ.ThrowError(error);
                }
            }
        }
        public XMLSReturn ThrowWarn(XMLSNode node, XMLSError errorCode, string error) {
            if (Try) {
                if (TryMessage == null) {
                    TryMessage = Environ.GetResourceString(errorCode.ToString().ToLower()) + error;
                }
                return XMLSReturn.Normal;
            }
            else {
                return Environ.ThrowWarn(node, errorCode, error);
            }
        }
        /// <summary>
        /// The message is always Ref followed by Value in parentheses, e.g. "name(value)".
        /// </summary>
        public XMLSReturn ThrowRef(XMLSNode node, XMLSError errorCode) {
            if (Try) {
                if (TryMessage == null) {
                    TryMessage = node.Ref + "(" + node.Value + ")";
                }
                return XMLSReturn.Normal;
            } else {
                if (XMLSMode.Debug == Environ.Mode) {
                    Environ.Buffer.Append(node.Ref + "(" + node.Value + ")");
                    return XMLSReturn.Null;
                } else {
                    return Environ.ThrowError(node, errorCode, node.Ref + "(" + node.Value + ")");
                }
            }
        }
    }
}
