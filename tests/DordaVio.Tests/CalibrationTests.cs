/*
 * Covers equation handling for calibrations. This includes parsing with caller-supplied resolvers,
 * stack evaluation by MathEvaluator, lookup-table interpolation modes, parse error positions, the
 * obsolete EquationParser, polynomial curve fitting, constant folding by Optimise, and channel
 * substitution in PcodeRecord. Parse underlies most tests and resolves only the channel speed, the
 * table gain and the constant offset.
 */
using System.Collections.Generic;
using DordaVio.Algorithms;
using DordaVio.Calibration;
using Xunit;

namespace DordaVio.Tests
{
    public class CalibrationTests
    {
        private static MathNode Parse(string equation, Lut table = null)
        {
            // Init runs before every parse, so each test starts the parser from its initial state.
            BottomUpParser.Init();
            // The resolvers accept only "speed" as a channel, with its name as the channel object.
            // They accept "gain" as a table only when one is passed, and "offset" as a constant
            // with value 1.5.
            return BottomUpParser.ParseString(equation,
                (string name, out object channel) => { channel = name; return name == "speed"; },
                (string name, out Lut lut) => { lut = table; return name == "gain" && table != null; },
                (string name, out double value) => { value = 1.5; return name == "offset"; });
        }

        [Fact]
        public void EquationIsParsedAndEvaluatedWithChannelValues()
        {
            MathEvaluator evaluator = new MathEvaluator();
            // The callback sets each channel node to the double 3.0, so the result is 2 * 3 + 4 -
            // 1.5 = 8.5.
            evaluator.Prepare(Parse("2 * speed + sqrt(16) - constant(offset)"), null, node => { node.DataType = System.TypeCode.Double; node.Value = 3.0; });
            Stack<double> stack = new Stack<double>();

            Assert.True(evaluator.Evaluate(ref stack));
            Assert.Equal(8.5, stack.Pop(), 10);
        }

        [Fact]
        public void OperatorPrecedenceAndRegistersFollowTheGrammar()
        {
            MathEvaluator evaluator = new MathEvaluator();
            // Precedence gives 1 + 2 * 9 - 3 + (6 & 3 = 2) = 18.
            evaluator.Prepare(Parse("1 + 2 * pow(3, 2) - (4 - 1) + (6 & 3)"), null, null);
            Stack<double> stack = new Stack<double>();
            evaluator.Evaluate(ref stack);
            Assert.Equal(18.0, stack.Pop(), 10);

            // A token such as "@a3" parses to a register node, and its operator is PushA3.
            RegisterNode register = Assert.IsType<RegisterNode>(Parse("@a3"));
            Assert.Equal(MathOperator.PushA3, register.MathOperator);
        }

        [Theory]
        [InlineData(InterpolationType.Interpolate, 15, 250)]
        [InlineData(InterpolationType.Interpolate, 30, 400)]
        [InlineData(InterpolationType.Extrapolate, 25, 550)]
        [InlineData(InterpolationType.Hold, 15, 100)]
        public void LookupTablesInterpolateBetweenBreakpoints(InterpolationType type, double speed, double expected)
        {
            // This is a one-dimensional table with outputs 0, 100 and 400 at breakpoints 0, 10 and
            // 20. With Interpolate, 15 gives 250 and 30 gives 400. With Extrapolate, 25 continues
            // the last slope: 400 + 5 * 30 = 550. With Hold, 15 gives 100.
            Lut table = new Lut { Values = new double[] { 0, 100, 400 } };
            table.Indices.Add(new LutIndex { Sites = 3, Values = new double[] { 0, 10, 20 }, InterpolationType = type });
            // CalcArraySize is called once all indices have been added and before the table is
            // used.
            table.CalcArraySize();
            MathEvaluator evaluator = new MathEvaluator();
            evaluator.Prepare(Parse("lut(gain, speed)", table), null, node => { node.DataType = System.TypeCode.Double; node.Value = speed; });
            Stack<double> stack = new Stack<double>();
            evaluator.Evaluate(ref stack);
            Assert.Equal(expected, stack.Pop(), 10);
        }

        [Fact]
        public void MalformedEquationsAreReportedWithTheirPosition()
        {
            ParseException unknown = Assert.Throws<ParseException>(() => Parse("2 + unknownChannel"));
            // StartPos is zero-based, so "unknownChannel" in "2 + unknownChannel" begins at 4.
            Assert.Equal(4, unknown.StartPos);
            Assert.Throws<ParseException>(() => Parse("(2 + 3"));
            Assert.Throws<ParseException>(() => Parse("constant(missing) * 2"));
        }

