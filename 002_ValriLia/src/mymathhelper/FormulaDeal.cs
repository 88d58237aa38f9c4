/*
 * Evaluates arithmetic text by recursive descent, with pos moving through the shared text field.
 * ExpressionToDouble resets both and calls ReadSum for + and -, which sits on ReadProduct for *
 * and /, ReadUnary for signs and ReadPrimary for numbers, parentheses and named functions; each
 * level consumes its part and leaves pos on the next character. Compute applies every operator, so
 * precedence comes only from this call nesting. Errors surface as FormatException, and text left
 * over after a complete expression is an error too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace mymathhelper
{
    /// <summary>
    /// Evaluates the arithmetic of the animation paths: the position formulas ("W-w", "-100+X"
    /// once the letters are put in) and the FFmpeg-style move expressions in which t has been
    /// replaced by a time ("min(300,0+(2.5-1)*50*(1))"). Numbers, + - * /, unary signs,
    /// parentheses, and the functions sin, cos, tan, atan, sqrt, pow, mod, max and min
    /// (EnumFormula). Anything else throws FormatException; MovePositionGeter relies on that to
    /// reject a formula.
    /// </summary>
    public class FormulaDeal
    {
        /// <summary>
        /// Lookup ignores case, so MAX(1,2) works like max(1,2).
        /// </summary>
        static readonly Dictionary<string, EnumFormula> functions = new Dictionary<string, EnumFormula>(StringComparer.OrdinalIgnoreCase)
        {
            { "sin", EnumFormula.Sin },
            { "cos", EnumFormula.Cos },
            { "tan", EnumFormula.Tan },
            { "atan", EnumFormula.ATan },
            { "sqrt", EnumFormula.Sqrt },
            { "pow", EnumFormula.Pow },
            { "mod", EnumFormula.Mod },
            { "max", EnumFormula.Max },
            { "min", EnumFormula.Min },
        };

        /// <summary>
        /// Shared parse state: each evaluation resets both, so one instance must not evaluate two
        /// expressions at the same time.
        /// </summary>
        string text;
        int pos;

        /// <summary>
        /// Evaluates the expression and gives the value as text (invariant culture), ready to be
        /// put into the next FFmpeg expression.
        /// </summary>
        public string SpiltExpression(string expression)
        {
            // The invariant culture always gives '.' decimals and exponent forms such as 1E-05,
            // which ReadNumber accepts back.
            return ExpressionToDouble(expression).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Evaluates the expression.</summary>
        public double ExpressionToDouble(string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            text = expression;
            pos = 0;
            double value = ReadSum();
            SkipBlanks();
            // Trailing text is rejected: "2 3" reads 2, then throws at the 3.
            if (pos < text.Length)
            {
                throw new FormatException("Unexpected '" + text[pos] + "' at " + pos + " in: " + text);
            }
            return value;
        }

        /// <summary>Applies an operation to its operands (b is unused by the one-operand ones).</summary>
        static double Compute(EnumFormula op, double a, double b)
        {
            switch (op)
            {
                case EnumFormula.Add: return a + b;
                case EnumFormula.Dec: return a - b;
                case EnumFormula.Mul: return a * b;
                // Division by zero does not throw; it gives an infinity or NaN.
                case EnumFormula.Div: return a / b;
                case EnumFormula.Sin: return Math.Sin(a);
                case EnumFormula.Cos: return Math.Cos(a);
                case EnumFormula.Tan: return Math.Tan(a);
                case EnumFormula.ATan: return Math.Atan(a);
                case EnumFormula.Sqrt: return Math.Sqrt(a);
                case EnumFormula.Pow: return Math.Pow(a, b);
                // As FFmpeg's mod: the result takes the sign of b, so mod(-1,4) is 3.
                case EnumFormula.Mod: return a - Math.Floor(a / b) * b;
                case EnumFormula.Max: return Math.Max(a, b);
                case EnumFormula.Min: return Math.Min(a, b);
                default: return a;
            }
        }

        static int Arity(EnumFormula op)
        {
            // Only these take two operands; ReadPrimary then requires a comma, and sin(1,2) fails
            // at the comma where ')' is expected.
            return op == EnumFormula.Pow || op == EnumFormula.Mod || op == EnumFormula.Max || op == EnumFormula.Min ? 2 : 1;
        }

        /// <summary>
        /// Left to right, so 8-3-2 is (8-3)-2 = 3.
        /// </summary>
        double ReadSum()
        {
            double value = ReadProduct();
            while (true)
            {
                SkipBlanks();
                if (pos >= text.Length) return value;
                char c = text[pos];
                if (c == '+') { pos++; value = Compute(EnumFormula.Add, value, ReadProduct()); }
                else if (c == '-') { pos++; value = Compute(EnumFormula.Dec, value, ReadProduct()); }
                else return value;
            }
        }

        /// <summary>
        /// Binds tighter than ReadSum: 1+2*3 reads 2*3 here first and gives 7.
        /// </summary>
        double ReadProduct()
        {
            double value = ReadUnary();
            while (true)
            {
                SkipBlanks();
                if (pos >= text.Length) return value;
                char c = text[pos];
                if (c == '*') { pos++; value = Compute(EnumFormula.Mul, value, ReadUnary()); }
                else if (c == '/') { pos++; value = Compute(EnumFormula.Div, value, ReadUnary()); }
                else return value;
            }
        }

        double ReadUnary()
        {
            SkipBlanks();
            // Signs recurse and bind tighter than *: -2*3 is (-2)*3 and --2 is 2.
            if (pos < text.Length && text[pos] == '-') { pos++; return -ReadUnary(); }
            if (pos < text.Length && text[pos] == '+') { pos++; return ReadUnary(); }
            return ReadPrimary();
        }

        double ReadPrimary()
        {
            SkipBlanks();
            if (pos >= text.Length)
            {
                throw new FormatException("The expression ends too early: " + text);
            }
            char c = text[pos];
            if (c == '(')
            {
                pos++;
                double value = ReadSum();
                Expect(')');
                return value;
            }
            if (char.IsDigit(c) || c == '.')
            {
                return ReadNumber();
            }
            if (char.IsLetter(c))
            {
                int begin = pos;
                while (pos < text.Length && char.IsLetter(text[pos])) pos++;
                // The name is the whole run of letters, so atan2(1,2) reads atan and fails where
                // '(' is expected, and a leftover letter such as W fails as an unknown name.
                string name = text.Substring(begin, pos - begin);
                EnumFormula op;
                if (!functions.TryGetValue(name, out op))
                {
                    throw new FormatException("Unknown name '" + name + "' in: " + text);
                }
                Expect('(');
                // Arguments are full sums, so max(1+2,3) works.
                double a = ReadSum();
                double b = 0;
                if (Arity(op) == 2)
                {
                    Expect(',');
                    b = ReadSum();
                }
                Expect(')');
                return Compute(op, a, b);
            }
            throw new FormatException("Unexpected '" + c + "' at " + pos + " in: " + text);
        }

        double ReadNumber()
        {
            // Digits and dots are taken together and TryParse decides: ".5" is accepted and
            // "1.2.3" throws.
            int begin = pos;
            while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
            // An exponent, as double.ToString writes very small or large values ("1E-05").
            if (pos < text.Length && (text[pos] == 'E' || text[pos] == 'e'))
            {
                int e = pos + 1;
                if (e < text.Length && (text[e] == '+' || text[e] == '-')) e++;
                // The exponent is taken only when digits follow, so in "2e" the number is 2 and
                // the e is left to fail later as unexpected text.
                if (e < text.Length && char.IsDigit(text[e]))
                {
                    pos = e;
                    while (pos < text.Length && char.IsDigit(text[pos])) pos++;
                }
            }
            double value;
            if (!double.TryParse(text.Substring(begin, pos - begin), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Bad number '" + text.Substring(begin, pos - begin) + "' in: " + text);
            }
            return value;
        }

        /// <summary>
        /// Skips blanks before the expected character, so "max( 1 , 2 )" parses.
        /// </summary>
        void Expect(char c)
        {
            SkipBlanks();
            if (pos >= text.Length || text[pos] != c)
            {
                throw new FormatException("'" + c + "' expected at " + pos + " in: " + text);
            }
            pos++;
        }

        /// <summary>
        /// Whitespace is allowed between any tokens but not inside a number or a name.
        /// </summary>
        void SkipBlanks()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }
    }
}
