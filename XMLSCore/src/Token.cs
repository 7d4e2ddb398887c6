/*
 * Defines the token kinds an expression is split into: parentheses, numbers and operators. Each
 * exposes its payload through the object-typed Value, which ToString prints.
 */
namespace XMLSCore
{
    public abstract class Token
    {
        /// <summary>
        /// Value is boxed: a char for LP, RP and Oper, a double for Number. Callers must check the
        /// token type before unboxing.
        /// </summary>
        public abstract object Value { get; }

        public override string ToString()
        {
            return this.Value.ToString();
        }
    }

    public class LP : Token
    {
        public override object Value
        {
            get { return '('; }
        }
    }

    public class RP : Token
    {
        public override object Value
        {
            get { return ')'; }
        }
    }

    public class Number : Token
    {
        double val;

        public Number(double value)
        {
            this.val = value;
        }

        public override object Value
        {
            get { return val; }
        }
    }

    public class Oper : Token
    {
        char op;

        public Oper(char oper)
        {
            this.op = oper;
        }

        public override object Value
        {
            get { return op; }
        }
    }
}
