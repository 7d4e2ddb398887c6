/*
 * Turns script source text into XMLSNode trees, reading characters through a pinned pointer from
 * the shared cursor Index up to End. ParseParameter reads a comma-separated argument list up to a
 * closing ')' or ']', and ParseAssignment reads the right-hand side of one statement up to a ';'
 * that ends a line or the content. In both, a leading '$' hands the rest to ParseMethod and '@' to
 * ParseRef, and the character left at Index is read again after they succeed. Any other first
 * character gives a literal or variable node whose type comes from its sigil. Nodes go into the
 * parent's Attribute list, which is created on first use, and failures set Index to End before
 * calling Fail with a message.
 */
using System;
using System.Collections.Generic;
using WELVINIA;

namespace XMLSCore
{
    public partial class XMLSParse
    {
        /// <summary>
        /// Source text being parsed. Each parse method pins it with fixed so that raw pointers into
        /// it stay valid while scanning.
        /// </summary>
        private string Content;

        public string ErrorDescription;

        /// <summary>
        /// Starts at -1, a value that cannot be a character offset in Content.
        /// </summary>
        public int ErrorPos = -1;

        /// <summary>
        /// Shared cursor as an offset into Content, starting at 0. Each parse method starts reading
        /// here and leaves it on the character where it stopped, such as the closing ')' or the
        /// ';', so the next call resumes from there.
        /// </summary>
        private int Index;

        /// <summary>
        /// Exclusive end offset, set to Content.Length by the constructor. Every pointer loop stops
        /// before it.
        /// </summary>
        private int End;

        private XMLSScript Script;

        private XMLSEnviron Environ;

        /// <summary>
        /// 解析构造器方法
        /// </summary>
        /// <param name="script">脚本程序</param>
        /// <param name="environ">环境变量</param>
        /// <param name="content">源代码</param>
        public XMLSParse(XMLSScript script, XMLSEnviron environ, string content)
        {
            this.Script = script;
            this.Environ = environ;
            this.Content = content;
            // Index keeps its default of 0, so parsing starts at the first character. content must
            // not be null, since its Length is read here.
            this.End = this.Content.Length;
        }

