/*
 * The three steps behind XMLSMathCompute: GrammerAnalyzer splits the text into Token.cs's tokens,
 * SyntaxAnalyzer orders them by precedence into postfix form (unary minus becomes the operator
 * '_'), and Calculator folds that form into a double. Bad input throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace XMLSCore
{
    /// <summary>
    /// Scans Text once from left to right. White space separates tokens and is otherwise dropped,
    /// and any character other than a digit, '.', a parenthesis or one of the four operators stops
    /// the scan with a FormatException naming that character and its index.
    /// </summary>
    public class GrammerAnalyzer
    {
        private string Text;
        public Token[] TokenList;

        public GrammerAnalyzer(string text)
        {
            this.Text = text;
        }

        public void Analyze()
        {
            List<Token> list = new List<Token>();
            int i = 0;
            while (i < Text.Length)
            {
                char c = Text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsDigit(c) || c == '.')
                {
                    // A number is the longest run of digits and dots, so "12.5" is one token. A
                    // run with two dots such as "1.2.3", or a lone ".", is rejected by
                    // double.Parse with a FormatException. The invariant culture keeps '.' as the
                    // decimal point under any locale.
                    int start = i;
                    while (i < Text.Length && (char.IsDigit(Text[i]) || Text[i] == '.'))
                    {
                        i++;
                    }
                    list.Add(new Number(double.Parse(Text.Substring(start, i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture)));
                }
                else if (c == '(')
                {
                    list.Add(new LP());
                    i++;
                }
                else if (c == ')')
                {
                    list.Add(new RP());
                    i++;
                }
                else if (c == '+' || c == '-' || c == '*' || c == '/')
                {
                    // The binary and the unary minus both arrive here as '-'; SyntaxAnalyzer tells
                    // them apart by position.
                    list.Add(new Oper(c));
                    i++;
                }
                else
                {
                    throw new FormatException("unexpected '" + c + "' at " + i);
                }
            }
            this.TokenList = list.ToArray();
        }
    }

    public class SyntaxAnalyzer
    {
        private Token[] Tokens;
        public Token[] SyntaxTree;

        public SyntaxAnalyzer(Token[] tokens)
        {
            this.Tokens = tokens;
        }

        private static int Priority(char op)
        {
            switch (op)
            {
                case '+':
                case '-':
                    return 1;
                case '*':
                case '/':
                    return 2;
                case '_':
                    return 3;
            }
            return 0;
        }

        public void Analyze()
        {
            List<Token> output = new List<Token>();
            Stack<Token> stack = new Stack<Token>();
            // operand is true while the next token must start an operand (a number, '(' or a unary
            // minus) and false once an operand is complete. Every check below tests it, so "2 3"
            // and "2 +" are rejected here rather than in Calculator.
            bool operand = true;
            foreach (Token token in Tokens)
            {
                if (token is Number)
                {
                    if (!operand)
                    {
                        throw new FormatException("operator expected before " + token);
                    }
                    output.Add(token);
                    operand = false;
                }
                else if (token is LP)
                {
                    if (!operand)
                    {
                        throw new FormatException("operator expected before (");
                    }
                    // A '(' leaves operand true, since an operand must follow it.
                    stack.Push(token);
                }
                else if (token is RP)
                {
                    if (operand)
                    {
                        throw new FormatException("operand expected before )");
                    }
                    // Moves the operators collected since the matching '(' to the output. The '('
                    // itself is then discarded, and operand stays false because the bracketed
                    // group is a complete operand.
                    while (stack.Count > 0 && !(stack.Peek() is LP))
                    {
                        output.Add(stack.Pop());
                    }
                    if (stack.Count == 0)
                    {
                        throw new FormatException("unbalanced )");
                    }
                    stack.Pop();
                }
                else
                {
                    char op = (char)token.Value;
                    if (operand)
                    {
                        if (op != '-')
                        {
                            throw new FormatException("operand expected before " + op);
                        }
                        // A '-' where an operand is expected is unary. It is pushed as '_' without
                        // popping anything and operand stays true, so "--3" yields 3 _ _ and
                        // "2*-3" yields 2 3 _ *, which Calculator evaluates to -6.
                        stack.Push(new Oper('_'));
                        continue;
                    }
                    // The unary minus binds right to left, the others left to right.
                    while (stack.Count > 0 && stack.Peek() is Oper
                        && Priority((char)stack.Peek().Value) >= Priority(op))
                    {
                        output.Add(stack.Pop());
                    }
                    // Equal priority is popped too, so "8-3-2" becomes 8 3 - 2 - and evaluates to
                    // 3. A pending '_' outranks every binary operator, so "-3-4" becomes 3 _ 4 -
                    // and gives -7.
                    stack.Push(token);
                    operand = true;
                }
            }
            if (operand)
            {
                throw new FormatException("operand expected at end");
            }
            // The remaining operators are flushed in stack order; a '(' still on the stack had no
            // matching ')'.
            while (stack.Count > 0)
            {
                if (stack.Peek() is LP)
                {
                    throw new FormatException("unbalanced (");
                }
                output.Add(stack.Pop());
            }
            // SyntaxTree holds the tokens as a flat postfix sequence, ready for Calculator.
            this.SyntaxTree = output.ToArray();
        }
    }

    public class Calculator
    {
        private Token[] Tree;

        public Calculator(Token[] tree)
        {
            this.Tree = tree;
        }

        /// <summary>
        /// Evaluates the postfix form with a value stack. A number is pushed, '_' replaces the top
        /// with its negation, and a binary operator pops b and then a, which keeps the operand
        /// order right for '-' and '/'. Division is double arithmetic, so dividing by zero gives an
        /// infinity or NaN rather than an exception.
        /// </summary>
        public double Calc()
        {
            Stack<double> stack = new Stack<double>();
            foreach (Token token in Tree)
            {
                if (token is Number)
                {
                    stack.Push((double)token.Value);
                    continue;
                }
                char op = (char)token.Value;
                double b = stack.Pop();
                if (op == '_')
                {
                    stack.Push(-b);
                    continue;
                }
                double a = stack.Pop();
                switch (op)
                {
                    case '+': stack.Push(a + b); break;
                    case '-': stack.Push(a - b); break;
                    case '*': stack.Push(a * b); break;
                    case '/': stack.Push(a / b); break;
                }
            }
            // Anything other than exactly one value left over, such as none from an empty tree, is
            // reported as a bad expression.
            if (stack.Count != 1)
            {
                throw new FormatException("bad expression");
            }
            return stack.Pop();
        }
    }
}
