/*
 * Evaluates the arithmetic expression held in Value: Compute hands it to GrammerAnalyzer, passes
 * the resulting TokenList to SyntaxAnalyzer, and gives that SyntaxTree to Calculator for the
 * double result.
 */
namespace XMLSCore
{
    public class XMLSMathCompute
    {
        public string Value;

        public XMLSMathCompute(string v)
        {
            Value = v;
        }

        public XMLSMathCompute()
        {
        }

        public double Compute()
        {
            GrammerAnalyzer analyzer = new GrammerAnalyzer(Value);
            analyzer.Analyze();
            Token[] tokenList = analyzer.TokenList;
            SyntaxAnalyzer syntaxAnalyzer = new SyntaxAnalyzer(tokenList);
            syntaxAnalyzer.Analyze();
            Calculator calculator = new Calculator(syntaxAnalyzer.SyntaxTree);
            return calculator.Calc();
        }
    }
}