        /// <summary>
        /// Reads one argument list starting at Index and adds one attribute node to parent per
        /// argument. Returns true after a closing ')' or ']' with Index left on it, or after a '$'
        /// or '@' argument that is not followed by ','. Returns false when the content ends inside
        /// a literal argument or a nested parse fails.
        /// </summary>
        public unsafe bool ParseParameter(XMLSNode parent)
        {
            fixed (char* chrPtr = this.Content)
            {
                // chrPtrEnd points one past the last readable character, and chrPtr1 walks the
                // arguments starting at the cursor.
                char* chrPtrEnd = chrPtr + this.End;
                char* chrPtr1 = chrPtr + this.Index;
                while (chrPtr1 < chrPtrEnd)
                {
                    // The first character of each argument picks its form: '$' for a method call,
                    // '@' for a reference, and anything else for a literal or variable.
                    if (*chrPtr1 != '$')
                    {
                        if (*chrPtr1 != '@')
                        {
                            if (parent.Attribute == null)
                            {
                                parent.Attribute = new List<XMLSNode>();
                            }
                            // Position is the offset of the argument's first character, with the
                            // sigil included.
                            XMLSNode _attribute = new XMLSNode(parent)
                            {
                                Position = Convert.ToInt32(chrPtr1 - chrPtr)
                            };
                            parent.Attribute.Add(_attribute);
                            // Sigil mapping: '!' XMLSStringVar, '#' XMLSGuidVar, '%'
                            // XMLSNumberVar, '^' XMLSBoolVar, '~' XMLSObjVar. Any other character
                            // starts an XMLSString, and that character stays in the value. No
                            // whitespace is skipped after a comma, so a leading space also starts
                            // a plain string.
                            if (*chrPtr1 == '!')
                            {
                                _attribute.NodeType = XMLSNodeType.XMLSStringVar;
                                _attribute.ReturnTagCode = 270;
                            }
                            else if (*chrPtr1 == '#')
                            {
                                _attribute.NodeType = XMLSNodeType.XMLSGuidVar;
                                _attribute.ReturnTagCode = 360;
                            }
                            else if (*chrPtr1 == '%')
                            {
                                _attribute.NodeType = XMLSNodeType.XMLSNumberVar;
                                _attribute.ReturnTagCode = 280;
                            }
                            else if (*chrPtr1 == '^')
                            {
                                _attribute.NodeType = XMLSNodeType.XMLSBoolVar;
                                _attribute.ReturnTagCode = 270;
                            }
                            else if (*chrPtr1 != '~')
                            {
                                _attribute.ReturnTagCode = 270;
                                _attribute.NodeType = XMLSNodeType.XMLSString;
                            }
                            else
                            {
                                _attribute.NodeType = XMLSNodeType.XMLSObjVar;
                                _attribute.ReturnTagCode = 410;
                            }
                            // chrPtr2 scans from the start of the argument for the character that
                            // ends it.
                            char* chrPtr2 = chrPtr1;
                            bool escaped = false;
                            for (; chrPtr2 < chrPtrEnd; chrPtr2++)
                            {
                                // A backslash skips the character after it, so an escaped ',', ')'
                                // or ']' does not end the value. It also marks the value to be
                                // passed through XMLSFormat.DecodeChar once it is cut out.
                                if (*chrPtr2 == '\\')
                                {
                                    escaped = true;
                                    chrPtr2++;
                                }
                                else
                                {
                                    if (*chrPtr2 != ')' && *chrPtr2 != ']')
                                    {
                                        // A comma ends this argument but not the list.
                                        if (*chrPtr2 == ',')
                                        {
                                            if (XMLSNodeType.XMLSString == _attribute.NodeType)
                                            {
                                                // Plain strings keep every character from the start
                                                // up to the comma, while the variable forms drop
                                                // their one-character sigil. For '%count,' the
                                                // distance to the comma is 6, and Value becomes the
                                                // 5 characters 'count'.
                                                _attribute.Value = new string(chrPtr1, 0, Convert.ToInt32(chrPtr2 - chrPtr1));
                                            }
                                            else
                                            {
                                                _attribute.Value = new string(chrPtr1, 1, Convert.ToInt32(chrPtr2 - chrPtr1) - 1);
                                            }
                                            if (escaped)
                                            {
                                                _attribute.Value = XMLSFormat.DecodeChar(_attribute.Value);
                                            }
                                            // Leaves chrPtr1 on the comma, and the increment at
                                            // the bottom of the while loop moves it to the next
                                            // argument's first character. Index is moved only when
                                            // the list closes.
                                            chrPtr1 = chrPtr2;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // ')' or ']' closes the whole list, and the last value is
                                        // cut out the same way: '!name)' gives 'name'. Index is
                                        // left on the closing character for the caller.
                                        if (XMLSNodeType.XMLSString == _attribute.NodeType)
                                        {
                                            _attribute.Value = new string(chrPtr1, 0, Convert.ToInt32(chrPtr2 - chrPtr1));
                                        }
                                        else
                                        {
                                            _attribute.Value = new string(chrPtr1, 1, Convert.ToInt32(chrPtr2 - chrPtr1) - 1);
                                        }
                                        if (escaped)
                                        {
                                            _attribute.Value = XMLSFormat.DecodeChar(_attribute.Value);
                                        }
                                        this.Index = Convert.ToInt32(chrPtr2 - chrPtr);
                                        return true;
                                    }
                                }
                            }
                            // Reached only when no terminator was found before End.
                            if (chrPtr2 >= chrPtrEnd)
                            {
                                // 值没有以 ',' 或 ')' 结束
                                this.Index = this.End;
                                return this.Fail("')' expected");
                            }
                        }
                        else
                        {
                            // Reference argument. Index is set just past the '@' before ParseRef
                            // runs, and Position records that offset.
                            if (parent.Attribute == null)
                            {
                                parent.Attribute = new List<XMLSNode>();
                            }
                            XMLSNode refNode = new XMLSNode(parent);
                            parent.Attribute.Add(refNode);
                            this.Index = Convert.ToInt32(chrPtr1 - chrPtr) + 1;
                            refNode.Position = this.Index;
                            if (this.ParseRef(refNode, false))
                            {
                                // After ParseRef, the character at Index decides what happens. A
                                // ',' continues with the next argument one position past it;
                                // anything else ends the list and returns true with Index
                                // unchanged.
                                if (chrPtr[this.Index] != ',')
                                {
                                    break;
                                }
                                else
                                {
                                    chrPtr1 = chrPtr + this.Index + 1;
                                    continue;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        if (parent.Attribute == null)
                        {
                            parent.Attribute = new List<XMLSNode>();
                        }
                        // Method-call argument, handled like the '@' case but through ParseMethod,
                        // starting just after the '$'.
                        XMLSNode methodNode = new XMLSNode(parent);
                        parent.Attribute.Add(methodNode);
                        this.Index = Convert.ToInt32(chrPtr1 - chrPtr) + 1;
                        methodNode.Position = this.Index;
                        if (this.ParseMethod(methodNode, false))
                        {
                            if (chrPtr[this.Index] != ',')
                            {
                                break;
                            }
                            else
                            {
                                chrPtr1 = chrPtr + this.Index + 1;
                                continue;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    // Advances past the comma that ended a literal argument.
                    chrPtr1++;
                }
            }
            // Reached when the content runs out right after a comma, when a '$' or '@' argument is
            // not followed by ',', or when Index was already at End.
            return true;
        }

        /// <summary>
        /// 剖析赋值方法段
        /// </summary>
        /// <param name="parent">父节点</param>
        /// <returns>注意会增加属性节点到父节点</returns>
        public unsafe bool ParseAssignment(XMLSNode parent)
        {
            fixed (char* chrPtr = this.Content)
            {
                char* chrPtrEnd = chrPtr + this.End;
                for (char* chrPtr1 = chrPtr + this.Index; chrPtr1 < chrPtrEnd; chrPtr1++)
                {
                    // '$' means the value is a method call, which ParseMethod parses from just
                    // after the '$'.
                    if (*chrPtr1 == '$')
                    {
                        this.Index = Convert.ToInt32(chrPtr1 - chrPtr) + 1;
                        if (parent.NodeType == XMLSNodeType.XMLSMethod)
                        {
                            if (!this.ParseMethod(parent, false))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (parent.Attribute == null)
                            {
                                parent.Attribute = new List<XMLSNode>();
                            }
                            XMLSNode _attribute = new XMLSNode(parent)
                            {
                                Position = this.Index
                            };
                            parent.Attribute.Add(_attribute);
                            if (!this.ParseMethod(_attribute, false))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                    else if (*chrPtr1 != '@')
                    {
                        // Literal or variable value. TagCode 260 and MethodCode 0 are set on
                        // whichever node receives it.
                        XMLSNode valueNode = parent;
                        if (parent.NodeType != XMLSNodeType.XMLSMethod)
                        {
                            if (parent.Attribute == null)
                            {
                                parent.Attribute = new List<XMLSNode>();
                            }
                            // Position takes Index as it stood on entry, which is where chrPtr1
                            // started.
                            valueNode = new XMLSNode(parent)
                            {
                                Position = this.Index,
                                TagCode = 260,
                                MethodCode = 0
                            };
                            parent.Attribute.Add(valueNode);
                        }
                        else
                        {
                            valueNode.TagCode = 260;
                            valueNode.MethodCode = 0;
                        }
                        // Same sigil mapping as in ParseParameter; a plain string keeps its first
                        // character.
                        if (*chrPtr1 == '!')
                        {
                            valueNode.NodeType = XMLSNodeType.XMLSStringVar;
                            valueNode.ReturnTagCode = 270;
                        }
                        else if (*chrPtr1 == '#')
                        {
                            valueNode.NodeType = XMLSNodeType.XMLSGuidVar;
                            valueNode.ReturnTagCode = 360;
                        }
                        else if (*chrPtr1 == '%')
                        {
                            valueNode.NodeType = XMLSNodeType.XMLSNumberVar;
                            valueNode.ReturnTagCode = 280;
                        }
                        else if (*chrPtr1 == '^')
                        {
                            valueNode.NodeType = XMLSNodeType.XMLSBoolVar;
                            valueNode.ReturnTagCode = 270;
                        }
                        else if (*chrPtr1 != '~')
                        {
                            valueNode.ReturnTagCode = 270;
                            valueNode.NodeType = XMLSNodeType.XMLSString;
                        }
                        else
                        {
                            valueNode.NodeType = XMLSNodeType.XMLSObjVar;
                            valueNode.ReturnTagCode = 410;
                        }
                        // A ';' ends the statement only when it is the last character of the
                        // content or is followed by '\r' or '\n'. A ';' followed by anything else
                        // is kept in the value, and no escapes are handled here.
                        char* chrPtr2 = chrPtr1;
                        while (chrPtr2 < chrPtrEnd)
                        {
                            if (*chrPtr2 != ';')
                            {
                                chrPtr2++;
                            }
                            else
                            {
                                // Handles a ';' that is the final character. For content '^true;'
                                // Value becomes 'true' and Index becomes 5, on the ';'.
                                if (chrPtr2 + 1 >= chrPtrEnd)
                                {
                                    if (XMLSNodeType.XMLSString == valueNode.NodeType)
                                    {
                                        valueNode.Value = new string(chrPtr1, 0, Convert.ToInt32(chrPtr2 - chrPtr1));
                                    }
                                    else
                                    {
                                        valueNode.Value = new string(chrPtr1, 1, Convert.ToInt32(chrPtr2 - chrPtr1) - 1);
                                    }
                                    this.Index = Convert.ToInt32(chrPtr2 - chrPtr);
                                    return true;
                                }
                                else
                                {
                                    // This ';' is not followed by a line break, so it is part of
                                    // the value and scanning goes on.
                                    if (*(chrPtr2 + 1) != '\r' && *(chrPtr2 + 1) != '\n')
                                    {
                                        chrPtr2++;
                                    }
                                    else
                                    {
                                        // Handles a ';' before a line break. Index stays on the
                                        // ';', leaving the line break for the caller.
                                        if (XMLSNodeType.XMLSString == valueNode.NodeType)
                                        {
                                            valueNode.Value = new string(chrPtr1, 0, Convert.ToInt32(chrPtr2 - chrPtr1));
                                        }
                                        else
                                        {
                                            valueNode.Value = new string(chrPtr1, 1, Convert.ToInt32(chrPtr2 - chrPtr1) - 1);
                                        }
                                        this.Index = Convert.ToInt32(chrPtr2 - chrPtr);
                                        return true;
                                    }
                                }
                            }
                        }
                        // 值后面没有以换行或内容结尾的 ';'
                        this.Index = this.End;
                        return this.Fail("';' expected at the end of the statement");
                    }
                    else
                    {
                        // '@' means a reference value, which ParseRef parses from just after the
                        // '@'. It goes into parent itself or into a new attribute node, as in the
                        // '$' case.
                        this.Index = Convert.ToInt32(chrPtr1 - chrPtr) + 1;
                        if (parent.NodeType == XMLSNodeType.XMLSMethod)
                        {
                            if (!this.ParseRef(parent, false))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (parent.Attribute == null)
                            {
                                parent.Attribute = new List<XMLSNode>();
                            }
                            XMLSNode refNode = new XMLSNode(parent)
                            {
                                Position = this.Index
                            };
                            parent.Attribute.Add(refNode);
                            if (!this.ParseRef(refNode, false))
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            // Reached only when Index is already at or past End, so nothing is added to parent.
            return true;
        }
    }
}