        [Fact]
        public void LoneQuoteIsReportedAsABadToken()
        {
            Assert.Throws<ParseException>(() => Parse("2 + '"));
        }

#pragma warning disable 618 // the older EquationParser and its resolver are obsolete but public
        /// <summary>
        /// This resolver accepts only the variable "speed", returned as a ChannelNode, and rejects
        /// every other kind of token.
        /// </summary>
        private sealed class SpeedResolver : ITokenResolver
        {
            public bool ResolveVariable(string name, out MathNode node) { node = new ChannelNode { Name = name }; return name == "speed"; }
            public bool ResolveConstant(string name, out MathNode node) { node = null; return false; }
            public bool ResolveChannel(string name, out MathNode node) { node = null; return false; }
            public bool ResolveLookupTable(string name, int dimensions, out MathNode node) { node = null; return false; }
        }

        [Fact]
        public void EquationParserListsVariablesAndReportsAnEmptyPolynomial()
        {
            EquationParser parser = new EquationParser(new SpeedResolver()) { Equation = "2 * speed + speed" };
            parser.Parse();
            // speed appears twice in the equation but is listed once.
            Assert.Equal(new[] { "speed" }, parser.Variables);

            parser.Equation = "poly()";
            Assert.Throws<ParseException>(() => parser.Parse());
        }
#pragma warning restore 618

        [Fact]
        public void CurveFitRecoversPolynomialCoefficients()
        {
            // The samples lie exactly on y = 1 + 2x + 0.5x², so the fit must return these
            // coefficients, constant term first.
            double[] x = { 0, 1, 2, 3, 4 };
            double[] y = new double[x.Length];
            for (int i = 0; i < x.Length; i++)
                y[i] = 1 + 2 * x[i] + 0.5 * x[i] * x[i];

            double[] c = CurveFitHelper.FitCurve(x.Length, 3, x, y);
            Assert.Equal(1.0, c[0], 6);
            Assert.Equal(2.0, c[1], 6);
            Assert.Equal(0.5, c[2], 6);
        }

        [Fact]
        public void CurveFitRejectsSamplesThatAllShareOneSensorValue()
        {
            // Every x is 5, so no curve through x can be fitted, and FitCurve throws.
            double[] x = { 5, 5, 5 };
            double[] y = { 1.1, 2.3, 3.7 };
            Assert.Throws<CurveFitException>(() => CurveFitHelper.FitCurve(x.Length, 2, x, y));
        }

        [Fact]
        public void FlatTwoPointTableFoldsToItsOutput()
        {
            Lut table = new Lut { Values = new double[] { 5, 5 } };
            table.Indices.Add(new LutIndex { Sites = 2, Values = new double[] { 0, 10 }, InterpolationType = InterpolationType.Extrapolate });
            table.CalcArraySize();
            // Both outputs are 5, so Optimise folds the lookup into a constant node with value 5.
            MathNode folded = Parse("lut(gain, speed)", table).Optimise();
            Assert.Equal(5.0, Assert.IsType<ConstNode>(folded).Value);
        }

        [Fact]
        public void PreparingAgainReplacesTheEarlierExpression()
        {
            MathEvaluator evaluator = new MathEvaluator();
            evaluator.Prepare(Parse("1 + 2"), null, null);
            // The second Prepare replaces the first, so the stack ends up holding only 12.
            evaluator.Prepare(Parse("3 * 4"), null, null);
            Stack<double> stack = new Stack<double>();
            evaluator.Evaluate(ref stack);
            Assert.Equal(new[] { 12.0 }, stack.ToArray());
        }

        /// <summary>
        /// This ConstNode subclass has a parameterless constructor, and it is used as the
        /// expression that the next test's substitution meets.
        /// </summary>
        public class FixedNode : ConstNode
        {
            public FixedNode() { }
            public FixedNode(double value) : base(value) { }
        }

        [Fact]
        public void AChannelWhoseExpressionCannotBeCopiedStaysAChannel()
        {
            // Record "a" is channel a times 2, and the dictionary maps a to a record whose
            // expression is FixedNode(5).
            PcodeRecord record = new PcodeRecord("a", null, new BinaryNode(new ChannelNode { Name = "a", DataType = System.TypeCode.Double }, new ConstNode(2), MathOperator.Mult));
            record.Optimise(new Dictionary<string, PcodeRecord> { { "a", new PcodeRecord("raw", null, new FixedNode(5)) } });
            record.Prepare(node => node.Value = 3.0);
            Stack<double> stack = new Stack<double>();
            record.Evaluate(ref stack);
            // The channel is not replaced by the 5, so the prepared value 3 gives 6. A
            // substitution would have given 10.
            Assert.Equal(6.0, stack.Pop(), 10);
        }
    }
}
